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
        protected bool m_Exist;
        protected bool m_TempCopy;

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
            internal set;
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
                    m_TempCopy = true;
                    Extension.closeSpreadsheet(template);
                }
            }
            catch { ;}

            m_Exist = true;
            // If there is no file yet, an empty document is used and m_Exist is false, so Save
            // writes a new file at Name; an existing file that cannot be opened throws.
            try
            {
                m_currDoc = new SLDocument(Name);
            }
            catch when (!System.IO.File.Exists(Name))
            {
                m_currDoc = null;
            }
            if (m_currDoc == null)
            {
                m_currDoc = new SLDocument();
                m_Exist = false;
            }
            ActiveWorksheet = null;
            Worksheets = new Worksheets(p, this);
            // Starts unsaved so the first Save writes. Once Saved is true, further Save calls
            // return without writing until a Range edit sets it back to false.
            Saved = false;
        }
        public bool Save()
        {
            if (Saved)
            {
                return true;
            }
            if (m_Exist)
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
            // Saving under another name writes even when nothing changed since the last save.
            if (Saved && fileName == Name)
            {
                return true;
            }
            m_currDoc.SaveAs(fileName);
            // After saving elsewhere, the temp copy of a template at Name is deleted; a file the
            // workbook was opened from stays. Name itself is not updated.
            try
            {
                if (m_TempCopy && Name != fileName)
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
            // Errors while saving or closing reach the caller, and the workbook stays with its owner.
            if (saveChanges)
                Save();
            else
                m_currDoc.CloseWithoutSaving();
            // The workbook is then removed from its owner by its current Name.
            Saved = true;
            try
            {
                m_Owner.Remove(Name);
            }
            catch { }
        }
    }
}
