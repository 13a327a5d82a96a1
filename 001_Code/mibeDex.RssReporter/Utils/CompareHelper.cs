/*
 * Compares two strings ordinally, ignoring case, for the id and name lookups. A null sorts before
 * any string, and two nulls are equal.
 */
using System;

namespace mibeDex.RssReporter.Utils
    {
    public static class CompareHelper
        {
        #region Methods
        public static Int32 Compare(String strA, String strB)
            {
            return String.Compare(strA, strB, StringComparison.OrdinalIgnoreCase);
            }
        #endregion
        }
    }
