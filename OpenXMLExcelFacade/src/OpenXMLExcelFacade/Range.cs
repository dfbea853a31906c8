/*
 * A rectangle of cells on one named sheet, from (urow, ucol) to (lrow, lcol), with 1-based
 * numbers, read and written through the owning workbook's SLDocument. Every accessor first selects
 * m_sheetName in that document, because SpreadsheetLight works on its currently selected sheet,
 * and each setter also marks the workbook unsaved. Getters look only at the first cell, while
 * setters apply to every cell in the rectangle. The two indexers build new ranges, one from
 * numbers and one by parsing A1-style text such as "Sheet2!$B$3:$D$5", falling back to the
 * workbook's defined names.
 */
using System;
using System.Collections.Generic;
using SpreadsheetLight;

namespace OpenXMLExcelFacade
{
    public class Range
    {
        protected Application m_App;
        string m_Name;
        /// <summary>
        /// urow and ucol are the first row and column, and lrow and lcol the last. The constructor
        /// leaves all four at 0; only the indexers set them.
        /// </summary>
        int urow;
        int ucol;
        int lrow;
        int lcol;
        string ucolName;
        string lcolName;
        /// <summary>
        /// Last value read or written; the getters reset it before reading.
        /// </summary>
        object m_Value;
        /// <summary>
        /// Defined names, fetched from the workbook on the first string lookup on this range and
        /// then kept.
        /// </summary>
        protected Names m_Dict;
        protected string m_NumberFormat;
        protected Worksheet m_OwnerWorksheet;
        protected string m_sheetName;

