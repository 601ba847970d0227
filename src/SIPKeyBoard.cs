/*
 * Controls the soft input panel: it chooses the input method, positions and shows or hides it, and
 * reads the keyboard's size from an XML resource. Initial should run first; it selects the
 * configured input method by name, then on HC-series machines switches to the Calleno SIP, so that
 * choice wins over the configured one. It then writes the auto pop-up registry flag on Windows CE
 * 7 or later. Show and Hide act only when touch is enabled.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    internal class SIPKeyBoard
    {
        public SIPKeyBoard() { }

        /// <summary>
        /// Order: choose the input method by name, switch HC-series machines to the Calleno SIP,
        /// then set the auto pop-up.
        /// </summary>
        public static void Initial()
        {
            SetStyle(MMIConfig.SIPStyle);
            SetCallenoSIP();

            // Show and Hide test only isTouchEnable, so a TouchType 9 machine without that flag
            // gets auto pop-up turned on but no manual show or hide.
            if (Machine.Param.isTouchEnable || Machine.Param.TouchType == 9)
            {
                SetCE7_SIP_Auto(true); //有觸控面板開啟自動跳出
            }
            else
            {
                //沒有觸控面板則關閉自動跳出鍵盤
                SetCE7_SIP_Auto(false);
            }
        }

        public static Size GetKeyBoardSize()
        {
            // The size starts at 0 by 0 and is returned as is when the reader is null.
            int nWidth = 0, nHeight = 0;
            Size size = new Size(nWidth, nHeight);
            Paths.Res.RePath(szSIPXML);
            XmlTextReader oReader = CallenoDES.XmlReader(Paths.Res.RePath(szSIPXML));
            if (oReader == null) return size ;
            try
            {
                // The whole document is scanned, so if several KeyMap elements carry sizes, the
                // last one read wins.
                while (oReader.Read())
                {
                    XmlNodeType type = oReader.NodeType;
                    if (XmlNodeType.Element == type)
                    {
                        if (oReader.Name == "KeyMap")
                        {
                            if (oReader.HasAttributes)
                            {
                                string szV = oReader.GetAttribute("Width");
                                // A missing attribute makes GetAttribute return null and .Length
                                // throw, and a non-numeric value makes ToInt32 throw; either way
                                // the catch closes the reader and whatever was parsed before is
                                // still returned.
                                if (0 < szV.Length) nWidth = System.Convert.ToInt32(szV);
                                szV = oReader.GetAttribute("Height");
                                if (0 < szV.Length) nHeight = System.Convert.ToInt32(szV);
                            }
                        }
                    }
                }
                oReader.Close();
            }
            catch
            {
                if (oReader != null) oReader.Close();
            }
            size.Width = nWidth;
            size.Height = nHeight;
            return size;
        }


        public static void Show(int nLeft, int nTop)
        {
            if (Machine.Param.isTouchEnable)
            {
                CallenoSIP.SetIMPos(nLeft, nTop);
                CallenoSIP.ShowIM(true);
            }
            
        }

        public static void Hide()
        {
            if (Machine.Param.isTouchEnable)
            {
                CallenoSIP.ShowIM(false);
            }
        }

        public static void SetStyle(string szSIPKeyBoardName)
        { //"Calleno" or "Microsoft"
            // The name must match exactly; if no input method matches, the current one stays
            // selected.
            InputPanel ipInputPanel = new InputPanel();
            foreach (InputMethod im in ipInputPanel.InputMethods)
            {
                if (im.Name == szSIPKeyBoardName)
                {
                    ipInputPanel.CurrentInputMethod = im;
                    break;
                }
            }
        }

        /// <summary>
        /// 針對CE7.0設定為Disabled才不會自動彈出鍵盤
        /// </summary>
        private static void SetCE7_SIP_Auto(bool bEnabled)
        {
            if (Tools.WinOS.Ver >= 7)
            {
                // Opens the key for writing; a Disabled value of 0 lets the panel pop up by
                // itself, and 1 stops it.
                OpenNETCF.Win32.RegistryKey key = OpenNETCF.Win32.Registry.CurrentUser.OpenSubKey("ControlPanel\\SIP", true);
                key.SetValue("Disabled", bEnabled? 0 : 1);
            }
        }

        private static void SetCallenoSIP()
        {
            if (Machine.isHCSeries)
            {
                CallenoSIP.SetCurrentIMToCalleno();
            }
        }

        /// <summary>
        /// Path relative to the resource root; RePath resolves it before reading.
        /// </summary>
        private static string szSIPXML = @"\Common\CALLENO_SIP.XML";
    }
}
