/*
 * Wraps String.Compare for equality tests, and the two-argument forms ignore case. Two nulls
 * compare equal, but a null never equals any string, not even an empty one.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using System.Net.NetworkInformation;
using static Calleno.OpenCNC.Cnc;
using Calleno.MMICommon.BackupRestore;

namespace Calleno.MMICommon.Tools
{
    public class Str
    {
        public static bool Equ(string szA, string szB)
        {
            // The comparison is culture-sensitive, so case folding follows the current culture.
            return String.Compare(szA, szB, true) == 0;
        }

        public static bool Equ(string szA, string szB, bool bIgnoreCase)
        {
            return String.Compare(szA, szB, bIgnoreCase) == 0;
        }

        public static bool NotEqu(string szA, string szB)
        {
            return !(String.Compare(szA, szB, true) == 0);
        }

        public static bool NotEqu(string szA, string szB, bool bIgnoreCase)
        {
            return !(String.Compare(szA, szB, bIgnoreCase) == 0);
        }
    }
}
