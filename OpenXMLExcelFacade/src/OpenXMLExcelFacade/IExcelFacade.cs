using System.Runtime.InteropServices;

namespace OpenXMLExcelFacade
{
    /// <summary>
    /// The Guid and the DispId values form the contract with compiled VBA callers through
    /// IDispatch, so changing the Guid or renumbering any DispId breaks existing macros. New
    /// methods should take the next unused DispId rather than reuse one.
    /// </summary>
    [ComVisible(true)]
    [Guid("DBE0E8C4-1C61-41f3-B6A4-4E2F353D3D05")]
    // This is the interface which drives the back-end code. It contains methods which are mapped
    // to VBA methods and function associated to a dispatch ID mapped to a VBA IDispatch call.
    public interface IExcelFacade
    {
        // Puts an integer value of the specified row and column
        [DispId(1)]
        void PutInteger(int row, int col, int value);

        // Gets an integer value of the specified row and column
        [DispId(2)]
        int GetInteger(int row, int col);

        // Puts a double value at the specified row and column
        [DispId(3)]
        void PutFloat(int row, int col, double value);

        // Gets a double value of the specified row and column
        [DispId(4)]
        double GetFloat(int row, int col);

        // Puts a date value at the specified row and column
        [DispId(5)]
        void PutDate(int row, int col, string value);

        // Gets a date value of the specified row and column
        [DispId(6)]
        string GetDate(int row, int col);

        // Puts a string value at the specified row and column
        [DispId(7)]
        void PutString(int row, int col, string value);

        // Gets a string value from the specified row and column
        [DispId(8)]
        string GetString(int row, int col);

        // Sets the sheet by name
        [DispId(9)]
        int setSheet(string name);

        // Sets the sheet by the index
        [DispId(10)]
        int setSheetByIndex(int id);

        // Sets the style by the style name
        [DispId(11)]
        int selectStyle(string formatName);

        // Creates a reference to this spreadsheet, creates one if none exists. If the sheetname
        // is not found you may request to create a new sheet.
        [DispId(12)]
        bool createSpreadsheet(string sheetName, bool bCreate);

        // Closes the spreadsheet so that the file is released cleanly.
        [DispId(13)]
        void closeSpreadsheet();

        // Copies one sheet from one location to another, If the old sheet does not exist
        // the copy will fail. If the new sheet exists it will be overwritten
        [DispId(14)]
        bool copySpreadsheet(string fromName, string toName);

        // Changes the name with the index and a new name
        [DispId(15)]
        bool changeSheetName(int sheetIndex, string stoName);

        // Gets the style by the name and returns the style index.
        [DispId(16)]
        int getStyleIndex(string styleName);

        // Sets the style by the style index
        [DispId(17)]
        void selectStyleByIndex(int styleIndex);

        // Cell lookup by name.
        [DispId(18)]
        bool lookupCellRef(string cellName, out string sheetname, out string col, out int row);

        // Gets the sheet index by a sheet name
        [DispId(19)]
        int getSheetIndex(string sheetName);

        /// <summary>
        /// Sets the width of one column on the current sheet. There is no get counterpart, so macro
        /// code cannot read a width back through this interface.
        /// </summary>
        [DispId(20)]
        void setColumnWidth(int column, double width);


    }

}
