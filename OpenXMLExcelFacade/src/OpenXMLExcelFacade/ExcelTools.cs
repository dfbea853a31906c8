/*
 * Wraps common Open XML SDK spreadsheet tasks: opening or creating workbook files and template
 * copies, finding or creating sheets, rows, columns and cells, adding fonts, fills and cell
 * formats to the stylesheet, converting between column letters and numbers, and resolving defined
 * names to sheet, column and row. Callers hold the SpreadsheetDocument and pass it into each
 * method, so the only state kept here is three style-id fields read by createContentRow. The
 * style-adding methods append an element and raise the collection's Count, returning the old Count
 * as the new element's index. GetCell relies on GetRow, and both keep children in index order by
 * inserting before the first later element. Work ends with closeSpreadsheet, which saves the
 * workbook and closes the package.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;
using System.Drawing;
using System.Data;
using D = DocumentFormat.OpenXml.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace OpenXMLExcelFacade {
  
  
  public class ExcelTools {
    
    /// <summary>
    /// The three style-id fields are read by createContentRow for integer, double and date cells; a
    /// null field leaves that kind of cell without a StyleIndex.
    /// </summary>
    private UInt32Value _numberStyleId;
    
    private UInt32Value _doubleStyleId;
    
    private UInt32Value _dateStyleId;
    
    /// <summary>
    /// Appends a ready-made CellFormat and returns its zero-based position, the value a cell's
    /// StyleIndex points at. The workbook must already have a styles part with a CellFormats
    /// element.
    /// </summary>
    public uint addCellFormat(SpreadsheetDocument spreadsheet, CellFormat f) {
      Stylesheet ss = spreadsheet.WorkbookPart.WorkbookStylesPart.Stylesheet;
      CellFormats cellFormats = ss.CellFormats;
      // This returns the old Count as the new index and increases Count, like createCellFormat.
      uint fId = cellFormats.Count;
      cellFormats.Append(f);
      cellFormats.Count = fId + 1;
      return fId;
    }
    
    /// <summary>
    /// Walks the CellFormats children by position, so formatId is the same zero-based index a
    /// cell's StyleIndex uses; an index at or past the end returns null.
    /// </summary>
    public CellFormat getCellFormat(SpreadsheetDocument spreadsheet, uint formatId) {
      Stylesheet ss = spreadsheet.WorkbookPart.WorkbookStylesPart.Stylesheet;
      CellFormats cellFormats = ss.CellFormats;
      uint pos = 0;
      foreach (CellFormat f in cellFormats) {
        if ((pos == formatId)) {
          return f;
        }
        pos = (pos + 1);
      }
      return null;
    }
    
    /// <summary>
    /// Sets the invariant culture on the calling thread, not just for this object, so later parsing
    /// and ToString calls elsewhere on that thread are affected too.
    /// </summary>
    public ExcelTools() {
      System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
    }
    
    /// <summary>
    /// sheetIndex is matched against SheetId, the workbook's own id, not the tab position that
    /// getSheetInSequence uses. First throws when no sheet matches, so the method never returns
    /// false.
    /// </summary>
    public bool changeSheetName(SpreadsheetDocument spreadsheet, uint sheetIndex, string stoName) {
      WorkbookPart wp = spreadsheet.WorkbookPart;
      Sheet d = wp.Workbook.Descendants<Sheet>().Where((s) => ((uint)(s.SheetId) == sheetIndex)).First();
      d.Name = stoName;
      return true;
    }
    
    /// <summary>
    /// Finds the sheet by its current name with a case-sensitive match; First throws when no sheet
    /// has that name.
    /// </summary>
    public bool changeSheetName(SpreadsheetDocument spreadsheet, string sfromName, string stoName) {
      WorkbookPart wp = spreadsheet.WorkbookPart;
      Sheet d = wp.Workbook.Descendants<Sheet>().Where((s) => s.Name == sfromName).First();
      d.Name = stoName;
      return true;
    }
    
    /// <summary>
    /// Reads the letters as a bijective base-26 number with A = 1 and Z = 26: for "AB", 0 * 26 + 1
    /// = 1, then 1 * 26 + 2 = 28. Lower case is upper-cased first; characters outside A to Z are
    /// not checked and give values outside that scheme.
    /// </summary>
    public int computeColumnIndex(string columnName) {
      if (String.IsNullOrEmpty(columnName)) {
        throw new ArgumentNullException("columnName");
      }
      char[] chars = columnName.ToUpperInvariant().ToCharArray();
      int retVal = 0;
      for (int i = 0; (i < chars.Length); i = (i + 1)) {
        retVal = (retVal * 26);
        retVal = (retVal + ((chars[i] - 65) + 1));
      }
      return retVal;
    }
    
    /// <summary>
    /// Inverse of computeColumnIndex for unsigned input. For 52: modulo is 51 % 26 = 25, giving
    /// "Z", dividend becomes (52 - 25) / 26 = 1, which gives "A", so the result is "AZ". Zero gives
    /// an empty string.
    /// </summary>
    public string computeColumnName(uint columnNumber) {
      
      uint dividend = columnNumber;
      String columnName = String.Empty;
            uint modulo;
      
      while ((dividend > 0)) {
        // Subtracting 1 first makes 26 map to 'Z' instead of wrapping to a zero digit.
        modulo = (dividend - 1) % 26;
        columnName = String.Concat(Convert.ToChar((65 + modulo)).ToString(), columnName);
        dividend = (dividend - modulo) / 26;
      }
      return columnName;
    }
    
    /// <summary>
    /// Copies the file byte for byte; the target is created or truncated. Stream errors propagate,
    /// so a true result only means the copy finished.
    /// </summary>
    public bool copySpreadsheet(string fromName, string toName) {
      using (System.IO.FileStream fileSourceStream = new System.IO.FileStream(fromName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
      using (System.IO.FileStream fileDestinationStream = new System.IO.FileStream(toName, System.IO.FileMode.Create, System.IO.FileAccess.Write)) {
        fileSourceStream.CopyTo(fileDestinationStream);
      }
      return true;
    }
    
    /// <summary>
    /// Adds a styles part when the workbook has none, then builds a CustomStylesheet on that part
    /// and saves it into the part. Needs an existing WorkbookPart, which createSpreadsheet
    /// supplies.
    /// </summary>
    public CustomStylesheet createDefaultStyleSheet(SpreadsheetDocument spreadsheet) {
      WorkbookStylesPart workbookStylesPart = spreadsheet.WorkbookPart.WorkbookStylesPart;
      if ((workbookStylesPart == null)) {
        workbookStylesPart = spreadsheet.WorkbookPart.AddNewPart<WorkbookStylesPart>();
      }
      CustomStylesheet ss = new CustomStylesheet(workbookStylesPart);
      ss.Save(workbookStylesPart);
      return ss;
    }
    
    /// <summary>
    /// Returns null when the workbook has no styles part; the style-adding methods below instead
    /// dereference the stylesheet directly.
    /// </summary>
    public Stylesheet getStyleSheet(SpreadsheetDocument spreadsheet) {
      Stylesheet stylesheet = null;
      WorkbookStylesPart workbookStylesPart = spreadsheet.WorkbookPart.WorkbookStylesPart;
      if ((workbookStylesPart != null)) {
        stylesheet = workbookStylesPart.Stylesheet;
      }
      return stylesheet;
    }
    
    /// <summary>
    /// Finds the named cell style by exact, case-sensitive name, takes its FormatId as an index
    /// into CellStyleFormats, and returns the zero-based position in CellFormats of the first cell
    /// format whose FormatId refers to that style format. Example: a style with FormatId 2 and cell
    /// formats with FormatId 0, 0, 2 gives 2.
    /// </summary>
    public UInt32Value getStyleIndex(Stylesheet styleSheet, string styleName) {
      CellStyles cellStyles = styleSheet.CellStyles;
      int refIndex = -1;
      foreach (CellStyle cs in cellStyles) {
        if ((cs.Name.Value == styleName)) {
          refIndex = ((int)(cs.FormatId.Value));
          break;
        }
      }
      CellStyleFormats cSFs = styleSheet.CellStyleFormats;
      // ElementAt throws when styleName is not found, because refIndex stays -1. The style format
      // is copied, so the lookup leaves the workbook's own style formats as they are.
      CellFormat styleFormat = (CellFormat)cSFs.Elements<CellFormat>().ElementAt(refIndex).CloneNode(true);
      UInt32Value retVal = null;
      CellFormats cFs = styleSheet.CellFormats;
      // First throws when no cell format refers to the style.
      CellFormat cf = cFs.Descendants<CellFormat>().Where(s => ((long)(s.FormatId) == refIndex)).First();
      UInt32Value cfIndex = 0;
      foreach (CellFormat cs in cFs) {
        if (((long)(cs.FormatId) == refIndex)) {
          retVal = cfIndex;
          break;
        }
        cfIndex = cfIndex + 1;
      }
      if ((cf == null)) {
        cFs.Count = (cFs.Count + 1);
        styleFormat.FormatId.Value = ((uint)(refIndex));
        cFs.Append(styleFormat);
        retVal = cFs.Count;
      }
      else {
        foreach (OpenXmlAttribute attr in cf.GetAttributes()) {
          System.Console.WriteLine(attr.Value);
          System.Console.WriteLine(attr.LocalName);
          styleFormat.SetAttribute(attr);
        }
      }
      // Writes the stylesheet back into its styles part.
      styleSheet.Save();
      return retVal;
    }
    
    /// <summary>
    /// Builds a font from only the parts asked for: a name and size only when given, Bold only when
    /// isBold, and a color every time. The index returned is the old Fonts Count, which matches the
    /// new font's position only while Count equals the number of Font children.
    /// </summary>
    public UInt32Value createFont(Stylesheet styleSheet, string fontName, double? fontSize, bool isBold, System.Drawing.Color foreColor) {
      DocumentFormat.OpenXml.Spreadsheet.Font font = new DocumentFormat.OpenXml.Spreadsheet.Font();
      if (!String.IsNullOrEmpty(fontName)) {
        FontName fn = new FontName();
        fn.Val = fontName;
        font.Append(fn);
      }
      if (fontSize.HasValue) {
        DocumentFormat.OpenXml.Spreadsheet.FontSize fs = new DocumentFormat.OpenXml.Spreadsheet.FontSize();
        fs.Val = fontSize.Value;
        font.Append(fs);
      }
      if (isBold) {
        Bold bold = new Bold();
        font.Append(bold);
      }
      DocumentFormat.OpenXml.Spreadsheet.Color color;
      color = new DocumentFormat.OpenXml.Spreadsheet.Color();
      color.Rgb = new HexBinaryValue();
      // The FromArgb copy is an unnamed color, so ToHtml gives "#RRGGBB" rather than a color name;
      // with "#" removed the stored value is six hex digits and the alpha is not kept. Example:
      // (255, 200, 0, 0) gives "C80000".
      color.Rgb.Value = ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(foreColor.A, foreColor.R, foreColor.G, foreColor.B)).Replace("#", "");
      font.Append(color);
      styleSheet.Fonts.Append(font);
      UInt32Value retVal = styleSheet.Fonts.Count;
      styleSheet.Fonts.Count = (styleSheet.Fonts.Count + 1);
      return retVal;
    }
    
    /// <summary>
    /// Adds a solid pattern fill with the color as foreground, using the same hex conversion as
    /// createFont; the index returned is the old Fills Count.
    /// </summary>
    public UInt32Value createFill(Stylesheet styleSheet, System.Drawing.Color fillColor) {
      Fill fill;
      UInt32Value retVal;
      
      fill = new Fill(
                  
                  new PatternFill(
                                  new ForegroundColor {Rgb = new HexBinaryValue() {Value = ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(fillColor.A, fillColor.R, fillColor.G, fillColor.B)).Replace("#", "")}}
                      ) {PatternType = PatternValues.Solid});
      styleSheet.Fills.Append(fill);
      retVal = styleSheet.Fills.Count;
      styleSheet.Fills.Count = (styleSheet.Fills.Count + 1);
      return retVal;
    }
    
    /// <summary>
    /// A null argument leaves that attribute out. Only a number format also sets ApplyNumberFormat,
    /// so font and fill ids are recorded without apply flags. With three formats present the new
    /// one gets index 3.
    /// </summary>
    public UInt32Value createCellFormat(Stylesheet styleSheet, UInt32Value fontIndex, UInt32Value fillIndex, UInt32Value numberFormatId) {
      CellFormat cf = new CellFormat();
      if ((fontIndex != null)) {
        cf.FontId = fontIndex;
      }
      if ((fillIndex != null)) {
        cf.FillId = fillIndex;
      }
      if ((numberFormatId != null)) {
        cf.NumberFormatId = numberFormatId;
        cf.ApplyNumberFormat = DocumentFormat.OpenXml.BooleanValue.FromBoolean(true);
      }
      styleSheet.CellFormats.Append(cf);
      UInt32Value retVal = styleSheet.CellFormats.Count;
      styleSheet.CellFormats.Count = (styleSheet.CellFormats.Count + 1);
      return retVal;
    }
    
    /// <summary>
    /// Signed counterpart of computeColumnName, used to build the references in createTextCell and
    /// createValueCell.
    /// </summary>
    public string getColumnName(int columnIndex) {
      int dividend = columnIndex;
      string columnName = String.Empty;
      int modulo;
      while ((dividend > 0)) {
        // Same bijective base-26 scheme as computeColumnName: 28 gives modulo 1, then "B", then
        // dividend (28 - 1) / 26 = 1, which gives "A", so the result is "AB". Zero or negative
        // input returns an empty string.
        modulo = ((dividend - 1) % 26);
        columnName = String.Concat(Convert.ToChar((65 + modulo)).ToString(), columnName);
        dividend = ((dividend - modulo) / 26);
      }
      return columnName;
    }
    
    /// <summary>
    /// Turns one DataRow into a Row at rowIndex with one cell per table column; column i goes to
    /// letter column i + 1, so the first column is A. Numbers and dates become value cells and
    /// everything else becomes inline text. The row is not attached to a sheet; the caller appends
    /// it to SheetData.
    /// </summary>
    public Row createContentRow(System.Data.DataRow dataRow, int rowIndex) {
      Row row = new Row();
      row.RowIndex = (uint)rowIndex;
      uint? styleIndex;

      styleIndex = null;
      for (int i = 0; (i < dataRow.Table.Columns.Count); i = (i + 1)) {
        DateTime dt;
        int n;
        double fnum;
        Cell cell;
        
        // Order matters here: a date parse is tried first, then int, then double. A value that
        // parses as a date, and not as a number (the invariant culture reads "1.5" as January 5),
        // is stored as an OLE Automation serial number, not as text. The constructor sets the
        // invariant culture, so parsing does not depend on the machine locale.
        if (!double.TryParse(dataRow[i].ToString(), out fnum) && DateTime.TryParse(dataRow[i].ToString(), out dt)) {
          // The style ids are read from fields that nothing here assigns. Until they are set, the
          // reads give null and the cell carries no style.
          styleIndex = _dateStyleId?.Value;
          cell = createValueCell(i + 1, rowIndex, dt.ToOADate().ToString(), styleIndex);
        }
        else if (int.TryParse(dataRow[i].ToString(), out n)) {
          styleIndex = _numberStyleId?.Value;
          cell = createValueCell(i + 1, rowIndex, n, styleIndex);
        }
        else if (double.TryParse(dataRow[i].ToString(), out fnum)) {
          styleIndex = _doubleStyleId?.Value;
          // fnum.ToString() uses the thread culture, which the constructor set to invariant, so
          // the stored decimal separator is '.'.
          cell = createValueCell(i + 1, rowIndex, fnum, styleIndex);
        }
        else {
          // A DBNull value turns into an empty string, so database nulls become empty text cells.
          cell = createTextCell(i + 1, rowIndex, dataRow[i], null);
        }
        row.AppendChild(cell);
        styleIndex = null;
      }
      return row;
    }
    
    /// <summary>
    /// Keeps the text inside the cell as an InlineString rather than in a shared string table, so
    /// no SharedStringTablePart is needed. cellValue must not be null, since ToString is called on
    /// it.
    /// </summary>
    public Cell createTextCell(int columnIndex, int rowIndex, object cellValue, uint? styleIndex) {
      Cell cell = new Cell();
      cell.DataType = CellValues.InlineString;
      cell.CellReference = getColumnName(columnIndex) + rowIndex;
      if (styleIndex != null) {
        cell.StyleIndex = styleIndex.Value;
      }
      InlineString inlineString = new InlineString();
      Text t = new Text();
      t.Text = cellValue.ToString();
      inlineString.AppendChild(t);
      cell.AppendChild(inlineString);
      return cell;
    }
    
    /// <summary>
    /// Writes cellValue.ToString() as a CellValue with no DataType, which readers treat as a
    /// number, so the text must already be a number in invariant form; createContentRow passes
    /// dates as their OLE serial.
    /// </summary>
    public Cell createValueCell(int columnIndex, int rowIndex, object cellValue, uint? styleIndex) {
      Cell cell = new Cell();
      cell.CellReference = getColumnName(columnIndex) + rowIndex;
      CellValue dateCellValue = new CellValue();
      dateCellValue.Text = cellValue.ToString();
      if (styleIndex != null) {
        cell.StyleIndex = styleIndex.Value;
      }
      cell.AppendChild(dateCellValue);
      return cell;
    }
    
    /// <summary>
    /// Collects defined names whose text is one sheet reference, keyed as sheet, '!', name.
    /// Example: name Total with text Sheet1!$B$4 gives key "Sheet1!Total" and value "Sheet1!$B$4".
    /// Quoted sheet names keep their quotes in the key. A workbook without defined names gives an
    /// empty result.
    /// </summary>
    public sDict readDictonaryDefinedNames(SpreadsheetDocument spreadsheet) {
      sDict retVal = new sDict();
      WorkbookPart wp = spreadsheet.WorkbookPart;
      DefinedNames dn = wp.Workbook.DefinedNames;
      char[] splitChar = new char[] {'!'};
      if (dn != null) {
        string[] textParts;
        string oname;
        foreach (DefinedName d in dn) {
          oname = d.Name.Value;
          textParts = d.Text.Split(splitChar);
          // "#REF!" also splits into two parts on '!', so it needs its own check; texts with no
          // '!' or more than one are skipped by the length test.
          if (((d.Text != "#REF!") &&
                (textParts.Length == 2))) {
            oname = (textParts[0] + ('!' + oname));
            retVal.Add(oname, d.Text);
          }
        }
      }
      return retVal;
    }
    
    /// <summary>
    /// Resolves a defined name through the result of readDictonaryDefinedNames and splits its
    /// reference. A name without a sheet is prefixed with currentSheet, or with no current sheet
    /// the first key whose name part matches is used. "Sheet1!$B$4" splits on '!' and '$' into
    /// Sheet1, "", B, 4, giving sheet Sheet1, column B and row 4.
    /// </summary>
    public string lookupCellRef(sDict dict, string cellName, string currentSheet, out string sheetname, out string col, out string row) {
      char[] splitChars = new char[] {'!', '$'};
      char[] splitChar = new char[] {'!'};
      string[] cellarr = cellName.Split(splitChar);
      string s;
      if ((cellarr.Length == 1)) {
        if ((currentSheet != null)) {
          cellName = (currentSheet + ('!' + cellName));
          s = dict[cellName];
        }
        else {
          // A key such as "Sheet1!Total" splits into Sheet1 and Total, so element 1 is the bare
          // name; First throws when nothing matches.
          s = dict.Where((kv) => kv.Key.Split(splitChars).ElementAt(1) == cellName).First().Value;
        }
      } else {
        s = dict[cellName];
      }
      string[] stmp = s.Split(splitChars);
      sheetname = null;
      row = null;
      col = null;
      // A qualified name whose reference points at another sheet returns null with all outputs
      // null.
      if (((cellarr.Length == 2) && 
            (stmp[0] != cellarr[0]))) {
        return null;
      }
      // Only a single-cell reference gives four parts; a range such as Sheet1!$B$4:$C$5 gives six,
      // so the outputs stay null while the reference text is still returned.
      if ((stmp.Length == 4)) {
        sheetname = stmp[0];
        col = stmp[2];
        row = stmp[3];
      }
      return s;
    }
    
    /// <summary>
    /// Returns the SheetId, not the tab position; First throws when the name is absent.
    /// </summary>
    public uint getSheetIndex(SpreadsheetDocument spreadsheet, string sheetName) {
      Sheet s = null;
      WorkbookPart wp = null;
      wp = spreadsheet.WorkbookPart;
      s = wp.Workbook.Descendants<Sheet>().Where((x) => (x.Name == sheetName)).First();
      return s.SheetId;
    }
    
    /// <summary>
    /// Counts the Sheet entries, which is the largest index getSheetInSequence accepts.
    /// </summary>
    public int getSheetCount(SpreadsheetDocument spreadsheet) {
      WorkbookPart wp = spreadsheet.WorkbookPart;
      return wp.Workbook.Descendants<Sheet>().Count();
    }
    
    /// <summary>
    /// index is the 1-based tab position in the workbook's sheet list, regardless of SheetId. Zero
    /// or an index past the last sheet returns null with an empty name.
    /// </summary>
    public Worksheet getSheetInSequence(SpreadsheetDocument spreadsheet, uint index, out string sheetName) {
      WorkbookPart wbp = spreadsheet.WorkbookPart;
      uint currentIndex = 1;
      foreach (Sheet s in wbp.Workbook.Descendants<Sheet>()) {
        if ((currentIndex == index)) {
          sheetName = s.Name;
          WorksheetPart wp = (WorksheetPart)(wbp.GetPartById(s.Id));
          return wp.Worksheet;
        }
        currentIndex = (currentIndex + 1);
      }
      sheetName = "";
      return null;
    }
    
    /// <summary>
    /// Matches SheetId and throws from First when none matches, unlike getSheetInSequence, which
    /// returns null.
    /// </summary>
    public Worksheet getSheet(SpreadsheetDocument spreadsheet, uint index, out string sheetName) {
      WorkbookPart wbp = spreadsheet.WorkbookPart;
      Sheet s = wbp.Workbook.Descendants<Sheet>().Where(w => w.SheetId == index).First();
      sheetName = s.Name;
      WorksheetPart wp = (WorksheetPart)(wbp.GetPartById(s.Id));
      return wp.Worksheet;
    }
    
    /// <summary>
    /// Finds a sheet by name. With bCreate, a missing sheet, and a missing workbook part, are
    /// added: a new worksheet part with empty SheetData is registered in Sheets and sheetId reports
    /// its new id.
    /// </summary>
    public Worksheet getSheet(SpreadsheetDocument spreadsheet, string sheetName, out uint sheetId, bool bCreate = false) {
      Sheet s;
      WorkbookPart wbp;
      WorksheetPart wp;
      
      s = null;
      wbp = null;
      
      try {
        wbp = spreadsheet.WorkbookPart;
        s = wbp.Workbook.Descendants<Sheet>().Where((x) => (x.Name == sheetName)).First();
      }
      // Without bCreate a missing sheet is the lookup's error.
      catch when (bCreate) {}
      if ((s == null) && (bCreate)) {
        wbp = spreadsheet.WorkbookPart;
        if ((wbp == null)) {
          wbp = spreadsheet.AddWorkbookPart();
          wbp.Workbook = new Workbook();
        }
        if ((s == null)) {
          wp = wbp.AddNewPart<WorksheetPart>();
          wp.Worksheet =
                  new Worksheet(new SheetData());
          Sheets sheets = spreadsheet.WorkbookPart.Workbook.Sheets;
          
          if ((sheets == null)) {
            sheets = spreadsheet.WorkbookPart.Workbook.AppendChild<Sheets>(new Sheets());
          }
          // With sheets holding SheetIds 1 and 3 the new sheet gets 4; with no sheets,
          // DefaultIfEmpty gives 0 and the new id is 1.
          s = new Sheet();
          // The Sheet refers to its worksheet part by relationship id, which links the name to the
          // sheet data.
          s.Id = spreadsheet.WorkbookPart.GetIdOfPart(wp);
          // The SheetId follows the highest one, which may be above the count of sheets when
          // sheets were removed earlier.
          s.SheetId = sheets.Elements<Sheet>().Select((x) => (uint)x.SheetId).DefaultIfEmpty(0u).Max() + 1;
          s.Name = sheetName;
          
          // Next, append the sheet to the sheets collection
          sheets.Append(s);
        }
            }
      
      // s is never null here: without bCreate a failed lookup has already thrown, and with bCreate
      // the sheet was found or created.
      sheetId = s.SheetId;
      wp = (WorksheetPart)(wbp.GetPartById(s.Id));
      return wp.Worksheet;
    }
    
    /// <summary>
    /// Exact match on RowIndex; throws when the row is absent.
    /// </summary>
    public Row GetRow(Worksheet worksheet, UInt32 rowIndex) {
      return worksheet.GetFirstChild<SheetData>().Elements<Row>().Where( r => r.RowIndex == rowIndex).First();
    }
    
    /// <summary>
    /// Finds the first row at or after rowIndex, so rows must be in index order. With createCell
    /// and no exact match, a new row is inserted before the later row, or appended when there is
    /// none, as InsertBefore appends on a null reference. Example: rows 2 and 5, target 3: row 5 is
    /// found and row 3 goes before it.
    /// </summary>
    public Row GetRow(Worksheet worksheet, UInt32 rowIndex, bool createCell) {
      Row newRow = new Row {RowIndex = rowIndex};
      Row row = null;
      
      try {
        row = worksheet.GetFirstChild<SheetData>().Elements<Row>().Where( r => r.RowIndex >= rowIndex).First();
      }
      catch {}
      if (((row == null) && (createCell)) ||
           ((row != null) && (row.RowIndex != rowIndex) && (createCell))) {
        worksheet.GetFirstChild<SheetData>().InsertBefore(newRow, row);
        return newRow;
      }
      
      return row;
    }
    
    /// <summary>
    /// Returns the Column entry for one index, optionally creating or splitting entries so the
    /// index gets one with Min = Max = columnIndex. Example: an entry spanning 2 to 6 and index 4
    /// gives clones 2 to 3 before and 5 to 6 after, and the entry itself becomes 4 to 4 with its
    /// width and style kept.
    /// </summary>
    public Column GetColumn(Worksheet worksheet, uint columnIndex, bool createCell, double? width) {
      Column column = null;
      Column newColumn = new Column {Min = (columnIndex),
                                  Max = (columnIndex),
                                  CustomWidth = true};
      if (width.HasValue) {
        newColumn.Width = width;
      }
      try {
        // The match is on Max >= columnIndex: the first column range that spans the index or
        // lies after it.
        column = worksheet.GetFirstChild<Columns>().Elements<Column>().Where( r => r.Max >= columnIndex).First();
      }
      catch {}
      
      // A range of several columns that spans the index is split, so that the index gets an
      // entry of its own and no entries overlap.
      if ((column != null) && (column.Min <= columnIndex) && (column.Min != column.Max) && (createCell)) {
        if (column.Min < columnIndex) {
          Column before = (Column)column.CloneNode(true);
          before.Max = columnIndex - 1;
          column.InsertBeforeSelf(before);
        }
        if (column.Max > columnIndex) {
          Column after = (Column)column.CloneNode(true);
          after.Min = columnIndex + 1;
          column.InsertAfterSelf(after);
        }
        column.Min = columnIndex;
        column.Max = columnIndex;
      }
      // After a split Max equals columnIndex, so this branch only runs when no entry reaches the
      // index or the found entry starts after it; the new entry goes before it, or at the end, to
      // keep order.
      if (((column == null) && (createCell)) ||
           ((column != null) && (column.Max != columnIndex) && (createCell))) {
        if (worksheet.GetFirstChild<Columns>() == null) {
          // In a worksheet the Columns element must come before SheetData, so a new one is placed
          // there.
          worksheet.InsertBefore(new Columns(), worksheet.GetFirstChild<SheetData>());
        }
        worksheet.GetFirstChild<Columns>().InsertBefore(newColumn, column);
        return newColumn;
      }
      
      // The column's own entry takes the width too.
      if ((column != null) && (width.HasValue) && (createCell)) {
        column.Width = width;
        column.CustomWidth = true;
      }
      return column;
    }
    
    /// <summary>
    /// Finds or creates the cell at columnName plus rowIndex, using GetRow with the same createCell
    /// flag. Without createCell, a missing row or cell gives null.
    /// </summary>
    public Cell GetCell(Worksheet worksheet, string columnName, uint rowIndex, bool createCell, uint? styleIndex) {
      Row row = GetRow(worksheet, rowIndex, createCell);
      Cell cell = null;
      string cellReference = (columnName + rowIndex);
      Cell newCell = new Cell { CellReference = cellReference };
      if (styleIndex.HasValue) {
        newCell.StyleIndex = styleIndex.Value;
      }
      try {
        // A longer reference has a later column, and references of the same length compare as
        // strings, so "B1" is ordered before "AA1" and cells are inserted in column order within
        // the row. The comparison ignores case.
        cell = row.Elements<Cell>().Where(
                                          c => c.CellReference.Value.Length > cellReference.Length ||
                                               (String.Compare(c.CellReference.Value, cellReference, true) >= 0 &&
                                                c.CellReference.Value.Length == cellReference.Length)
                                          ).First();
      }
      catch {}
      
      // The new cell carries the requested style. An existing cell found at exactly this reference
      // is returned unchanged, and its style is not updated; a later cell is no match.
      if (((cell == null) && (createCell)) ||
           ((cell != null) && (String.Compare(cell.CellReference.Value, cellReference, true) != 0) && (createCell))) {
        // Inserts before the first later cell, or appends when there is none: with cells A1 and
        // C1, B1 lands between them.
        row.InsertBefore(newCell, cell);
        return newCell;
      }
      
      return (cell != null) && (String.Compare(cell.CellReference.Value, cellReference, true) == 0) ? cell : null;
    }
    
    /// <summary>
    /// Sets the value and DataType on the found or created cell, replacing any earlier value. It
    /// needs createCell or an existing cell, since a null from GetCell is dereferenced; the style
    /// index only reaches a newly created cell.
    /// </summary>
    public Cell GetCell(Worksheet worksheet, string columnName, uint rowIndex, object value, EnumValue<CellValues> valType, bool createCell, uint? styleIndex) {
      Cell cell = GetCell(worksheet, columnName, rowIndex, createCell, styleIndex);
      cell.CellValue = new CellValue();
      // Numbers are written with a '.' decimal separator, as the file format requires.
      cell.CellValue.Text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
      cell.DataType = valType;
      return cell;
    }
    
    /// <summary>
    /// Returns a document open for writing; pass it to closeSpreadsheet to save and release the
    /// file.
    /// </summary>
    public SpreadsheetDocument createSpreadsheet(string Name, bool bCreate) {
      SpreadsheetDocument spreadsheet = null;
      
      try {
        // Opens the file for editing if it exists. Otherwise it creates a new workbook at the
        // path; an existing file that cannot be opened throws and is not overwritten.
        spreadsheet = SpreadsheetDocument.Open(Name, true);
      }
      catch when (!System.IO.File.Exists(Name)) {}
      
      if ((spreadsheet == null)) {
        spreadsheet = SpreadsheetDocument.Create(Name, SpreadsheetDocumentType.Workbook);
      }
      
      WorkbookPart wbp = null;
      wbp = spreadsheet.WorkbookPart;
      // A newly created package has no workbook part, so one with an empty Workbook is added; an
      // opened file keeps its own.
      if ((wbp == null)) {
        wbp = spreadsheet.AddWorkbookPart();
        wbp.Workbook = new Workbook();
      }
      return spreadsheet;
    }
    
    /// <summary>
    /// Removes the cached result from every formula cell on every sheet and keeps the formula.
    /// Every sheet must be a worksheet, because each part is cast to WorksheetPart.
    /// </summary>
    public void eraseAllValuesForFormulaCells(SpreadsheetDocument spreadsheetDocument) {
      WorkbookPart wbp = spreadsheetDocument.WorkbookPart;
      Worksheet w;
      WorksheetPart wp;
      foreach (Sheet s in wbp.Workbook.Descendants<Sheet>()) {
        wp = (WorksheetPart)(wbp.GetPartById(s.Id));
        w = wp.Worksheet;
        foreach (Row r in w.GetFirstChild<SheetData>().Elements<Row>()) {
          foreach (Cell c in r.Elements<Cell>()) {
            if ((c.CellFormula != null)) {
              c.CellValue = null;
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Copies an .xltx or .xltm template to a temporary path with the matching workbook extension,
    /// opens the copy and changes its package type from template to workbook. Other extensions,
    /// including upper-case ones such as ".XLTX", return null with newName empty. The caller gets
    /// the new path in newName.
    /// </summary>
    public SpreadsheetDocument createFromTemplate(string fromName, out string newName) {
      string ext = System.IO.Path.GetExtension(fromName);
      SpreadsheetDocument tempOrg;
      SpreadsheetDocumentType dtype = SpreadsheetDocumentType.Workbook;
      
      newName = "";
      if (ext == ".xltx") {
        dtype = SpreadsheetDocumentType.Workbook;
      }
      else if (ext == ".xltm") {
        dtype = SpreadsheetDocumentType.MacroEnabledWorkbook;
      }
      else {
        return null;
      }
      // ".xltx" becomes ".xlsx" and ".xltm" becomes ".xlsm", so name.tmp is renamed to name.xlsx
      // or name.xlsm.
      ext = ext.Replace("xltx", "xlsx");
      ext = ext.Replace("xltm", "xlsm");
      newName = System.IO.Path.GetTempFileName();
      // GetTempFileName creates a zero-byte .tmp file, which is deleted as well as any file at the
      // renamed path.
      System.IO.File.Delete(newName);
      newName = System.IO.Path.ChangeExtension(newName, ext);
      System.IO.File.Delete(newName);
      copySpreadsheet(fromName, newName);
      tempOrg = createSpreadsheet(newName, false);
      // Changes the main part's content type, so the saved file opens as a workbook and not as a
      // template.
      tempOrg.ChangeDocumentType(dtype);
      return tempOrg;
    }
    
    /// <summary>
    /// A null document is ignored. The Workbook element is saved explicitly before Close, and the
    /// document cannot be used afterwards.
    /// </summary>
    public void closeSpreadsheet(SpreadsheetDocument spreadsheetDocument) {
      if ((spreadsheetDocument != null)) {
        spreadsheetDocument.WorkbookPart.Workbook.Save();
        spreadsheetDocument.Close();
      }
    }
  }
}
