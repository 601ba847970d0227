/*
 * Reads HKAction.xml and keeps, for each of the eight names in m_szHKName, the action text the
 * file gives it. InitConfigNode must run before CusHKAction returns filled slots, and a missing
 * file or one that fails to load leaves the array untouched. Each root child named exactly like
 * one of the eight fills the slot at that name's position. It fills it either with its text or
 * with its ACTIONS entries joined by semicolons, and other children are ignored.
 */
using System;
using System.Xml;
using System.IO;

namespace Calleno.MMICommon
{
    class HKConfigFile
    {
        public const int HK_COUNT = 8;
        static string m_szHKConfigPath = Paths.Res.RePath("Common\\HKAction.xml");
        static XmlDocument m_ConfigXmlDoc;

        static string[] m_szHKName = new string[] 
        {
           "POS","PROG","TEACH","MON","ALARM","DIAG","PARAM","OFFSET"
        };

		/// <summary>
		/// Slot i belongs to m_szHKName[i]; CusHKAction hands out this same array, and slots with
		/// no matching, non-empty element stay null.
		/// </summary>
		static string[] m_szCusHKAction = new string[HK_COUNT];

        public static bool isExist()
        {
            return File.Exists(m_szHKConfigPath);
        }
		public static void InitConfigNode()
		{
			if (!File.Exists(m_szHKConfigPath))
				return;
			
			m_ConfigXmlDoc = new XmlDocument();
			try
			{
				m_ConfigXmlDoc.Load(m_szHKConfigPath);
			}
			catch { return; }
			SetHKConfigNodeValue();
		}
		public static string[] CusHKAction()
		{
			return m_szCusHKAction;
		}
        private static void SetHKConfigNodeValue()
        {
            XmlNode Root = m_ConfigXmlDoc.DocumentElement;//main node

            string szValue = "";
            for (int i = 0; i < Root.ChildNodes.Count; i ++)
            {
                XmlNode childXNode = Root.ChildNodes[i];
				int index = CheckChildName(childXNode.Name);
				if (index >= 0)
				{
					szValue = childXNode.InnerText;
					if (szValue.Length == 0)
						continue;
					// Only the first child is examined; when it is an ACTIONS element, named in
					// any case, its ACTION children replace the plain text.
					XmlNode XNode = childXNode.ChildNodes[0];
					if (XNode.Name.ToUpper().Equals("ACTIONS"))
					{
                        szValue = GetActions(XNode);
					}
					m_szCusHKAction[index] = szValue;
				}
            }
        }

		private static int CheckChildName(string szName)
		{
			int nIndex = -1;
			if (szName.Length == 0)
			{
				return nIndex;
			}
			for (int i = 0; i < HK_COUNT; i++)
			{
				if (szName.Equals(m_szHKName[i]))
				{
					nIndex = i;
					break;
				}
			}
			return nIndex;
		}

        private static string GetActions(XmlNode XNode)
        {
			string szAction = "";
			for (int i = 0; i < XNode.ChildNodes.Count; i++)
			{
				XmlNode childXNode = XNode.ChildNodes[i];
                if (childXNode.Name.ToUpper().Equals("ACTION"))
                {
                    szAction += childXNode.InnerText + ";";
                }
			}

			// The trailing separator is cut off, so ACTION children holding A and B give "A;B".
			return szAction.Substring(0, szAction.Length - 1);;
        }
    }
}
