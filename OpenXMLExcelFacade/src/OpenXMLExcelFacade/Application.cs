/*
 * Root of the object model: it holds the Workbooks collection, and each Workbook built through
 * that collection makes itself this application's ActiveWorkbook.
 */
using System;

namespace OpenXMLExcelFacade
{
    public class Application
    { 
        public Workbook ActiveWorkbook
        {
            get;
            internal set;
        }
        public string Version
        {
            get;
            private set;
        }
        public bool Visible
        {
            get;
            set;
        }
        public bool UserControl
        {
            get;
            set;
        }
        public Workbooks Workbooks;

        public Application()
        {
            Version = "12"; // version of Excel
            // The collection keeps this instance, so every workbook it creates points back here.
            Workbooks = new Workbooks(this);
        }
        public void Run(string macro)
        {
        }
    }
}
