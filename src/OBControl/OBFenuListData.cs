/*
 * Loads menu (fenu) definitions from an XML file into a list kept in name order, and turns one
 * chosen menu into button records on request. AddFenuListData stores each fenu element as raw XML
 * text, named from its name attribute, and sorts the list when the root end tag is reached.
 * ReadFenu then finds a menu by binary search and parses its buttons through BuildButtonArray and
 * SetMenuFile. A fenu named CanCycleMain that repeats an earlier one is merged into it instead of
 * added. The button list handed out is one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Collections;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.OBControl
{
    internal class OBFenuListData
    {
        private string m_szFileName = "";
        private int[] m_nStepArray = new int[100];
        /// <summary>
        /// Fenus as a name plus outer XML text. The list is sorted by myNameCompare only once
        /// AddFenuListData reaches the root end tag, and ReadFenu's binary search needs that order.
        /// </summary>
        private List<FenuType> m_FenuArray = new List<FenuType>();
        // 現在展示在OBMouse中的Button之陣列
        private List<ButtonType> m_ActiveFenu = new List<ButtonType>();
        /// <summary>
        /// szXmlData holds the whole fenu element as text and is parsed again each time the menu is
        /// read.
        /// </summary>
        public class FenuType
        {
            public string szFenuName;
            public string szXmlData;
        }
        /// <summary>
        /// Each field holds the text of the matching child element of a button, or null where that
        /// element is missing; szBtnName comes from the name attribute.
        /// </summary>
        public class ButtonType
        {
            public string szBtnName;
            public string szPosition;
            public string szAction;
            public string szTitle;
            public string szPicture;
            public string szLink;
            public string szHint;
            public string szState;
            public string szVisible;
            public string szMenuFile;
        }
        // 取得目前Xml中的第nIndex個Fenu之名稱
        public string GetFenuName(int nIndex)
        {
            // The index is into the sorted order once loading is done; an index out of range
            // throws ArgumentOutOfRangeException.
            FenuType ft = m_FenuArray[nIndex];

            return ft.szFenuName;
        }
        public OBFenuListData()
        {
        }
        /// <summary>
        /// Loads the file at once; a missing file leaves the list empty.
        /// </summary>
        public OBFenuListData(string szXmlPath)
        {
            m_szFileName = szXmlPath;
            AddFenuListData(szXmlPath);
        }
        // 取得Fenu個數
        public int Length()
        {
            return m_FenuArray.Count;
        }
        // 清除m_FenuArray之資料
        public void Clear()
        {
            // Only the fenu list is emptied; buttons from earlier ReadFenu calls stay in
            // m_ActiveFenu.
            m_FenuArray.Clear();
        }
        /// <summary>
        /// Returns the shared m_ActiveFenu after adding the named menu's buttons to it, or null
        /// when no menu has that name. The list is not emptied first, so after two menus are read
        /// it holds the buttons of both, with a later button replacing an earlier one of the same
        /// name.
        /// </summary>
        public List<ButtonType> ReadFenu(string szFenuName)
        {
            int nFind;
            FenuType ftCompare = new FenuType();

            ftCompare.szFenuName = szFenuName;
            myNameCompare myCompare = new myNameCompare();
            // Searches with the same comparer used for sorting, so a match needs exact
            // string.Compare equality; when names repeat, any one of them may be found.
            nFind = m_FenuArray.BinarySearch(0, m_FenuArray.Count, ftCompare, myCompare);
            if (nFind >= 0)
            {
                FenuType ftData = m_FenuArray[nFind];
                BuildButtonArray(ftData.szXmlData);
                return m_ActiveFenu;
            }
            return null;
        }
        // 由szXmlPath指定之Xml檔，將Menu加入m_FenuArray陣列
        public void AddFenuListData(string szXmlPath)
        {
            // A missing file is ignored silently and adds nothing.
            if (File.Exists(szXmlPath) == false)
                return;
            XmlTextReader xtrReader = CallenoDES.XmlReader(szXmlPath);
            try
            {
                while (xtrReader.Read())
                {
                    XmlNodeType xRoot = xtrReader.NodeType;
                    if (xRoot == XmlNodeType.Element)
                    {
                        // NodeType為 Element 之類型為：
                        // 1. <root>
                        // 2. <fenu>
                        if (xtrReader.Name == "LastOpenState")
                        {
                            // Skip moves past the whole LastOpenState element, so none of its
                            // children are taken as menus.
                            xtrReader.Skip();
                            continue;
                        }
                        // 2. <fenu>
                        else if (Str.Equ(xtrReader.Name, "fenu"))
                        {
                            FenuType ft = new FenuType();
                            // ReadOuterXml returns the element with its children as text and moves
                            // the reader past it.
                            string szXmlData = xtrReader.ReadOuterXml();
                            ft.szFenuName = ReadFenuName(szXmlData);
                            ft.szXmlData = szXmlData;
                            // Only this name is merged; any other repeated name is added again as
                            // its own entry.
                            if (ft.szFenuName == "CanCycleMain")
                            {
                                //有CanCycleMain一定是資源或是客制的，因此處理FENU
                                bool bCanMerge = MergeFenu("CanCycleMain", ft);
                                // When no CanCycleMain exists yet, MergeFenu returns false and
                                // this one is added as the base that later ones merge into.
                                if (bCanMerge)
                                    continue;
                            }
                            m_FenuArray.Add(ft);
                        }
                    }
                    else if(xRoot == XmlNodeType.EndElement)
                    {
                        // 堆疊排序
                        if (Str.Equ(xtrReader.Name, "root"))
                        {
                            myNameCompare myCompare = new myNameCompare();
                            // This is the only sort, so the list stays unsorted until the root end
                            // tag is read; calling AddFenuListData again appends to the whole list
                            // and sorts it again.
                            m_FenuArray.Sort(myCompare);
                            xtrReader.Close();
                        }                        
                    }
                }
            }
            catch (Exception e)
            {
                if (xtrReader != null)
                    xtrReader.Close();
                // Fenus read before the error stay in the list, and it is unsorted if the root end
                // tag was not reached.
                ShowMessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Copies only each button's name attribute and inner XML into the existing menu of the
        /// same name; other attributes on the button are dropped. The existing menu is found by a
        /// linear search by name, so the array need not be sorted yet.
        /// </summary>
        private bool MergeFenu(string szFenuname,FenuType fenuAppend)
        {
            //搜尋是否有CanCycleMain的FENU
            int nSeatResult = m_FenuArray.FindIndex(delegate(FenuType f) { return string.Compare(f.szFenuName, fenuAppend.szFenuName) == 0; });
            if (nSeatResult < 0)
                return false;//沒有找到，因此得回傳PON機種FENU讓這個程序再執行
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(fenuAppend.szXmlData);
            XmlElement root = xdoc.DocumentElement;
            XmlNodeList nodelstResult = root.SelectNodes("button | Button");
            XmlDocument xdocAcceptor = new XmlDocument();
            xdocAcceptor.LoadXml(m_FenuArray[nSeatResult].szXmlData);
            // FirstChild is the stored fenu element, since text from ReadOuterXml has no XML
            // declaration before it.
            XmlNode rootAcceptor = xdocAcceptor.FirstChild;
            for (int i = 0; i < nodelstResult.Count; i++)
            {
                // Example: the base CanCycleMain has button A and the new one has A and B; the
                // base then holds A, A, B, and BuildButtonArray keeps the appended A and drops the
                // first.
                XmlElement xeBtn = xdocAcceptor.CreateElement("button");
                XmlAttribute xaBtnProperty = nodelstResult[i].Attributes["name"];
                if (xaBtnProperty != null)
                    xeBtn.SetAttribute("name", xaBtnProperty.Value);
                xeBtn.InnerXml = nodelstResult[i].InnerXml;
                rootAcceptor.AppendChild(xeBtn);
            }
            // The merged text replaces the stored XML; the appended fenu is not added separately.
            m_FenuArray[nSeatResult].szXmlData = xdocAcceptor.OuterXml;
            return true;
        }
        // 從指定Xml字串中之name屬性取得Menu名稱
        private string ReadFenuName(string szXmlData)
        {
            // Stays null when no fenu element has a name attribute; if several fenu elements are
            // nested, the last name read wins.
            string szFenuName = null;
            StringReader srData = new StringReader(szXmlData);
            XmlTextReader xtrReader = new XmlTextReader(srData);
            try
            {
                while (xtrReader.Read())
                {
                    XmlNodeType xRoot = xtrReader.NodeType;
                    if (xRoot == XmlNodeType.Element)
                    {                        
                        // 若讀到開頭則尋找 name 屬性：故開頭一定是 <fenu>
                        if (Str.Equ(xtrReader.Name, "fenu"))
                        {
                            while (xtrReader.MoveToNextAttribute())
                            {
                                if (Str.Equ(xtrReader.Name, "name"))
                                    szFenuName = xtrReader.Value;
                            }

                        }
                    }
                }
                xtrReader.Close();
                return szFenuName;
            }
            catch
            {
                // On malformed XML the name found so far is returned, which may be null.
                if (xtrReader != null)
                    xtrReader.Close();
                return szFenuName;
            }
        }

        // 依目前Fenu建立Button陣列
        private void BuildButtonArray(string szXmlData)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(szXmlData);
            XmlNode root = xdoc.DocumentElement;

            // 找到每個Button屬性
            XmlNodeList xnl;

            // Takes only direct button children, in lower-case or capitalized form; each field
            // below takes the text of the first matching child element.
            xnl = root.SelectNodes("button | Button");
            for (int i = 0; i < xnl.Count; i++)
            {
                ButtonType bt = new ButtonType();
                XmlNode xnTemp;

                XmlAttribute swt = xnl[i].Attributes["name"];
                if (swt != null)
                    bt.szBtnName = xnl[i].Attributes["name"].Value;

                xnTemp = xnl[i].SelectSingleNode("action | Action");
                if (xnTemp != null)
                    bt.szAction = xnTemp.InnerText;

                xnTemp = xnl[i].SelectSingleNode("position | Position");
                if (xnTemp != null)
                    bt.szPosition = xnTemp.InnerText;

                xnTemp = xnl[i].SelectSingleNode("title | Title");
                if (xnTemp != null)
                    bt.szTitle = xnTemp.InnerText;

                xnTemp = xnl[i].SelectSingleNode("state | State");
                if (xnTemp != null)
                    bt.szState = xnTemp.InnerText;

                xnTemp = xnl[i].SelectSingleNode("link | Link");
                if (xnTemp != null)
                    bt.szLink = xnTemp.InnerText;

                xnTemp = xnl[i].SelectSingleNode("picture | Picture");
                if (xnTemp != null)
                    bt.szPicture = xnTemp.InnerText;

                xnTemp = xnl[i].SelectSingleNode("hint | Hint");
                if (xnTemp != null)
                    bt.szHint = xnTemp.InnerText;

                SetMenuFile(bt, xnl[i]);

                // A button without a name is always appended and never replaces another.
                if (bt.szBtnName != null)
                {
                    // Buttons are only ever appended, so m_ActiveFenu is not sorted; a duplicate
                    // name is found by a linear search and the earlier button is replaced.
                    int nSeat = m_ActiveFenu.FindIndex(delegate(ButtonType b) { return string.Compare(b.szBtnName, bt.szBtnName) == 0; });
                    if (nSeat >= 0)
                        m_ActiveFenu.RemoveAt(nSeat);
                }

                m_ActiveFenu.Add(bt); //將Button加入m_ActiveFenu陣列中
            }
        }
        /// <summary>
        /// Sets szMenuFile from menufile. When storage/type and storage/index both exist, it asks
        /// CustomApi.GetDevValue for a device value and uses the first filelist menufile whose
        /// value attribute parses to that value. Example: the device value is 2 and the filelist
        /// has value="1" a and value="2" b, so szMenuFile becomes b. With no match, the menufile
        /// text stays, or null if there was none.
        /// </summary>
        private void SetMenuFile(ButtonType btn, XmlNode nodeBtn)
        {
            //讀取資源檔 --> 當做是 RESOURCE的東西
            XmlNode nodeMenu = nodeBtn.SelectSingleNode("menufile | Menufile");
            if (nodeMenu != null)
                btn.szMenuFile = nodeMenu.InnerText;
            //讀取storage
            nodeMenu = nodeBtn.SelectSingleNode("storage/type | Storage/Type");
            // If either storage element is missing, the plain menufile is kept.
            if (nodeMenu == null)
                return;
            string szDevType = nodeMenu.InnerText;
            nodeMenu = nodeBtn.SelectSingleNode("storage/index | Storage/Index");
            if (nodeMenu == null)
                return;
            string szDevIndex = nodeMenu.InnerText;
            int nValue = CustomApi.GetDevValue(szDevType, szDevIndex);
            //讀取 filelist
            XmlNodeList xmlLstMenus = nodeBtn.SelectNodes("filelist/menufile | Filelist/Menufile");
            for (int j = 0; j < xmlLstMenus.Count; j++)
            {
                XmlAttribute attr = xmlLstMenus[j].Attributes["value"];
                if (attr != null && nValue == Num.FastIntParse(attr.Value))
                {
                    btn.szMenuFile = xmlLstMenus[j].InnerText;
                    return;
                }
            }
            
        }

        // 用來比較Menu名稱之類別
        public class myNameCompare : IComparer<FenuType>
        {
            #region IComparer<FenuType> 成員

            /// <summary>
            /// Sort and BinarySearch must both use this order; string.Compare is culture-sensitive
            /// and puts a null name first.
            /// </summary>
            public int Compare(FenuType x, FenuType y)
            {
                return string.Compare(x.szFenuName, y.szFenuName);
            }

            #endregion
        }
        public class btnCompare : IComparer<ButtonType>
        {
            #region IComparer<ButtonType> 成員

            /// <summary>
            /// Orders buttons by name the same way, with a null name first.
            /// </summary>
            public int Compare(ButtonType x, ButtonType y)
            {
                return string.Compare(x.szBtnName, y.szBtnName);
            }

            #endregion
        }
    }
}
