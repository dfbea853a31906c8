/*
 * Access modes accepted by Workbook.SaveAs, which ignores the chosen value.
 */
namespace OpenXMLExcelFacade
{
    public enum XlSaveAsAccessMode
    {
        xlExclusive = 3,
        xlNoChange = 1,
        xlShared = 2
    }
}
