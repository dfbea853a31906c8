using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Tests
{
    /// <summary>
    /// Makes the workbooks and templates that the tests start from, with the Open XML SDK alone.
    /// </summary>
    static class Files
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "enterprise-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Sheet1 holds B1, a shared string "Title", C1, the formula 1+1 with the cached value 2,
        /// and E1, the boolean true; a second sheet "Other"; the defined names Total (Sheet1!$B$3)
        /// and Remote (Other!$C$5); the named cell styles "Normal" and "Currency" (cellXfs 1, format 4).
        /// </summary>
        public static string Make(string path, SpreadsheetDocumentType type = SpreadsheetDocumentType.Template)
        {
            using (SpreadsheetDocument doc = SpreadsheetDocument.Create(path, type))
            {
                WorkbookPart wbp = doc.AddWorkbookPart();
                wbp.AddNewPart<SharedStringTablePart>().SharedStringTable = new SharedStringTable(
                    new SharedStringItem(new Text("Unused")), new SharedStringItem(new Text("Title")));
                wbp.AddNewPart<WorkbookStylesPart>().Stylesheet = new Stylesheet(
                    new Fonts(new Font()) { Count = 1 },
                    new Fills(new Fill(new PatternFill { PatternType = PatternValues.None }),
                              new Fill(new PatternFill { PatternType = PatternValues.Gray125 })) { Count = 2 },
                    new Borders(new Border()) { Count = 1 },
                    new CellStyleFormats(new CellFormat { NumberFormatId = 0 }, new CellFormat { NumberFormatId = 4 }) { Count = 2 },
                    new CellFormats(new CellFormat { NumberFormatId = 0, FormatId = 0 },
                                    new CellFormat { NumberFormatId = 4, FormatId = 1 }) { Count = 2 },
                    new CellStyles(new CellStyle { Name = "Normal", FormatId = 0, BuiltinId = 0 },
                                   new CellStyle { Name = "Currency", FormatId = 1, BuiltinId = 4 }) { Count = 2 });
                Sheets sheets = new Sheets();
                wbp.Workbook = new Workbook(sheets, new DefinedNames(
                    new DefinedName("Sheet1!$B$3") { Name = "Total" },
                    new DefinedName("Other!$C$5") { Name = "Remote" }));
                AddSheet(wbp, sheets, "Sheet1", new Row(
                    new Cell { CellReference = "B1", DataType = CellValues.SharedString, CellValue = new CellValue("1") },
                    new Cell { CellReference = "C1", CellFormula = new CellFormula("1+1"), CellValue = new CellValue("2") },
                    new Cell { CellReference = "E1", DataType = CellValues.Boolean, CellValue = new CellValue("1") }) { RowIndex = 1 });
                AddSheet(wbp, sheets, "Other");
            }
            return path;
        }

        static void AddSheet(WorkbookPart wbp, Sheets sheets, string name, params Row[] rows)
        {
            WorksheetPart wp = wbp.AddNewPart<WorksheetPart>();
            wp.Worksheet = new Worksheet(new SheetData(rows));
            sheets.Append(new Sheet { Id = wbp.GetIdOfPart(wp), SheetId = (uint)sheets.ChildElements.Count + 1, Name = name });
        }

        /// <summary>
        /// The object model opens templates only, so a saved workbook is read back from a copy
        /// named as a template.
        /// </summary>
        public static ExcelFacade.Workbook Reopen(string path)
        {
            string copy = Path.ChangeExtension(path, ".readback.xltx");
            File.Copy(path, copy, true);
            return new ExcelFacade.Application().Workbooks.Add(copy);
        }

        /// <summary>
        /// The cell as stored in the file, for what the library cannot read back.
        /// </summary>
        public static Cell ReadCell(string path, string sheetName, string reference)
        {
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(path, false))
            {
                return (Cell)FindSheet(doc, sheetName).Descendants<Cell>().First(c => c.CellReference == reference).CloneNode(true);
            }
        }

        public static Worksheet FindSheet(SpreadsheetDocument doc, string sheetName)
        {
            Sheet sheet = doc.WorkbookPart.Workbook.Descendants<Sheet>().First(s => s.Name == sheetName);
            return ((WorksheetPart)doc.WorkbookPart.GetPartById(sheet.Id)).Worksheet;
        }
    }
}