        /// <summary>
        /// The getter reads the width of the first column only; the setter applies the width to
        /// each column from ucol to lcol, whatever the rows.
        /// </summary>
        public double Width
        {
            get
            {
                m_OwnerWorksheet.m_Workbook.m_currDoc.SelectWorksheet(m_sheetName);
                return m_OwnerWorksheet.m_Workbook.m_currDoc.GetColumnWidth(ucol);
            }
            set
            {
                m_OwnerWorksheet.m_Workbook.Saved = false;
                m_OwnerWorksheet.m_Workbook.m_currDoc.SelectWorksheet(m_sheetName);
                for (int col = ucol; col <= lcol; col++)
                {
                    m_OwnerWorksheet.m_Workbook.m_currDoc.SetColumnWidth(col, value);
                }
            }
        }
        /// <summary>
        /// Alias for NumberFormat: here a style is just a number format code.
        /// </summary>
        public string Style
        {
            get
            {
                return this.NumberFormat;
            }
            set
            {
                NumberFormat = value;
            }
        }
        public string NumberFormat
        {
            // Returns the format code of the first cell's style and caches it in m_NumberFormat.
            get
            {
                m_OwnerWorksheet.m_Workbook.m_currDoc.SelectWorksheet(m_sheetName);
                SLStyle sl = m_OwnerWorksheet.m_Workbook.m_currDoc.GetCellStyle(urow, ucol);
                m_NumberFormat = sl.FormatCode;
                return m_NumberFormat;
            }
            set
            {
                m_NumberFormat = value;
                // A null format is stored, but no cell is written and the workbook is not marked
                // unsaved.
                if (m_NumberFormat == null)
                {
                    return;
                }
                m_OwnerWorksheet.m_Workbook.Saved = false;
                m_OwnerWorksheet.m_Workbook.m_currDoc.SelectWorksheet(m_sheetName);
                SLStyle sl;
                for (int col = ucol; col <= lcol; col++)
                {
                    for (int row = urow; row <= lrow; row++)
                    {
                        // Each cell keeps its own style; only the number format changes.
                        sl = m_OwnerWorksheet.m_Workbook.m_currDoc.GetCellStyle(row, col);
                        sl.FormatCode = m_NumberFormat;
                        m_OwnerWorksheet.m_Workbook.m_currDoc.SetCellStyle(row, col, sl);
                    }
                }
            }
        }
        /// <summary>
        /// 1-based column of the first cell; it is 0 on a range that did not come from an indexer.
        /// </summary>
        public int Column
        {
            get
            {
                return ucol;
            }
        }
        public int Row
        {
            get
            {
                return urow;
            }
        }
        /// <summary>
        /// Sets the format before the value, each on every cell. A null format returns before
        /// either step, so the value is not written either.
        /// </summary>
        public void setValuewNbrFormat( object value,string _NumberFormat)
        {
            if (_NumberFormat == null)
            {
                return;
            }
            this.NumberFormat = _NumberFormat;
            this.Value = value;
        }
        public object Value
        {
            get
            {
                // Only the first cell is read. The result stays null when that cell has no entry
                // in GetCells or when its data type is none of number, boolean, date or string, so
                // an empty cell reads as null.
                m_Value = null;
                m_OwnerWorksheet.m_Workbook.m_currDoc.SelectWorksheet(m_sheetName);
                SLCell c = null;
                SLCellPoint p = new SLCellPoint(urow, ucol);
                Dictionary<SLCellPoint, SLCell> dic = m_OwnerWorksheet.m_Workbook.m_currDoc.GetCells();
                if (dic.ContainsKey(p))
                {
                    c = dic[p];
                }
                if (c != null)
                {
                    if (c.DataType == DocumentFormat.OpenXml.Spreadsheet.CellValues.Number)
                    {
                        m_Value = Convert.ToDouble(m_OwnerWorksheet.m_Workbook.m_currDoc.GetCellValueAsDouble(urow, ucol));
                    }
                    if (c.DataType == DocumentFormat.OpenXml.Spreadsheet.CellValues.Boolean )
                    {
                        m_Value = Convert.ToBoolean(m_OwnerWorksheet.m_Workbook.m_currDoc.GetCellValueAsBoolean(urow, ucol));
                    }
                    if (c.DataType == DocumentFormat.OpenXml.Spreadsheet.CellValues.Date)
                    {
                        m_Value = Convert.ToDateTime(m_OwnerWorksheet.m_Workbook.m_currDoc.GetCellValueAsDateTime(urow, ucol));
                    }
                    if (c.DataType ==  DocumentFormat.OpenXml.Spreadsheet.CellValues.SharedString || 
                        c.DataType ==  DocumentFormat.OpenXml.Spreadsheet.CellValues.InlineString ||
                        c.DataType ==  DocumentFormat.OpenXml.Spreadsheet.CellValues.String)
                    {
                        m_Value = m_OwnerWorksheet.m_Workbook.m_currDoc.GetCellValueAsString(urow, ucol);
                    }
                }
                return m_Value;
            }
            set
            {
                // Writes the same value into every cell of the rectangle. Only short, int, long,
                // float, double, bool, DateTime and string are written; any other type, null
                // included, changes no cell but still marks the workbook unsaved and is kept in
                // m_Value.
                m_Value = value;
                m_OwnerWorksheet.m_Workbook.Saved = false;
                m_OwnerWorksheet.m_Workbook.m_currDoc.SelectWorksheet(m_sheetName);
                for (int col = ucol; col <= lcol; col++)
                {
                    for (int row = urow; row <= lrow; row++)
                    {
                        // The type tests are made on m_Value, which holds value, so at most one
                        // branch writes each cell.
                        if (m_Value is short)
                        {
                            m_OwnerWorksheet.m_Workbook.m_currDoc.SetCellValue(row, col,(short)value);
                        }
                        if (m_Value is int)
                        {
                            m_OwnerWorksheet.m_Workbook.m_currDoc.SetCellValue(row, col, (int)value);
                        }
                        if (m_Value is Int64)
                        {
                            m_OwnerWorksheet.m_Workbook.m_currDoc.SetCellValue(row, col, (Int64)value);
                        }
                        if (m_Value is Single)
                        {
                            m_OwnerWorksheet.m_Workbook.m_currDoc.SetCellValue(row, col, (Single)value);
                        }
                        if (m_Value is Double)
                        {
                            m_OwnerWorksheet.m_Workbook.m_currDoc.SetCellValue(row, col, (Double)value);
                        }
                        if (m_Value is Boolean)
                        {
                            m_OwnerWorksheet.m_Workbook.m_currDoc.SetCellValue(row, col, (Boolean)value);
                        }
                        if (m_Value is DateTime)
                        {
                            m_OwnerWorksheet.m_Workbook.m_currDoc.SetCellValue(row, col, (DateTime)value);
                        }
                        if (m_Value is String)
                        {
                            m_OwnerWorksheet.m_Workbook.m_currDoc.SetCellValue(row, col, (String)value);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same as Value in both directions.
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
        /// <summary>
        /// Reads the first cell through SpreadsheetLight's date conversion, whatever its data type,
        /// and caches the result in m_Value.
        /// </summary>
        public DateTime ValueAsDate
        {
            get
            {
                m_Value = null;
                m_OwnerWorksheet.m_Workbook.m_currDoc.SelectWorksheet(m_sheetName);
                DateTime val = Convert.ToDateTime(m_OwnerWorksheet.m_Workbook.m_currDoc.GetCellValueAsDateTime(urow, ucol));
                m_Value = val;
                return val;
            }
        }

        /// <summary>
        /// Creates a range with no cells set; cells are reached through the indexers, as Worksheet
        /// does with its Range field.
        /// </summary>
        public Range(Application p, Worksheet owner, string sheetName)
        {
            m_App = p;
            m_OwnerWorksheet = owner;
            m_sheetName = sheetName;
        }

        /// <summary>
        /// Single cell at a 1-based row and column; for example, [3, 28] gives cell AB3. The new
        /// range uses the owner worksheet's current Name, not this range's m_sheetName.
        /// </summary>
        public Range this[int row, int col]
        {
            get
            {
                Range ret = new Range(m_App, m_OwnerWorksheet, m_OwnerWorksheet.Name);
                ret.lrow = ret.urow = row;
                ret.lcol = ret.ucol = col;
                ret.lcolName = ret.ucolName = Extension.computeColumnName((uint)col);
                return ret;
            }
        }

        /// <summary>
        /// Takes an optional sheet prefix before '!', strips '$', and splits on ':' into a first
        /// cell and an optional last cell. For "Sheet2!$B$3:$D$5" the sheet is Sheet2, B3 gives row
        /// 3 and column 2, and D5 sets the last row to 5 and the last column to 4. The parsed key
        /// is left in this range's m_Name.
        /// </summary>
        public Range this[string key]
        {
            get
            {
                string srow = "-1";
                string scolName = "";
                string uSheetName = "";
                string lname = "";
                m_Name = key;
                int j = m_Name.IndexOf('!');
                uSheetName = m_OwnerWorksheet.Name;
                // A '!' at position 0 is not treated as a sheet separator.
                if (j > 0)
                {
                    uSheetName = m_Name.Substring(0, j);
                    m_Name = m_Name.Substring(j + 1);
                }
                m_Name = m_Name.Replace("$", "");
                j = m_Name.IndexOf(':');
                lname = "";
                if (j > 0)
                {
                    lname = m_Name.Substring(j + 1);
                    m_Name = m_Name.Substring(0, j);
                }
                if (m_Dict == null)
                {
                    m_Dict = m_OwnerWorksheet.m_Workbook.Names;
                }
                // The row begins at the first digit from 1 to 9, so "A10" splits into "A" and
                // "10"; text with no such digit goes straight to the defined-name lookup.
                char[] digits = "123456789".ToCharArray();
                Range ret = null;
                j = m_Name.IndexOfAny(digits);
                // Requires at least one letter before the row digits, and a column within the
                // sheet. Otherwise the key is treated as a defined name.
                if (j > 0)
                {
                    scolName = m_Name.Substring(0, j);
                    srow = m_Name.Substring(j);
                    // Row text that does not convert sends the key to the defined-name lookup
                    // instead of failing here.
                    try
                    {
                        ret = new Range(m_App, m_OwnerWorksheet,uSheetName);
                        ret.urow = ret.lrow = Convert.ToInt32(srow);
                        ret.ucol = ret.lcol = Extension.computeColumnIndex(scolName);
                        // Only column numbers from 1 to 16384 (XFD) make a cell reference; letters
                        // past that, as in a defined name such as "Data2024", do not.
                        if (ret.ucol <= 16384 && ret.ucol > 0)
                        {
                            ret.ucolName = scolName;
                        }
                        else
                        {
                            ret = null;
                        }
                    }
                    catch
                    {
                        ret = null;
                    }
                }
                // The last cell is parsed by a nested string lookup on a fresh range for the same
                // sheet; an end that is neither a cell nor a defined name throws from there.
                if (lname != "" && ret != null)
                {
                    Range lr = new Range(m_App, m_OwnerWorksheet, uSheetName);
                    lr = lr[lname];
                    ret.lrow = lr.urow;
                    ret.lcol = lr.ucol;
                    ret.lcolName = lr.ucolName;
                }
                if (ret != null)
                {
                    return ret;
                }
                try
                {
                    // Only the part before any ':' is looked up, with '$' removed and any sheet
                    // prefix dropped. The name's text, such as "Sheet1!$A$1:$B$2", is resolved by
                    // this same indexer. Lookup errors are swallowed and, like an unknown name,
                    // end in ArgumentOutOfRangeException.
                    SLDefinedName def = m_Dict.Item(m_Name);
                    if (def != null)
                    {
                        ret = new Range(m_App,m_OwnerWorksheet, m_OwnerWorksheet.Name);
                        return ret[def.Text];
                    }
                }
                catch
                {
                }
                throw new ArgumentOutOfRangeException();
            }
        }
    }
}
