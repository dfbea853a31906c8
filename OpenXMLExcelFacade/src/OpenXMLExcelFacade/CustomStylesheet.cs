namespace OpenXMLExcelFacade
{
    using System.Collections.Generic;
    using System.Linq;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;

    /// <summary>
    /// The stylesheet of one workbook: a copy of the part's current stylesheet, or the smallest
    /// valid one, that becomes the part's root element, so that every format added here is saved
    /// with the document and seen by ExcelTools.getCellFormat.
    /// </summary>
    public class CustomStylesheet : Stylesheet
    {
        /// <summary>
        /// The number formats the file format defines without a numFmt element; custom ones take
        /// ids from 164.
        /// </summary>
        static readonly Dictionary<uint, string> m_BuiltInFormats = new Dictionary<uint, string>
        {
            { 0, "General" }, { 1, "0" }, { 2, "0.00" }, { 3, "#,##0" }, { 4, "#,##0.00" },
            { 9, "0%" }, { 10, "0.00%" }, { 11, "0.00E+00" }, { 12, "# ?/?" }, { 13, "# ??/??" },
            { 14, "mm-dd-yy" }, { 15, "d-mmm-yy" }, { 16, "d-mmm" }, { 17, "mmm-yy" },
            { 18, "h:mm AM/PM" }, { 19, "h:mm:ss AM/PM" }, { 20, "h:mm" }, { 21, "h:mm:ss" },
            { 22, "m/d/yy h:mm" }, { 37, "#,##0 ;(#,##0)" }, { 38, "#,##0 ;[Red](#,##0)" },
            { 39, "#,##0.00;(#,##0.00)" }, { 40, "#,##0.00;[Red](#,##0.00)" }, { 45, "mm:ss" },
            { 46, "[h]:mm:ss" }, { 47, "mmss.0" }, { 48, "##0.0E+0" }, { 49, "@" }
        };

        public CustomStylesheet(WorkbookStylesPart workbookStylesPart)
            : base((workbookStylesPart.Stylesheet ?? createMinimalStylesheet()).OuterXml)
        {
            workbookStylesPart.Stylesheet = this;
        }

        static Stylesheet createMinimalStylesheet()
        {
            return new Stylesheet(
                new Fonts(new Font(new FontSize { Val = 11 }, new FontName { Val = "Calibri" })) { Count = 1 },
                new Fills(new Fill(new PatternFill { PatternType = PatternValues.None }),
                          new Fill(new PatternFill { PatternType = PatternValues.Gray125 })) { Count = 2 },
                new Borders(new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder())) { Count = 1 },
                new CellStyleFormats(new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 }) { Count = 1 },
                new CellFormats(new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 }) { Count = 1 },
                new CellStyles(new CellStyle { Name = "Normal", FormatId = 0, BuiltinId = 0 }) { Count = 1 });
        }

        /// <summary>
        /// The format code of a custom number format with this id, else of the built-in one; null
        /// when neither exists.
        /// </summary>
        public string getStyleFormatCode(uint numFmtId)
        {
            NumberingFormat numFmt = findNumberingFormat(n => n.NumberFormatId.Value == numFmtId);
            if (numFmt != null)
            {
                return numFmt.FormatCode;
            }
            string formatCode;
            m_BuiltInFormats.TryGetValue(numFmtId, out formatCode);
            return formatCode;
        }

        /// <summary>
        /// The index of a cell format with this number format code; the number format and the cell
        /// format are added when missing. A null or empty code gives 0.
        /// </summary>
        public uint getStyleIndex(string formatCode, out uint numFmtId)
        {
            numFmtId = 0;
            if (string.IsNullOrEmpty(formatCode))
            {
                return 0;
            }
            NumberingFormat numFmt = findNumberingFormat(n => n.FormatCode.Value == formatCode);
            if (numFmt != null)
            {
                numFmtId = numFmt.NumberFormatId;
            }
            else if (m_BuiltInFormats.ContainsValue(formatCode))
            {
                numFmtId = m_BuiltInFormats.First(kv => kv.Value == formatCode).Key;
            }
            else
            {
                if (NumberingFormats == null)
                {
                    NumberingFormats = new NumberingFormats();
                }
                numFmtId = 164;
                foreach (NumberingFormat n in NumberingFormats.Elements<NumberingFormat>())
                {
                    numFmtId = System.Math.Max(numFmtId, n.NumberFormatId.Value + 1);
                }
                NumberingFormats.Append(new NumberingFormat { NumberFormatId = numFmtId, FormatCode = formatCode });
                NumberingFormats.Count = (uint)NumberingFormats.ChildElements.Count;
            }

            uint index = 0;
            foreach (CellFormat cf in CellFormats.Elements<CellFormat>())
            {
                if (cf.NumberFormatId != null && cf.NumberFormatId.Value == numFmtId)
                {
                    return index;
                }
                index++;
            }
            CellFormats.Append(new CellFormat { NumberFormatId = numFmtId, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0, ApplyNumberFormat = true });
            CellFormats.Count = (uint)CellFormats.ChildElements.Count;
            return index;
        }

        NumberingFormat findNumberingFormat(System.Func<NumberingFormat, bool> predicate)
        {
            return NumberingFormats == null ? null : NumberingFormats.Elements<NumberingFormat>().FirstOrDefault(predicate);
        }
    }
}
