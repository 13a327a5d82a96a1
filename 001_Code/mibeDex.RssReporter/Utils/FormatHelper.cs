/*
 * Escapes text for a JavaScript string literal in either quote style. Backslashes are doubled
 * first so that the backslashes added later aren't doubled again, and null becomes an empty
 * string.
 */
using System;

namespace mibeDex.RssReporter.Utils
    {
    public static class FormatHelper
        {
        #region Methods
        public static String FormatForJavascript(String text)
            {
            if (text == null)
                return "";
            // For example, a'b becomes a\'b, and a line feed becomes the two characters backslash
            // and n.
            return text.Replace(@"\", @"\\").Replace("'", @"\'").Replace("\"", "\\\"").Replace("\r", @"\r").Replace("\n", @"\n");
            }
        #endregion
        }
    }
