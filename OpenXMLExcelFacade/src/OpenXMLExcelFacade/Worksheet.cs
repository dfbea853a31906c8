/*
 * Wraps one named sheet of the workbook's SLDocument. The constructor selects that sheet in the
 * document, adds it when selection fails, and gives it a Range whose indexers reach its cells.
 */
using System;
using System.Collections.Generic;
using SpreadsheetLight;

namespace OpenXMLExcelFacade
{
    public class Worksheet
    {
        protected Application m_App;
        internal Workbook m_Workbook;
        public Range Range;
        string m_Name;
        public Worksheet(Application p, Workbook r, string key)
        {
            m_Name = key;
            m_App = p;
            m_Workbook = r;
            if (m_Workbook.m_currDoc.GetCurrentWorksheetName() != m_Name)
            {
                if (!m_Workbook.m_currDoc.SelectWorksheet(m_Name))
                {
                    m_Workbook.m_currDoc.AddWorksheet(m_Name);
                }
            }
            Range = new Range(p, this, Name); 
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                // When RenameWorksheet returns false, the name, the collection entry and the
                // active sheet are left unchanged. On success the entry is rekeyed under the new
                // name and this sheet becomes ActiveWorksheet.
                if (m_Workbook.m_currDoc.RenameWorksheet(m_Name, value))
                {
                    m_Workbook.Worksheets.Remove(m_Name);
                    m_Workbook.Worksheets.Add(value, this);
                    m_Workbook.ActiveWorksheet = this;
                    m_Name = value;
                }
            }
        }
    }
}
