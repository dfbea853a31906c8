/*
 * Gives access to a workbook's sheets by name or by index, creating a fresh Worksheet wrapper on
 * every lookup and making it the workbook's active worksheet. Count is read from the document
 * once, when the collection is built.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml;

namespace ExcelFacade
{
    public class Worksheets : Dictionary<string, Worksheet>
    {
        protected Application m_App = null;

        // init
        public Dictionary<string, Worksheet> m_Worksheets;
        internal SpreadsheetDocument m_currDoc;
        internal Workbook m_Workbook;
        public int Count { get; internal set; }

        public Worksheets(Application p, SpreadsheetDocument q, Workbook owner)
        {
            m_App = p;
            m_currDoc = q;
            m_Workbook = owner;
            Count = m_App.m_OpenXMLExcel.getSheetCount(m_currDoc);
        }

        /// <summary>
        /// Hides the base dictionary indexer, so reading by name never consults stored entries; two
        /// reads of the same name give two distinct objects.
        /// </summary>
        public new Worksheet this[string key]
        {
            get
            {
                Worksheet wk = new Worksheet(m_App, m_currDoc, key);
                m_Workbook.ActiveWorksheet = wk;
                return wk;
            }
        }

        public Worksheet this[int index]
        {
            get
            {
                Worksheet wk = new Worksheet(m_App, m_currDoc, index);
                m_Workbook.ActiveWorksheet = wk;
                return wk;
            }
        }
    }
}
