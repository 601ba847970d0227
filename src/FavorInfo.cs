using System.Collections.Generic;
using System.IO;
using System.Xml;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 我的最愛: fenu 按鍵設定 (MMIConfig Favorite/fenu-pos) 與可選項目清單.
    /// The items are read from R"Common\AppData\FavoriteItem.xml" (&lt;Item&gt;Fenu.Button&lt;/Item&gt; ...);
    /// titles come from the string table key "Browser::FavoriteItem::name".
    /// </summary>
    internal static class FavorInfo
    {
        internal class BtnInfo
        {
            public string szFenu = "";
            public int nPos;
            public string szVal = "";
            public string szTitle = "";
        }

        internal class ItemInfo
        {
            public string btnName;
            public string title;
            public ItemInfo(string name, string szTitle) { btnName = name; title = szTitle; }
        }

        /// <summary>
        /// 項目標題; an empty value is the "none" item.
        /// </summary>
        public static string GetTitle(string szVal)
        {
            return ResMap.Lookup("Browser::FavoriteItem::" + (szVal == "" ? "null" : szVal));
        }

        /// <summary>
        /// 可選項目; item 0 is the "none" entry (nullSet).
        /// </summary>
        public static List<ItemInfo> GetFavorItemList()
        {
            List<ItemInfo> list = new List<ItemInfo>();
            list.Add(new ItemInfo("nullSet", GetTitle("")));
            string szFile = Paths.Res.RePath(@"\Common\AppData\FavoriteItem.xml");
            if (!File.Exists(szFile)) return list;
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.Load(szFile);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element || node.InnerText.Trim() == "") continue;
                list.Add(new ItemInfo(node.InnerText.Trim(), GetTitle(node.InnerText.Trim())));
            }
            return list;
        }
    }
}
