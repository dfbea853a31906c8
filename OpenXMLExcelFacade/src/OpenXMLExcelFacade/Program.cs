/*
 * Entry point whose Main takes arguments and returns without doing any work.
 */
using OpenXMLExcelFacade;
using ExcelFacade;

namespace OpenXMLExcelFacade
{
    class Program
    {
        static void Main(string[] args)
        {
        }
    }
}
