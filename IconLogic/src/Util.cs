/*
 * Helpers for the refresh queue: sorted insertion and a parent-path step.
 */
using System;
using System.Collections;
using System.IO;

namespace IconLogic
{
    public class Util
    {
        const int ShortestLegalPath = 2;

        /// <summary>
        /// The list must already be sorted; a missing path's BinarySearch result is the complement
        /// of its insertion point, so [a, c] with b gives ~1 and b goes in at 1. Duplicates are
        /// skipped.
        /// </summary>
        public static void AddToSortedList(string path, ArrayList list)
        {
            int index = list.BinarySearch(path);
            if (index < 0)
            {
                int insertionPoint = ~index;
                if (insertionPoint < list.Count)
                {
                    list.Insert(insertionPoint, path);
                }
                else
                {
                    list.Add(path);
                }
            }
        }

        /// <summary>
        /// C:\Sync\a gives C:\Sync; throws ArgumentException when the last separator is before
        /// index 2 or the length is 3, as for C:\.
        /// </summary>
        public static string GetDirectoryName(string sysPath)
        {
            int lastSlash = sysPath.LastIndexOf(Path.DirectorySeparatorChar);
            if (lastSlash < ShortestLegalPath || sysPath.Length == ShortestLegalPath + 1)
            {
                throw new ArgumentException(sysPath);
            }
            else
            {
                return sysPath.Substring(0, lastSlash);
            }
        }

    }
}
