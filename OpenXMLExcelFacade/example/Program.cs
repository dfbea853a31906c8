// Does a macro caller's part on the COM facade: writes a workbook, then opens it again and
// prints what the Get calls return. Usage: dotnet run --project OpenXMLExcelFacade/example -- out.xlsx
using System;

var path = args.Length > 0 ? args[0] : "example.xlsx";

var facade = new OpenXMLExcelFacade.ExcelFacade();
facade.createSpreadsheet(path, true);
facade.setSheet("Data");
facade.selectStyle("Normal");
facade.PutString(1, 1, "Level");
facade.PutInteger(2, 1, 42);
facade.PutFloat(3, 1, 55.25);
facade.PutDate(4, 1, "2026-05-04T08:00:00");
facade.setColumnWidth(1, 20);
facade.closeSpreadsheet();

facade = new OpenXMLExcelFacade.ExcelFacade();
facade.createSpreadsheet(path, false);
facade.setSheet("Data");
Console.WriteLine("A1 " + facade.GetString(1, 1));
Console.WriteLine("A2 " + facade.GetInteger(2, 1));
Console.WriteLine("A3 " + facade.GetFloat(3, 1));
Console.WriteLine("A4 " + facade.GetDate(4, 1));
facade.closeSpreadsheet();
