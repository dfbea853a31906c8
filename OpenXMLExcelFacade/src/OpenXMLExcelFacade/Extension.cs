/*
 * Static helpers used by the workbook classes: opening or creating a package with the Open XML
 * SDK, copying a template to a temp workbook, clearing cached formula results, parsing doubles,
 * and converting between column letters and 1-based column numbers. createFromTemplate chains
 * copySpreadsheet and createSpreadsheet and returns an open package that the caller must pass to
 * closeSpreadsheet, as Workbook's constructor does before SpreadsheetLight reopens the file. The
 * two column converters are inverses for numbers from 1 up, and Range uses them to parse and build
 * A1 references.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace OpenXMLExcelFacade
{
    static class Extension
    {
        /// <summary>
        /// Saves the workbook part's XML, then closes the package; a null document is ignored.
        /// </summary>
        public static void closeSpreadsheet(SpreadsheetDocument spreadsheetDocument)
        {
            if (spreadsheetDocument != null)
            {
                spreadsheetDocument.WorkbookPart.Workbook.Save();
                spreadsheetDocument.Close();
            }
        }
        /// <summary>
        /// Returns a package opened for editing whose WorkbookPart is never null; the caller owns
        /// it and must close it.
        /// </summary>
        public static SpreadsheetDocument createSpreadsheet(string Name, bool bCreate)
        {
            SpreadsheetDocument spreadsheetDocument = null;
            // A missing file is created below instead; an existing file that cannot be opened
            // throws and is not overwritten.
            try
            {
                spreadsheetDocument = SpreadsheetDocument.Open(Name, true);
            }
            catch (Exception e) when (!File.Exists(Name))
            {
                ;
            }
            if (spreadsheetDocument == null)
            {
                // Create a spreadsheet document by supplying the file name.
                spreadsheetDocument = SpreadsheetDocument.Create(Name, SpreadsheetDocumentType.Workbook);
            }

            // A freshly created package has no workbook part yet, so one holding an empty Workbook
            // element is added.
            if (spreadsheetDocument.WorkbookPart == null)
            {
                // Add a WorkbookPart to the document.
                WorkbookPart workbookpart = spreadsheetDocument.AddWorkbookPart();
                workbookpart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();
            }

            return spreadsheetDocument;
        }
        /// <summary>
        /// Walks every sheet listed in the workbook and drops the cached value of each cell that
        /// has a formula, keeping the formula itself; cells without a formula are untouched. Each
        /// sheet's part is looked up by its relationship id and read as a WorksheetPart with a
        /// SheetData child.
        /// </summary>
        public static void eraseAllValuesForFormulaCells(SpreadsheetDocument spreadsheetDocument)
        {
            WorkbookPart wbPart = spreadsheetDocument.WorkbookPart;

            foreach (Sheet theSheet in wbPart.Workbook.Descendants<Sheet>())
            {
                foreach (Row R in ((WorksheetPart)(wbPart.GetPartById(theSheet.Id)))
                    .Worksheet.GetFirstChild<SheetData>().Elements<Row>())
                {
                    foreach (Cell C in R.Elements<Cell>())
                    {
                        if (C.CellFormula != null)
                        {
                            C.CellValue = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Byte-for-byte file copy; the destination is created or truncated. Open or copy failures
        /// throw, so a return always yields true.
        /// </summary>
        public static bool copySpreadsheet(string fromName, string toName )
        {
            using (FileStream sourceStream = new FileStream(fromName,
                FileMode.Open, FileAccess.Read))
            using (FileStream destinationStream = new FileStream(toName,
                FileMode.Create, FileAccess.Write))
            {
                sourceStream.CopyTo(destinationStream);
            }
            return true;
        }
        /// <summary>
        /// Only the exact extensions .xltx and .xltm are accepted; anything else returns null and
        /// leaves newName empty. The template is copied to a temp path with the matching workbook
        /// extension and reopened there, so the template file itself is not modified.
        /// </summary>
        public static SpreadsheetDocument createFromTemplate(string fromName, out string newName)
        {
            string ext = Path.GetExtension(fromName);
            SpreadsheetDocumentType newType = SpreadsheetDocumentType.Workbook;
            newName = "";
            if (ext == ".xltx")
            {
                newType = SpreadsheetDocumentType.Workbook;
            }
            else
            {
                if (ext == ".xltm")
                {
                    newType = SpreadsheetDocumentType.MacroEnabledWorkbook;
                }
                else
                {
                    return null;
                }
            }

            // For example, .xltm becomes .xlsm; only one of the two replacements can match.
            ext = ext.Replace("xltx", "xlsx");
            ext = ext.Replace("xltm", "xlsm");
            // The temp file name gives a unique stem. The zero-byte temp file is deleted, its
            // extension is then swapped, and any file at the resulting path is deleted before the
            // copy.
            newName = Path.GetTempFileName();
            File.Delete(newName);
            newName = Path.ChangeExtension(newName, ext);
            File.Delete(newName);
            copySpreadsheet(fromName, newName);
            SpreadsheetDocument spreadsheetDocument = createSpreadsheet(newName, false);
            // Switches the package content type from template to workbook or macro-enabled
            // workbook, so it saves as a regular file of that kind.
            spreadsheetDocument.ChangeDocumentType(newType);
            return spreadsheetDocument;
        }
        /// <summary>
        /// Parses s as a floating-point number with the given provider, or the current culture when
        /// provider is null. Any parse failure, including null or empty s, returns false with d
        /// left at 0.0.
        /// </summary>
        public static bool TryToDouble(this string s, out double d, IFormatProvider provider)
        {
            d = 0.0;
            try
            {
                if (provider != null)
                {
                    d = double.Parse(s, NumberStyles.Float, provider);
                }
                else
                {
                    d = double.Parse(s, NumberStyles.Float);
                }
                return true;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Given a cell reference (ie, "A4" or "BC234"), return the column's index.
        /// </summary>
        /// <param name="columnName">The cell reference to parse.</param>
        /// <returns>The index. For example, given "A1", returns "1".</returns>
        public static int computeColumnIndex(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException("columnName");
            }

            // Convert to single letter case to make life a little easier.
            char[] chars = columnName.ToUpperInvariant().ToCharArray();
            // Letters accumulate in base 26 with A as 1, and the loop stops at the first
            // non-letter, so the row digits are ignored: "BC234" gives 2*26+3 = 55. A string that
            // starts with a digit returns 0.
            int convertedValue = 0;

            // Iterate through all alpha characters (A-Z).
            for (int i = 0; i < chars.Length; i++)
            {
                // A == ASCII 65
                char c = chars[i];
                if (!char.IsLetter(c))
                    break;

                convertedValue *= 26;
                convertedValue += c - 'A' + 1;
            }

            return convertedValue;
        }
        /// <summary>
        /// Converts a 1-based column number back to letters in bijective base 26; zero returns an
        /// empty string.
        /// </summary>
        public static string computeColumnName(uint columnNumber)
        {
            uint dividend = columnNumber;
            string columnName = String.Empty;
            uint modulo;

            while (dividend > 0)
            {
                // Example for 28: modulo 1 gives 'B' and dividend becomes 1, then modulo 0 gives
                // 'A' and dividend becomes 0, so the result is "AB".
                modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }

            return columnName;
        }
        /// <summary>
        /// en-US number format built with user overrides turned off, so its separators do not
        /// follow the local machine's settings.
        /// </summary>
        public static System.Globalization.NumberFormatInfo formatProviderUS = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
    }
}
