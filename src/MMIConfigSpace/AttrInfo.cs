/*
 * Looks up one configuration value by XPath in MMIConfig.NodeInfo and provides typed readers that
 * return the caller's default when the value is missing or cannot be converted. The constructor
 * scans every entry. When several entries match, the last non-empty one is used, and an empty
 * value counts as undefined. The parameterless overloads use the type's zero value as the default
 * (0, false, 0f), or white for colors.
 */
using System;
using System.Xml.XPath;
using System.Drawing;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.MMIConfigSpace
{
    public sealed class AttrInfo
    {
        public bool bDefined;
        public string szValue;

        public AttrInfo(string szXPath)
        {
            this.bDefined = false;
            this.szValue = "";

            // A linear scan with no early exit, so a later matching entry overrides an earlier
            // one.
            for (int i = 0; i < MMIConfig.NodeInfo.Count; i++)
                if (MMIConfig.NodeInfo[i].szPpath == szXPath)
                    if (MMIConfig.NodeInfo[i].szValue.Length > 0)
                    {
                        this.bDefined = true;
                        this.szValue = MMIConfig.NodeInfo[i].szValue;
                    }
        }

        public int GetIntValue()
        {
            return GetIntValue(new int());
        }
        public int GetIntValue(int nDefaultValue)
        {
            // Convert.ToInt32 throws on non-numeric or out-of-range text, and the exception is
            // swallowed. For example, "12" gives 12, while "abc" or "99999999999" gives the
            // default.
            if (bDefined)
                try { return Convert.ToInt32(szValue); }
                catch { }

            return nDefaultValue;
        }

        public int GetNonNegativeValue()
        {
            return GetNonNegativeValue(new int());
        }
        public int GetNonNegativeValue(int nDefaultValue)
        {
            // The text is parsed only after Num.isNonNegativeInt accepts it. Otherwise the default
            // is returned, even when bDefined is true.
            if (bDefined && Num.isNonNegativeInt(szValue))
                return Num.FastIntParse(szValue);

            return nDefaultValue;
        }

        public int GetPositiveIntValue(int nDefaultValue)
        {
            // The same as GetNonNegativeValue, except the text must pass Num.isPositiveInt.
            if (bDefined && Num.isPositiveInt(szValue))
                return Num.FastIntParse(szValue);

            return nDefaultValue;
        }

        public bool GetBoolValue()
        {
            return GetBoolValue(new bool());
        }
        public bool GetBoolValue(bool bDefaultValue)
        {
            if (bDefined)
            {
                // Only text that Str.Equ matches to "TRUE" or "FALSE" is used. Anything else, such
                // as "1", gives the default.
                if (Str.Equ(szValue, "TRUE")) return true;
                if (Str.Equ(szValue, "FALSE")) return false;
            }
            return bDefaultValue;
        }

        public float GetSingleValue()
        {
            return GetSingleValue(new float());
        }
        public float GetSingleValue(float DefaultValue)
        {
            // Convert.ToSingle parses using the current culture, so the expected decimal separator
            // depends on the system settings. Text that fails to parse gives the default.
            if (bDefined)
                try { return Convert.ToSingle(szValue); }
                catch { }

            return DefaultValue;
        }

        public System.Drawing.Color GetColorValue()
        {
            return GetColorValue(Color.White);
        }
        public System.Drawing.Color GetColorValue(Color DefaultValue)
        {
            // Any exception while converting, including an out-of-range component, falls back to
            // the default color.
            if (bDefined)
                try
                { return szColorToRGB(szValue); }
                catch { }

            return DefaultValue;
        }

        /// <summary>
        /// Parses comma-separated "R,G,B" text. Missing components stay 0 and extra parts are
        /// ignored: "255" gives (255,0,0), and "0,128" gives (0,128,0). Color.FromArgb throws for
        /// any component outside 0–255, and GetColorValue catches that.
        /// </summary>
        private Color szColorToRGB(string szColorValue)
        {
            int nRColor, nGColor, nBColor;
            string[] arrColor = szColorValue.Split(',');

            nRColor = 0; nGColor = 0; nBColor = 0;

            nRColor = Num.FastIntParse(arrColor[0]);
            if (arrColor.Length > 1) nGColor = Num.FastIntParse(arrColor[1]);
            if (arrColor.Length > 2) nBColor = Num.FastIntParse(arrColor[2]);

            return Color.FromArgb(nRColor, nGColor, nBColor);
        }
    }
}
