/*
 * Root object of the facade: it holds one shared ExcelTools instance that workbooks, sheets and
 * ranges reach through it, and it creates the Workbooks collection bound to itself.
 */
namespace ExcelFacade
{
    using OpenXMLExcelFacade;

    public class Application
    {
        public Workbooks Workbooks = null;

        internal ExcelTools m_OpenXMLExcel = new ExcelTools();

        public Workbook ActiveWorkbook { get; internal set; }
        public string Version { get; private set; }
        public bool Visible { get; set; }
        public bool UserControl { get; set; }

        public Application()
        {
            Version = "12";
            Workbooks = new Workbooks(this);
        }

        public void Run(string macro)
        {
        }
    }
}
