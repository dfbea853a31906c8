/*
 * Open workbooks keyed by name.
 */
using System.Collections.Generic;
namespace OpenXMLExcelFacade
{
    public class Workbooks: Dictionary<string, Workbook>
    {
        protected Application m_App;
        public Workbooks(Application p)
        {
            m_App = p;
        }

        public Workbook Add(string name)
        {
            Workbook wB = new Workbook(m_App, name, this);
            // The key is wB.Name, which for a template is its temp copy's path; an existing key
            // throws.
            Add(wB.Name, wB);
            return wB;
        }
    }
}
