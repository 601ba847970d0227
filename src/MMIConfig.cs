/*
 * Merges a stack of XML config files into one flat list of path/value pairs and exposes the
 * results as typed static settings. Init records the standard, product, maker and custom file
 * paths, then fills NodeInfo. The standard file decides which leaf paths exist, and each later
 * layer only overwrites values of those paths. Init also reads the screen type from the standard
 * file and builds a per-screen preload map from every layer in the same order. Most properties
 * create an AttrInfo for a path on first use, cache it in a static field, and turn its text into a
 * typed value with fallbacks or clamps. ModifyNodeInfo writes changes back to the custom file. Two
 * nested classes keep wifi and network place lists in a separate XML file.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using System.IO;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.MMIConfigSpace;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Config檔讀取類別
    /// </summary>
    public class MMIConfig
    {
        /// <summary>
        /// One leaf setting. szPpath holds the element names below the MMIConfig root joined by
        /// '/', for example Common/Fenubar/FontSize, and szValue holds the leaf's text. Because
        /// this is a struct, list entries are swapped out whole rather than edited in place.
        /// </summary>
        internal struct TNodeInfo
        {
            /// <summary>
            /// Built by GetNodeInfo, so it never includes the MMIConfig root name. ModifyNodeInfo
            /// matches it exactly against caller paths.
            /// </summary>
            public string szPpath;
            public string szValue;
        }


        /* 為了能以XPath的方式進行查詢,所以以存取Document的方式讀取Config資料
         * NodeInfo只存放使用者能夠設定的選項,而當設定時(呼叫ModifyValue)會修改Document和NodeInfo
         */
        internal static List<TNodeInfo> NodeInfo = new List<TNodeInfo>();

        /// <summary>
        /// Set only by Init. When a path is empty or the file does not exist, the File.Exists
        /// checks in the loaders skip that layer quietly.
        /// </summary>
        static private string m_szStdCfgFile = "";
        static private string m_szMakerCfgFile = "";
        static private string m_szCustomCfgFile = "";

        /// <summary>
        /// This one document is reused by LoadItemAndValue and DeleteNode. Every Load replaces its
        /// whole content, so m_config_root has to be fetched again after each Load. With
        /// XmlResolver set to null, external DTDs and entities are not fetched.
        /// </summary>
        static private XmlDocument m_config_document = new XmlDocument { XmlResolver = null };

        /// <summary>
        /// Points into whichever file m_config_document loaded last. It is only meaningful right
        /// after the matching Load.
        /// </summary>
        static private XmlNode m_config_root = null;


        /// <summary>
        /// These scale factors start at 1, and nothing in this class changes them. They are public
        /// fields that other code reads and sets.
        /// </summary>
        public static double LayoutHStretch = 1;
        public static double LayoutVStretch = 1;
        public static double ScreenHStretch = 1;
        public static double ScreenVStretch = 1;
        public static double ScreenStretch = 1;

        /// <summary>
        /// Like the stretch fields above, this class only initialises it to 1.0f.
        /// </summary>
        public static float FontStretch = 1.0f;
        /// <summary>
        /// 螢幕依照比例進行縮放的類型
        /// </summary>
        static EScreenStretchType m_ScreenStretchType = EScreenStretchType.Init;
        /// <summary>
        /// Product-level files that sit between the standard and maker layers. LoadItemAndValue
        /// applies them in list order, so a later entry beats an earlier one for the same path.
        /// Init stores the caller's list object itself. Init, LoadItemAndValue and
        /// GetSingleNodeInfoFromFiles all read Count, so the list must not be null.
        /// </summary>
        static List<string> m_szPrdCfgFiles; // for solution 3.2 setting collasion issue
        /// <summary>
        /// Cached AttrInfo for ScrTxtEditor/KeywordType. It is shared by the three keyword flag
        /// checks in the Settings region.
        /// </summary>
        static AttrInfo m_pScrTxtEditor_KeywordType = null;
        /// <summary>
        /// Maps each top-level element name under MMIConfig to its isPreLoad flag. Init creates it
        /// fresh, and later files overwrite entries left by earlier ones.
        /// </summary>
        static Dictionary<string, bool> m_ScreenPreLoad;
        /// <summary>
        /// Set once by LoadScreenType during Init and returned by GetCncType. It is Default unless
        /// the standard file says ROBOT.
        /// </summary>
        private static MMIConfigSpace.EMMIScreenType m_MMIScreenType;

        /// <summary>
        /// Init params
        /// </summary>
        /// <param name="szStdCfgFile"></param>
        /// <param name="szMakerCfgFile"></param>
        /// <param name="szCustomCfgFile"></param>
        static public void Init(string szStdCfgFile, string szMakerCfgFile, string szCustomCfgFile, List<string> DefaultConfigFiles)
        {
            // The order matters here. The paths must be stored before LoadItemAndValue reads them.
            // NodeInfo is cleared so that a second Init does not append a second copy of every
            // entry.
            m_szStdCfgFile = szStdCfgFile;
            m_szMakerCfgFile = szMakerCfgFile;
            m_szCustomCfgFile = szCustomCfgFile;
            m_szPrdCfgFiles = DefaultConfigFiles; // for solution 3.2 setting collasion issue
            NodeInfo.Clear();
            //解析XMLCONFIG檔啟內容,儲存至屬性清單中
            LoadItemAndValue();
            // This reads only the standard file, not the product, maker or custom layers.
            LoadScreenType();
            m_ScreenPreLoad = new Dictionary<string, bool>();
            // The preload map is filled in the same standard, product, maker, custom order as
            // NodeInfo. The last file that mentions a screen decides its flag.
            LoadScreenPreLoadProperty(m_szStdCfgFile);
            for (int _loopCounter1 = 0; _loopCounter1 < m_szPrdCfgFiles.Count; _loopCounter1++)
            {
                LoadScreenPreLoadProperty(m_szPrdCfgFiles[_loopCounter1]);
            }
            LoadScreenPreLoadProperty(m_szMakerCfgFile);
            LoadScreenPreLoadProperty(m_szCustomCfgFile);
            // This runs last, after NodeInfo, the screen type and the preload map are all filled.
            MMIScreenDefaultSetting.Init();
            return;
        }


        #region Private Method

        /// <summary>
        /// Builds NodeInfo in four layers. The standard file defines the set of paths. Then each
        /// product file, the maker file and the custom file overwrite values of those paths, in
        /// that order. All layers load into the shared document, so afterwards m_config_document
        /// holds the last file that existed. Any file that exists must have an MMIConfig root
        /// element, because the walks start from that root. If the standard file is missing,
        /// NodeInfo stays empty and the later layers have nothing to override.
        /// </summary>
        static private void LoadItemAndValue()
        {
            #region 1. for base data
            if (File.Exists(m_szStdCfgFile))
            {
                // Only the standard layer adds entries. The three override blocks below call
                // ModifyListedNodesValueByFile, which never adds anything.
                m_config_document.Load(m_szStdCfgFile);
                m_config_root = GetChildNodes(m_config_document as XmlNode, "MMIConfig");
                ListAllNodesPathAndValue(m_config_root);
            }
            #endregion

            #region 2. for Solution 3.2

            // Count is read even when no product files exist, so Init must have been given a list
            // object, possibly empty.
            if (0 != m_szPrdCfgFiles.Count)
            {
                for (int _loopCounter1 = 0; _loopCounter1 < m_szPrdCfgFiles.Count; ++_loopCounter1)
                {
                    if (File.Exists(m_szPrdCfgFiles[_loopCounter1]))
                    {
                        m_config_document.Load(m_szPrdCfgFiles[_loopCounter1]);
                        m_config_root = GetChildNodes(m_config_document as XmlNode, "MMIConfig");
                        ModifyListedNodesValueByFile(m_config_root);
                    } // for solution 3.2 setting collasion issue
                }

            }

            #endregion

            #region 3. for maker config
            // The maker file comes after every product file, so it wins over them. The custom file
            // after it wins over everything.
            if (File.Exists(m_szMakerCfgFile))
            {
                m_config_document.Load(m_szMakerCfgFile);
                m_config_root = GetChildNodes(m_config_document as XmlNode, "MMIConfig");
                ModifyListedNodesValueByFile(m_config_root);
            }
            #endregion

            #region 4. for custom config
            if (File.Exists(m_szCustomCfgFile))
            {
                m_config_document.Load(m_szCustomCfgFile);
                m_config_root = GetChildNodes(m_config_document as XmlNode, "MMIConfig");
                ModifyListedNodesValueByFile(m_config_root);
            }
            #endregion
        }

        /// <summary>
        /// Get a list of all nodes, path, and information.
        /// 由此函式進行整理,將XMLCONFIG中的所有內容
        /// 得到所有的路徑,值,個數等,將其一一儲存進NodeInfo[]
        /// </summary>
        /// <param name="xNode"></param>
        static private void ListAllNodesPathAndValue(XmlNode xNode)
        {
            // Depth-first walk over the children of xNode. The recursion descends into element
            // children until it reaches leaves. Example:
            // <Common><Fenubar><FontSize>10</FontSize></Fenubar></Common> adds exactly one entry,
            // Common/Fenubar/FontSize with value 10.
            for (int i = 0; i < xNode.ChildNodes.Count; i++)
            {
                XmlNode xTemp = GetChildNodes(xNode, i);

                // WindowLayoutSize subtrees are never listed. Since the override pass only updates
                // listed paths, no layer can set anything under them.
                if (xTemp.Name == "WindowLayoutSize") continue;
                // A node counts as a leaf when it has no markup inside (InnerXml equals InnerText)
                // and at most one child, which means text only or empty. A node with a child
                // element fails the test and is descended into.
                if (xTemp.InnerXml == xTemp.InnerText && xTemp.ChildNodes.Count <= 1)
                {

                    NodeInfo.Add(GetNodeInfo(xTemp));
                }
                else
                {
                    ListAllNodesPathAndValue(xTemp);
                }
            }
            return;
        }

        /// <summary>
        /// 由此函式進行整理,將XMLCONFIG中的所有內容
        /// 讀出來各個設定到Layout中
        /// </summary>
        /// <param name="xNode"></param>
        static private void ModifyListedNodesValueByFile(XmlNode xNode)
        {
            // Uses the same leaf test as the listing walk, but a leaf only replaces an entry that
            // already exists. Paths the standard file did not define are dropped. WindowLayoutSize
            // needs no skip here because its paths were never listed. Each leaf scans the whole
            // list, so the cost grows with leaves times entries.
            for (int i = 0; i < xNode.ChildNodes.Count; i++)
            {
                XmlNode xTemp = GetChildNodes(xNode, i);
                if (xTemp.InnerXml == xTemp.InnerText && xTemp.ChildNodes.Count <= 1)
                {
                    for (int j = 0; j < NodeInfo.Count; j++)
                    {
                        // Both paths have every '/' removed before Str.Equ compares them. The
                        // first matching entry is taken and the scan stops.
                        if (Str.Equ(GetNodeInfo(xTemp).szPpath.Replace("/", ""),
                                    NodeInfo[j].szPpath.Replace("/", "")))
                        {
                            // The whole struct is replaced, path included, with the path as
                            // rebuilt from this file's tree.
                            NodeInfo[j] = GetNodeInfo(xTemp);
                            break;
                        }
                    }
                }
                else
                {
                    ModifyListedNodesValueByFile(xTemp);
                }
            }
            return;
        }

        /// <summary>
        /// 獲取某HKLM節點的某個字串數值
        /// </summary>
        /// <param name="szKeyName">節點名稱</param>
        /// <param name="szSubKeyName">字串名稱</param>
        /// <returns>如果沒有獲取到值返回為空</returns>
        static string getCE_HKLM_RegString(string szKeyName, string szSubKeyName)
        {
            // Opens the key under HKEY_LOCAL_MACHINE through the OpenNETCF registry wrapper, with
            // the second argument asking for write access.
            OpenNETCF.Win32.RegistryKey subKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(
                szKeyName, true);
            if (subKey != null)
            {
                object objValue = subKey.GetValue(szSubKeyName);
                if (objValue != null)
                {
                    // The value is cast directly to string, so a registry value of another type
                    // would throw here. A missing key or a missing value both fall through and
                    // return "".
                    return (string)objValue;
                }
            }
            return "";
        }

        /// <summary>
        /// 直接按照XPATH讀取某個設定檔的某個屬性值
        /// (這個動作只讀取該檔案內的數值,所以不同於讀取NodeInfo中的值)
        /// </summary>
        /// <param name="szFilename">設定檔檔名</param>
        /// <param name="szXPath">查詢內容</param>
        /// <returns></returns>
        static AttrInfo GetKeyValue(string szFilename, string szXPath)
        {
            // The result starts from an AttrInfo built with an empty path. bDefined and szValue
            // are set only when the file exists and the query finds a node with non-empty text. An
            // empty element therefore counts as undefined, and GetSingleNodeInfoFromFiles moves on
            // to the next layer.
            AttrInfo pAttrInfo = new AttrInfo("");

            if (!File.Exists(szFilename)) return pAttrInfo;

            XmlDocument myDocument = new XmlDocument { XmlResolver = null };

            myDocument.Load(szFilename);

            XmlNode myNode = open_config_xmlfile(myDocument, szFilename);

            // The query runs relative to the MMIConfig element returned above. Callers therefore
            // write paths without the root name, for example Common/SIPStyle. If the file has no
            // MMIConfig root, myNode is null and this line throws.
            XmlNode myXmlNode = myNode.SelectSingleNode(szXPath);

            // Only the first matching node is considered, even if the XPath would match several.
            if ((myXmlNode != null) && (myXmlNode.InnerText.Length > 0))
            {
                pAttrInfo.bDefined = true;
                pAttrInfo.szValue = myXmlNode.InnerText;
            }

            return pAttrInfo;
        }
        /// <summary>
        /// 獲得最愛項目的清單
        /// </summary>
        /// <returns></returns>
        static private List<FavorInfo.BtnInfo> GetFavoriteInfoList()
        {
            // Builds a new list on every call by scanning NodeInfo for paths under Favorite. Entry
            // order follows NodeInfo order, which is the order of leaves in the standard file.
            List<FavorInfo.BtnInfo> s_FavorList = new List<FavorInfo.BtnInfo>();
            //從NodeInfo中找尋含有Favorite的關鍵字樣															
            for (int i = 0; i < NodeInfo.Count; ++i)
            {
                //chk if its favorite node
                if (NodeInfo[i].szPpath.StartsWith("Favorite/"))
                {//是的話, 則取得節點內容
                    AttrInfo pFavor = new AttrInfo(NodeInfo[i].szPpath);
                    // The part after Favorite/ has the form <fenu>-<pos>. Example: Favorite/Main-3
                    // gives Main and 3.
                    string szStr = NodeInfo[i].szPpath.Substring("Favorite/".Length);
                    FavorInfo.BtnInfo Btn_Info = new FavorInfo.BtnInfo();
                    //將節點資訊的字串切，只取該捷徑資訊
                    Btn_Info.szFenu = szStr.Substring(0, szStr.LastIndexOf('-'));
                    // The text after the last '-' must be an integer. Text like Main-x makes
                    // Convert.ToInt32 throw, and that propagates out of FavorSetting.
                    Btn_Info.nPos = Convert.ToInt32(szStr.Substring(szStr.LastIndexOf('-') + 1));
                    // The value comes from the fresh AttrInfo built for this path, not from the
                    // szValue already held in NodeInfo[i].
                    Btn_Info.szVal = pFavor.szValue;
                    Btn_Info.szTitle = FavorInfo.GetTitle(Btn_Info.szVal);
                    s_FavorList.Add(Btn_Info);
                }
            }
            return s_FavorList;
        }
        /// <summary>
        /// 由此函式進行整理,將XMLCONFIG中的所有內容
        /// 得到所有的路徑,值,個數等
        /// </summary>
        /// <param name="NodeName"></param>
        /// <returns></returns>
        static private TNodeInfo GetNodeInfo(XmlNode NodeName)
        {
            // Builds the path by prepending parent names until the parent is MMIConfig. Example:
            // FontSize under Fenubar under Common goes FontSize, then Fenubar/FontSize, then
            // Common/Fenubar/FontSize.
            TNodeInfo tNode;
            tNode.szPpath = "";
            tNode.szValue = "";

            string szPath = NodeName.Name;
            string szValue = "";

            if (NodeName.FirstChild != null)
            {
                // Leaves have at most one child, and that child is text, so its Value is the
                // element's text. An empty element has no FirstChild and keeps "".
                szValue = NodeName.FirstChild.Value.ToString();
            }
            // The loop has no other stop condition, so the node must lie below an element named
            // MMIConfig. Reassigning NodeName only moves the local reference up the tree.
            while (Str.NotEqu(NodeName.ParentNode.Name, "MMIConfig"))
            {
                szPath = NodeName.ParentNode.Name + "/" + szPath;
                NodeName = NodeName.ParentNode;
            }
            tNode.szPpath = szPath;
            tNode.szValue = szValue;
            return tNode;
        }

        /// <summary>
        /// Searches only direct children and returns the first one whose name matches through
        /// Str.Equ, or null. The loaders use it to find the MMIConfig root under the document node.
        /// </summary>
        static private XmlNode GetChildNodes(XmlNode xNode, string szTag)
        {
            for (int i = 0; i < xNode.ChildNodes.Count; i++)
            {
                XmlNode xTemp = xNode.ChildNodes[i];
                if (Str.Equ(xTemp.Name, szTag))
                {
                    return xTemp;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the child at position nNodeNo. The callers' loops only pass indexes from 0 to
        /// ChildNodes.Count - 1.
        /// </summary>
        static private XmlNode GetChildNodes(XmlNode xNode, int nNodeNo)
        {
            if (nNodeNo > xNode.ChildNodes.Count)
                return null;

            XmlNode[] xTemp = new XmlNode[xNode.ChildNodes.Count];

            xTemp[nNodeNo] = xNode.ChildNodes[nNodeNo];

            return (xTemp[nNodeNo]);
        }

        /// <summary>
        /// Loads the file into myDocument and returns its MMIConfig element. If the file is
        /// missing, it returns a new MMIConfig element owned by myDocument but not yet attached.
        /// PutKeyValue attaches that element before saving. A file that exists but has no MMIConfig
        /// root gives null.
        /// </summary>
        static private XmlNode open_config_xmlfile(XmlDocument myDocument, string szXmlFilePath)
        {
            XmlNode xRes;

            if (!File.Exists(szXmlFilePath))
            {
                // This element is detached, so the document is still empty until the caller
                // appends it.
                xRes = myDocument.CreateElement("MMIConfig");
            }
            else
            {
                myDocument.Load(szXmlFilePath);
                xRes = GetChildNodes(myDocument as XmlNode, "MMIConfig");
            }
            return xRes;
        }

        /// <summary>
        /// Rebuilds NodeInfo from all layers as they are on disk now. Values set through
        /// ModifyNodeInfo survive, because they were also written to the custom file. The preload
        /// map, screen type and file paths stay as Init set them.
        /// </summary>
        public static void RestoreToDefault()
        {
            NodeInfo.Clear();
            LoadItemAndValue();
        }

        /// <summary>
        /// 依序從Custom、Maker、Solution、Std設定檔中讀取某個屬性值
        /// </summary>
        /// <param name="szXPath">查詢內容</param>
        /// <returns></returns>
        static public AttrInfo GetSingleNodeInfoFromFiles(string szXPath)
        {
            // Checks the layers from highest to lowest: custom, maker, product files, then
            // standard. Each layer that hits is read twice, once for the test and once for the
            // result. Unlike NodeInfo, this finds paths that the standard file never defined.
            // Example: if only the maker file has a non-empty Common/SIPStyle, the custom check
            // misses and the maker value is returned.
            if (GetKeyValue(m_szCustomCfgFile, szXPath).bDefined)
            {
                return GetKeyValue(m_szCustomCfgFile, szXPath);
            }
            if (GetKeyValue(m_szMakerCfgFile, szXPath).bDefined)
            {
                return GetKeyValue(m_szMakerCfgFile, szXPath);
            }
            // Product files are tried from the start of the list, and the first one with a
            // non-empty value is returned.
            if (0 != m_szPrdCfgFiles.Count)
            {
                for (int i = 0; i < m_szPrdCfgFiles.Count; i++)
                {
                    if (GetKeyValue(m_szPrdCfgFiles[i], szXPath).bDefined)
                    {
                        return GetKeyValue(m_szPrdCfgFiles[i], szXPath);
                    }
                }
            }
            // If no layer has a non-empty value, an empty, undefined AttrInfo is returned below.
            if (GetKeyValue(m_szStdCfgFile, szXPath).bDefined)
            {
                return GetKeyValue(m_szStdCfgFile, szXPath);
            }
            AttrInfo pAttrInfo = new AttrInfo("");
            return pAttrInfo;
        }

        /// <summary>
        /// 修改值
        /// </summary>
        /// <param name="szKeyPath">節點完整路徑</param>
        /// <param name="szKeyValue">節點值</param>
        static public void ModifyNodeInfo(string szKeyPath, string szKeyValue)
        {
            // Only paths already in NodeInfo can be changed. They are compared with Str.Equ
            // without removing the slashes. An unknown path changes nothing in memory and writes
            // nothing to disk.
            for (int i = 0; i < NodeInfo.Count; ++i)
            {
                if (Str.Equ(NodeInfo[i].szPpath, szKeyPath))
                {
                    TNodeInfo pNodeInfo;
                    pNodeInfo.szPpath = szKeyPath;
                    pNodeInfo.szValue = szKeyValue;
                    NodeInfo[i] = pNodeInfo;

                    // Persists the value to the custom layer only. The path is split on '/' into
                    // element names, for example Common, Fenubar and FontSize.
                    PutKeyValue(m_szCustomCfgFile, NodeInfo[i].szPpath.Split('/'), szKeyValue);
                    return;
                }
            }
        }

        /// <summary>
        /// 將值寫入某檔案中
        /// </summary>
        /// <param name="szFileName">檔案名稱</param>
        /// <param name="szKeyPath">node路徑</param>
        /// <param name="szKeyValue">值</param>
        static void PutKeyValue(string szFileName, string[] szKeyPath, string szKeyValue)
        {
            // Walks the path one element at a time using absolute XPaths such as /MMIConfig/Common
            // and then /MMIConfig/Common/Fenubar. A hit becomes the new attach point and
            // szOldXpath. A miss appends its name to szUnMatched.
            XmlDocument myDocument = new XmlDocument { XmlResolver = null };
            XmlNode pMatchedNode = null;
            XmlNode pMatchRootNode = null;
            XmlNode pHeadNode;
            string szXPath = "/MMIConfig";
            string szOldXpath = szXPath;
            string szUnMatched = "";

            if (myDocument == null) return;

            pHeadNode = open_config_xmlfile(myDocument, szFileName);
            pMatchRootNode = pHeadNode;

            if (pHeadNode != null)
            {
                // Once one level misses, every deeper XPath also misses, because it contains the
                // missing prefix. The unmatched names therefore always form the tail of the path.
                for (int i = 0; i < szKeyPath.Length; i++)
                {
                    string szTmpNodeName = szKeyPath[i];
                    szXPath += ("/" + szTmpNodeName);
                    pMatchedNode = pHeadNode.SelectSingleNode(szXPath);
                    if (pMatchedNode != null)
                    {
                        pMatchRootNode = pMatchedNode;
                        szOldXpath = szXPath;
                    }
                    else
                    {
                        szUnMatched += ("/" + szTmpNodeName);
                    }
                }

                // If the last XPath tried was a hit, the full path already exists, so only its
                // text is overwritten and the file is saved.
                if (szOldXpath == szXPath)
                {
                    pMatchedNode.InnerText = szKeyValue;
                    myDocument.Save(szFileName);
                    return;
                }
                // Otherwise the missing names are built into a nested chain and attached under the
                // deepest matched node. Example: the file has only /MMIConfig/Common, and
                // Common/Fenubar/FontSize is set to 10. szUnMatched becomes /Fenubar/FontSize, and
                // <Fenubar><FontSize>10</FontSize></Fenubar> is appended to Common.
                string szUnMatchedNode = szUnMatched.Substring(1);
                string[] szUnMatchedList = szUnMatchedNode.Split('/');
                XmlNode[] pAttachNodes = new XmlNode[szUnMatchedList.Length];

                // Each new element is appended to the one before it, so pAttachNodes[0] is the top
                // of the chain and the last element receives the value.
                for (int i = 0; i < szUnMatchedList.Length; i++)
                {
                    pAttachNodes[i] = myDocument.CreateElement(szUnMatchedList[i]);
                    if (i > 0) pAttachNodes[i - 1].AppendChild(pAttachNodes[i]);
                }
                pAttachNodes[pAttachNodes.Length - 1].InnerText = szKeyValue;
                pMatchRootNode.AppendChild(pAttachNodes[0]);
                // When the file did not exist, the MMIConfig element created by
                // open_config_xmlfile is still detached. It becomes the document root here, and
                // Save then creates the file.
                if (!File.Exists(szFileName))
                    myDocument.AppendChild(pHeadNode);
                myDocument.Save(szFileName);
            }

            return;
        }


        /// <summary>
        /// 移除該path底下的Node 
        /// szXpath = MMIConfig 則removeAll
        /// </summary>
        /// <param name="szFilepath"></param>
        /// <param name="szXPath"></param>
        static public void DeleteNode(string szFilepath, string szXPath)
        {


            // Uses the shared document, so afterwards m_config_document and m_config_root no
            // longer hold the last config layer. NodeInfo is not touched here. Values in memory
            // change only after the next Init or RestoreToDefault, when a deleted custom value
            // falls back to a lower layer.
            m_config_document.Load(szFilepath);
            m_config_root = GetChildNodes(m_config_document as XmlNode, "MMIConfig");

            // "MMIConfig" empties the root but keeps the element. RemoveAll on an element also
            // drops its attributes.
            if (Str.Equ(szXPath, "MMIConfig"))
            {
                m_config_root.RemoveAll();
            }
            else
            {
                // Any other value is an XPath relative to the root, such as Common/Fenubar. Only
                // the first match is removed, together with everything under it.
                m_config_root = m_config_root.SelectSingleNode(szXPath);

                if (m_config_root != null)
                {
                    m_config_root.ParentNode.RemoveChild(m_config_root);
                }
            }

            // The file is saved even when nothing matched.
            m_config_document.Save(szFilepath);
        }

        /// <summary>
        /// For each top-level element of the file, the flag is true only when its isPreLoad child's
        /// text passes Str.Equ against "True". A missing isPreLoad gives false. Example: the
        /// standard file has &lt;ScrX&gt;&lt;isPreLoad&gt;True&lt;/isPreLoad&gt;&lt;/ScrX&gt; and
        /// the custom file has an empty &lt;ScrX/&gt;. The final flag is false, because the later
        /// file overwrites the entry.
        /// </summary>
        static private void LoadScreenPreLoadProperty(string szConfigFilePath)
        {
            if (!File.Exists(szConfigFilePath)) return;

            XmlDocument myDocument = new XmlDocument { XmlResolver = null };

            myDocument.Load(szConfigFilePath);

            // The XPath is relative to the document node, so the root element must be named
            // MMIConfig or nothing is found.
            XmlNodeList ScreenNodeArray = myDocument.SelectNodes("MMIConfig/*");
            foreach (XmlNode node in ScreenNodeArray)
            {
                bool isPreLoad = false;
                string szIsPreLoadXPath = "MMIConfig/" + node.Name + "/isPreLoad";
                XmlNode xIsPreLoadNode = myDocument.SelectSingleNode(szIsPreLoadXPath);
                if (null != xIsPreLoadNode)
                {
                    // If several top-level elements share a name, SelectSingleNode reads isPreLoad
                    // from the first of them only.
                    isPreLoad = Str.Equ("True", xIsPreLoadNode.InnerText);
                }
                // A name already seen, in an earlier file or earlier in this one, is overwritten
                // rather than added, so Add never meets a duplicate key.
                if (m_ScreenPreLoad.ContainsKey(node.Name))
                {
                    m_ScreenPreLoad[node.Name] = isPreLoad;
                }
                else
                {
                    m_ScreenPreLoad.Add(node.Name, isPreLoad);
                }
            }
        }
        /// <summary>
        /// Defaults to Default and switches to ROBOT only when MMIConfig/MMIScreenType in the
        /// standard file reads exactly ROBOT. The == comparison is ordinal and case-sensitive.
        /// </summary>
        static private void LoadScreenType()
        {
            m_MMIScreenType = MMIConfigSpace.EMMIScreenType.Default;

            XmlDocument myDocument = new XmlDocument { XmlResolver = null };
            // This loader has no File.Exists check, so a missing standard file makes Load throw
            // out of Init.
            myDocument.Load(m_szStdCfgFile);
            string szXPath = @"MMIConfig/MMIScreenType";
            XmlNode myXmlNode = myDocument.SelectSingleNode(szXPath);
            if (null != myXmlNode)
            {
                if (myXmlNode.InnerText == "ROBOT")
                {
                    m_MMIScreenType = MMIConfigSpace.EMMIScreenType.ROBOT;
                }
            }
        }

        /// <summary>
        /// Looks up the flag built by Init.
        /// </summary>
        public static bool isScreenPreLoad(string szScreen)
        {
            bool isPreLoad = false;
            try
            {
                // An unknown screen throws KeyNotFoundException, and a call before Init
                // dereferences a null map. Both land in the catch, and the method returns false.
                isPreLoad = m_ScreenPreLoad[szScreen];
            }
            catch
            {

            }
            return isPreLoad;
        }


        #endregion


        #region Screen System Font Info
        /// <summary>
        /// Reads the registry on every access.
        /// </summary>
        public static string SysFontPath
        {
            get
            {
                string szSysFontPath = @"\Windows";
                string szWindowsFontPath = @"\DiskC\Fonts";
                string szRegFontPath = getCE_HKLM_RegString(@"Software\Microsoft\FontPath", "FontPath");
                // The registry FontPath replaces \Windows only when it is non-empty.
                if ((szSysFontPath != szRegFontPath) && (szRegFontPath.Length != 0))
                {
                    szSysFontPath = szRegFontPath;
                }
                // When Platform.isARM is true, the registry result is ignored and the fixed
                // \DiskC\Fonts folder is returned. That is the same folder as ExtFontFolder.
                if (Platform.isARM)
                {
                    return szWindowsFontPath;
                }
                else
                {
                    return szSysFontPath;
                }
            }
        }
        #endregion

        #region Common/Fenubar
        /// <summary>
        /// Each setting below keeps its AttrInfo in a static field that is created on first access
        /// and reused afterwards. The path strings use the same slash-joined form as NodeInfo
        /// paths.
        /// </summary>
        static AttrInfo m_pFenubarFontSize = null;					//< font size
        static AttrInfo m_pFenubarFontSize2 = null;
        public static float FenubarFontSize
        {
            get
            {
                if (m_pFenubarFontSize == null)
                {
                    m_pFenubarFontSize = new AttrInfo("Common/FenubarFontSize");
                }
                // The older path Common/FenubarFontSize is read first, with 9 passed in.
                float fSize = m_pFenubarFontSize.GetSingleValue(9);
                if (m_pFenubarFontSize2 == null)
                {
                    m_pFenubarFontSize2 = new AttrInfo("Common/Fenubar/FontSize");
                }
                // The first result is passed into the lookup for Common/Fenubar/FontSize, so this
                // path's reading is layered over the older one.
                fSize = m_pFenubarFontSize2.GetSingleValue(fSize);
                // The result is clamped to the range 1 to 20. For example, 24 becomes 20 and 0.5
                // becomes 1.
                if (fSize > 20)
                {
                    fSize = 20;
                }
                else if (fSize < 1)
                {
                    fSize = 1;
                }
                return fSize;
            }
        }

        static AttrInfo m_pFenubarAlignment = null;					//< Alignment of fenu.
        /// <summary>
        /// Returns the cached AttrInfo itself, and callers read bDefined and szValue from it. Every
        /// call hands out the same instance. The next five properties work the same way.
        /// </summary>
        public static AttrInfo FenubarAlignment//A11
        {
            get
            {
                if (m_pFenubarAlignment == null)
                {
                    m_pFenubarAlignment = new AttrInfo("Common/Fenubar/Alignment");
                }
                return m_pFenubarAlignment;
            }
        }

        static AttrInfo m_pFenubarButton3D = null;				//< fenu button 3D
        public static AttrInfo FenubarButton3D//A11
        {
            get
            {
                if (m_pFenubarButton3D == null)
                {
                    m_pFenubarButton3D = new AttrInfo("Common/Fenubar/Button3D");
                }
                return m_pFenubarButton3D;
            }
        }

        static AttrInfo m_pFenubarLevel3D = null;				//< fenu level 3D
        public static AttrInfo FenubarLevel3D//A11
        {
            get
            {
                if (m_pFenubarLevel3D == null)
                {
                    m_pFenubarLevel3D = new AttrInfo("Common/Fenubar/Level3D");
                }
                return m_pFenubarLevel3D;
            }
        }

        static AttrInfo m_pFenubarNoFunc = null;					//< fenu No. & Function
        public static AttrInfo FenubarNoFunc
        {
            get
            {
                if (m_pFenubarNoFunc == null)
                {
                    m_pFenubarNoFunc = new AttrInfo("Common/Fenubar/NoFunc");
                }
                return m_pFenubarNoFunc;
            }
        }

        static AttrInfo m_pFenubarNoLR = null;					//< NoLR
        public static AttrInfo FenubarNoLR
        {
            get
            {
                if (m_pFenubarNoLR == null)
                {
                    m_pFenubarNoLR = new AttrInfo("Common/Fenubar/NoLR");
                }
                return m_pFenubarNoLR;
            }
        }

        static AttrInfo m_pFenubarBigLR = null;					//< BigLR
        public static AttrInfo FenubarBigLR
        {
            get
            {
                if (m_pFenubarBigLR == null)
                {
                    m_pFenubarBigLR = new AttrInfo("Common/Fenubar/BigLR");
                }
                return m_pFenubarBigLR;
            }
        }

        static AttrInfo m_pFenubarTextOverPic = null;			//< TextOverPic
        public static AttrInfo FenubarTextOverPic
        {
            get
            {
                if (m_pFenubarTextOverPic == null)
                {
                    m_pFenubarTextOverPic = new AttrInfo("Common/Fenubar/TextOverPic");
                }
                return m_pFenubarTextOverPic;
            }
        }
        static AttrInfo m_pFenubarBackColor = null;				//< Background Color
        /// <summary>
        /// Color.Empty is passed here rather than a real color, unlike the screen color properties
        /// further down.
        /// </summary>
        public static Color FenubarBackColor
        {
            get
            {
                if (m_pFenubarBackColor == null)
                {
                    m_pFenubarBackColor = new AttrInfo("Common/Fenubar/BackColor");
                }

                return m_pFenubarBackColor.GetColorValue(Color.Empty);
            }
        }

        static AttrInfo m_pFenubarForeColor = null;				//< Foreground Color
        public static Color FenubarForeColor
        {
            get
            {
                if (m_pFenubarForeColor == null)
                {
                    m_pFenubarForeColor = new AttrInfo("Common/Fenubar/ForeColor");
                }
                return m_pFenubarForeColor.GetColorValue(Color.Empty);
            }
        }
        #endregion

        #region Common/ExtFonts
        static AttrInfo m_pProgFontType = null;					//< Program textbox font
        static AttrInfo m_pProgFontType2 = null;
        static AttrInfo m_pProgFontFile = null;					//< Program textbox font file

        /// <summary>
        /// This is a fixed path and takes no config or registry input.
        /// </summary>
        public static string ExtFontFolder
        {
            get
            {
                return @"\DiskC\Fonts";
            }
        }

        /// <summary>
        /// The patterns are separated by semicolons, in the same style as the file-type filters
        /// below.
        /// </summary>
        public static String FontFilesFilter
        {
            get
            {
                return "*.ttf;*.ac3;*.ttc";
            }
        }

        public static String DefAppFontType
        {
            get
            {
                return "Arial";
            }
        }

        /// <summary>
        /// Returns the configured font name only when FontName is defined and its FontFile exists
        /// in SysFontPath. Every other case gives Arial.
        /// </summary>
        public static String ProgFontType
        {
            get
            {
                if (m_pProgFontType == null)
                {
                    m_pProgFontType = new AttrInfo("Common/ExtTxtFont/FontName");
                }
                if (m_pProgFontType.bDefined)
                {
                    if (m_pProgFontType2 == null)
                    {
                        m_pProgFontType2 = new AttrInfo("Common/ExtTxtFont/FontFile");
                    }
                    // The file is looked up as SysFontPath + "\" + FontFile. Example: FontFile
                    // x.ttf with SysFontPath \Windows checks \Windows\x.ttf. If that file is
                    // missing, Arial is returned even though a name is defined.
                    if (File.Exists(MMIConfig.SysFontPath + @"\" + m_pProgFontType2.szValue))
                    {
                        return m_pProgFontType.szValue;
                    }
                    else
                    {
                        return "Arial";
                    }

                }
                else
                {
                    return "Arial";
                }
            }
        }
        /// <summary>
        /// Reads the same FontFile path as ProgFontType, but does not check that the file exists.
        /// When undefined it returns Arial.ttf.
        /// </summary>
        public static string ProgFontFile
        {
            get
            {
                if (m_pProgFontFile == null)
                {
                    m_pProgFontFile = new AttrInfo("Common/ExtTxtFont/FontFile");
                }
                if (m_pProgFontFile.bDefined)
                {
                    return m_pProgFontFile.szValue;
                }
                else
                {
                    return "Arial.ttf";
                }
            }
        }
        #endregion

        #region Common/FileType
        static AttrInfo m_pScrMonitor_FileType = null;				//< Screen Monitor, File Selection external screen default filter / MDI open file filter
        /// <summary>
        /// A defined Filter replaces the whole default list; the two lists are not merged.
        /// </summary>
        public static string ScrMonitor_FileType
        {
            get
            {
                if (m_pScrMonitor_FileType == null)
                {
                    m_pScrMonitor_FileType = new AttrInfo("Scr_Monitor/Scr_FileSel/Filter");
                }
                if (m_pScrMonitor_FileType.bDefined)
                {
                    return m_pScrMonitor_FileType.szValue;
                }
                else
                {
                    // The same default string is used by ScrFilemgr_FileType below.
                    return "*.edit;*.demo;*.bj;*.anc;*.txt;*.pim;*.tap;*.prt;*.mpf;*.ptp;*.cnc;*.nc;*.mcd;*.mas;*.";
                }
            }
        }

        static AttrInfo m_pScrFilemgr_FileType = null;				//< File Manager Screen default filter
        public static string ScrFilemgr_FileType
        {
            get
            {
                if (m_pScrFilemgr_FileType == null)
                {
                    m_pScrFilemgr_FileType = new AttrInfo("Scr_FileMgr/OB_FileList/Filter");
                }
                if (m_pScrFilemgr_FileType.bDefined)
                {
                    return m_pScrFilemgr_FileType.szValue;
                }
                else
                {
                    return "*.edit;*.demo;*.bj;*.anc;*.txt;*.pim;*.tap;*.prt;*.mpf;*.ptp;*.cnc;*.nc;*.mcd;*.mas;*.";
                }
            }
        }
        #endregion

        #region Common/OpenFileType
        static AttrInfo m_pFenuStyle = null;						//< fenu style
        /// <summary>
        /// Only an explicitly defined "0" gives Type1. Every other value, and an undefined one,
        /// gives Type2. The == comparison is exact and case-sensitive.
        /// </summary>
        public static EFenuStyle FenuStyle
        {
            get
            {
                if (m_pFenuStyle == null)
                {
                    m_pFenuStyle = new AttrInfo("Common/OpenFileType");
                }
                if (m_pFenuStyle.bDefined && m_pFenuStyle.szValue == "0")
                {
                    return EFenuStyle.Type1;
                }
                else
                {
                    return EFenuStyle.Type2;
                }
            }
        }
        #endregion

        #region Common/ScreenStretchType
        /// <summary>
        /// 螢幕依照比例進行縮放的類型
        /// </summary>
        static AttrInfo m_pScreenStretchType = null;				//< Screen Stretch Type
        /// <summary>
        /// The value is resolved once and then cached in m_ScreenStretchType. Later Init or
        /// RestoreToDefault calls do not reset it, so a changed setting takes effect only after the
        /// process restarts.
        /// </summary>
        public static EScreenStretchType ScreenStretchType
        {
            get
            {
                // Init is a sentinel meaning "not read yet". It is replaced at once by Normal, so
                // an undefined or unrecognised value ends as Normal. Only AutoFit and EQUALPROP,
                // matched through Str.Equ, select the other two.
                if (m_ScreenStretchType == EScreenStretchType.Init)
                {
                    m_ScreenStretchType = EScreenStretchType.Normal;
                    if (m_pScreenStretchType == null)
                    {
                        m_pScreenStretchType = new AttrInfo("Common/ScreenStretchType");
                    }
                    if (m_pScreenStretchType.bDefined)
                    {
                        if (Str.Equ(m_pScreenStretchType.szValue, "AutoFit"))
                        {
                            m_ScreenStretchType = EScreenStretchType.AutoFit;
                        }
                        else if (Str.Equ(m_pScreenStretchType.szValue, "EQUALPROP"))
                        {
                            m_ScreenStretchType = EScreenStretchType.EQUALPROP;
                        }
                    }
                }
                return m_ScreenStretchType;
            }
        }
        #endregion

        #region Common/WindowStretch
        static AttrInfo m_pWindowStretch_Type = null;				//< assign window size
        /// <summary>
        /// Evaluated on every call, unlike ScreenStretchType. "1" maps to UserAssign, "2" maps to
        /// FullScreen, and anything else maps to Default.
        /// </summary>
        public static EWindowStretchType WindowStretchType
        {
            get
            {
                if (m_pWindowStretch_Type == null)
                {
                    m_pWindowStretch_Type = new AttrInfo("Common/WindowStretch/Type");
                }
                EWindowStretchType eType = EWindowStretchType.Default;
                if (m_pWindowStretch_Type.bDefined)
                {
                    if (Str.Equ(m_pWindowStretch_Type.szValue, "1"))
                    {
                        eType = EWindowStretchType.UserAssign;
                    }
                    else if (Str.Equ(m_pWindowStretch_Type.szValue, "2"))
                    {
                        eType = EWindowStretchType.FullScreen;
                    }
                }
                return eType;
            }
        }

        static AttrInfo m_pWindowAssign_Width = null;				//< assign window width
        /// <summary>
        /// Passes 800 to GetPositiveIntValue. The height below passes 600, the same pair
        /// GetWindowDisplaySize starts from.
        /// </summary>
        public static int WindowAssign_Width
        {
            get
            {
                if (m_pWindowAssign_Width == null)
                {
                    m_pWindowAssign_Width = new AttrInfo("Common/WindowStretch/AssignWidth");
                }
                return m_pWindowAssign_Width.GetPositiveIntValue(800);
            }
        }

        static AttrInfo m_pWindowAssign_Height = null;			//< assign window height
        public static int WindowAssign_Height
        {
            get
            {
                if (m_pWindowAssign_Height == null)
                {
                    m_pWindowAssign_Height = new AttrInfo("Common/WindowStretch/AssignHeight");
                }
                return m_pWindowAssign_Height.GetPositiveIntValue(600);
            }
        }


        static AttrInfo m_pWindowLayout_Width = null;				//< assign window layout width
        /// <summary>
        /// Comes from Machine.Param's screen resolution, not from any config path.
        /// </summary>
        public static int WindowLayout_Width
        {
            get
            {
                return Machine.Param.ScrResolutionWidth;
            }
        }

        static AttrInfo m_pWindowLayout_Height = null;			//< assign window layout height
        public static int WindowLayout_Height
        {
            get
            {
                return Machine.Param.ScrResolutionHeight;
            }
        }
        #endregion

        #region ScrParam/OCB_ParamSet/ProgFontSize
        static AttrInfo m_pScrParam_ProgFontSize = null;			//< Param editor font size
        /// <summary>
        /// Passes 12 to GetSingleValue, then clamps the result to the range 7 to 100. For example,
        /// 5 becomes 7 and 120 becomes 100. PopupAlarmFontSize and FileList_FontSize use the same
        /// rule.
        /// </summary>
        public static float ScrParam_ProgFontSize
        {
            get
            {
                if (m_pScrParam_ProgFontSize == null)
                {
                    m_pScrParam_ProgFontSize = new AttrInfo("ScrParam/OCB_ParamSet/ProgFontSize");
                }
                float fSize = m_pScrParam_ProgFontSize.GetSingleValue(12);
                if (fSize > 100)
                {
                    fSize = 100;
                }
                else if (fSize < 7)
                {
                    fSize = 7;
                }
                return fSize;
            }
        }
        #endregion

        #region ScrTxtEditor
        static AttrInfo m_pScrTxtEditor_AutoSave = null;			//< Screen Text Editor Auto save
        /// <summary>
        /// Autosave stays on unless the value is defined and passes Str.Equ against FALSE.
        /// Undefined or any other text returns true.
        /// </summary>
        public static bool ScrTxtEditor_AutoSave
        {
            get
            {
                if (m_pScrTxtEditor_AutoSave == null)
                {
                    m_pScrTxtEditor_AutoSave = new AttrInfo("ScrTxtEditor/AutoSave");
                }
                if (m_pScrTxtEditor_AutoSave.bDefined && Str.Equ(m_pScrTxtEditor_AutoSave.szValue, "FALSE"))
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// The value is stored as an integer and cast to EKeywordType, which the three checks in
        /// the Settings region test as bit flags with &amp;. The cast does not check the range, so
        /// any integer is accepted.
        /// </summary>
        static private EKeywordType ScrTxtEditor_KeywordType
        {
            get
            {
                EKeywordType eType = EKeywordType.KeywordAndModify;
                if (m_pScrTxtEditor_KeywordType == null)
                {
                    m_pScrTxtEditor_KeywordType = new AttrInfo("ScrTxtEditor/KeywordType");
                }
                if (m_pScrTxtEditor_KeywordType.bDefined)
                {
                    string szType = m_pScrTxtEditor_KeywordType.szValue;
                    try
                    {
                        // Non-numeric or overflowing text makes Convert throw, and the catch keeps
                        // the KeywordAndModify default. Example: "abc" gives KeywordAndModify.
                        eType = (EKeywordType)Convert.ToInt32(szType);
                    }
                    catch
                    {

                    }
                }
                return eType;
            }
        }
        #endregion

        #region CncLadder
        static AttrInfo m_pLadderForeColor = null;					//< CNC Ladder Fore Color
        /// <summary>
        /// The ladder defaults are black text on a white background, the reverse of most screen
        /// defaults below.
        /// </summary>
        public static Color LadderForeColor
        {
            get
            {
                if (m_pLadderForeColor == null)
                {
                    m_pLadderForeColor = new AttrInfo("CncLadder/ForeColor");
                }
                return m_pLadderForeColor.GetColorValue(Color.Black);
            }
        }

        static AttrInfo m_pLadderBackColor = null;					//< CNC Ladder Back Color
        public static Color LadderBackColor
        {
            get
            {
                if (m_pLadderBackColor == null)
                {
                    m_pLadderBackColor = new AttrInfo("CncLadder/BackColor");
                }
                return m_pLadderBackColor.GetColorValue(Color.White);
            }
        }
        #endregion

        #region Common/AlarmShownMode
        static AttrInfo m_pAlarmShownMode = null;					//< Alarm 使用警告對話盒或跑馬燈的方式顯示出來或隱藏
        /// <summary>
        /// Only a defined Marquee value, matched through Str.Equ, selects the non-popup display.
        /// Undefined or other text keeps the popup.
        /// </summary>
        public static bool isAlarmPopup
        {
            get
            {
                if (m_pAlarmShownMode == null)
                {
                    m_pAlarmShownMode = new AttrInfo("Common/AlarmShownMode");
                }
                if (m_pAlarmShownMode.bDefined && Str.Equ(m_pAlarmShownMode.szValue, "Marquee"))
                {
                    return false;
                }
                return true;
            }
        }
        #endregion

        #region Common/Scr_PopupAlarm/WindowSize
        static AttrInfo m_pPopupAlarmWindowSize = null;			//< Alarm 使用警告對話盒時,對話盒的大小
        /// <summary>
        /// Maps a size index to a ratio in steps of 0.16 from 1.0.
        /// </summary>
        public static double PopupAlarmWindowStretch
        {
            get
            {
                double dRatio = 1.0;
                if (m_pPopupAlarmWindowSize == null)
                {
                    m_pPopupAlarmWindowSize = new AttrInfo("Common/Scr_PopupAlarm/WindowSize");
                }
                int nType = m_pPopupAlarmWindowSize.GetNonNegativeValue(0);
                // 0 gives 1.0, 1 gives 1.16 and 2 gives 1.32. Any other index matches no case and
                // keeps the starting 1.0. Example: WindowSize 2 returns 1.32.
                switch (nType)
                {
                    case 0:
                        dRatio = 1.0;
                         break;
                    case 1:
                        dRatio = 1.16;
                         break;
                    case 2:
                        dRatio = 1.32;
                         break;
                }
                return dRatio;
            }
        }
        #endregion

        #region Common/Scr_PopupAlarm/FontSize
        static AttrInfo m_pPopupAlarmFontSize = null;				//< Alarm Window Font Size
        /// <summary>
        /// Clamped to the range 7 to 100 with 12 passed in, following the same rule as
        /// ScrParam_ProgFontSize.
        /// </summary>
        public static float PopupAlarmFontSize
        {
            get
            {
                if (m_pPopupAlarmFontSize == null)
                {
                    m_pPopupAlarmFontSize = new AttrInfo("Common/Scr_PopupAlarm/FontSize");
                }
                float fSize = m_pPopupAlarmFontSize.GetSingleValue(12);
                if (fSize > 100)
                {
                    fSize = 100;
                }
                else if (fSize < 7)
                {
                    fSize = 7;
                }
                return fSize;
            }
        }
        #endregion

        #region ScrAlarm
        static AttrInfo m_pScrAlarmPendForeColor = null;			//< AlarmPending Fore Color
        /// <summary>
        /// Red is passed for pending alarms, as opposed to white text on black for regular alarm
        /// entries.
        /// </summary>
        public static Color ScrAlarmPendForeColor
        {
            get
            {
                if (m_pScrAlarmPendForeColor == null)
                {
                    m_pScrAlarmPendForeColor = new AttrInfo("ScrAlarm/PendingForeColor");
                }
                return m_pScrAlarmPendForeColor.GetColorValue(Color.Red);
            }
        }
        static AttrInfo m_pScrAlarmForeColor = null;				//< Alarm Fore Color
        public static Color ScrAlarmForeColor
        {
            get
            {
                if (m_pScrAlarmForeColor == null)
                {
                    m_pScrAlarmForeColor = new AttrInfo("ScrAlarm/ForeColor");
                }
                return m_pScrAlarmForeColor.GetColorValue(Color.White);
            }
        }

        static AttrInfo m_pScrAlarmBackColor = null;				//< Alarm Back Color
        public static Color ScrAlarmBackColor
        {
            get
            {
                if (m_pScrAlarmBackColor == null)
                {
                    m_pScrAlarmBackColor = new AttrInfo("ScrAlarm/BackColor");
                }
                return m_pScrAlarmBackColor.GetColorValue(Color.Black);
            }
        }
        #endregion

        #region Scr_Monitor
        static AttrInfo m_pScrMonitorForeColor = null;			//< Monitor Fore Color
        public static Color ScrMonitorForeColor
        {
            get
            {
                if (m_pScrMonitorForeColor == null)
                {
                    m_pScrMonitorForeColor = new AttrInfo("Scr_Monitor/ForeColor");
                }
                // The same FromArgb triple is passed as the foreground for the MDI, text editor
                // and file manager screens.
                return m_pScrMonitorForeColor.GetColorValue(Color.FromArgb(0x33, 0xCC, 0x66));
            }
        }

        static AttrInfo m_pScrMonitorBackColor = null;				//< Monitor Back Color
        public static Color ScrMonitorBackColor
        {
            get
            {
                if (m_pScrMonitorBackColor == null)
                {
                    m_pScrMonitorBackColor = new AttrInfo("Scr_Monitor/BackColor");
                }
                return m_pScrMonitorBackColor.GetColorValue(Color.Black);
            }
        }

        static AttrInfo m_pScrMonitorBarColor = null;				//< Monitor Scroll Bar Color
        public static Color ScrMonitorBarColor
        {
            get
            {
                if (m_pScrMonitorBarColor == null)
                {
                    m_pScrMonitorBarColor = new AttrInfo("Scr_Monitor/BarColor");
                }
                return m_pScrMonitorBarColor.GetColorValue(Color.Yellow);
            }
        }
        #endregion

        #region Scr_MDI
        static AttrInfo m_pScrMDIForeColor = null;				//< MDI Text Fore Color
        public static Color ScrMDIForeColor
        {
            get
            {
                if (m_pScrMDIForeColor == null)
                {
                    m_pScrMDIForeColor = new AttrInfo("Scr_MDI/ForeColor");
                }
                return m_pScrMDIForeColor.GetColorValue(Color.FromArgb(0x33, 0xCC, 0x66));
            }
        }

        static AttrInfo m_pScrMDIBackColor = null;				//< MDI Text Back Color
        public static Color ScrMDIBackColor
        {
            get
            {
                if (m_pScrMDIBackColor == null)
                {
                    m_pScrMDIBackColor = new AttrInfo("Scr_MDI/BackColor");
                }
                return m_pScrMDIBackColor.GetColorValue(Color.Black);
            }
        }
        #endregion

        #region ScrTxtEditor
        static AttrInfo m_pScrTxtEditorForeColor = null;			//< Text Editor Fore Color
        public static Color ScrTxtEditorForeColor
        {
            get
            {
                if (m_pScrTxtEditorForeColor == null)
                {
                    m_pScrTxtEditorForeColor = new AttrInfo("ScrTxtEditor/ForeColor");
                }
                return m_pScrTxtEditorForeColor.GetColorValue(Color.FromArgb(0x33, 0xCC, 0x66));
            }
        }

        static AttrInfo m_pScrTxtEditorBackColor = null;			//< Text Editor Back Color
        public static Color ScrTxtEditorBackColor
        {
            get
            {
                if (m_pScrTxtEditorBackColor == null)
                {
                    m_pScrTxtEditorBackColor = new AttrInfo("ScrTxtEditor/BackColor");
                }
                return m_pScrTxtEditorBackColor.GetColorValue(Color.Black);
            }
        }

        static AttrInfo m_pScrTxtTitleForeColor = null;			//< Text Editor Title Fore Color
        public static Color ScrTxtTitleForeColor
        {
            get
            {
                if (m_pScrTxtTitleForeColor == null)
                {
                    m_pScrTxtTitleForeColor = new AttrInfo("ScrTxtEditor/TitleForeColor");
                }
                return m_pScrTxtTitleForeColor.GetColorValue(Color.White);
            }
        }

        static AttrInfo m_pScrTxtTitleBackColor = null;			//< Text Editor Title Back Color
        public static Color ScrTxtTitleBackColor
        {
            get
            {
                if (m_pScrTxtTitleBackColor == null)
                {
                    m_pScrTxtTitleBackColor = new AttrInfo("ScrTxtEditor/TitleBackColor");
                }
                return m_pScrTxtTitleBackColor.GetColorValue(Color.Black);
            }
        }
        #endregion

        #region Scr_FileMgr
        static AttrInfo m_pScrFileMgrForeColor = null;				//< File Manager Fore Color
        public static Color ScrFileMgrForeColor
        {
            get
            {
                if (m_pScrFileMgrForeColor == null)
                {
                    m_pScrFileMgrForeColor = new AttrInfo("Scr_FileMgr/ForeColor");
                }
                return m_pScrFileMgrForeColor.GetColorValue(Color.FromArgb(0x33, 0xCC, 0x66));
            }
        }

        static AttrInfo m_pScrFileMgrBackColor = null;				//< File Manager Back Color
        public static Color ScrFileMgrBackColor
        {
            get
            {
                if (m_pScrFileMgrBackColor == null)
                {
                    m_pScrFileMgrBackColor = new AttrInfo("Scr_FileMgr/BackColor");
                }
                return m_pScrFileMgrBackColor.GetColorValue(Color.Black);
            }
        }

        static AttrInfo m_pScrFileMgrSelForeColor = null;			//< File Manager Sel Fore Color
        public static Color ScrFileMgrSelForeColor
        {
            get
            {
                if (m_pScrFileMgrSelForeColor == null)
                {
                    m_pScrFileMgrSelForeColor = new AttrInfo("Scr_FileMgr/SelForeColor");
                }
                return m_pScrFileMgrSelForeColor.GetColorValue(Color.Blue);
            }
        }

        static AttrInfo m_pScrFileMgrSelBackColor = null;			//< File Manager Sel Back Color
        public static Color ScrFileMgrSelBackColor
        {
            get
            {
                if (m_pScrFileMgrSelBackColor == null)
                {
                    m_pScrFileMgrSelBackColor = new AttrInfo("Scr_FileMgr/SelBackColor");
                }
                return m_pScrFileMgrSelBackColor.GetColorValue(Color.Yellow);
            }
        }

        static AttrInfo m_pScrFileMgrTitleForeColor = null;		//< File Manager Title Fore Color
        public static Color ScrFileMgrTitleForeColor
        {
            get
            {
                if (m_pScrFileMgrTitleForeColor == null)
                {
                    m_pScrFileMgrTitleForeColor = new AttrInfo("Scr_FileMgr/TitleForeColor");
                }
                return m_pScrFileMgrTitleForeColor.GetColorValue(Color.White);
            }
        }

        static AttrInfo m_pScrFileMgrTitleBackColor = null;		//< File Manager Title Back Color
        public static Color ScrFileMgrTitleBackColor
        {
            get
            {
                if (m_pScrFileMgrTitleBackColor == null)
                {
                    m_pScrFileMgrTitleBackColor = new AttrInfo("Scr_FileMgr/TitleBackColor");
                }
                return m_pScrFileMgrTitleBackColor.GetColorValue(Color.Black);
            }
        }
        #endregion

        #region Common/Simulation/BackColor
        static AttrInfo m_pSimulationBackColor = null;				//< Simulation Back Color
        public static Color SimulationBackColor
        {
            get
            {
                if (m_pSimulationBackColor == null)
                {
                    m_pSimulationBackColor = new AttrInfo("Common/Simulation/BackColor");
                }
                return m_pSimulationBackColor.GetColorValue(Color.Black);
            }
        }
        #endregion

        #region Scr_Simu
        static AttrInfo m_pSimuProgBackColor = null;				//< Simu Program Mode, Back Color
        public static Color Simu_SimuProgBackColor
        {
            get
            {
                if (m_pSimuProgBackColor == null)
                {
                    m_pSimuProgBackColor = new AttrInfo("Scr_Simu/SimuProg/BackColor");
                }
                return m_pSimuProgBackColor.GetColorValue(Color.White);
            }
        }

        static AttrInfo m_pSimuProgForeColor = null;				//< Simu Program Mode, Fore Color
        public static Color Simu_SimuProgForeColor
        {
            get
            {
                if (m_pSimuProgForeColor == null)
                {
                    m_pSimuProgForeColor = new AttrInfo("Scr_Simu/SimuProg/ForeColor");
                }
                return m_pSimuProgForeColor.GetColorValue(Color.Black);
            }
        }

        static AttrInfo m_pSimuAlarmBackColor = null;				//< Simu Alarm Mode, Back Color
        public static Color Simu_SimuAlarmBackColor
        {
            get
            {
                if (m_pSimuAlarmBackColor == null)
                {
                    m_pSimuAlarmBackColor = new AttrInfo("Scr_Simu/SimuProg/BackColor");
                }
                return m_pSimuAlarmBackColor.GetColorValue(Color.White);
            }
        }

        static AttrInfo m_pSimuAlarmForeColor = null;				//< Simu Alarm Mode,Fore Color
        public static Color Simu_SimuAlarmForeColor
        {
            get
            {
                if (m_pSimuAlarmForeColor == null)
                {
                    m_pSimuAlarmForeColor = new AttrInfo("Scr_Simu/SimuProg/ForeColor");
                }
                return m_pSimuAlarmForeColor.GetColorValue(Color.Black);
            }
        }
        #endregion

        #region FileList
        static AttrInfo m_pFileListLength_Name = null;				//< File Name Length
        /// <summary>
        /// The column widths pass 150, 80, 120, 150 and 380 to GetIntValue. Unlike the font sizes,
        /// no range clamp is applied here.
        /// </summary>
        public static int FileListLength_Name
        {
            get
            {
                if (m_pFileListLength_Name == null)
                {
                    m_pFileListLength_Name = new AttrInfo("FileList/NameColLength");
                }
                return m_pFileListLength_Name.GetIntValue(150);
            }
        }

        static AttrInfo m_pFileListLength_Multi = null;				//< Multi Length
        public static int FileListLength_Multi
        {
            get
            {
                if (m_pFileListLength_Multi == null)
                {
                    m_pFileListLength_Multi = new AttrInfo("FileList/MultiColLength");
                }
                return m_pFileListLength_Multi.GetIntValue(80);
            }
        }

        static AttrInfo m_pFileListLength_Size = null;				//< Size Length
        public static int FileListLength_Size
        {
            get
            {
                if (m_pFileListLength_Size == null)
                {
                    m_pFileListLength_Size = new AttrInfo("FileList/SizeColLength");
                }
                return m_pFileListLength_Size.GetIntValue(120);
            }
        }

        static AttrInfo m_pFileListLength_Time = null;				//< Time Length
        public static int FileListLength_Time
        {
            get
            {
                if (m_pFileListLength_Time == null)
                {
                    m_pFileListLength_Time = new AttrInfo("FileList/TimeColLength");
                }
                return m_pFileListLength_Time.GetIntValue(150);
            }
        }

        static AttrInfo m_pFileListLength_Comment = null;			//< Comment Length
        public static int FileListLength_Comment
        {
            get
            {
                if (m_pFileListLength_Comment == null)
                {
                    m_pFileListLength_Comment = new AttrInfo("FileList/CommentColLength");
                }
                return m_pFileListLength_Comment.GetIntValue(380);
            }
        }

        static AttrInfo m_bShowComment = null;						//< Show Comment
        public static bool isShowComment
        {
            get
            {
                if (m_bShowComment == null)
                {
                    m_bShowComment = new AttrInfo("FileList/isShowComment");
                }
                // GetBoolValue is given true, so the comment column is shown unless configured
                // otherwise.
                return m_bShowComment.GetBoolValue(true);
            }
        }

        static AttrInfo m_pFileList_FontSize = null;				//< Font Length
        public static float FileList_FontSize
        {
            get
            {
                if (m_pFileList_FontSize == null)
                {
                    m_pFileList_FontSize = new AttrInfo("FileList/FontSize");
                }
                // Clamped to the range 7 to 100, like the other font sizes.
                float fSize = m_pFileList_FontSize.GetSingleValue(12);
                if (fSize > 100)
                {
                    fSize = 100;
                }
                else if (fSize < 7)
                {
                    fSize = 7;
                }
                return fSize;
            }
        }

        static AttrInfo m_pFileListSortingType = null;				//< Sorting type
        /// <summary>
        /// Values 0 to 6 map, in order, to the seven sorting choices in the switch.
        /// </summary>
        public static EFileListSortingType FileListSortingType
        {
            get
            {
                if (m_pFileListSortingType == null)
                {
                    m_pFileListSortingType = new AttrInfo("FileList/Sorting/Type");
                }
                int nType = m_pFileListSortingType.GetNonNegativeValue(0);
                switch (nType)
                {
                    case 0:
                        return EFileListSortingType.ByName_AtoZ;
                    case 1:
                        return EFileListSortingType.ByName_ZtoA;
                    case 2:
                        return EFileListSortingType.ByDate_LateToEarly;
                    case 3:
                        return EFileListSortingType.ByDate_EarlyToLate;
                    case 4:
                        return EFileListSortingType.BySize_SmallToBig;
                    case 5:
                        return EFileListSortingType.BySize_BigToSmall;
                    case 6:
                        return EFileListSortingType.ByName_NumberCombine;
                }
                // Any index above 6 falls back to the same A to Z order as 0.
                return EFileListSortingType.ByName_AtoZ;
            }
        }
        #endregion

        /// <summary>
        /// 最愛項目的清單
        /// </summary>
        internal static List<FavorInfo.BtnInfo> FavorSetting
        {
            // Each read rebuilds a new list from NodeInfo, so it reflects ModifyNodeInfo changes
            // but costs a full scan. A malformed Favorite path throws from this getter.
            get
            {
                return GetFavoriteInfoList();
            }
        }

        static AttrInfo m_pSIPStyle = null;							//< SIP Style
        /// <summary>
        /// Returns the defined text as-is, or LargeKB when undefined.
        /// </summary>
        public static String SIPStyle
        {
            get
            {
                if (m_pSIPStyle == null)
                {
                    m_pSIPStyle = new AttrInfo("SIPStyle");
                }
                if (m_pSIPStyle.bDefined)
                {
                    return m_pSIPStyle.szValue;
                }
                else
                {
                    return "LargeKB";
                }
            }
        }
        /// <summary>
        /// return custom config file path.
        /// </summary>
        public static string CustomCofigFilePath
        {
            // This is the path Init received for the custom layer. ModifyNodeInfo writes to this
            // same file.
            get
            {
                return m_szCustomCfgFile;
            }
        }

        #region Settings
        /// <summary>
        /// Returns the value LoadScreenType set during Init. Before Init it is the enum's default
        /// value.
        /// </summary>
        static public MMIConfigSpace.EMMIScreenType GetCncType()
        {
            return m_MMIScreenType;
        }

        static public bool isKeywordEnable()
        {
            // Each call re-reads the KeywordType property and tests the KeywordEnable bit.
            // Example: if the cast value includes that bit, the & result is non-zero and this
            // returns true.
            bool bEnable = (ScrTxtEditor_KeywordType & EKeywordType.KeywordEnable) > 0;
            return bEnable;
        }

        static public Size GetWindowDisplaySize()
        {
            // The 800 by 600 starting size is always overwritten by Machine.Param's resolution.
            Size sizeDisplay = new Size(800, 600);
            sizeDisplay.Width = Machine.Param.ScrResolutionWidth;
            sizeDisplay.Height = Machine.Param.ScrResolutionHeight;
            return sizeDisplay;
        }

        static AttrInfo m_pFastKeyEnable = null;
        //快捷鍵啟用
        static public bool FastKeyEnable
        {
            get
            {
                if (m_pFastKeyEnable == null)
                {
                    m_pFastKeyEnable = new AttrInfo("FastKeyEnable");
                }
                // GetBoolValue is given true, so fast keys stay enabled unless configured
                // otherwise.
                return m_pFastKeyEnable.GetBoolValue(true);
            }
        }

        static public bool isGrammarCheckEnable()
        {
            // Same pattern as isKeywordEnable, but tests the GrammarCheck bit. isModifyColorEnable
            // below tests Modify.
            bool bEnable = (ScrTxtEditor_KeywordType & EKeywordType.GrammarCheck) > 0;
            return bEnable;
        }

        static public bool isModifyColorEnable()
        {
            bool bEnable = (ScrTxtEditor_KeywordType & EKeywordType.Modify) > 0;
            return bEnable;
        }

        static AttrInfo m_pCycleDataBootReload = null;
        static public bool isCycleDataBootReload
        {
            get
            {
                if (m_pCycleDataBootReload == null)
                {
                    m_pCycleDataBootReload = new AttrInfo("Scr_CustomXML/CycleDataBootReload");
                }
                // GetBoolValue is given true, so reloading is on unless configured otherwise.
                return m_pCycleDataBootReload.GetBoolValue(true);
            }
        }

        static AttrInfo m_pMoveSensitivity = null;
        static public int MoveSensitivity
        {
            get
            {
                if (m_pMoveSensitivity == null)
                {
                    m_pMoveSensitivity = new AttrInfo("MoveSensitivity");
                }
                // Only 1 to 5 are accepted. Zero, negative values and anything from 6 upward give
                // 3.
                int nSensitivity = m_pMoveSensitivity.GetIntValue();
                if (nSensitivity > 0 && nSensitivity < 6)
                {
                    return nSensitivity;
                }
                else
                {
                    return 3;
                }
            }
        }

        #endregion

        #region Nested type(s)

        /// <summary>
        /// Keeps wifi places in memory and mirrors them to the
        /// XMLRegistry/ComputerInfo/WifiPlaceList section of a separate file. Init must run first,
        /// to set the path and import the saved entries. Add and Put change the list and
        /// immediately rewrite the whole section through Flush.
        /// </summary>
        internal class WifiConfigInfo
        {
            public class WifiPlace
            {
                public string szSSIDName = "";			//< SSID Name
                public string szPassword = "";			//< Password
                public string szIPInit = "";			//< IP init
                public string szWifiSetup = "";			//< Wifi dynamic init

                public WifiPlace() { }
            };
            /// <summary>
            /// Import appends to this list without clearing it, so calling Init twice loads every
            /// saved place twice.
            /// </summary>
            private static List<WifiPlace> m_PlaceList = new List<WifiPlace>();
            private static string m_szFilePath = "";

            /// <summary>
            /// Sets the path before Import, so any later Flush writes back to the same file it
            /// read.
            /// </summary>
            public static void Init(string szFilePath)
            {
                m_szFilePath = szFilePath;
                Import(szFilePath);
            }

            /// <summary>
            /// Loads the existing file first, so sections other than WifiPlaceList survive. If the
            /// file is missing or unreadable, the document stays empty and the whole
            /// XMLRegistry/ComputerInfo/WifiPlaceList chain is built from scratch.
            /// </summary>
            public static void Flush()
            {
                WifiPlace place;
                XmlDocument myDocument = new XmlDocument { XmlResolver = null };
                try
                {
                    // A failed load is ignored on purpose, so Flush can still create the file.
                    myDocument.Load(m_szFilePath);
                }
                catch
                {

                }
                try
                {
                    XmlElement my_rootelemnt = (XmlElement)myDocument.SelectSingleNode("XMLRegistry");
                    if (my_rootelemnt == null)
                    {
                        my_rootelemnt = myDocument.CreateElement("XMLRegistry");
                        myDocument.AppendChild(my_rootelemnt);
                    }
                    XmlElement my_computerinfo = (XmlElement)my_rootelemnt.SelectSingleNode("ComputerInfo");
                    if (my_computerinfo == null)
                    {
                        my_computerinfo = myDocument.CreateElement("ComputerInfo");
                        my_rootelemnt.AppendChild(my_computerinfo);
                    }
                    XmlElement my_wifiplacelist = (XmlElement)my_computerinfo.SelectSingleNode("WifiPlaceList");
                    if (my_wifiplacelist == null)
                    {
                        my_wifiplacelist = myDocument.CreateElement("WifiPlaceList");
                        my_computerinfo.AppendChild(my_wifiplacelist);
                    }
                    // The list element is emptied, including its attributes, and rebuilt from
                    // m_PlaceList in index order. The file section therefore matches memory
                    // exactly.
                    my_wifiplacelist.RemoveAll();

                    // Each place becomes a WifiPlace element with SSIDName, Password, IPInit and
                    // WifiSetup children, in that order.
                    for (int i = 0; i < m_PlaceList.Count; i++)
                    {
                        place = GetWifiPlace(i);
                        XmlElement my_wifiplace = myDocument.CreateElement("WifiPlace");
                        my_wifiplacelist.AppendChild(my_wifiplace);

                        XmlElement my_ssidname = myDocument.CreateElement("SSIDName");
                        my_ssidname.InnerText = place.szSSIDName;
                        my_wifiplace.AppendChild(my_ssidname);

                        my_ssidname = myDocument.CreateElement("Password");
                        my_ssidname.InnerText = place.szPassword;
                        my_wifiplace.AppendChild(my_ssidname);

                        my_ssidname = myDocument.CreateElement("IPInit");
                        my_ssidname.InnerText = place.szIPInit;
                        my_wifiplace.AppendChild(my_ssidname);

                        my_ssidname = myDocument.CreateElement("WifiSetup");
                        my_ssidname.InnerText = place.szWifiSetup;
                        my_wifiplace.AppendChild(my_ssidname);
                    }
                    // Errors while building or saving are swallowed. The in-memory list keeps its
                    // change even when Save fails.
                    myDocument.Save(m_szFilePath);
                }
                catch
                {

                }
            }

            /// <summary>
            /// Appends at the end, then rewrites the file at once.
            /// </summary>
            public static void AddWifiPlace(WifiPlace newVal)
            {
                m_PlaceList.Add(newVal);
                Flush();
            }

            /// <summary>
            /// An index past the end returns a fresh, empty WifiPlace that is not added to the
            /// list. A negative index passes the check and throws from the list indexer.
            /// </summary>
            public static WifiPlace GetWifiPlace(int nNo)
            {
                WifiPlace ret;
                if (nNo < m_PlaceList.Count)
                {
                    ret = m_PlaceList[nNo];
                }
                else
                {
                    ret = new WifiPlace();
                }

                return ret;
            }

            /// <summary>
            /// An index in range replaces that entry. Any index at or past Count appends instead,
            /// so index 10 on a two-entry list ends up at index 2. The file is rewritten in both
            /// cases.
            /// </summary>
            public static void PutWifiPlace(int nNo, WifiPlace newVal)
            {
                if (nNo < m_PlaceList.Count)
                {
                    m_PlaceList[nNo] = newVal;
                }
                else
                {
                    m_PlaceList.Add(newVal);
                }
                Flush();
            }
            /// <summary>
            /// Streams the file through a small state machine. Flags switch on at the ComputerInfo,
            /// WifiPlaceList and WifiPlace start tags. Field elements are read with ReadString
            /// while inside a place, and each WifiPlace end tag appends the place.
            /// </summary>
            private static void Import(string szConfigFilePath)
            {
                bool myComputerInfoCheck = false;
                bool myWifiPlaceListCheck = false;
                bool myWifiPlace = false;

                WifiPlace place = null;

                // The file name comes from Init. With XmlResolver set to null, external resources
                // referenced by the file are not fetched.
                XmlTextReader reader = new XmlTextReader(szConfigFilePath);
                reader.XmlResolver = null;
                try
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // The checks are nested, so a field element counts only inside a
                                // place that sits in a list under ComputerInfo. Names are compared
                                // through Str.Equ against lowercase strings.
                                if (Str.Equ(reader.Name, "computerinfo")) myComputerInfoCheck = true;
                                if (myComputerInfoCheck)
                                {
                                    if (Str.Equ(reader.Name, "wifiplacelist")) myWifiPlaceListCheck = true;
                                    if (myWifiPlaceListCheck)
                                    {
                                        if (Str.Equ(reader.Name, "wifiplace"))
                                        {
                                            myWifiPlace = true;
                                            place = new WifiPlace();
                                        }
                                        if (myWifiPlace && place != null)
                                        {
                                            // ReadString leaves the reader at the field's end tag,
                                            // and the next Read moves on to the following sibling.
                                            if (Str.Equ(reader.Name, "ssidname"))
                                                place.szSSIDName = reader.ReadString();
                                            else if (Str.Equ(reader.Name, "password"))
                                                place.szPassword = reader.ReadString();
                                            else if (Str.Equ(reader.Name, "ipinit"))
                                                place.szIPInit = reader.ReadString();
                                            else if (Str.Equ(reader.Name, "wifisetup"))
                                                place.szWifiSetup = reader.ReadString();
                                        }

                                    }
                                }
                                break;

                            // Leaving the list only clears its flag. Ending a place adds the
                            // current place object to m_PlaceList.
                            case XmlNodeType.EndElement:
                                if (Str.Equ(reader.Name, "wifiplacelist")) myWifiPlaceListCheck = false;
                                else if (Str.Equ(reader.Name, "wifiplace"))
                                {
                                    myWifiPlace = false;
                                    m_PlaceList.Add(place);
                                }
                                else if (Str.Equ(reader.Name, "computerinfo"))
                                {
                                    myComputerInfoCheck = false;
                                    // Closing the reader makes the next Read return false, so
                                    // parsing stops after the first ComputerInfo section.
                                    reader.Close();
                                }
                                break;
                        }
                    }
                }
                catch
                {
                    // Any exception while reading is caught and the reader is closed. Places
                    // appended before the error stay in the list.
                    if (reader != null) reader.Close();
                }
            }
        }

        /// <summary>
        /// Same arrangement as WifiConfigInfo, but for network places. They are stored under
        /// ComputerInfo/NetWorkPlaceList with RemoteName, UserName and Password children, in the
        /// same registry-style file layout.
        /// </summary>
        public class ConfigInfo
        {
            public class NetPlace
            {
                public string szRemoteName = "";					//< remote computer name
                public string szUserName = "";						//< User Name
                public string szPassword = "";						//< Password

                public NetPlace() { }
            };

            public static string szRemoteComputerName = "CallenoCNC";	//< local remote name
            public static string szRemoteFolderName = @"\Public\.";		//< local share folder
            /// <summary>
            /// Like the wifi list, Import appends here without clearing, so calling Init twice
            /// duplicates entries.
            /// </summary>
            private static List<NetPlace> m_PlaceList = new List<NetPlace>();
            private static string m_szFilePath = "";

            public static void Init(string szFilePath)
            {
                m_szFilePath = szFilePath;
                Import(szFilePath);
            }

            /// <summary>
            /// Loads the existing file, ignoring failures, so other sections are kept or the chain
            /// is created from scratch. It then replaces the NetWorkPlaceList contents with the
            /// in-memory list and saves.
            /// </summary>
            public static void Flush()
            {
                NetPlace place;
                XmlDocument myDocument = new XmlDocument { XmlResolver = null };
                try
                {
                    myDocument.Load(m_szFilePath);
                }
                catch
                {

                }
                try
                {
                    XmlElement my_rootelemnt = (XmlElement)myDocument.SelectSingleNode("XMLRegistry");
                    if (my_rootelemnt == null)
                    {
                        my_rootelemnt = myDocument.CreateElement("XMLRegistry");
                        myDocument.AppendChild(my_rootelemnt);
                    }
                    XmlElement my_computerinfo = (XmlElement)my_rootelemnt.SelectSingleNode("ComputerInfo");
                    if (my_computerinfo == null)
                    {
                        my_computerinfo = myDocument.CreateElement("ComputerInfo");
                        my_rootelemnt.AppendChild(my_computerinfo);
                    }
                    XmlElement my_networkplacelist = (XmlElement)my_computerinfo.SelectSingleNode("NetWorkPlaceList");
                    if (my_networkplacelist == null)
                    {
                        my_networkplacelist = myDocument.CreateElement("NetWorkPlaceList");
                        my_computerinfo.AppendChild(my_networkplacelist);
                    }
                    // Emptied and rebuilt in index order, so the saved section always matches
                    // m_PlaceList.
                    my_networkplacelist.RemoveAll();

                    for (int i = 0; i < m_PlaceList.Count; i++)
                    {
                        place = GetNetWorkPlace(i);
                        XmlElement my_network = myDocument.CreateElement("NetWorkPlace");
                        my_networkplacelist.AppendChild(my_network);

                        XmlElement my_remotename = myDocument.CreateElement("RemoteName");
                        my_remotename.InnerText = place.szRemoteName;
                        my_network.AppendChild(my_remotename);

                        my_remotename = myDocument.CreateElement("UserName");
                        my_remotename.InnerText = place.szUserName;
                        my_network.AppendChild(my_remotename);

                        my_remotename = myDocument.CreateElement("Password");
                        my_remotename.InnerText = place.szPassword;
                        my_network.AppendChild(my_remotename);
                    }
                    // Save errors are swallowed by the catch below, and the in-memory change
                    // stays.
                    myDocument.Save(m_szFilePath);
                }
                catch
                {

                }
            }

            /// <summary>
            /// Appends at the end and writes the file immediately.
            /// </summary>
            public static void AddNetWorkPlace(NetPlace newVal)
            {
                m_PlaceList.Add(newVal);
                Flush();
            }

            /// <summary>
            /// An index past the end returns a new, empty NetPlace that is not stored in the list.
            /// </summary>
            public static NetPlace GetNetWorkPlace(int nNo)
            {
                NetPlace ret;
                if (nNo < m_PlaceList.Count)
                {
                    ret = m_PlaceList[nNo];
                }
                else
                {
                    ret = new NetPlace();
                }
                return ret;
            }

            /// <summary>
            /// This behaves differently from PutWifiPlace. An index in range replaces that entry. A
            /// new entry is added only when the list is empty. An index at or past Count on a
            /// non-empty list changes nothing and writes nothing.
            /// </summary>
            public static void PutNetWorkPlace(int nNo, NetPlace newVal)
            {
                if (nNo < m_PlaceList.Count)
                {
                    m_PlaceList[nNo] = newVal;
                    Flush();
                }
                // Example: with an empty list, any nNo stores the entry at index 0 and flushes.
                // With a non-empty list, this branch never runs.
                if (m_PlaceList.Count == 0)
                {
                    m_PlaceList.Add(newVal);
                    Flush();
                }
            }

            /// <summary>
            /// Same streaming state machine as the wifi Import, keyed on ComputerInfo,
            /// NetWorkPlaceList and NetWorkPlace. Only three fields are read.
            /// </summary>
            private static void Import(string szConfigFilePath)
            {
                bool myComputerInfoCheck = false;
                bool myNetWorkPlaceListCheck = false;
                bool myNetWorkPlace = false;

                NetPlace place = null;

                XmlTextReader reader = new XmlTextReader(szConfigFilePath);
                reader.XmlResolver = null;
                try
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (Str.Equ(reader.Name, "computerinfo")) myComputerInfoCheck = true;
                                if (myComputerInfoCheck)
                                {
                                    if (Str.Equ(reader.Name, "networkplacelist")) myNetWorkPlaceListCheck = true;
                                    if (myNetWorkPlaceListCheck)
                                    {
                                        if (Str.Equ(reader.Name, "networkplace"))
                                        {
                                            myNetWorkPlace = true;
                                            place = new NetPlace();
                                        }
                                        if (myNetWorkPlace && place != null)
                                        {
                                            if (Str.Equ(reader.Name, "remotename"))
                                                place.szRemoteName = reader.ReadString();
                                            else if (Str.Equ(reader.Name, "username"))
                                                place.szUserName = reader.ReadString();
                                            else if (Str.Equ(reader.Name, "password"))
                                                place.szPassword = reader.ReadString();
                                        }

                                    }
                                }
                                break;

                            case XmlNodeType.EndElement:
                                if (Str.Equ(reader.Name, "networkplacelist")) myNetWorkPlaceListCheck = false;
                                else if (Str.Equ(reader.Name, "networkplace"))
                                {
                                    myNetWorkPlace = false;
                                    // Each NetWorkPlace end tag appends the place built since its
                                    // start tag.
                                    m_PlaceList.Add(place);
                                }
                                else if (Str.Equ(reader.Name, "computerinfo"))
                                {
                                    myComputerInfoCheck = false;
                                    // Closing here ends the loop after the first ComputerInfo
                                    // section.
                                    reader.Close();
                                }
                                break;
                        }
                    }
                }
                catch
                {
                    // Any exception is caught and the reader is closed. Entries read before the
                    // failure stay in the list.
                    if (reader != null) reader.Close();
                }
            }
        }
        #endregion
    }
}
