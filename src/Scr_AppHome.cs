/*
 * Shows a full-screen launcher that lists application icons loaded from image files. Showing the
 * screen switches the fenu to "AppMain" and disables fast keys, and hiding it enables them again.
 * Activating any item, or running the "DoOpenApp" action, raises the "ShowMenuMachine" browser
 * action and switches the fenu to "main", whichever item is focused. On_Init builds the image list
 * and the list view before filling them, and the constructor registers the screen's name and its
 * actions.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
namespace Calleno.MMICommon
{
    class Scr_AppHome : ScreenBase
    {
        private ListView m_AppListView;
        private ImageList m_AppImageList;
        /// <summary>
        /// This one instance is switched off in On_Show and back on in On_Hide.
        /// </summary>
        private Machine.KeyBoard.FastKey m_FastKey = Machine.KeyBoard.FastKey.GetFastKey();
        public Scr_AppHome()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        protected override void On_Hide(object sender, OpenCNC.Forms.ActionEventArgs e)
        {
            m_FastKey.Enable();
        }

        protected internal override void SetChildFocus()
        {
            m_AppListView.Focus();
            // Reselects the focused item so its highlight shows again when focus comes back to the
            // list.
            if (m_AppListView.Items.Count > 0 && m_AppListView.FocusedItem != null)
            {
                m_AppListView.Items[m_AppListView.FocusedItem.Index].Selected = true;
            }
        }

        protected override void On_Init()
        {
            //===============================
            //窗体初始化
            Location = new System.Drawing.Point(0, 0);
            // The base layout is 800x550 scaled by the stretch factors, so a horizontal factor of
            // 1.25 gives a width of 1000.
            Size = new System.Drawing.Size((int)(800 * MMIConfig.LayoutHStretch), (int)(550 * MMIConfig.LayoutVStretch));
            //===============================
            //APP图片
            //参数为图片的尺寸
            m_AppImageList = new ImageList();
            // Every icon is scaled to 50x50 whatever the size of its source file.
            m_AppImageList.ImageSize = new Size(50, 50);

            m_AppListView = new ListView();
            m_AppListView.FullRowSelect = true;

            //===============================
            //ListView初始化
            System.Windows.Forms.ListView AppListView = m_AppListView;
            AppListView.Location = new System.Drawing.Point(0, 0);
            AppListView.Size = new System.Drawing.Size((int)(800 * MMIConfig.LayoutHStretch), (int)(550 * MMIConfig.LayoutVStretch));
            AppListView.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12.0F * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
            AppListView.BackColor = System.Drawing.Color.White;
            AppListView.Text = "m_AppList";
            AppListView.View = System.Windows.Forms.View.LargeIcon;
            AppListView.Parent = this;
            AppListView.LargeImageList = m_AppImageList;

            AppListView.ItemActivate += new EventHandler(m_AppListView_ItemActivate);

            // Must run after both the image list and the list view exist, because AddAppData
            // writes into both.
            InitAppData();
            Controls.Add(AppListView);
        }

        protected override void On_Show()
        {
            RaiseChangeFenu("AppMain");
            m_FastKey.Disable();
        }

        protected void InitAppData()
        {
            AddAppData("Internet", Paths.Res.RePath("\\Common\\Image\\internet.jpg"));
            AddAppData("USBDisk", Paths.Res.RePath("\\Common\\Image\\USBDisk.jpg"));
        }

        private void CreateScreen()
        {
            ScreenName = "AppHome";
            Text = ScreenName;
            m_szHelpFile = ScreenName;
        }

        private void InitFenuActionDic()
        {

            AddAction("ShowAppHome", new DoActionHandler(ShowAppHome));
            // Reuses the activation handler, so this action acts on whichever item currently has
            // focus.
            AddAction("DoOpenApp", new DoActionHandler(m_AppListView_ItemActivate));
        }

        private void ShowAppHome(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void AddAppData(string szAppName, string szImageFilePath)
        {
            FileInfo fInfo;
            ListViewItem pNewItem = new ListViewItem(szAppName);
            fInfo = new FileInfo(szImageFilePath);        //初始化File类的实例对象
            // If the image file does not exist, the item is left out of the list entirely.
            if (fInfo.Exists)
            {
                m_AppImageList.Images.Add(new Bitmap(fInfo.FullName));
                // Each listed item adds exactly one image, so the last image index always belongs
                // to the new item.
                pNewItem.ImageIndex = m_AppImageList.Images.Count - 1;
                m_AppListView.Items.Add(pNewItem);
            }
        }

        private void m_AppListView_ItemActivate(object sender, System.EventArgs e)
        {
            if (m_AppListView.FocusedItem == null)
            {
                return;
            }
            int index = m_AppListView.FocusedItem.Index;
            // Every focused item leads to the same action; the index is only tested, not used to
            // pick a target.
            if (index >= 0)
            {
                RaiseBrowserAction(this, new OpenCNC.Forms.ActionEventArgs("ShowMenuMachine"));
                RaiseChangeFenu("main");
            }
        }
    }
}
