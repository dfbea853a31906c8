/*
 * List of the workbook's defined names, with lookup by 1-based position or by exact name.
 */
using System.Collections.Generic;
using SpreadsheetLight;
namespace OpenXMLExcelFacade
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class Names : List<SLDefinedName>
    {
        /// <summary>
        /// Appends without clearing, so calling it twice duplicates entries.
        /// </summary>
        internal void setup(List<SLDefinedName> dict)
        {
            foreach (SLDefinedName def in dict)
            {
                Add(def);
            }
        }
        public SLDefinedName Item(int index)
        {
            // Index 1 is the first entry; 0 or a number past the count throws.
            return this[index-1];
        }
        public SLDefinedName Item(string name)
        {
            // Case-sensitive comparison that returns the first match, or null when none matches.
            foreach (SLDefinedName def in this)
            {
                if (def.Name == name)
                {
                    return def;
                }
            }
            return null;
        }
    }
}
