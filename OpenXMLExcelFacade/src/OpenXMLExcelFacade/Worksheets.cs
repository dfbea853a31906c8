/*
 * A workbook's sheets keyed by name, filled at construction with one Worksheet for each sheet name
 * in the document. Both indexers make the sheet they return the workbook's ActiveWorksheet.
 */
using System.Collections.Generic;
using System.Linq;
using SpreadsheetLight;
namespace OpenXMLExcelFacade
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class Worksheets : Dictionary<string, Worksheet>
    {
        protected Application m_App;
        public Dictionary<string, Worksheet> m_Worksheets;
        internal Workbook m_workBook;
        public Worksheets(Application p, Workbook owner)
        {
            m_App = p;
            m_workBook = owner;
            foreach (string s in m_workBook.m_currDoc.GetSheetNames())
            {
                this.Add(s, new Worksheet(m_App, m_workBook, s));
            }
        }
        /// <summary>
        /// An unknown name creates that sheet in the document and adds it here, so a mistyped name
        /// adds a sheet rather than failing.
        /// </summary>
        public new Worksheet this[string key]
        {
            get
            {
                Worksheet s;
                if (!this.TryGetValue(key, out s))
                {
                    s = new Worksheet(m_App, m_workBook, key);
                    this.Add(key, s);
                }
                m_workBook.ActiveWorksheet = s;
                return s;
            }
        }
        public new Worksheet this[int index]
        {
            get
            {
                // 1-based position in the dictionary's enumeration order; 0 or a number past the
                // count throws ArgumentOutOfRangeException.
                Worksheet s= this.ElementAt(index-1).Value;
                m_workBook.ActiveWorksheet = s;
                return s;
            }
        }
    }
}
