using System.IO;

namespace Valdevel.Tools
{
    public static class Extension
    {
        /// <summary>
        /// Creates the folder, with its parents, when it is missing.
        /// </summary>
        public static void CreateDirectory(string folder)
        {
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// The string with text appended unless it already ends with it; null stays null.
        /// </summary>
        public static string AddString(this string s, string text)
        {
            if (s == null || s.EndsWith(text))
            {
                return s;
            }
            return s + text;
        }
    }
}
