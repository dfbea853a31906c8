/*
 * Wraps one sheet of the spreadsheet document, found either by name or by position, and gives it a
 * Range object that addresses cells on that sheet. Both constructors resolve the underlying Open
 * XML worksheet through the application's tools and record the sheet's name and index. The Range
 * receives this wrapper as its owner, so defined-name lookups can use the sheet's name.
 */
namespace ExcelFacade
{
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;
    using DocumentFormat.OpenXml;

    public class Worksheet
    {
        // A Worksheet "has" a private implementation, 
        // and knows this information
        protected DocumentFormat.OpenXml.Spreadsheet.Worksheet m_workSheet;
        string m_Name;
        protected Application m_App = null;
        internal SpreadsheetDocument m_currDoc;
        public Range Range = null;

        // public Props
        public string Name 
        {
            get
            {
                return m_Name;
            }

            private set
            {
                m_Name = value;
            }
        }
        public int Index { get; private set; }

        // Constructor
        public Worksheet(Application p, SpreadsheetDocument r, string key)
        {
            m_Name = key;
            m_App = p;
            m_currDoc = r;

            // init our private implementation
            uint outIndex;
            m_workSheet = m_App.m_OpenXMLExcel.getSheet(m_currDoc, key, out outIndex);
            Index = (int)outIndex;

            Range = new Range(p, m_workSheet, r, this);
        }

        // Constructor
        public Worksheet(Application p, SpreadsheetDocument r, int sheetId)
        {
            // Here the given number is kept as Index, and the sheet's name comes back from the
            // lookup.
            Index = sheetId;
            m_App = p;
            m_currDoc = r;

            // init our private implementation
            m_workSheet = m_App.m_OpenXMLExcel.getSheetInSequence(m_currDoc, (uint)Index, out m_Name);

            Range = new Range(p, m_workSheet, r, this);
        }
    }
}
