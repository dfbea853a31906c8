/*
 * Exposes a workbook's defined names as a list of name holders, built in key order from a sorted
 * name dictionary; items are fetched by one-based index.
 */
namespace ExcelFacade
{
    using System.Collections.Generic;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;
    using DocumentFormat.OpenXml;
    using OpenXMLExcelFacade;

    public class NameHolder
    {
        public NameHolder(string key)
        {
            Name = key;
        }

        public string Name { get; set; }
    }

    public class Names : List<NameHolder>
    {
        public sDict m_Dict;

        internal void setup(OpenXMLExcelFacade.sDict dict)
        {
            m_Dict = dict;
            foreach (KeyValuePair<string, string> kvp in m_Dict)
            {
                Add(new NameHolder(kvp.Key));
            }
        }

        public NameHolder Item(int index)
        {
            // One-based: Item(1) returns the first entry, so Item(0) throws an out-of-range
            // exception.
            return this[index - 1];
        }
    }
}
