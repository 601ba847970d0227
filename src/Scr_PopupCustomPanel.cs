/*
 * Popup screen that shows one XML page from Common\AppData in a browser control filling its client
 * area. OCB_CustomXml_Load_Page_With_Property uses getScreenParameter to turn an action string
 * into a file name, size, position and title flag. It applies these to the window and browser,
 * then loads the page. The browser is created in the constructor, and OnResize keeps it matched to
 * the client rectangle whenever the title bar is shown or hidden.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    internal class Scr_PopupCustomPanel : ScreenBase
    {
        #region Controls
        private OCBrowser m_ocbCustomXml;
        #endregion

        public Scr_PopupCustomPanel()
        {
            CreateScreen();
        }

        /// <summary>
        /// XmlDefaultSize takes the raw numbers, while the window's size and location pass through
        /// ReLayout. An nShow of 0 hides the title bar and any other value shows it with the file's
        /// name. OnResize runs after each toggle so the browser fills the changed client area
        /// before the page loads.
        /// </summary>
        public void OCB_CustomXml_Load_Page_With_Property(String szXmlName)
        {
            String szFileName = "";
            Int32 nWidth = 0;
            Int32 nHeight = 0;
            Int32 nLeft = 0;
            Int32 nTop = 0;
            Int32 nShow = 0;
            getScreenParameter(szXmlName, ref szFileName, ref nWidth, ref nHeight, ref nLeft, ref nTop, ref nShow);

            m_ocbCustomXml.XmlDefaultSize = new Size(nWidth, nHeight);
            this.Size = ReLayout.Size(nWidth, nHeight);
            this.Location = ReLayout.Point(nLeft, nTop);
            if (nShow == 0)
            {
                SetTitleBarVisible(false);
                this.OnResize(new EventArgs());
            }
            else
            {
                SetTitleBarVisible(true);
                this.OnResize(new EventArgs());
                PutTitleString(Disk.File.Name(szFileName));
            }

            m_ocbCustomXml.LoadPage(Paths.Res.RePath(@"\Common\AppData\" + szFileName), true);
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle clientRect = this.GetClientRect();

            // Skipped while the browser field is still null, so a resize before CreateScreen
            // assigns it does nothing here.
            if (m_ocbCustomXml != null)
            {
                m_ocbCustomXml.Location = new System.Drawing.Point(clientRect.X, clientRect.Y);
                m_ocbCustomXml.Size = new System.Drawing.Size(clientRect.Width, clientRect.Height);
            }
            
            base.OnResize(e);
        }

        #region Initialization
        private void CreateScreen()
        {
            m_ocbCustomXml = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbCustomXml);
            m_ocbCustomXml.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbCustomXml.Location = new System.Drawing.Point(0, 0);
            m_ocbCustomXml.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbCustomXml.BorderStyle = BorderStyle.Fixed3D;
            // ClientSize is set last, so the resize it raises finds the browser already created
            // and fitted to the client area.
            SetPopupbase(true);
            this.ClientSize = ReLayout.Size(400, 400);
        }
        #endregion

        #region User Method
        /// <summary>
        /// Accepts three forms split on '_'. A name ending in .xml, e.g. Panel_A.xml, keeps every
        /// default. Keys after the name, e.g. Panel.xml_W=300_T=0, give width 300 and no title. The
        /// old &lt;name&gt;_&lt;width&gt;_&lt;height&gt; form, e.g. Panel_300_200, gives name
        /// Panel, width 300 and height 200.
        /// </summary>
        private void getScreenParameter(String szActionContent,
            ref String szFileName, ref Int32 nWidth, ref Int32 nHeight,
            ref Int32 nLeft, ref Int32 nTop, ref Int32 nIsShowTitle)
        {
            nWidth = 400;
            nHeight = 400;
            nLeft = 192;
            nTop = 100;//XML已透過Config檔調整過Y軸長度，開啟視窗時設定Y位置(偏頭部瀏覽器連結時預設Y=100/無上下方瀏覽器連結時設定Y=0)
            nIsShowTitle = 1;
            szFileName = "";//給予預設值，以免轉換出錯

            String[] szInput = szActionContent.Split(new Char[] { '_' });
            int nInputLength = szInput.Length;

            try
            {
                if (szInput[nInputLength - 1].ToUpper().IndexOf(".XML") > -1)
                {//若得到.xml，表該指令為只輸入XML檔名
                    szFileName = szInput[0];
                    for (int i = 1; i < nInputLength; i++)
                        szFileName += "_" + szInput[i];
                }
                else if (szInput[nInputLength - 1].ToUpper().IndexOf("=") > -1)
                {//有等號，為輸入參數方式
                    // Scanning backwards, key segments such as H=200 are applied until the first
                    // segment containing .xml, whose position ends the file name. A segment whose
                    // second character is not '=' stops the scan with no file name set, as in
                    // Page.xml_WW=3.
                    for (int i = nInputLength - 1; i >= 0; i--)
                    {//自後方往前檢查，若檢查到尾端並沒有找出自定義XML名稱，則不進行任何處理(預設值行為模式)
                        if (szInput[i].ToUpper().IndexOf(".XML") > -1)
                        {//代表已讀到檔名
                            szFileName = szInput[0];
                            for (int j = 1; j <= i; j++)
                                szFileName += "_" + szInput[j];
                            break;
                        }
                        else if (szInput[i][1] != '=')
                        {//如果不是正確可轉換參數格式也不是XML格式，就不做理會(預設值行為模式)
                            break;
                        }
                        else
                        {//W:Width / H:Hight / X:座標位置X / Y:座標位置Y / T:是否顯示Title，不對稱命名由XML繼承而來，該參數較早提出因此保留
                            // Keys are matched on their upper-cased first letter, and U, V and
                            // unknown letters are read but ignored. With a repeated key such as
                            // W=1_W=2, the leftmost wins because it is applied last, giving width
                            // 1.
                            switch (szInput[i].ToUpper()[0])
                            {
                                case 'U':
                                    break;
                                case 'V':
                                    break;
                                case 'W':
                                    nWidth = Num.FastIntParse(szInput[i].Substring(2)); break;
                                case 'H':
                                    nHeight = Num.FastIntParse(szInput[i].Substring(2)); break;
                                case 'X':
                                    nLeft = Num.FastIntParse(szInput[i].Substring(2)); break;
                                case 'Y':
                                    nTop = Num.FastIntParse(szInput[i].Substring(2)); break;
                                case 'T':
                                    nIsShowTitle = Num.FastIntParse(szInput[i].Substring(2)); break;
                                default:
                                    break;
                            }//switch
                        }//else
                    }//for
                }
                else
                {//舊版參數輸入方式                    
                    // Old form "<name>_<width>_<height>": width and height are used as they
                    // stand, like the key=value form.
                    nWidth = Num.IntParse(szInput[nInputLength - 2]);
                    nHeight = Num.IntParse(szInput[nInputLength - 1]);
                    szFileName = szInput[0];
                    for (int i = 1; i < nInputLength - 2; i++)
                        szFileName += "_" + szInput[i];
                }//else
            }//try
            catch
            {//舊式解析失敗應給予預設值
                // Any exception, such as a one-character segment or too few parts for the old
                // form, restores every numeric default and drops values already parsed. szFileName
                // keeps whatever it held at that point.
                nWidth = 400;
                nHeight = 400;
                nLeft = 192;
                nTop = 100;//XML已透過Config檔調整過Y軸長度，開啟視窗時設定Y位置(偏頭部瀏覽器連結時預設Y=100/無上下方瀏覽器連結時設定Y=0)
                nIsShowTitle = 1;
            }
        }
        #endregion
    }

}
