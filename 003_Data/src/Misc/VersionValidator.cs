/*
 * Compares dotted version strings numerically. Each string is split on '.' into integer parts, the
 * parts are compared from left to right, and the first difference decides the result.
 */
using System;
using System.Collections.Generic;

namespace Misc
{
    public static class VersionValidator
    {
        public static bool IsVersionNewer(string a, string b) => IsVersionNewer(GetVersionInt(a), GetVersionInt(b));

        private static int[] GetVersionInt(string v)
        {
            List<int> intList = new List<int>();

            string[] split = v.Split('.');
            foreach (var s in split)
            {
                // A part that fails to parse, such as "x" or an empty segment, counts as 0, so
                // "1.x" compares like "1.0".
                try
                {
                    intList.Add(int.Parse(s));
                }
                catch (Exception)
                {
                    intList.Add(0);
                }
            }

            return intList.ToArray();
        }
        
        private static bool IsVersionNewer(IReadOnlyList<int> va, IReadOnlyList<int> vb)
        {
            var minLenght = Math.Min(va.Count, vb.Count);
            for (var i = 0; i < minLenght; i++)
            {
                if (va[i] > vb[i])
                {
                    return true;
                }

                if (va[i] < vb[i])
                {
                    return false;
                }
            }

            // When all shared parts are equal, the longer version wins: "1.2.0" is newer than
            // "1.2", and equal strings return false.
            return va.Count > vb.Count;
        }
    }
}
