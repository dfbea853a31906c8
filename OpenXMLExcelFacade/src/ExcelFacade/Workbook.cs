/*
 * Creates a spreadsheet document from a template, keeps the path of the resulting file in docName,
 * and links the document to the application, a style sheet and a worksheet collection. The
 * constructor registers itself as the application's active workbook before creating the document,
 * then erases formula-cell values and installs a default style sheet ahead of building Worksheets.
 * Save closes the document; SaveAs closes it, copies the file at docName to the new name and
 * deletes the file at docName.
 */
namespace ExcelFacade
{
    using System.IO;
    using ExcelFacade;
    using DocumentFormat.OpenXml.Packaging;

    public class Workbook
    {
        // init
        internal string docName;
        internal SpreadsheetDocument m_currDoc;

        public Application Application { get; private set; }
        public Worksheets Worksheets { get; private set; }
        public Worksheet ActiveWorksheet { get; internal set; }
        public bool Saved { get; private set; }
        public Names m_Dict = null;
        internal OpenXMLExcelFacade.CustomStylesheet m_StyleSheet = null;

        public Names Names
        {
            get
            {
                // Built once from the document's defined names and then reused.
                if (m_Dict == null)
                {
                    m_Dict = new Names();
                    m_Dict.setup(Application.m_OpenXMLExcel.readDictonaryDefinedNames(Worksheets.m_currDoc));
                }
                return m_Dict;
            }
        }

        public Workbook(Application p, string name)
        {
            Application = p;
            // Ranges read styles through Application.ActiveWorkbook, so the most recently
            // constructed workbook is the one whose style sheet they use.
            Application.ActiveWorkbook = this;
            m_currDoc = Application.m_OpenXMLExcel.createFromTemplate(name, out docName);
            Application.m_OpenXMLExcel.eraseAllValuesForFormulaCells(m_currDoc);
            m_StyleSheet = Application.m_OpenXMLExcel.createDefaultStyleSheet(m_currDoc);
            Worksheets = new Worksheets(p, m_currDoc, this);
            Saved = false;
        }

        public bool Save()
        {
            Application.m_OpenXMLExcel.closeSpreadsheet(Worksheets.m_currDoc);
            Saved = true;
            return true;
        }

        /*
        Convenience method for saving changes to this object using a different name.
        This method does not change the name of this object.
        */
        public bool SaveAs(string fileName, XlFileFormat fileFormat, object NA0, object NA1, object NA2, object NA3, XlSaveAsAccessMode saveAsAccess, object NA4, object NA5, object NA6, object NA7, object NA8)
        {
            Application.m_OpenXMLExcel.closeSpreadsheet(Worksheets.m_currDoc);
            Application.m_OpenXMLExcel.copySpreadsheet(docName, fileName);
            File.Delete(docName);
            Saved = true;
            return true;
        }

        public void Close(bool saveChanges = true)
        {
        }
    }
}
