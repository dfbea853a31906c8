/*
 * Exercises the ExcelFacade object model (Application, Workbook, Worksheet, Range) on templates
 * from Files.Make, and the lower-level ExcelTools and CustomStylesheet helpers on workbooks opened
 * directly. Workbooks.Add opens a template, Range reads and writes values and number formats, and
 * SaveAs writes the package. Results are checked through Files.Reopen or by reading the saved XML
 * with the Open XML SDK.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ExcelFacade;
using OpenXMLExcelFacade;
using Xunit;
using Application = ExcelFacade.Application;

namespace Tests
{
    /// <summary>
    /// The Excel-like object model in namespace ExcelFacade, and the ExcelTools helpers.
    /// </summary>
    public class ObjectModelTests
    {
        [Fact]
        public void Template_ValuesFormatsAndNames_SurviveSaveAs()
        {
            string folder = Files.NewFolder();
            string template = Files.Make(Path.Combine(folder, "report.xltx"));
            string path = Path.Combine(folder, "report.xlsx");

            ExcelFacade.Workbook wb = new Application().Workbooks.Add(template);
            Assert.Equal(2, wb.Worksheets.Count);
            // Names come back as sheet!name, sorted by that text. So Remote on Other comes before
            // Total on Sheet1, although the file lists Total first; Item is 1-based.
            Assert.Equal(new[] { "Other!Remote", "Sheet1!Total" }, wb.Names.Select(n => n.Name));
            Assert.Equal("Sheet1!Total", wb.Names.Item(2).Name);
            ExcelFacade.Worksheet ws = wb.Worksheets["Sheet1"];
            // A defined name resolves to its cell: Total is B3, which is read back below.
            ws.Range["Total"].Value = 12.5;
            // Range[row, column]: (4, 2) is B4, and (6, 2) below is B6.
            ws.Range[4, 2].Value = "text";
            ws.Range["B5"].Value = 46146.5;
            ws.Range["B5"].NumberFormat = "yyyy-mm-dd hh:mm:ss";
            ws.Range[6, 2].Value2 = 3;
            ws.Range[6, 2].NumberFormat = "0.00";
            // A DateTime written to Value reads back as the same DateTime. B5, a plain number with
            // a date format, reads back as the number.
            ws.Range["B7"].Value = new DateTime(2026, 5, 4, 8, 0, 0);
            wb.SaveAs(path, ExcelFacade.XlFileFormat.xlOpenXMLWorkbook, null, null, null, null, ExcelFacade.XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);

            ExcelFacade.Worksheet back = Files.Reopen(path).Worksheets[1];
            Assert.Equal("Sheet1", back.Name);
            Assert.Equal(12.5, back.Range["B3"].Value);
            Assert.Equal("text", back.Range["B4"].Value2);
            Assert.Equal(46146.5, back.Range["B5"].Value);
            Assert.Equal("yyyy-mm-dd hh:mm:ss", back.Range["B5"].NumberFormat);
            Assert.Equal("0.00", back.Range[6, 2].NumberFormat);
            Assert.Equal(new DateTime(2026, 5, 4, 8, 0, 0), back.Range["B7"].Value);
            // B1 stores shared string index 1, and the table's index 0 holds another string, so
            // Title shows the index is resolved through the shared string table.
            Assert.Equal("Title", back.Range["B1"].Value);
        }

        [Fact]
        public void Template_CachedFormulaValuesAreErased()
        {
            string folder = Files.NewFolder();
            string path = Path.Combine(folder, "formula.xlsx");
            ExcelFacade.Workbook wb = new Application().Workbooks.Add(Files.Make(Path.Combine(folder, "formula.xltm")));
            wb.SaveAs(path, ExcelFacade.XlFileFormat.xlOpenXMLWorkbookMacroEnabled, null, null, null, null, ExcelFacade.XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);

            // After SaveAs, C1 keeps its formula text but loses its cached value 2.
            Cell formula = Files.ReadCell(path, "Sheet1", "C1");
            Assert.Equal("1+1", formula.CellFormula.Text);
            Assert.Null(formula.CellValue);
        }

        [Fact]
        public void Range_EmptyBooleanAndLastColumnCellsAreRead()
        {
            ExcelFacade.Worksheet ws = new Application().Workbooks.Add(Files.Make(Path.Combine(Files.NewFolder(), "cells.xltx"))).Worksheets["Sheet1"];
            // E9 lies in a row that doesn't exist and A1 in row 1 without a cell; both read as
            // null.
            Assert.Null(ws.Range["E9"].Value);
            Assert.Null(ws.Range["A1"].Value);
            // E1 is stored as boolean 1 and reads back as true.
            Assert.Equal(true, ws.Range["E1"].Value);
            // XFD is column 16384, the last one. An integer written there reads back as the double
            // 4.0.
            ws.Range["XFD2"].Value = 4;
            Assert.Equal(4.0, ws.Range[2, 16384].Value);
        }

        [Fact]
        public void Range_ReachedFromAFormattedRange_AddsNoCellOutsideTheSheet()
        {
            string folder = Files.NewFolder();
            string path = Path.Combine(folder, "indexed.xlsx");
            ExcelFacade.Workbook wb = new Application().Workbooks.Add(Files.Make(Path.Combine(folder, "indexed.xltx")));
            ExcelFacade.Range formatted = wb.Worksheets["Sheet1"].Range["B5"];
            formatted.NumberFormat = "0.00";
            // Indexing a Range addresses the sheet, not offsets from B5: (6, 3) is C6, Total is
            // B3, and D7 is D7.
            formatted[6, 3].Value = 1.5;
            formatted["Total"].Value = 2;
            formatted["D7"].Value = 3;
            wb.SaveAs(path, ExcelFacade.XlFileFormat.xlOpenXMLWorkbook, null, null, null, null, ExcelFacade.XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);

            using (SpreadsheetDocument saved = SpreadsheetDocument.Open(path, false))
            {
                // The saved rows are exactly 1, 3, 5, 6, 7, ascending: the template's row 1 plus
                // one row per touched cell and none elsewhere.
                Assert.Equal(new uint[] { 1, 3, 5, 6, 7 }, Files.FindSheet(saved, "Sheet1").Descendants<Row>().Select(r => r.RowIndex.Value));
            }
            // D7 was reached through the formatted B5 range and carries its 0.00 format.
            Assert.Equal("0.00", Files.Reopen(path).Worksheets[1].Range["D7"].NumberFormat);
        }

        [Fact]
        public void NumberFormat_ExistingFormatIsReusedAndStyledCellKeepsItsOtherSettings()
        {
            string folder = Files.NewFolder();
            ExcelTools tools = new ExcelTools();
            SpreadsheetDocument doc = tools.createSpreadsheet(Files.Make(Path.Combine(folder, "formats.xlsx"), DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook), false);
            CustomStylesheet styles = tools.createDefaultStyleSheet(doc);
            uint numFmtId;
            // A null format maps to cellXfs 0. #,##0.00 is built-in number format 4, which the
            // template's cellXfs 1 already uses, so that entry is reused.
            Assert.Equal(0u, styles.getStyleIndex(null, out numFmtId));
            Assert.Equal(1u, styles.getStyleIndex("#,##0.00", out numFmtId));
            Assert.Equal(4u, numFmtId);
            // A code with no built-in id gets the first custom id, 164, and a new cellXfs entry 2.
            // Asking again returns the same pair, and the next new code takes 165 and entry 3.
            uint first = styles.getStyleIndex("0.0 \"dB\"", out numFmtId);
            Assert.Equal((2u, 164u), (first, numFmtId));
            Assert.Equal((2u, 164u), (styles.getStyleIndex("0.0 \"dB\"", out numFmtId), numFmtId));
            Assert.Equal(3u, styles.getStyleIndex("0.000", out numFmtId));
            Assert.Equal(165u, numFmtId);
            // A built-in id resolves to its standard code, and getStyleSheet returns the
            // CustomStylesheet that createDefaultStyleSheet made for this document.
            Assert.Equal("m/d/yy h:mm", styles.getStyleFormatCode(22));
            Assert.Same(styles, tools.getStyleSheet(doc));
            tools.closeSpreadsheet(doc);

            string path = Path.Combine(folder, "formats-saved.xlsx");
            ExcelFacade.Workbook wb = new Application().Workbooks.Add(Files.Make(Path.Combine(folder, "formats.xltx")));
            ExcelFacade.Worksheet ws = wb.Worksheets["Sheet1"];
            // B1 gets @ and then 0.000. 0.000 still ends up as custom id 164, so @ took no custom
            // id, and B1 keeps its text Title.
            ws.Range["B1"].NumberFormat = "@";
            ws.Range["B1"].NumberFormat = "0.000";
            // #,##0.00 puts D1 on cellXfs 1, whose cell style format is 1. Replacing the number
            // format keeps that FormatId 1 and changes only the number format id, as checked
            // below.
            ws.Range["D1"].NumberFormat = "#,##0.00";
            ws.Range["D1"].NumberFormat = "0.000";
            Assert.Equal("0.000", ws.Range["D1"].NumberFormat);
            Assert.Equal("Title", ws.Range["B1"].Value);
            wb.SaveAs(path, ExcelFacade.XlFileFormat.xlOpenXMLWorkbook, null, null, null, null, ExcelFacade.XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);

            using (SpreadsheetDocument saved = SpreadsheetDocument.Open(path, false))
            {
                CellFormat[] formats = saved.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Elements<CellFormat>().ToArray();
                CellFormat b1 = formats[(int)Files.ReadCell(path, "Sheet1", "B1").StyleIndex.Value];
                CellFormat d1 = formats[(int)Files.ReadCell(path, "Sheet1", "D1").StyleIndex.Value];
                Assert.Equal((0u, 164u), (b1.FormatId.Value, b1.NumberFormatId.Value));
                Assert.Equal((1u, 164u), (d1.FormatId.Value, d1.NumberFormatId.Value));
            }
        }

        [Fact]
        public void ExcelTools_ContentRowAndNewStylesReadBack()
        {
            string path = Path.Combine(Files.NewFolder(), "tools.xlsx");
            ExcelTools tools = new ExcelTools();
            SpreadsheetDocument doc = tools.createSpreadsheet(path, true);
            CustomStylesheet styles = tools.createDefaultStyleSheet(doc);
            // Indexes follow the defaults: font 1 after the default font 0, fill 2 after the two
            // default fills, and cell format 1 after the default format.
            uint font = tools.createFont(styles, "Arial", 12, true, System.Drawing.Color.FromArgb(255, 18, 52, 86));
            uint fill = tools.createFill(styles, System.Drawing.Color.FromArgb(255, 1, 2, 3));
            uint format = tools.createCellFormat(styles, font, fill, 10);
            Assert.Equal((1u, 2u, 1u), (font, fill, format));
            // The components 18, 52, 86 are hex 12, 34, 56, so the stored RGB is 123456, with no
            // alpha.
            Assert.Equal("123456", styles.Fonts.Elements<Font>().Last().Color.Rgb.Value);

            DataTable table = new DataTable();
            table.Columns.Add("When");
            table.Columns.Add("Count");
            table.Columns.Add("Level");
            table.Columns.Add("Name");
            table.Columns.Add("Ratio");
            // All values are strings. The reads below show the date text becomes a date number,
            // the numeric texts become numbers, and Site A becomes an inline string.
            DataRow data = table.Rows.Add("2026-05-04 08:00:00", "7", "55.5", "Site A", "1.5");
            DocumentFormat.OpenXml.Spreadsheet.Worksheet sheet = tools.getSheet(doc, "Data", out uint sheetId, true);
            sheet.GetFirstChild<SheetData>().Append(tools.createContentRow(data, 3));
            // GetCell with true finds or creates A3 so the new format can be set on it.
            tools.GetCell(sheet, "A", 3, true, null).StyleIndex = format;
            tools.closeSpreadsheet(doc);

            var facade = new OpenXMLExcelFacade.ExcelFacade();
            facade.createSpreadsheet(path, false);
            facade.setSheet("Data");
            Assert.Equal(new DateTime(2026, 5, 4, 8, 0, 0).ToOADate(), facade.GetFloat(3, 1));
            Assert.Equal(7, facade.GetInteger(3, 2));
            Assert.Equal(55.5, facade.GetFloat(3, 3));
            Assert.Equal(1.5, facade.GetFloat(3, 5));
            facade.closeSpreadsheet();
            Assert.Equal("Site A", Files.ReadCell(path, "Data", "D3").InlineString.Text.Text);
            using (SpreadsheetDocument saved = SpreadsheetDocument.Open(path, false))
            {
                CellFormat cf = saved.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Elements<CellFormat>().ElementAt((int)format);
                Assert.Equal((font, fill, 10u), (cf.FontId.Value, cf.FillId.Value, cf.NumberFormatId.Value));
            }
        }
    }
}
