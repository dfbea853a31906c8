using System.Collections.Generic;

using DocumentFormat.OpenXml.Packaging;
using SpreadsheetLight;

namespace OpenXMLExcelFacade
{
    public class Workbook
    {
        internal SLDocument m_currDoc;
        Workbooks m_Owner;
        public Names m_Dict;
        protected bool n_Exist;

        public Application Application
        {
            get;
            private set;
        }
        public Worksheets Worksheets
        {
            get;
            private set;
        }
        public Worksheet ActiveWorksheet
        {
            get;
            internal set;
        }
        public bool Saved
        {
            get;
            private set;
        }
        public string Name
        {
            get;
            protected set;
        }

        /// <summary>
        /// Loaded lazily on first access. This is a snapshot, so names defined later are not
        /// reflected.
        /// </summary>
        public Names Names
        {
            get
            {
                if (m_Dict == null)
                {
                    m_Dict = new Names();
                    List<SLDefinedName> dict = m_currDoc.GetDefinedNames(false);
                    m_Dict.setup(dict);
                }
                return m_Dict;
            }
        }

        /// <summary>
        /// If name is a template, the workbook works on a temp copy, and Name then holds that
        /// copy's path.
        /// </summary>
        public Workbook(Application p, string name, Workbooks owner)
        {
            Application = p;
            Application.ActiveWorkbook = this;
            Name = name;
            m_Owner = owner;
            //open template if possible
            try
            {
                string newName;
                SpreadsheetDocument template = Extension.createFromTemplate(Name, out newName);
                if (template != null)
                {
                    Name = newName;
                    Extension.closeSpreadsheet(template);
                }
            }
            catch { ;}

            n_Exist = true;
            // If the file cannot be opened, an empty document is used and n_Exist is false, so
            // Save writes a new file at Name.
            try
            {
                m_currDoc = new SLDocument(Name);
            }
            catch
            {
                m_currDoc = null;
            }
            if (m_currDoc == null)
            {
                m_currDoc = new SLDocument();
                n_Exist = false;
            }
            ActiveWorksheet = null;
            Worksheets = new Worksheets(p, this);
            // Starts unsaved so the first Save writes. Once Saved is true, further Save and SaveAs
            // calls return without writing.
            Saved = false;
        }
        public bool Save()
        {
            if (Saved)
            {
                return true;
            }
            if (n_Exist)
            {
                m_currDoc.Save();
            }
            else
            {
                m_currDoc.SaveAs(Name);
            }
            Saved = true;
            return true;
        }
        public bool SaveAs(string fileName, XlFileFormat fileFormat, object NA0, object NA1, object NA2, object NA3, XlSaveAsAccessMode saveAsAccess, object NA4, object NA5, object NA6, object NA7, object NA8)
        {
            return SaveAs(fileName);
        }
        public bool SaveAs(string fileName)
        {
            if (Saved)
            {
                return true;
            }
            m_currDoc.SaveAs(fileName);
            // After saving elsewhere, the file at Name is deleted when the paths differ. Name
            // itself is not updated.
            try
            {
                if (Name != fileName)
                {
                    System.IO.File.Delete(Name);
                }
            }
            catch { }
            Saved = true;
            return true;
        }
        public void Close(bool saveChanges = true)
        {
            try
            {
                if (saveChanges)
                    Save();
                else
                    m_currDoc.CloseWithoutSaving();
            }
            catch { }
            // Errors while saving or closing are swallowed. The workbook is then removed from its
            // owner by its current Name.
            Saved = true;
            try
            {
                m_Owner.Remove(Name);
            }
            catch { }
        }
    }
}
