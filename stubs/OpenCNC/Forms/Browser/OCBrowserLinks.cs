// Stand-in for the maker's OCBrowser data links (Calleno.OpenCNC.Forms): "STR::" texts through
// ResMap, and the storages and axis positions that bound components show, read from and written to
// the controller stand-in (Cnc). A storage "<Cycle>.<Field>" (not one of those) is a field of the cycle
// data store (XMLDB), e.g. "CustomXMLDBData.Feed" on the custom pages.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Calleno.OpenCNC.Forms
{
    public partial class OCBrowser
    {
        static partial void LookupText(string szKey, ref string szText)
        {
            szText = ResMap.Lookup(szKey);
        }

        /// <summary>"R12", "R12.3", "L12", "@12", "P12" -> kind, number and bit (-1 = none).</summary>
        static bool ParseStorage(string s, out char cKind, out int nNo, out int nBit)
        {
            s = (s ?? "").Trim();
            cKind = s.Length > 0 ? char.ToUpperInvariant(s[0]) : ' ';
            nNo = 0; nBit = -1;
            string[] p = s.Length > 1 ? s.Substring(1).Split('.') : new string[] { "" };
            return "RL@P".IndexOf(cKind) >= 0 && int.TryParse(p[0], out nNo) && (p.Length < 2 || int.TryParse(p[1], out nBit));
        }

        static partial void ReadStorage(string szStorage, ref string szValue)
        {
            char c; int n, b;
            if (!ParseStorage(szStorage, out c, out n, out b)) { ReadCycleField(szStorage, ref szValue); return; }
            try
            {
                switch (c)
                {
                    case 'R': int v = Cnc.PLC.RRegister[n]; szValue = b >= 0 ? ((v >> b) & 1).ToString() : v.ToString(); break;
                    case 'L': szValue = Cnc.RegistryVar.GetString(n); if (szValue.Length == 0) szValue = Cnc.RegistryVar[n].ToString(); break;
                    case '@': szValue = Cnc.GlobalVar.GetString(n); break;
                    case 'P': szValue = Cnc.Param[n].ToString(); break;
                }
            }
            catch (Exception) { szValue = null; }
        }

        static partial void WriteStorage(string szStorage, string szValue)
        {
            char c; int n, b;
            if (!ParseStorage(szStorage, out c, out n, out b)) { WriteCycleField(szStorage, szValue); return; }
            double d;
            bool bNum = double.TryParse(szValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            int v = bNum ? (int)Math.Round(d) : 0;
            try
            {
                switch (c)
                {
                    case 'R':
                        if (b >= 0) Cnc.PLC.RRegister[n] = v != 0 ? Cnc.PLC.RRegister[n] | (1 << b) : Cnc.PLC.RRegister[n] & ~(1 << b);
                        else if (bNum) Cnc.PLC.RRegister[n] = v; else Cnc.PLC.RRegister.PutString(n, szValue);
                        break;
                    case 'L': if (bNum) Cnc.RegistryVar[n] = v; else Cnc.RegistryVar.PutString(n, szValue); break;
                    case '@': if (bNum) Cnc.GlobalVar[n] = d; else Cnc.GlobalVar.PutString(n, szValue); break;
                    case 'P': if (bNum) Cnc.Param[n] = v; break;
                }
            }
            catch (Exception) { }
        }

        static bool CycleField(string s, out string szCycle, out string szField)
        {
            int i = (s ?? "").LastIndexOf('.');
            szCycle = i > 0 ? s.Substring(0, i).Trim() : ""; szField = i > 0 ? s.Substring(i + 1).Trim() : "";
            return szCycle.Length > 0 && szField.Length > 0;
        }

        static void ReadCycleField(string szStorage, ref string szValue)
        {
            string cy, fi;
            if (!CycleField(szStorage, out cy, out fi)) return;
            foreach (System.Xml.Linq.XElement f in System.Xml.Linq.XElement.Parse(XMLDB.getCycleData(cy)).Elements("Field"))
                if ((string)f.Attribute("Name") == fi) szValue = (string)f.Attribute("Value");
        }

        static void WriteCycleField(string szStorage, string szValue)
        {
            string cy, fi;
            if (CycleField(szStorage, out cy, out fi))
                XMLDB.putCycleData(new System.Xml.Linq.XElement("Cycle", new System.Xml.Linq.XAttribute("Name", cy),
                    new System.Xml.Linq.XElement("Field", new System.Xml.Linq.XAttribute("Name", fi), new System.Xml.Linq.XAttribute("Value", szValue ?? ""))).ToString());
        }

        /// <summary>Visible axes: name and position of the kind (0 machine, 1 relative, 2 absolute, 3 distance to go).</summary>
        static partial void ReadCoord(int nType, List<string> names, List<string> values)
        {
            // 40 state slots per kind; distance to go follows the machine positions.
            int[] bases = { (int)NCStructure.eFeedbackMACH, (int)NCStructure.eFeedbackREL, (int)NCStructure.eAbsolute, (int)NCStructure.eFeedbackMACH + 40 };
            int nBase = bases[Math.Abs(nType) % 4];
            SerialServoEnum.AxisType t = SerialServoEnum.AxisType.AXIS;
            foreach (int nID in Cnc.GetSvoDevIDArray(t, Cnc.GetSvoDevNum(t)))
            {
                if (Cnc.AxisVar.AxisIsHidden(nID)) continue;
                int nDP = Cnc.State[(int)NCStructure.ePositionDP + nID - 1];
                names.Add(ResMap.Lookup("AxisName::ID=" + Cnc.AxisVar.AxisNameKey(t, nID)));
                values.Add((Cnc.State[nBase + nID - 1] / Math.Pow(10, nDP)).ToString("F" + Math.Max(0, nDP), CultureInfo.InvariantCulture));
            }
        }
    }
}
