/*
 * Save formats accepted by Workbook.SaveAs, which ignores the chosen value.
 */
namespace OpenXMLExcelFacade
{
    public enum XlFileFormat
    {
        xlWorkbookNormal = 1,
        xlOpenXMLWorkbookMacroEnabled = 2,
        xlOpenXMLWorkbook = 3
    }
}
