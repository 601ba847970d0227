/*
 * Reads a menu XML file into CycleList, with entries for SHOW:: and INSERT:: actions found inside
 * fenu and button elements, and keeps the root element's menu geometry attributes. After the file
 * is read, the list is sorted by code so that lookups can binary-search it. GetCycleInfo and
 * UpdateCycleArguAddr find entries by code with the same comparer that was used for the sort.
 * UpdateCycleArguAddr fills an entry's input list on first request. It reads the cycle's XML file
 * and, breadth first, every file reached through pageurl links, using m_szFileList as the shared
 * queue and m_nFileIndex as the read position. CycleList is never cleared, so repeated builds
 * append to it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Calleno.MMICommon.Tools;
namespace Calleno.MMICommon
{
    class CanCycleUtil
    {
        /// <summary>
        /// Count of m_szFileList entries already read in the current BuildMacroAddress pass, which
        /// is also the index of the next file to read.
        /// </summary>
        private int m_nFileIndex;

        /// <summary>
        /// Menu geometry and outline are taken, trimmed, from the attributes of the root element;
        /// an attribute the file lacks keeps its earlier value.
        /// </summary>
        public string m_MenuX = "";
        public string m_MenuY = "";
        public string m_MenuW = "";
        public string m_MenuH = "";
        public string m_outline = "";

        /// <summary>
        /// Sorted by CycleCodeValue with myGCodeCompare at the end of a successful parse, and the
        /// binary searches below rely on that order.
        /// </summary>
        public List<CycleInfo> CycleList = new List<CycleInfo>();

        /// <summary>
        /// Queue of files for the current macro-address pass; ReadMacroAddress appends linked files
        /// it has not seen, compared by exact string, and BuildMacroAddress reads them in order.
        /// </summary>
        private List<string> m_szFileList = new List<string>();
        /// <summary>
        /// A value type, so entries taken from CycleList are copies; a change only lasts once it is
        /// written back by index, as UpdateCycleArguAddr does.
        /// </summary>
        public struct CycleInfo
        {
            /// <summary>
            /// False for SHOW entries until UpdateCycleArguAddr has filled ArguAddr; INSERT entries
            /// start true and so are never filled.
            /// </summary>
            public bool DataReady;
            public int CodeType; //1=insert 2=show
            public string FenuName; //fenu list item name
            public string CycleFileName;
            public string CycleCodeValue;
            public List<InputInfo> ArguAddr;
        }
        /// <summary>
        /// One input read from a cycle file: the file it came from, the text of its name element
        /// and the text of its macroaddr element.
        /// </summary>
        public struct InputInfo
        {
            public string FileName;
            public string InputName;
            public string MacroAddr;
        }
        public CanCycleUtil()
        {
        }

        /// <summary>
        /// Build cycle list inside FLD
        /// </summary>
        /// <param name="XmlFilePath">build cycle list </param>
        /// <returns>flag for successed</returns>
        public bool BuildCanCycleList(string XmlFilePath)
        {
            return AddCanCycleList(XmlFilePath);
        }

        /// <summary>
        /// Looks the code up by binary search and fills the entry's input list from XmlPath only
        /// once; a missing code or an entry already ready leaves everything untouched. Example: a
        /// SHOW entry for G71 gets ArguAddr on the first call, and later calls return early.
        /// </summary>
        public void UpdateCycleArguAddr(string GCode, string XmlPath)
        {
            int nPos;
            CycleInfo TempCycleInfo = new CycleInfo();
            myGCodeCompare myCompare = new myGCodeCompare();
            TempCycleInfo.CycleCodeValue = GCode;
            nPos = CycleList.BinarySearch(0, CycleList.Count, TempCycleInfo, myCompare);
            if (nPos >= 0)
            {
                TempCycleInfo = CycleList[nPos];
                if ( TempCycleInfo.DataReady == true)
                    return;
                TempCycleInfo.ArguAddr = BuildMacroAddress(XmlPath);
                TempCycleInfo.DataReady = true;
                CycleList[nPos] = TempCycleInfo;
            }
        }
        /// <summary>
        /// Returns a copy of the entry for the code; when the code is absent, it returns a default
        /// entry with CycleCodeValue set to empty text, DataReady false and ArguAddr null.
        /// </summary>
        public CycleInfo GetCycleInfo(string GCode)
        {
            int nPos;
            CycleInfo TempCycleInfo = new CycleInfo();
            myGCodeCompare myCompare = new myGCodeCompare();
            TempCycleInfo.CycleCodeValue = GCode;
            nPos = CycleList.BinarySearch(0, CycleList.Count, TempCycleInfo, myCompare);
            if (nPos >= 0)
            {
                return CycleList[nPos];
            }
            TempCycleInfo.CycleCodeValue = "";
            return TempCycleInfo;
        }

        public class myGCodeCompare : IComparer<CycleInfo>
        {
            /// <summary>
            /// Orders entries by CycleCodeValue with culture-sensitive string.Compare; the sort and
            /// every search must use this same comparer for BinarySearch positions to agree.
            /// </summary>
            public int Compare(CycleInfo x, CycleInfo y)
            {
                return string.Compare(x.CycleCodeValue, y.CycleCodeValue);
            }
        }

        /// <summary>
        /// Read Xml file and link to all his parent Xml file
        /// </summary>
        /// <param name="MacroArgu">store argu name</param>
        /// <param name="FileName">desc macro address</param>
        /// <returns></returns>
        private List<InputInfo> ReadMacroAddress(List<InputInfo> MacroArgu, string FileName)
        {
            // Streams FileName once and appends an InputInfo to MacroArgu, which it also returns,
            // at each closing input or listinput element. The text of name and macroaddr elements
            // seen since the open is what gets stored, and these values are not reset between
            // inputs. Any exception ends the read and returns what was gathered so far.
            InputInfo TempMacroArgu;
            bool InputFlag, LinkFlag, FileFlag;
            string XmlRealPath, TempVariable, FilePath, LinkFile;
            FilePath = "";
            XmlRealPath = "";
            TempVariable = "";
            InputFlag = false;
            LinkFlag = false;
            XmlTextReader reader = CallenoDES.XmlReader(FileName);
            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (Str.Equ(reader.Name.Trim(), "input") || Str.Equ(reader.Name.Trim(), "listinput"))
                            {
                                InputFlag = true;
                            }
                            // Name and macroaddr are only picked up inside an input; ReadString
                            // moves the reader past the element's text.
                            if (InputFlag == true)
                            {
                                if (Str.Equ(reader.Name.Trim(), "name"))
                                {
                                    XmlRealPath = reader.ReadString().Trim();
                                }
                                if (Str.Equ(reader.Name.Trim(), "macroaddr"))
                                {
                                    TempVariable = reader.ReadString().Trim();
                                }
                            }
                            // LinkFlag is never cleared, so once any link element is seen, every
                            // later pageurl in the file is followed.
                            if (Str.Equ(reader.Name.Trim(), "link"))
                            {
                                LinkFlag = true;
                            }
                            if (LinkFlag == true)
                            {
                                if (Str.Equ(reader.Name.Trim(), "pageurl"))
                                {
                                    LinkFile = reader.ReadString().Trim();
                                    // Relative link names get the current file's directory
                                    // prepended. FilePath is empty until the first input closes,
                                    // and IndexOf of an empty string is 0, so links before that
                                    // stay as written. Example: in C:\Cyc\G71.xml after an input,
                                    // Sub.xml becomes C:\Cyc\Sub.xml.
                                    if (LinkFile.IndexOf(FilePath) < 0)
                                    {
                                        LinkFile = FilePath + LinkFile;
                                    }
                                    FileFlag = false;
                                    // Adding only unseen names keeps BuildMacroAddress from
                                    // reading a file twice and lets its loop end even when files
                                    // link to each other.
                                    for (int i = 0; i < m_szFileList.Count; i++)
                                    {
                                        string temp = m_szFileList[i];
                                        if (object.Equals(temp, LinkFile))
                                        {
                                            FileFlag = true;
                                        }
                                    }
                                    if (FileFlag == false)
                                    {
                                        m_szFileList.Add(LinkFile);
                                    }
                                }
                            }

                            break;
                        case XmlNodeType.EndElement:
                            if (Str.Equ(reader.Name.Trim(), "input") || Str.Equ(reader.Name.Trim(), "listinput"))
                            {
                                InputFlag = false;
                                TempMacroArgu = new InputInfo();
                                TempMacroArgu.FileName = FileName;
                                TempMacroArgu.InputName = XmlRealPath;
                                TempMacroArgu.MacroAddr = TempVariable;
                                MacroArgu.Add(TempMacroArgu);
                                // Directory part of FileName including the trailing backslash,
                                // used to resolve later pageurl links.
                                FilePath = FileName.Substring(0, FileName.LastIndexOf("\\") + 1);
                            }
                            break;
                    }
                }
                reader.Close();
                return MacroArgu;
            }
            catch
            {
                if (reader != null) reader.Close();
                return MacroArgu;
            }
        }

        /// <summary>
        /// Build Cancycle argu
        /// </summary>
        /// <param name="XmlPath"></param>
        /// <returns></returns>
        private List<InputInfo> BuildMacroAddress(string XmlPath)
        {
            // Reads XmlPath first, then each linked file in the order ReadMacroAddress queued
            // them, collecting all inputs into one list. Example: if the root links A and B and A
            // links back to the root, the queue becomes root, A, B and each file is read once.
            List<InputInfo> MacroArr = new List<InputInfo>();

            MacroArr.Clear();
            MacroArr.TrimExcess();


            m_szFileList.Clear();
            m_szFileList.TrimExcess();

            //read root file path name
            m_szFileList.Add(XmlPath);
            //Is there any else file?
            m_nFileIndex = 1;
            // Read current file(root)
            MacroArr= ReadMacroAddress(MacroArr, XmlPath);
            // The queue can grow while this loop runs; the loop ends when the index catches up
            // with the list length.
            while (m_nFileIndex < m_szFileList.Count)
            {
                //read next
                m_nFileIndex++;
                //read current index
                MacroArr = ReadMacroAddress(MacroArr, m_szFileList[m_nFileIndex - 1]);
            }
            return MacroArr;
        }

        /// <summary>
        /// Only Machine.Param.ControlType 2 and 3 change the code; other types, or a code not found
        /// in the source table, come back unchanged, and no instance state is read. With type 3,
        /// G79 at index 2 of the second table becomes G24, while G92 at index 13 stays G92.
        /// </summary>
        private string InvLatheTypeTransform(string GcodeString)
        {
            string[] SysActionGCode_Lathe0 = { "G90", "G92", "G94", "G32", "G20", "G21", "G70", "G71", "G72", "G73", "G74", "G75", "G76", "G50", "G98", "G99" };
            string[] SysActionGCode_Lathe2 = { "G77", "G78", "G79", "G33", "G20", "G21", "G70", "G71", "G72", "G73", "G74", "G75", "G76", "G92", "G94", "G95" };
            string[] SysActionGCode_Lathe3 = { "G77", "G78", "G24", "G33", "G20", "G21", "G70", "G71", "G72", "G73", "G74", "G75", "G76", "G92", "G94", "G95" };
            int i = 0;
            // The code is mapped by its position in one table to the same position in the third
            // table; with control type 2, "G90" at index 0 becomes "G77".
            switch (Machine.Param.ControlType)
            {
                case 2:
                    i = Array.IndexOf(SysActionGCode_Lathe0, GcodeString);
                    if (i >= 0) GcodeString = SysActionGCode_Lathe3[i];
                    break;
                case 3:
                    i = Array.IndexOf(SysActionGCode_Lathe2, GcodeString);
                    if (i >= 0) GcodeString = SysActionGCode_Lathe3[i];
                    break;
                default:
                    break;
            }
            return GcodeString;
        }

        /// <summary>
        /// parser the xml file for cancycle
        /// </summary>
        /// <param name="XmlFilePath"></param>
        /// <returns></returns>
        private bool AddCanCycleList(string XmlFilePath)
        {
            // A missing file returns false and leaves CycleList unchanged.
            if (System.IO.File.Exists(XmlFilePath) == false)
            {
                return false;
            }
            CycleInfo TempCycleInfo;

            bool Flag1, Flag2;
            string FenuName, cstring;
            // The path must contain a \Common segment, in any case, and RootDir is what comes
            // before it. Example: D:\MMI\Common\Menu.xml gives CycleSrcDir D:\MMI\Common\CanCycle.
            string RootDir = XmlFilePath.Substring(0, XmlFilePath.ToUpper().IndexOf("\\COMMON"));
            string CycleSrcDir = RootDir + "\\Common\\CanCycle";
            FenuName = "";
            // Flag1 marks being inside a fenu element and Flag2 being inside a button within it;
            // only action elements seen with both set create entries.
            Flag1 = false;
            Flag2 = false;

            XmlTextReader reader = CallenoDES.XmlReader(XmlFilePath);
            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (Str.Equ(reader.Name.Trim(), "root"))
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    if (Str.Equ(reader.Name, "outline"))
                                    {
                                        m_outline = reader.Value.Trim();
                                    }
                                    else if (Str.Equ(reader.Name, "x"))
                                    {
                                        m_MenuX = reader.Value.Trim();
                                    }
                                    else if (Str.Equ(reader.Name, "y"))
                                    {
                                        m_MenuY = reader.Value.Trim();
                                    }
                                    else if (Str.Equ(reader.Name, "w"))
                                    {
                                        m_MenuW = reader.Value.Trim();
                                    }
                                    else if (Str.Equ(reader.Name, "h"))
                                    {
                                        m_MenuH = reader.Value.Trim();
                                    }
                                }
                            }
                            else if (Str.Equ(reader.Name.Trim(), "fenu"))
                            {
                                // The fenu name attribute, kept verbatim, labels every entry
                                // created until this fenu closes.
                                Flag1 = true;
                                while (reader.MoveToNextAttribute())
                                {
                                    if (Str.Equ(reader.Name, "name"))
                                    {
                                        FenuName = reader.Value;
                                    }
                                }
                            }
                            // This check also runs for the fenu element itself, whose name is
                            // neither button nor action.
                            if (Flag1)
                            {
                                if (Str.Equ(reader.Name.Trim(), "button"))
                                {
                                    Flag2 = true;
                                }
                                if (Flag2)
                                {
                                    if (Str.Equ(reader.Name.Trim(), "action"))
                                    {
                                        TempCycleInfo = new CycleInfo();
                                        // Action text is upper-cased and trimmed, so the codes and
                                        // file names built from it are upper case.
                                        cstring = reader.ReadString().ToUpper().Trim();
                                        // The prefix is found anywhere in the text, but six
                                        // characters are always cut from the start, so the prefix
                                        // is expected at position 0.
                                        if (cstring.IndexOf("SHOW::") >= 0)
                                        {
                                            TempCycleInfo.CodeType = 2;
                                            // With a further ::, the code is the part after the
                                            // last :: and each :: becomes a folder separator.
                                            // Example: SHOW::LATHE::G71 gives code G71 and file
                                            // CycleSrcDir\LATHE\G71.xml.
                                            if (cstring.Substring(6, cstring.Length - 6).IndexOf("::") > -1)
                                            {
                                                TempCycleInfo.CycleCodeValue = cstring.Substring(6, cstring.Length - 6).Substring(cstring.Substring(6, cstring.Length - 6).LastIndexOf("::") + 2);
                                                TempCycleInfo.CycleFileName = CycleSrcDir + "\\" + cstring.Substring(6, cstring.Length - 6).Replace("::", "\\") + ".xml";
                                            }
                                            else
                                            {
                                                // A bare code such as SHOW::G90 picks the lathe or
                                                // non-lathe system folder and maps the code through
                                                // InvLatheTypeTransform, called via Init.m_CanCycle.
                                                // That method reads only Machine.Param.ControlType,
                                                // so which instance runs it does not change the
                                                // result.
                                                TempCycleInfo.CycleCodeValue = cstring.Substring(6, cstring.Length - 6);
                                                if (Machine.isLathe)
                                                    TempCycleInfo.CycleFileName = Paths.Res.RePath("\\Common\\CanCycle\\SysCycleLatheXml\\" + Calleno.MMICommon.Init.m_CanCycle.InvLatheTypeTransform(cstring.Substring(6, cstring.Length - 6)) + ".xml");
                                                else
                                                    TempCycleInfo.CycleFileName = Paths.Res.RePath("\\Common\\CanCycle\\SysCycleXml\\" + Calleno.MMICommon.Init.m_CanCycle.InvLatheTypeTransform(cstring.Substring(6, cstring.Length - 6)) + ".xml");
                                            }

                                            TempCycleInfo.DataReady = false;
                                            TempCycleInfo.FenuName = FenuName;

                                            //check duplicate
                                            CycleInfo TempCycleInfo2 = new CycleInfo();
                                            myGCodeCompare myCompare = new myGCodeCompare();
                                            TempCycleInfo2.CycleCodeValue = TempCycleInfo.CycleCodeValue;
                                            int nPos;
                                            nPos = CycleList.BinarySearch(0, CycleList.Count, TempCycleInfo2, myCompare);
                                            if (nPos < 0)
                                            {
                                                CycleList.Add(TempCycleInfo);
                                            }
                                        }

                                        if (cstring.IndexOf("INSERT::") >= 0)
                                        {
                                            TempCycleInfo.CodeType = 1;
                                            // Unlike SHOW, the code is the part after the first ::
                                            // and no .xml is added. Example: INSERT::DIR::G81
                                            // gives code G81 and file CycleSrcDir\DIR\G81, while
                                            // INSERT::G81 gives file CycleSrcDir.
                                            if (cstring.Substring(8, cstring.Length - 8).IndexOf("::") > -1)
                                            {
                                                TempCycleInfo.CycleCodeValue = cstring.Substring(8, cstring.Length - 8).Substring(cstring.Substring(8, cstring.Length - 8).IndexOf("::") + 2, cstring.Substring(8, cstring.Length - 8).Length - cstring.Substring(8, cstring.Length - 8).IndexOf("::") - 2);
                                                TempCycleInfo.CycleFileName = CycleSrcDir + "\\" + cstring.Substring(8, cstring.Length - 8).Replace("::", "\\");
                                            }
                                            else
                                            {
                                                TempCycleInfo.CycleCodeValue = cstring.Substring(8, cstring.Length - 8);
                                                TempCycleInfo.CycleFileName = CycleSrcDir;
                                            }
                                            TempCycleInfo.DataReady = true;
                                            TempCycleInfo.FenuName = FenuName;
                                            // INSERT entries are added without a lookup, so the
                                            // same code can appear more than once.
                                            CycleList.Add(TempCycleInfo);
                                        }

                                    }
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Closing a fenu resets both flags and the name, so actions outside a
                            // fenu are ignored.
                            if (Str.Equ(reader.Name.Trim(), "fenu"))
                            {
                                FenuName = "";
                                Flag1 = false;
                                Flag2 = false;
                            }

                            if (Flag1)
                            {
                                if (Str.Equ(reader.Name.Trim(), "button"))
                                {
                                    Flag2 = false;
                                }
                            }
                            break;
                    }
                }
                reader.Close();
                myGCodeCompare myGCodeCompare = new myGCodeCompare();
                // Sorting after the whole file is read is what lets GetCycleInfo and
                // UpdateCycleArguAddr binary-search; the catch path returns before this sort,
                // leaving any entries already added in file order.
                CycleList.Sort(myGCodeCompare);
                return true;
            }
            catch
            {
                if (reader != null) reader.Close();
                return false;

            }
        }
    }
}
