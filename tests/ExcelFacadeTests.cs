/*
 * Drives OpenXMLExcelFacade.ExcelFacade through the call sequence a macro client uses.
 * createSpreadsheet makes or opens a file, setSheet or setSheetByIndex picks the current sheet,
 * Put and Get calls address cells by row and column, and closeSpreadsheet saves. Results are
 * checked by reopening with a new facade or by reading the package directly with the Open XML SDK
 * through Files. Workbooks from Files.Make supply existing sheets, defined names and named styles.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The COM facade as a macro caller drives it.
    /// </summary>
    public class ExcelFacadeTests
    {
        /// <summary>
        /// Writes typed cells on two sheets, saves, then reopens with a fresh facade so the values
        /// come from the file and not from memory.
        /// </summary>
        [Fact]
        public void Cells_WrittenToANewWorkbook_ReadBackAfterReopening()
        {
            string path = Path.Combine(Files.NewFolder(), "cells.xlsx");
            var facade = new OpenXMLExcelFacade.ExcelFacade();
            // true creates a new file; the later call with false opens the saved one.
            Assert.True(facade.createSpreadsheet(path, true));
            // setSheet creates a missing sheet and returns its sheet id: 1 for Data, then 2 for
            // Second.
            Assert.Equal(1, facade.setSheet("Data"));
            facade.PutInteger(2, 1, 42);
            facade.PutFloat(2, 3, 55.25);
            // A date goes in as ISO 8601 text and comes back as the same text.
            facade.PutDate(3, 2, "2026-05-04T08:00:00");
            // Column 28 is AB, which checks two-letter column references.
            facade.PutString(1, 28, "Level");
            Assert.Equal(2, facade.setSheet("Second"));
            facade.PutString(1, 1, "other sheet");
            facade.closeSpreadsheet();

            facade = new OpenXMLExcelFacade.ExcelFacade();
            facade.createSpreadsheet(path, false);
            // setSheetByIndex is 1-based, so index 1 is Data, the sheet created first.
            facade.setSheetByIndex(1);
            Assert.Equal(42, facade.GetInteger(2, 1));
            Assert.Equal(55.25, facade.GetFloat(2, 3));
            Assert.Equal("2026-05-04T08:00:00", facade.GetDate(3, 2));
            Assert.Equal("Level", facade.GetString(1, 28));
            facade.setSheet("Second");
            Assert.Equal("other sheet", facade.GetString(1, 1));
            facade.closeSpreadsheet();
        }

        [Fact]
        public void Cells_EmptyCellsGiveNoValueAndColumnsStayInOrder()
        {
            string path = Path.Combine(Files.NewFolder(), "empty.xlsx");
            var facade = new OpenXMLExcelFacade.ExcelFacade();
            facade.createSpreadsheet(path, true);
            facade.setSheet("Data");
            // Arguments are row, then column: (2, 28) lands in AB2 and (2, 2) in B2. AB2 is
            // written first, yet the saved order is B2, AB2, so cells are kept in column order
            // rather than call order or text order.
            facade.PutString(2, 28, "AB");
            facade.PutInteger(2, 2, 5);
            // Cells never written read as 0 for numbers and null for text and dates, both in a row
            // that exists (row 2) and in rows that don't.
            Assert.Equal(0, facade.GetInteger(2, 1));
            Assert.Equal(0, facade.GetFloat(5, 1));
            Assert.Null(facade.GetString(2, 3));
            Assert.Null(facade.GetDate(1, 1));
            facade.closeSpreadsheet();

            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(path, false))
            {
                Assert.Equal(new[] { "B2", "AB2" }, Files.FindSheet(doc, "Data").Descendants<Cell>().Select(c => c.CellReference.Value));
            }
        }

        [Fact]
        public void Cells_NumbersAreWrittenAndReadInvariantUnderACommaCulture()
        {
            // The current culture is saved here and restored in finally, so the comma culture
            // can't leak into later tests on this thread.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            string path = Path.Combine(Files.NewFolder(), "culture.xlsx");
            try
            {
                var facade = new OpenXMLExcelFacade.ExcelFacade();
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                facade.createSpreadsheet(path, true);
                facade.setSheet("Data");
                // Under de-DE, 55.25 would format as 55,25. The stored text must still be 55.25,
                // and reading it back under the same culture must give 55.25.
                facade.PutFloat(1, 1, 55.25);
                facade.closeSpreadsheet();
                Assert.Equal("55.25", Files.ReadCell(path, "Data", "A1").CellValue.Text);

                facade = new OpenXMLExcelFacade.ExcelFacade();
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                facade.createSpreadsheet(path, false);
                facade.setSheet("Data");
                Assert.Equal(55.25, facade.GetFloat(1, 1));
                facade.closeSpreadsheet();
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Spreadsheet_AnExistingFileThatCannotBeOpenedIsNotOverwritten()
        {
            string path = Path.Combine(Files.NewFolder(), "notes.xlsx");
            File.WriteAllText(path, "not a workbook");
            // Opening (false) a file that is not a workbook throws, and the file keeps its text,
            // so a failed open leaves the existing content as it was.
            Assert.ThrowsAny<System.Exception>(() => new OpenXMLExcelFacade.ExcelFacade().createSpreadsheet(path, false));
            Assert.Equal("not a workbook", File.ReadAllText(path));
        }

        [Fact]
        public void Sheets_ANewSheetTakesAnIdAfterTheHighest()
        {
            string path = Files.Make(Path.Combine(Files.NewFolder(), "gap.xlsx"), DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(path, true))
            {
                // Make numbers the sheets 1 and 2; raising the first to 3 leaves ids 3 and 2. The
                // new sheet then gets 4, one above the highest, whereas count + 1 would give 3 and
                // collide.
                doc.WorkbookPart.Workbook.Descendants<Sheet>().First().SheetId = 3;
            }
            var facade = new OpenXMLExcelFacade.ExcelFacade();
            facade.createSpreadsheet(path, false);
            Assert.Equal(4, facade.setSheet("New"));
            facade.closeSpreadsheet();
        }

        [Fact]
        public void Styles_NewWorkbookGetsTheDefaultStylesheetWithItsNormalStyle()
        {
            string path = Path.Combine(Files.NewFolder(), "styles.xlsx");
            var facade = new OpenXMLExcelFacade.ExcelFacade();
            facade.createSpreadsheet(path, true);
            facade.setSheet("Data");
            // In the default stylesheet of a new workbook, Normal is index 0. The file check below
            // confirms two fills, the Normal cell style, and a first cell format pointing at style
            // format 0.
            Assert.Equal(0, facade.getStyleIndex("Normal"));
            Assert.Equal(0, facade.selectStyle("Normal"));
            facade.PutInteger(1, 1, 1);
            facade.closeSpreadsheet();

            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(path, false))
            {
                Stylesheet styles = doc.WorkbookPart.WorkbookStylesPart.Stylesheet;
                Assert.Equal(2, styles.Fills.ChildElements.Count);
                Assert.Equal("Normal", styles.CellStyles.GetFirstChild<CellStyle>().Name.Value);
                Assert.Equal(0u, styles.CellFormats.GetFirstChild<CellFormat>().FormatId.Value);
            }
        }

        [Fact]
        public void Styles_SelectedStyleIsCarriedByLaterPutsUntilReplaced()
        {
            string path = Files.Make(Path.Combine(Files.NewFolder(), "named.xlsx"), DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
            var facade = new OpenXMLExcelFacade.ExcelFacade();
            facade.createSpreadsheet(path, false);
            facade.setSheet("Sheet1");
            // getStyleIndex only looks up Currency (cellXfs 1 in the template) and does not select
            // it, so A2 below is saved with no StyleIndex.
            Assert.Equal(1, facade.getStyleIndex("Currency"));
            facade.PutInteger(2, 1, 5);
            Assert.Equal(1, facade.selectStyle("Currency"));
            facade.PutFloat(2, 2, 9.5);
            facade.PutString(2, 3, "x");
            // selectStyleByIndex(0) gives D2 an explicit 0, unlike A2, which was written before
            // any style was selected.
            facade.selectStyleByIndex(0);
            facade.PutInteger(2, 4, 1);
            facade.closeSpreadsheet();

            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(path, false))
            {
                // The template's second cellStyleXfs entry has no FormatId, and saving must not
                // add one.
                Assert.Null(doc.WorkbookPart.WorkbookStylesPart.Stylesheet.CellStyleFormats.Elements<CellFormat>().ElementAt(1).FormatId);
            }
            Assert.Null(Files.ReadCell(path, "Sheet1", "A2").StyleIndex);
            Assert.Equal(1u, Files.ReadCell(path, "Sheet1", "B2").StyleIndex.Value);
            Assert.Equal(1u, Files.ReadCell(path, "Sheet1", "C2").StyleIndex.Value);
            Assert.Equal(0u, Files.ReadCell(path, "Sheet1", "D2").StyleIndex.Value);
        }

        [Fact]
        public void Admin_CopyRenameIndexWidthAndDefinedNameOnAnotherSheet()
        {
            string folder = Files.NewFolder();
            string template = Files.Make(Path.Combine(folder, "admin.xlsx"), DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
            string path = Path.Combine(folder, "copy.xlsx");
            var facade = new OpenXMLExcelFacade.ExcelFacade();
            // Copies the template file to the new path; the last assert shows the template is
            // still in place.
            Assert.True(facade.copySpreadsheet(template, path));
            facade.createSpreadsheet(path, false);
            // Sheet indexes are 1-based positions, so Other is 2.
            Assert.Equal(2, facade.getSheetIndex("Other"));
            Assert.True(facade.changeSheetName(2, "Renamed"));
            Assert.Equal(2, facade.getSheetIndex("Renamed"));

            string sheetName, col;
            int row;
            // lookupCellRef splits the defined name Remote into sheet, column letters and row. The
            // name's text still reads Other after the rename, and that is what comes back.
            Assert.True(facade.lookupCellRef("Remote", out sheetName, out col, out row));
            Assert.Equal(("Other", "C", 5), (sheetName, col, row));

            facade.setSheet("Sheet1");
            // Column 3 is set before column 1, yet the saved Column elements come out sorted by
            // Min: 1, then 3.
            facade.setColumnWidth(3, 18.5);
            facade.setColumnWidth(1, 7);
            facade.closeSpreadsheet();

            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(path, false))
            {
                Assert.Equal("Renamed", doc.WorkbookPart.Workbook.Descendants<Sheet>().ElementAt(1).Name.Value);
                Column[] columns = Files.FindSheet(doc, "Sheet1").Descendants<Column>().ToArray();
                Assert.Equal(new uint[] { 1, 3 }, columns.Select(c => c.Min.Value));
                Assert.Equal(new double[] { 7, 18.5 }, columns.Select(c => c.Width.Value));
            }
            Assert.True(File.Exists(template));
        }

        [Fact]
        public void Admin_AWidthInsideAColumnRangeSplitsTheRange()
        {
            string path = Files.Make(Path.Combine(Files.NewFolder(), "cols.xlsx"), DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(path, true))
            {
                DocumentFormat.OpenXml.Spreadsheet.Worksheet sheet = Files.FindSheet(doc, "Sheet1");
                // Adds one Column spanning 1 to 5 at width 9, placed ahead of SheetData, where the
                // schema expects cols.
                sheet.InsertBefore(new Columns(new Column { Min = 1, Max = 5, Width = 9, CustomWidth = true }), sheet.GetFirstChild<SheetData>());
            }
            var facade = new OpenXMLExcelFacade.ExcelFacade();
            facade.createSpreadsheet(path, false);
            facade.setSheet("Sheet1");
            // Setting column 3 inside that span splits it: 1–2 and 4–5 keep width 9 around a new
            // 3–3 at width 20.
            facade.setColumnWidth(3, 20);
            facade.closeSpreadsheet();

            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(path, false))
            {
                Assert.Equal(new[] { (1u, 2u, 9.0), (3u, 3u, 20.0), (4u, 5u, 9.0) },
                    Files.FindSheet(doc, "Sheet1").Descendants<Column>().Select(c => (c.Min.Value, c.Max.Value, c.Width.Value)));
            }
        }
    }
}
