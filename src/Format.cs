/*
 * Turns configuration strings into display values: a non-negative integer string becomes a G-code
 * label, and a comma-separated "R,G,B" string becomes a Color. Both methods are static and keep no
 * state.
 */
using System;
using System.Drawing;

namespace Calleno.MMICommon
{
    public class Format
    {
        /// <summary>
        /// Numbers up to 1000 print unchanged. Larger ones split into thousands and remainder:
        /// "2005" gives nInt 2, remainder 5 and "G2.5", "2050" gives "G2.50", and "1000" stays
        /// "G1000".
        /// </summary>
        public static string ToGCode(string szString)
        {
            // Any string that Num.isNonNegativeInt rejects yields the bare "G".
            if (Num.isNonNegativeInt(szString) == false)
            {
                return "G";
            }

            Int64 nNum;
            nNum = Convert.ToInt64(szString);

            // Convert number to GCode
            if (nNum <= 1000)
            {
                return "G" + nNum.ToString();
            }
            else
            {
                string szInt;
                string szPoint;
                Int64 nInt;

                nInt = nNum / 1000;

                szInt = nInt.ToString();
                szPoint = (nNum % 1000).ToString();
                return "G" + szInt + "." + szPoint;
            }
        }

        /// <summary>
        /// Reads the first three comma-separated fields and ignores any extra ones. A missing or
        /// non-numeric field throws inside the try, so the result falls back to black. FromArgb
        /// sits outside the try, so a component outside 0 to 255 throws to the caller.
        /// </summary>
        public static Color StringToColor(string szString)
        {
            string szBuffer;
            string[] szBufferArray;
            int nR, nG, nB;

            szBuffer = szString;
            szBufferArray = szBuffer.Split(',');
            try
            {
                nR = Convert.ToInt32(szBufferArray[0]);
                nG = Convert.ToInt32(szBufferArray[1]);
                nB = Convert.ToInt32(szBufferArray[2]);
            }
            catch
            {
                nR = 0;
                nG = 0;
                nB = 0;
            }

            return Color.FromArgb(nR, nG, nB);
        }


    }
}
