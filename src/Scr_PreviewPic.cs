/*
 * Shows a candidate boot picture over a full-screen browser page that asks the user whether to
 * update it. On_Init builds a fixed-size picture box and a browser sized to the screen, then loads
 * the query page into the browser. SetPicturePath loads the image file into the box, stretched to
 * fit. On resize, only the browser follows the client area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    internal class Scr_PreviewPic : ScreenBase
    {

        public Scr_PreviewPic()
        {
            ScreenName = "Scr_PreviewPic";
            // The help file key is the screen name.
            m_szHelpFile = ScreenName;
            LoadScreen();
        }

        /// <summary>
        /// 設定圖檔路徑，並且將要設定的路徑load入pcitureBox中
        /// </summary>
        /// <param name="szPathName">欲設定的路徑</param>
        public void SetPicturePath(string szPathName)
        {
            // The Bitmap keeps the file open for as long as the image is alive. The previous image
            // is replaced but not disposed here.
            // GDI+ opens the file itself, so Mono's path mapping is applied first (GetFullPath).
            Bitmap BootPic = new Bitmap(System.IO.Path.GetFullPath(szPathName));
            // StretchImage scales the picture to the 482 by 316 box set in On_Init, ignoring its
            // aspect ratio.
            m_PreviewPic.Image = BootPic;
            m_PreviewPic.SizeMode = PictureBoxSizeMode.StretchImage;
        }

        protected override void On_Init()
        {
            m_ocbMsg = new OCBrowser();
            m_PreviewPic = new PictureBox();
            m_PreviewPic.Left = 150;
            m_PreviewPic.Top = 105;
            m_PreviewPic.Width = 482;
            m_PreviewPic.Height = 316;

            // Controls added earlier sit higher in the z-order, so the picture box is drawn on top
            // of the full-size browser.
            Controls.Add(m_PreviewPic);          
            Controls.Add(m_ocbMsg);
            
            m_ocbMsg.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbMsg.Location = new Point(0, 0);
            m_ocbMsg.Size = new Size(Width, Height);            
            m_ocbMsg.BorderStyle = System.Windows.Forms.BorderStyle.None;

            // The 800 by 470 design size passes through ReLayout before it is applied.
            ClientSize = Calleno.MMICommon.Tools.ReLayout.Size(800, 470);
            m_ocbMsg.LoadPage(Paths.Res.RePath(@"\Common\AppData\CheckBootPicSuccess.xml"), true);
            m_ocbMsg.ComponentProperty["Lab_QueryMsg.Caption"] = Calleno.OpenCNC.ResMap.Lookup("MMI::UpdateBootPic::QueryUpdateBootPic");            
        }

        protected override void On_Show()
        {  
            m_ocbMsg.Focus();
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rectangle;
            rectangle = base.GetClientRect();
                        
            // The guard covers resize events raised before On_Init has created the browser.
            if(m_ocbMsg != null)
            {
                m_ocbMsg.Location = new Point(rectangle.X, rectangle.Y);
                m_ocbMsg.Size = new Size(rectangle.Width, rectangle.Height);

            }
            base.OnResize(e);
        }

        #region variables
        private OCBrowser m_ocbMsg;
        private PictureBox m_PreviewPic;        
        #endregion
    }
}
