/*
 * Static helpers that test or convert numeric strings. The fast parsers do no checking: each
 * character c adds c minus '0' to the running value times ten, so only digit strings give correct
 * results, and other characters give wrong numbers instead of errors.
 */
using System;
using System.Text.RegularExpressions;
namespace Calleno.MMICommon
{
    abstract class Num
    {
        public static Boolean isNumber(String szNumber)
        {
            try
            {
                // Any comma rejects the string before parsing, so a grouped number such as 1,000
                // is not accepted.
                if ((szNumber.IndexOf(",") < 0))
                {
                    double.Parse(szNumber);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        public static Int32 FastIntParse(String szValue)
        {
            if (szValue == null)
            {
                // Null gives 0 rather than an exception, and an empty string gives 0 as well.
                // Example: "123" becomes ((0*10+1)*10+2)*10+3 = 123.
                return 0;
            }

            Int32 nSum = 0;
            Int32 i = 0;
            Int32 nLength = szValue.Length;
            while (i < nLength)
            {
                nSum *= 10;
                nSum += (szValue[i++] - '0');
            }
            return nSum;
        }

        public static Boolean isNonNegativeInt(string szNumber)
        {
            Regex m_Regex = new Regex(@"^[0-9]+$");
            return m_Regex.IsMatch(szNumber);
        }

        /// <summary>  
        /// 檢查數值是否為非負正整數
        /// </summary>  
        public static Boolean isNonNegativeAndValidInt32(string szNumber)
        {
            // The regex lets through only digit strings, so int.Parse can fail here only by
            // overflow, for example on 2147483648.
            if (!isNonNegativeInt(szNumber))
            {
                return false;
            }
            try
            {
                int.Parse(szNumber);
            }
            catch (System.OverflowException)
            {
                return false;
            }

            return true;
        }



        public static Boolean isPositiveInt(string szNumber)
        {
            // At least one nonzero digit is required, so 0 and 000 are rejected while 007 passes.
            Regex m_Regex = new Regex(@"^[0-9]*[1-9]+[0-9]*$");
            Boolean bRtn = m_Regex.IsMatch(szNumber);
            return bRtn;
        }

        public static Int32 IntParse(char chValue)
        {
            return chValue - '0';
        }

        public static Int32 IntParse(string szValue)
        {
            // Convert.ToInt32 returns 0 for null and throws for text that is not a number.
            Int32 Result = Convert.ToInt32(szValue);
            return Result;
        }

        public static Int32 IntParseWithTrim(string szValue)
        {
            int nSum = 0;
            int nLength = szValue.Length;
            int i = 0;
            while (i < nLength)
            {
                char ch = szValue[i++];
                int c = ch;

                // Spaces are skipped anywhere in the string, not only at the ends, so " 1 2 "
                // gives 12.
                if (c != ' ')
                {
                    nSum *= 10;
                    nSum += c - '0';
                }
            }
            return nSum;
        }

    }
}
