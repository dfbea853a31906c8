namespace ExcelFacade
{
    /// <summary>
    /// Legacy code to stay close to the  office dynamic enums. Kept here due to
    /// backward language compatibility.
    /// </summary>

    // File formats used with the Workbook.SaveAs method
    public enum XlFileFormat
    {
        /// <summary>
        /// These numbers are private to this enum and are not the values the Office object model
        /// uses for the same names, so they must not be passed to Excel directly.
        /// </summary>
        xlWorkbookNormal = 1,
        xlOpenXMLWorkbookMacroEnabled = 2,
        xlOpenXMLWorkbook = 3
    }

    /// <summary>
    /// Declared out of numeric order; callers should use the names, since the values carry the
    /// meaning.
    /// </summary>
    public enum XlSaveAsAccessMode
    {
        xlExclusive = 3,
        xlNoChange = 1,
        xlShared = 2
    }

}
