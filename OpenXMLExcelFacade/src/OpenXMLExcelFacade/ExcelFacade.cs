namespace OpenXMLExcelFacade
{
    using System;
	using System.Runtime.InteropServices;
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;

    /// <summary>
    /// COM-exposed facade that keeps one open document, one selected worksheet and one style index
    /// as state between calls, so callers must create the spreadsheet and select a sheet before any
    /// cell read or write.
    /// </summary>
    [ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("C6659361-1625-4746-931C-36014B146679")]
    public class ExcelFacade : IExcelFacade
    {
        private ExcelTools m_ExcelTools;

        SpreadsheetDocument m_spreadSheet;
        Worksheet m_Worksheet;
        sDict m_dict = null;
        /// <summary>
        /// Null until a style is selected; every Put call passes it along, so a selected style
        /// stays bound to all later writes until it is replaced.
        /// </summary>
        uint? m_StyleIndex = null;

        public ExcelFacade() 
        {
            m_ExcelTools = new ExcelTools();
        }

        // destructor, or the closest thing C# has to one.
        ~ExcelFacade()
        {
        }

        #region OpenXmlExcel replacement API
        /// <summary>
		/// Puts an integer value in the Excel file.
		/// </summary>
		/// <param name="row">Row</param>
		/// <param name="col">Column</param>
		/// <param name="value">Value to put</param>
		[ComVisible(true)]
		public void PutInteger(int row, int col, int value)
		{
            // Row and column are cast to uint, so a negative argument wraps to a very large number
            // instead of failing here.
            m_ExcelTools.GetCell(m_Worksheet, m_ExcelTools.computeColumnName((uint)col), (uint)row, value, CellValues.Number, true, m_StyleIndex);
		}

		/// <summary>
		/// Gets an integer value from the Excel file.
		/// </summary>
		/// <param name="row">Row</param>
		/// <param name="col">Column</param>
		/// <returns>An integer value</returns>
		[ComVisible(true)]
		public int GetInteger(int row, int col)
		{
            // Reading passes false for the create flag, so a missing cell is not added to the
            // sheet.
            Cell c = m_ExcelTools.GetCell(m_Worksheet, m_ExcelTools.computeColumnName((uint)col), (uint)row, false, null);
            // A missing cell, or one without a value, reads as 0.
            return c == null || c.CellValue == null ? 0 : int.Parse(c.CellValue.Text);
		}

		/// <summary>
		/// Puts a double value in the Excel file.
		/// </summary>
		/// <param name="row">Row</param>
		/// <param name="col">Column</param>
		/// <param name="value">Value to put</param>
		[ComVisible(true)]
		public void PutFloat(int row, int col, double value)
		{
            m_ExcelTools.GetCell(m_Worksheet, m_ExcelTools.computeColumnName((uint)col), (uint)row, value, CellValues.Number, true, m_StyleIndex);
		}

		/// <summary>
		/// Gets a double value from the Excel file.
		/// </summary>
		/// <param name="row">Row</param>
		/// <param name="col">Column</param>
		/// <returns>A double value</returns>
		[ComVisible(true)]
		public double GetFloat(int row, int col)
		{
            Cell c = m_ExcelTools.GetCell(m_Worksheet, m_ExcelTools.computeColumnName((uint)col), (uint)row, false, null);
            // The file stores numbers with a '.' decimal separator, so they are parsed with the
            // invariant culture whatever the thread's culture is; a missing or empty cell reads as 0.
            return c == null || c.CellValue == null ? 0 : double.Parse(c.CellValue.Text, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Puts a date value in the Excel file.
		/// </summary>
		/// <param name="row">Row</param>
		/// <param name="col">Column</param>
		/// <param name="value">Date to put</param>
		[ComVisible(true)]
		public void PutDate(int row, int col, string value)
		{
            // The date string is stored as given with the Date cell type; no conversion to a
            // serial number happens here.
            m_ExcelTools.GetCell(m_Worksheet, m_ExcelTools.computeColumnName((uint)col), (uint)row, value, CellValues.Date, true, m_StyleIndex);
		}

		/// <summary>
		/// Gets a date value from the Excel file.
		/// </summary>
		/// <param name="row">Row</param>
		/// <param name="col">Column</param>
		/// <returns>A string representation of a date</returns>
		[ComVisible(true)]
		public string GetDate(int row, int col)
		{
            Cell c = m_ExcelTools.GetCell(m_Worksheet, m_ExcelTools.computeColumnName((uint)col), (uint)row, false, null);
            return c?.CellValue?.Text;
		}

		/// <summary>
		/// Puts a string in the Excel file.
		/// </summary>
		/// <param name="row">Row</param>
		/// <param name="col">Column</param>
		/// <param name="value">String to put</param>
		[ComVisible(true)]
		public void PutString(int row, int col, string value)
		{
            m_ExcelTools.GetCell(m_Worksheet, m_ExcelTools.computeColumnName((uint)col), (uint)row, value, CellValues.String, true, m_StyleIndex);
		}

		/// <summary>
		/// Gets a string in the Excel file.
		/// </summary>
		/// <param name="row">Row</param>
		/// <param name="col">Column</param>
		/// <returns>A string</returns>
		[ComVisible(true)]
		public string GetString(int row, int col)
		{
            Cell c = m_ExcelTools.GetCell(m_Worksheet, m_ExcelTools.computeColumnName((uint)col), (uint)row, false, null);
            return c?.CellValue?.Text;
		}

        /// <summary>
        /// Set the sheet to work with (by name).
        /// </summary>
        /// <param name="name">Sheet name to select</param>
        /// <returns>Index into the collection of sheets</returns>
        [ComVisible(true)]
        public int setSheet(string name)
        {
            uint nSheetID;
            // The sheet id comes back through the out parameter and is returned, so callers can
            // switch back later with setSheetByIndex.
            m_Worksheet = m_ExcelTools.getSheet(m_spreadSheet, name, out nSheetID, true);
            return (int)nSheetID;
        }

        /// <summary>
        /// Set the sheet to work with
        /// </summary>
        /// <param name="id">Sheet index to select</param>
        /// <returns>Index into the collection of sheets</returns>
        [ComVisible(true)]
        public int setSheetByIndex(int id)
        {
            string sheetName;
            m_Worksheet = m_ExcelTools.getSheet(m_spreadSheet, (uint)id, out sheetName);
            // Returns the requested id unchanged, not a value confirmed by the lookup.
            return id;
        }

        /// <summary>
        /// Prepare to use a given cell style (by identifier).
        /// </summary>
        /// <param name="formatName">Stylename identifier, like "$#,##0.000"</param>
        /// <returns>the index of the style in the sheet</returns>
        [ComVisible(true)]
        public int selectStyle(string formatName)
        {
            WorkbookStylesPart wsp = m_spreadSheet.WorkbookPart.WorkbookStylesPart;
            // A workbook without a styles part gets an empty one added here, so later style
            // lookups have a part to work with.
            if (wsp == null)
                wsp = m_spreadSheet.WorkbookPart.AddNewPart<WorkbookStylesPart>();
            Stylesheet ss = wsp.Stylesheet;
            // The result becomes the style for every later Put call until another style is
            // selected.
            m_StyleIndex = (uint)m_ExcelTools.getStyleIndex(ss, formatName);
            return (int)m_StyleIndex;
        }

        /// <summary>
        /// Create a spreadsheet from a template file.
        /// </summary>
        /// <param name="sheetName">the spreadsheet template file name</param>
        /// <param name="bCreate">whether to delete any file at that path</param>
        /// <returns>success</returns>
        [ComVisible(true)]
        public bool createSpreadsheet(string sheetName, bool bCreate)
        {
            m_spreadSheet = m_ExcelTools.createSpreadsheet(sheetName, bCreate);

            // Style lookups need a stylesheet, so a default one is created when the document has
            // none.
            if (m_ExcelTools.getStyleSheet(m_spreadSheet) == null)
            {
                m_ExcelTools.createDefaultStyleSheet(m_spreadSheet);
            }

            // This check comes after the stylesheet step, so a null document is used there before
            // success is reported.
            return (m_spreadSheet != null);
        }

        /// <summary>
        /// Close the current spreadsheet.
        /// </summary>
        [ComVisible(true)]
        public void closeSpreadsheet()
        {
            m_ExcelTools.closeSpreadsheet(m_spreadSheet);
            // Cleared so later calls cannot reach the closed document.
            m_spreadSheet = null;
        }

        /// <summary>
        /// Copy a spreadsheet template to a file.
        /// </summary>
        /// <param name="fromName">template name</param>
        /// <param name="toName">full path of copied file</param>
        /// <returns>success</returns>
        [ComVisible(true)]
        public bool copySpreadsheet(string fromName, string toName)
        {
            m_ExcelTools.copySpreadsheet(fromName, toName);
            // Always reports success; a failed copy surfaces only as an exception.
            return true;
        }

        /// <summary>
        /// Change the name of the selected sheet.
        /// </summary>
        /// <param name="sheetIndex">Index of sheet starting at 1</param>
        /// <param name="stoName">New name</param>
        /// <returns>success</returns>
        [ComVisible(true)]
        public bool changeSheetName(int sheetIndex, string stoName)
        {
            m_ExcelTools.changeSheetName(m_spreadSheet, (uint)sheetIndex, stoName);
            return true;
        }

        /// <summary>
        /// Read the spreadsheet template style collection to get
        /// the index that represents a given style.
        /// </summary>
        /// <param name="styleName">Cell Format string like "$#,##0.000"</param>
        /// <returns></returns>
        [ComVisible(true)]
        public int getStyleIndex(string styleName)
        {
            WorkbookStylesPart wsp = m_spreadSheet.WorkbookPart.WorkbookStylesPart;
            if (wsp == null)
                wsp = m_spreadSheet.WorkbookPart.AddNewPart<WorkbookStylesPart>();
            Stylesheet ss = wsp.Stylesheet;
            // Unlike selectStyle, this does not change the style bound to later writes.
            return (int)m_ExcelTools.getStyleIndex(ss, styleName).Value;
        }

        /// <summary>
        /// Bind a style index to data in subsequent writes.
        /// </summary>
        /// <param name="styleIndex">index for current stylesheet</param>
        [ComVisible(true)]
        public void selectStyleByIndex(int styleIndex)
        {
            // The index is not checked against the stylesheet; a negative value wraps when cast to
            // uint.
            m_StyleIndex = (uint)styleIndex;
        }

        /// <summary>
        /// Retrieve cell information by named range identifier.
        /// </summary>
        /// <param name="cellName">Identifier for range</param>
        /// <param name="sheetname">If applicable, name of sheet</param>
        /// <param name="col">column char</param>
        /// <param name="row">row</param>
        /// <returns>success</returns>
        [ComVisible(true)]
        public bool lookupCellRef(string cellName, out string sheetname, out string col, out int row)
        {
            // Stays -1 when the name is not found.
            row = -1;
            // Defined names are read once and cached, so names added to the workbook after the
            // first lookup are not seen.
            if (m_dict == null)
                m_dict = m_ExcelTools.readDictonaryDefinedNames(m_spreadSheet);
            string srow;
            string cell = m_ExcelTools.lookupCellRef(m_dict, cellName, null, out sheetname, out col, out srow);
            // An empty result from the lookup means the name was not found.
            if (cell != "")
            {
                row = System.Convert.ToInt32(srow);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Retrieve internal sheet ordinal given a name.
        /// </summary>
        /// <param name="sheetName">user readable sheet name</param>
        /// <returns>integer sheet collection subscript</returns>
        [ComVisible(true)]
        public int getSheetIndex(string sheetName)
        {
            return (int)m_ExcelTools.getSheetIndex(m_spreadSheet, sheetName);
        }

        /// <summary>
        /// Set the width for all cells in a column.
        /// </summary>
        /// <param name="column">Column index</param>
        /// <param name="width">Column width</param>
        [ComVisible(true)]
        public void setColumnWidth(int column, double width)
        {
            // The true argument lets the column definition be created when it does not exist yet.
            m_ExcelTools.GetColumn(m_Worksheet, (uint)column, true, width);
        }
        #endregion // OpenXmlExcel replacement API
    
    }
}
