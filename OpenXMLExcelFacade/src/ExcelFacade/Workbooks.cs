/*
 * Factory bound to one application: each Add builds a new Workbook from the given template name,
 * and that workbook makes itself the application's active workbook.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml;

namespace ExcelFacade
{
    public class Workbooks
    {
        protected Application m_App = null;
        protected Dictionary<string, Workbook> m_Dict = null;

        public Workbooks(Application p)
        {
            m_App = p;
        }

        public Workbook Add(string name)
        {
            return new Workbook(m_App, name);
        }
    }
}
