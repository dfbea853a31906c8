namespace ExcelFacade
{
    using System;
    using System.Collections.Generic;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;
    using DocumentFormat.OpenXml;
    using OpenXMLExcelFacade;

    /// <summary>
    /// A single cell position with its value and number format; the indexers return new Range
    /// objects for other cells.
    /// </summary>
    public class Range : Dictionary<string, Worksheet>
    {
        // init
        protected DocumentFormat.OpenXml.Spreadsheet.Worksheet m_workSheet;
        protected Application m_App = null;
        internal SpreadsheetDocument m_currDoc;

        // Props
        string m_Name = "";
        int row = 0, col = 0;
        string colName = "";
        protected string m_NumberFormat = null;
        object m_Value = null;

        protected sDict m_Dict = null;
        protected Worksheet m_OwnerWorksheet = null;

        public string NumberFormat 
        {
            get 
            {
                CellFormat cellFormat = null;
                // Reading the format passes false for the create flag, so no cell is added; with
                // no cell or no style, the last stored format is returned.
                Cell myCell = m_App.m_OpenXMLExcel.GetCell(m_workSheet, colName, Convert.ToUInt32(row), false, null);
                if (myCell != null && myCell.StyleIndex != null)
                {
                    cellFormat = m_App.m_OpenXMLExcel.getCellFormat(m_currDoc, (uint)myCell.StyleIndex);
                    // The format code is looked up from the cell format's number format id in the
                    // active workbook's stylesheet.
                    m_NumberFormat = m_App.ActiveWorkbook.m_StyleSheet.getStyleFormatCode((uint)cellFormat.NumberFormatId);
                }
                return m_NumberFormat;
            }
            set 
            {
                m_NumberFormat = value;
                CellFormat cellFormat = null;
                uint nNumFmtId = 0;

                // Build up a valid style index for subsequent writes.
                if (m_NumberFormat == null)
                {
                    // A null format only clears the stored value; the cell is left unchanged.
                    return;
                }
                uint nStyleIndex = m_App.ActiveWorkbook.m_StyleSheet.getStyleIndex(m_NumberFormat, out nNumFmtId);
                // A zero result is treated as not found, and the cell keeps its style.
                if (nStyleIndex > 0)
                { 
                    // Clone the cell
                    Cell myCell = m_App.m_OpenXMLExcel.GetCell(m_workSheet, colName, Convert.ToUInt32(row), true, null);
                    // A cell with its own style keeps its other format settings: the format is
                    // cloned, only the number format id is swapped, and the copy is added as a new
                    // style. Other cells sharing the old style are not affected.
                    if (myCell != null && myCell.StyleIndex != null)
                    {
                        // Copy the base cell format elements to a new one.
                        cellFormat = m_App.m_OpenXMLExcel.getCellFormat(m_currDoc, (uint)myCell.StyleIndex);
                        CellFormat newFormat = (CellFormat)cellFormat.Clone();

                        // Set the numeric format id in the new style instance.
                        newFormat.NumberFormatId = nNumFmtId;

                        // Assign it a new style instance, overlaying the new element.
                        nStyleIndex = m_App.m_OpenXMLExcel.addCellFormat(m_currDoc, newFormat);
                    }
                    // Set the styleIndex for the new cell to the newly created one.
                    myCell.StyleIndex = nStyleIndex;
                }
            }
        }

        public int Column 
        { 
            get 
            {
                return col;
            }
        }
        public int Row 
        {
            get
            {
                return row;
            }
        }

        public object Value
        {
            get
            {
                Cell c = m_App.m_OpenXMLExcel.GetCell(m_workSheet, colName, Convert.ToUInt32(row), false, null);
                // A missing or empty cell gives null; an inline string keeps its text outside
                // CellValue.
                if (c == null || c.CellValue == null)
                {
                    return c?.InlineString?.InnerText;
                }
                m_Value = c.CellValue.Text;
                // With no data type, the raw text is returned as it is stored.
                if (c.DataType == null)
                {
                    m_Value = c.CellValue.Text;
                }
                else
                {
                    switch (c.DataType.Value)
                    {
                        case CellValues.Number:
                            {
                                double valueAsDouble;
                                // Parsed with en-US, so stored text such as "3.5" gives 3.5 on any
                                // machine culture; text that does not parse gives null.
                                if (c.CellValue.Text.TryToDouble(out valueAsDouble, Extension.formatProviderUS))
                                {
                                    m_Value = valueAsDouble;
                                }
                                else
                                {
                                    m_Value = null;
                                }
                            }
                            break;
                        case CellValues.Date:
                            // Converted with the current culture.
                            m_Value = Convert.ToDateTime(c.CellValue.Text);
                            break;
                        case CellValues.Boolean:
                            // Stored as 1 or 0.
                            m_Value = c.CellValue.Text == "1";
                            break;
                        case CellValues.InlineString:
                            m_Value = c.CellValue.Text;
                            break;
                        case CellValues.String:
                            m_Value = c.CellValue.Text;
                            break;
                        default:
                            break;
                    }

                    // dereference Shared String
                    // http://msdn.microsoft.com/en-us/library/bb340549.aspx
                    if (c.DataType.Value == CellValues.SharedString)
                    {
                        SharedStringTablePart shareStringPart = m_currDoc.WorkbookPart.SharedStringTablePart;
                        // get a reference to the sharestring table
                        // get a reference to the shared string table using the cell’s text as an offset into the table

                        // However, the shared string table is composed as a series of SharedStringItems, 
                        // simply index the list of these, using our text value:
                        int index = 0;
                        string refIndex = c.CellValue.Text;
                        // For shared strings the cell holds a zero-based position in the shared
                        // string table; for example "2" selects the third item.
                        int ref_i = System.Convert.ToInt32(refIndex);
                        // A position past the end of the table leaves m_Value as the raw index
                        // text.
                        foreach (SharedStringItem item in shareStringPart.SharedStringTable.Elements<SharedStringItem>())
                        {
                            if (index == ref_i)
                            {
                                m_Value = item.InnerText;
                                break;
                            }
                            index++;	
                        }
                    }
                }
                return m_Value;
            }
            set
            {
                // Set internal cell string value (based on supported data types)

                // First, figure out the appropriate data type for the call to getCell.
                m_Value = value;
                // Anything not listed below, including decimal and bool, is written as a string.
                CellValues cellType = CellValues.String;
                if (m_Value is short)
                {
                    cellType = CellValues.Number;
                }
                if (m_Value is int)
                {
                    cellType = CellValues.Number;
                }
                if (m_Value is long)
                {
                    cellType = CellValues.Number;
                }
                if (m_Value is float)
                {
                    cellType = CellValues.Number;
                }
                if (m_Value is double)
                {
                    cellType = CellValues.Number;
                }
                if (m_Value is DateTime)
                {
                    cellType = CellValues.Date;
                }

                // Now get the underlying styleIndex and also the associated NumFmtId
                uint nNumFmtId;
                // Reads NumberFormat first, so the write keeps the cell's current number format.
                uint nStyleIndex = m_App.ActiveWorkbook.m_StyleSheet.getStyleIndex(NumberFormat, out nNumFmtId);

                // Pass all relevant parameters to call to getCell, which performs all insert / update.
                m_App.m_OpenXMLExcel.GetCell(m_workSheet, colName, Convert.ToUInt32(row), m_Value, cellType, true, nStyleIndex);
            }
        }

        /// <summary>
        /// Same as Value; there for code that uses the Value2 name.
        /// </summary>
        public object Value2
        {
            get
            {
                return Value;
            }
            set
            {
                Value = value;
            }
        }

        // Constructor
        public Range(Application p, DocumentFormat.OpenXml.Spreadsheet.Worksheet q, SpreadsheetDocument r, Worksheet owner)
        {
            m_App = p;
            m_workSheet = q;
            m_currDoc = r;
            m_OwnerWorksheet = owner;
        }

        // Indexer, takes 1(string) or 2 args(row, col).
        public Range this[int row, int col]
        {
            get
            {
                // The true argument creates the cell when it is missing, so this indexer adds
                // cells to the sheet as a side effect.
                Cell c = m_App.m_OpenXMLExcel.GetCell(m_workSheet, m_App.m_OpenXMLExcel.computeColumnName((uint)col), (uint)row, true, null);
                if (c != null)
                {
                    // The new range carries this range's format as its default for writes; setting
                    // the field, not the property, styles no cell before row and col are known.
                    return new Range(m_App, m_workSheet, m_currDoc, m_OwnerWorksheet)
                    {
                        m_NumberFormat = NumberFormat,
                        row = row,
                        col = col,
                        colName = m_App.m_OpenXMLExcel.computeColumnName(Convert.ToUInt32(col))
                    };
                }
                // Reached only when the cell lookup returns null.
                return null;
            }
        }

        // Indexer, takes 1(string) or 2 args(row, col).
        public Range this[string key]
        {
            get
            {
                //index will either be a defined name or a cell reference like "A1"
                string theRow = "";
                string theCol = "";
                string sheetName = "";
                // The key is kept on this range, not on the returned one.
                m_Name = key;
                theRow = "-1";
                if (m_Dict == null)
                {
                    m_Dict = m_App.m_OpenXMLExcel.readDictonaryDefinedNames(m_currDoc);
                }
                string theCell = "";
                try
                {
                    // Defined names are looked up first and scoped to the owning sheet's name; any
                    // exception falls through to parsing as a cell reference.
                    theCell = m_App.m_OpenXMLExcel.lookupCellRef(m_Dict, m_Name, m_OwnerWorksheet.Name, out sheetName, out theCol, out theRow);
                    if (theCell != "")
                    {
                        return new Range(m_App, m_workSheet, m_currDoc, m_OwnerWorksheet)
                        {
                            m_NumberFormat = NumberFormat,
                            row = Convert.ToInt32(theRow),
                            col = m_App.m_OpenXMLExcel.computeColumnIndex(theCol),
                            colName = theCol
                        };
                    }
                }
                catch
                {
                    theCell = "";
                }

                if (theCell == "")
                {
                    // the index is a valid excel index, the first char is a letter, and the rest are numbers
                    char[] digits = { '1', '2', '3', '4', '5', '6', '7', '8', '9' };
                    int j = m_Name.IndexOfAny(digits);
                    // j > 0 requires at least one letter before the first digit, so keys such as
                    // "12" or names without a digit throw.
                    if (j > 0)
                    {
                        theCol = m_Name.Substring(0, j);
                        theRow = m_Name.Substring(j);
                        Range rng = new Range(m_App, m_workSheet, m_currDoc, m_OwnerWorksheet);
                        {
                            rng.m_NumberFormat = NumberFormat;
                            rng.row = Convert.ToInt32(theRow);
                            rng.col = m_App.m_OpenXMLExcel.computeColumnIndex(theCol);
                            // Column indexes above 16384 (XFD), the last column of a sheet, or below 0
                            // are rejected.
                            if (rng.col > 16384 || rng.col < 0)
                            {
                                throw new ArgumentOutOfRangeException();
                            }
                            rng.colName = theCol;
                        }
                        return rng;
                    }
                }
                throw new ArgumentOutOfRangeException();
            }
        }
    }
}
