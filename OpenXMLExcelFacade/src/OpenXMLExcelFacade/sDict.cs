/*
 * String-to-string dictionary kept sorted by key; holds defined names read from the document.
 */
namespace OpenXMLExcelFacade
{
    using System.Collections.Generic;

    public class sDict : SortedDictionary<string, string>
    {
    }

}
