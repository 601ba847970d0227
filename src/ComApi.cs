/*
 * Parses register references such as "R12" or "L5.3" into Storage values, then reads or writes the
 * CNC data they name: "R" goes to the PLC R registers and "L" to the registry variables.
 * AnalysisStorage produces the Storage that the three accessors consume. A reference that fails to
 * parse has a null type, which the getters report as hr -1 and the setter ignores. GetNodeVal
 * reads XML text by a case-insensitive, slash-separated path.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class ComApi
    {
        public class ComInfo
        {
            public string name;
            public Control obj;
            public Storage invisiStorage;
        }

        /// <summary>
        /// szType is "R", "L" or null after a failed parse; nBit is 0 unless the text had a dot
        /// part, and none of the accessors here read it.
        /// </summary>
        public struct Storage
        {
            public string szType;
            public int nIndex;
            public int nBit;
        }
        public struct StorageString
        {
            public int hr;
            public string szVal;
        }
        public struct StorageVal
        {
            public int hr;
            public int nVal;
        }

        /// <summary>
        /// The first character must be an uppercase R or L, and the rest is converted to integers:
        /// "R12.3" gives R, 12, 3 and "L40" gives L, 40, 0. Empty text, another letter, or a number
        /// part that fails to convert (such as "R.3" or "R1x") returns the default Storage.
        /// </summary>
        public static Storage AnalysisStorage(string szString) 
        {
            Storage s;
            s = new Storage();

            if (szString.Length == 0) { return s; }

            string szType = szString.Substring(0, 1);
            string szIndex = szString.Substring(1);
            int nIndex;
            int nBit = 0;

            if (szType != "R" && szType != "L") { return s;}

            int idxDot = szIndex.IndexOf(".");
            if (szIndex.IndexOf(".") > 0)
            {
                try
                {
                    nIndex = Convert.ToInt32(szIndex.Substring(0, idxDot));
                    nBit = Convert.ToInt32(szIndex.Substring(idxDot + 1));
                }
                catch
                {
                    return s;
                }
            }
            else
            {
                try
                {
                    nIndex = Convert.ToInt32(szIndex);
                }
                catch
                {
                    return s;
                }
            }
            s.szType = szType;
            s.nIndex = nIndex;
            s.nBit = nBit;
            return s;
        }

        /// <summary>
        /// Matches one child element per segment, lowercasing the path and mapping element names
        /// through translate() for ASCII letters, so "Pos/X" finds &lt;POS&gt;&lt;x&gt;. Returns an
        /// empty string as soon as a segment has no match.
        /// </summary>
        public static string GetNodeVal(XmlNode node, string childPath)
        {//Find the node val of the path(layer by layer)

            string[] pathList = childPath.ToLower().Split(new char[] { '/' });
            for (int i = 0; i < pathList.Length; i++)
            {
                XmlNode child = node.SelectSingleNode("*[translate(name(),'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz') = '" + pathList[i] + "' ] ");
                if (child == null) { return ""; }
                if (i == pathList.Length - 1) { return child.InnerText; }
                node = child;
            }
            return "";
        }
        public static void PutStringToStorage(Storage storage, string val)
        {
            if (storage.szType == "R")
            {
                Cnc.PLC.RRegister.PutString(storage.nIndex, val);
            }
            else if (storage.szType == "L")
            {
                Cnc.RegistryVar.PutString(storage.nIndex, val);
            }
        }

        public static StorageString GetStringFromStorage(Storage storage)
        {
            StorageString s;
            s.szVal = null;
            s.hr = 0;

            // hr is 1 for R and L and -1 for any other type, including null; the 0 set above is
            // never returned.
            switch (storage.szType)
            {
                case "R":
                    s.szVal = Cnc.PLC.RRegister.GetString(storage.nIndex);
                    s.hr = 1;
                    break;
                case "L":
                    // These two L indices are read from Cnc.State.MainProgram(1) instead of the
                    // registry variable.
                    if ((storage.nIndex == 4070) || (storage.nIndex == 10100))//For Get MainProgram
                        s.szVal = Cnc.State.MainProgram(1);
                    else
                        s.szVal = Cnc.RegistryVar.GetString(storage.nIndex);
                    s.hr = 1;
                    break;
                default:
                    s.hr = -1;
                    break;
            }
            return s;
        }

        public static StorageVal GetValFromStorage(Storage storage) 
        {
            StorageVal s;
            s.nVal = 0;
            s.hr = 0;

            // Same dispatch as GetStringFromStorage, reading the integer by indexer; nVal stays 0
            // when hr is -1.
            switch (storage.szType)
            {
                case "R":
                    s.nVal = Cnc.PLC.RRegister[storage.nIndex];
                    s.hr = 1;
                    break;
                case "L":
                    s.nVal = Cnc.RegistryVar[storage.nIndex];
                    s.hr = 1;
                    break;
                default:
                    s.hr = -1;
                    break;
            }
            return s;
        }
    }
}
