/*
 * Loads the position, size and border style of one named panel from an XML file. If nothing is
 * loaded, the defaults are 0, 0, 640×480 with no border. The constructor runs Init once and
 * exposes whether it succeeded through DataValid; the other properties are read-only. Init streams
 * through the file, reads values inside each Panel element, and returns true at the closing tag of
 * the first Panel whose Name matches.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.MMICommon
{
    sealed class PanelRectangle
    {
        #region "Member Variables"

        /// <summary>
        /// False when the file is missing, reading throws, or no panel matches. The other fields
        /// may still hold values read from non-matching panels.
        /// </summary>
        bool m_bDataValid = false;
        int m_nLeft = 0;
        int m_nTop = 0;
        int m_nWidth = 640;
        int m_nHeight = 480;
        BorderStyle m_PanelBorder = BorderStyle.None;

        #endregion

        #region "Constructors and Destructors"

        internal bool DataValid
        {
            get { return m_bDataValid; }
        }

        internal int Left
        {
            get { return m_nLeft; }
        }

        internal int Top
        {
            get { return m_nTop; }
        }

        internal int Width
        {
            get { return m_nWidth; }
        }

        internal int Height
        {
            get { return m_nHeight; }
        }

        internal BorderStyle PanelBorder
        {
            get { return m_PanelBorder; }
        }

        internal PanelRectangle(string szFileName, string szPanelName)
        {
            m_bDataValid = Init(szFileName, szPanelName);
        }
        #endregion

        #region "Private Methods"

        bool Init(string szFileName, string szPanelName)
        {
            // A missing file returns false before any reader is created.
            if (!File.Exists(szFileName)) return false;

            bool
                bValueFound = false,
                bPanelFound = false;

            XmlTextReader XmlIn = CallenoDES.XmlReader(szFileName);

            try
            {
                while (XmlIn.Read())
                {
                    switch (XmlIn.NodeType)
                    {
                        case XmlNodeType.Element:
                            // bValueFound marks that reading is inside a Panel. Values are read
                            // for every panel; the matching panel's values stand only because
                            // reading stops at its end tag.
                            if (XmlIn.Name == "Panel") bValueFound = true;
                            // The comparison is exact and case-sensitive, with no trimming.
                            if (bValueFound && XmlIn.Name == "Name")
                                if (XmlIn.ReadString() == szPanelName) bPanelFound = true;

                            if (bValueFound)
                            {
                                if (XmlIn.Name == "Left")
                                {
                                    m_nLeft = Num.IntParseWithTrim(XmlIn.ReadString());
                                }
                                else if (XmlIn.Name == "Top")
                                {
                                    m_nTop = Num.IntParseWithTrim(XmlIn.ReadString());
                                }
                                else if (XmlIn.Name == "Width")
                                {
                                    m_nWidth = Num.IntParseWithTrim(XmlIn.ReadString());
                                }
                                else if (XmlIn.Name == "Height")
                                {
                                    m_nHeight = Num.IntParseWithTrim(XmlIn.ReadString());
                                }
                                else if (XmlIn.Name == "BorderStyle")
                                {
                                    // Only a trimmed value of exactly "0" gives no border. Any
                                    // other text, including an empty element, gives Fixed3D.
                                    if (XmlIn.ReadString().Trim() == "0")
                                    {
                                        m_PanelBorder = BorderStyle.None;
                                    }
                                    else
                                    {
                                        m_PanelBorder = BorderStyle.Fixed3D;
                                    }
                                }
                            }
                            break;

                        case XmlNodeType.EndElement:
                            // At each Panel end tag, a match ends the read with success. Otherwise
                            // both flags reset, so the next Panel is judged afresh.
                            if (XmlIn.Name == "Panel")
                            {
                                if (bPanelFound)
                                {
                                    XmlIn.Close();
                                    return true;
                                }
                                else
                                {
                                    bValueFound = false;
                                    bPanelFound = false;
                                }
                            }
                            break;
                    }
                }
                // Reaching the end of the file without a match returns false.
                return false;
            }
            catch
            {
                // Any exception during reading or parsing closes the reader and returns false.
                if (XmlIn != null) XmlIn.Close();
                return false;
            }
        }
        #endregion

    }
}
