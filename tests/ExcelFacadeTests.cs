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
        [Fact]
        public void Cells_WrittenToANewWorkbook_ReadBackAfterReopening()
        {
            string path = Path.Combine(Files.NewFolder(), "cells.xlsx");
            var facade = new OpenXMLExcelFacade.ExcelFacade();
            Assert.True(facade.createSpreadsheet(path, true));
            Assert.Equal(1, facade.setSheet("Data"));
            facade.PutInteger(2, 1, 42);
            facade.PutFloat(2, 3, 55.25);
            facade.PutDate(3, 2, "2026-05-04T08:00:00");
            facade.PutString(1, 28, "Level");
            Assert.Equal(2, facade.setSheet("Second"));
            facade.PutString(1, 1, "other sheet");
            facade.closeSpreadsheet();

            facade = new OpenXMLExcelFacade.ExcelFacade();
            facade.createSpreadsheet(path, false);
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
        public void Styles_NewWorkbookGetsTheDefaultStylesheetWithItsNormalStyle()
        {
            string path = Path.Combine(Files.NewFolder(), "styles.xlsx");
            var facade = new OpenXMLExcelFacade.ExcelFacade();
            facade.createSpreadsheet(path, true);
            facade.setSheet("Data");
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
            Assert.Equal(1, facade.getStyleIndex("Currency"));
            facade.PutInteger(2, 1, 5);
            Assert.Equal(1, facade.selectStyle("Currency"));
            facade.PutFloat(2, 2, 9.5);
            facade.PutString(2, 3, "x");
            facade.selectStyleByIndex(0);
            facade.PutInteger(2, 4, 1);
            facade.closeSpreadsheet();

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
            Assert.True(facade.copySpreadsheet(template, path));
            facade.createSpreadsheet(path, false);
            Assert.Equal(2, facade.getSheetIndex("Other"));
            Assert.True(facade.changeSheetName(2, "Renamed"));
            Assert.Equal(2, facade.getSheetIndex("Renamed"));

            string sheetName, col;
            int row;
            Assert.True(facade.lookupCellRef("Remote", out sheetName, out col, out row));
            Assert.Equal(("Other", "C", 5), (sheetName, col, row));

            facade.setSheet("Sheet1");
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
    }
}
