/*
 * Wraps an OBListView in a menu control that shows one named menu of buttons at a time and follows
 * links between menus. LoadCycleMenu loads the menu definitions. ResetFenuRoot then renders the
 * root menu through RenderFenuData, which filters the buttons into m_ActiveData in the same order
 * as the view items, so a view index also serves as a data index. Selections arrive in
 * m_FenuView_DoItemSelect, which follows a link and pushes it onto the m_szFenuStep path, steps
 * back one level, or raises DoItemSelected for a button without a link. Cursor moves are forwarded
 * as CursorChange. The view's handlers and its place among Controls are only set up in
 * OnParentChanged.
 */
#region using

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using Calleno.OpenCNC;
using Calleno.MMICommon.OBControl.FenuListClass;

#endregion

namespace Calleno.MMICommon.OBControl
{
    class FenuList : Control
    {
        #region Var

        private OBListView m_FenuView;
        private OBFenuListData m_FenuData;

        /// <summary>
        /// Buttons of the menu on screen after filtering; entry i matches view item i, and the
        /// field is null until the first render.
        /// </summary>
        private List<OBFenuListData.ButtonType> m_ActiveData;
        /// <summary>
        /// Path of menu names from the root to the current menu; the last entry is the menu on
        /// screen and the one before it is the target of a back step.
        /// </summary>
        private List<string> m_szFenuStep;

        //use for delay load.
        private bool FenuDataOk; 

        //for lazy init 
        private int m_nRowHeight;
        /// <summary>
        /// Together with m_nRowHeight, copied to the view only in OnParentChanged; changing either
        /// afterwards does not reach the view until the parent changes again.
        /// </summary>
        private int m_nColWidth;
        /// <summary>
        /// Menu rendered by ResetFenuRoot and placed as the first entry of m_szFenuStep.
        /// </summary>
        private string m_szRootName;

        #region Default Value
        /// <summary>
        /// Cached copies of view settings; each setter below stores the value here and passes it
        /// straight on to m_FenuView, and OnParentChanged applies the outline again.
        /// </summary>
        private int m_nOutline;
        private Color m_SelBackColor;
        private Color m_SelForeColor;
        private BorderStyle m_BorderStyle;
        #endregion

        #endregion

        #region public method

        /// <summary>
        /// Depth of the current menu path: 1 at the root after a reset, more after following links,
        /// and 0 once a back step at the root has cleared the path.
        /// </summary>
        public int nFenuStepCount
        {
            get { return m_szFenuStep.Count; }
        }

        public void SetChildFocus()
        {
            m_FenuView.Focus();
        }

        #region Property

        #region UI
        public BorderStyle BorderStyle
        {
            get { return m_BorderStyle; }
            set
            {
                m_BorderStyle = value;
                m_FenuView.BorderStyle = m_BorderStyle;
            }
        }

        public int nOutline
        {
            get { return m_nOutline; }
            set
            {
                m_nOutline = value;
                m_FenuView.RenderType = m_nOutline;
            }
        }

        /// <summary>
        /// Changing the root re-renders it and restarts the path, but only once menu data has been
        /// loaded; before that the name is just stored.
        /// </summary>
        public string szRootName
        {
            get { return m_szRootName; }
            set
            {
                m_szRootName = value;
                ResetFenuRoot();
            }
        }

        public override Font Font
        {
            get { return base.Font; }
            set
            {
                base.Font = value;
                m_FenuView.Font = base.Font;
            }
        }

        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set
            {
                base.ForeColor = value;
                m_FenuView.ForeColor = base.ForeColor;
            }
        }

        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                base.BackColor = value;
                m_FenuView.BackColor = base.BackColor;
            }
        }

        public Color SelBackColor
        {
            get { return m_SelBackColor; }
            set
            {
                m_SelBackColor = value;
                m_FenuView.SelBackColor = m_SelBackColor;

            }
        }

        public Color SelForeColor
        {
            get { return m_SelForeColor; }
            set
            {
                m_SelForeColor = value;
                m_FenuView.SelForeColor = m_SelForeColor;
            }
        }


        /// <summary>
        /// Unlike the colour and border setters, this one only stores the value.
        /// </summary>
        public int nColWidth
        {
            get { return m_nColWidth; }
            set { m_nColWidth = value; }
        }

        public int nRowHeight
        {
            get { return m_nRowHeight; }
            set { m_nRowHeight = value; }
        }


        #endregion

        #endregion

        /// <summary>
        /// Loads a menu definition file, merging it into the existing data on later calls, then
        /// renders the root menu. After that, each button on the root menu has its file under
        /// Common\CanCycle passed to Init.m_CanCycle.BuildCanCycleList and merged into the menu
        /// data. The root must be rendered first so that m_ActiveData holds the root buttons.
        /// </summary>
        public void LoadCycleMenu(string szSchemaPath)
        {
            if (m_FenuData == null)
            {
                m_FenuData = new OBFenuListData(szSchemaPath);
            }
            else
            {
                m_FenuData.AddFenuListData(szSchemaPath);
            }
            // Must be set before ResetFenuRoot, which does nothing while it is false.
            FenuDataOk = true;
            ResetFenuRoot();
            // The null check covers a root menu that ReadFenu could not return.
            for (int i = 0; m_ActiveData != null && i < m_ActiveData.Count; i++)
            {
                Init.m_CanCycle.BuildCanCycleList(Paths.Res.RePath("Common\\CanCycle\\" + m_ActiveData[i].szMenuFile));
                m_FenuData.AddFenuListData(Paths.Res.RePath("Common\\CanCycle\\" + m_ActiveData[i].szMenuFile));
            }
        }

        #endregion

        #region public property

        /// <summary>
        /// Creates only the view and an empty path; handlers, sizes and the view's place among
        /// Controls are set up in OnParentChanged.
        /// </summary>
        public FenuList()
        {
            m_FenuView = new OBListView();
            m_szFenuStep = new List<string>();
            m_ActiveData = null;
            FenuDataOk = false;

            m_nRowHeight = 50;
            m_nColWidth = 120;

            m_szRootName = "main";


        }
        public void SetMenuButtonFocus()
        {
            this.Focus();
            m_FenuView.Focus();
        }

        public delegate void DoItemSelectedEventHandler(object sender, SelectFenuArgs e);
        public delegate void CursorChangeEventHandler(object sender, SelectFenuArgs e);
        /// <summary>
        /// Forwards a cursor move in the view as CursorChange, carrying the title and action of the
        /// button at the same index in m_ActiveData. Nothing is raised without subscribers, while
        /// no menu is loaded, or when the menu is empty.
        /// </summary>
        public void m_FenuView_CursorChange(object sender, OBListView.SelectEventArgs e)
        {

            if (this.CursorChange != null && m_ActiveData != null)
            {
                if (m_ActiveData.Count <= 0) return;
                SelectFenuArgs args = new SelectFenuArgs(e.m_SelectItem);
                OBFenuListData.ButtonType tempButton = this.m_ActiveData[e.m_SelectItem];
                args.szFenuTitle = tempButton.szTitle;
                args.szFenuAction = tempButton.szAction;

                this.CursorChange(this, args);
            }
        }

        /// <summary>
        /// A non-negative m_SelectItem picks a button, and a negative one asks to go back. For
        /// example, with the path [main, tools], a back request renders main and leaves [main]. A
        /// back request at the root clears the path and renders nothing.
        /// </summary>
        public void m_FenuView_DoItemSelect(object sender, OBListView.SelectEventArgs e)
        {
            //if not ready.
            if (m_ActiveData == null)
            {
                m_szFenuStep.Clear();
                return;
            }

            // An empty menu ignores item picks but still lets a back request through.
            if (m_ActiveData.Count == 0 && e.m_SelectItem >= 0) return;

            OBFenuListData.ButtonType tempButton;
            string nextMenu = null;
            if (e.m_SelectItem >= 0)
            {
                // A button with a link leads to another menu; a button without one is handled
                // below as a leaf.
                tempButton = m_ActiveData[e.m_SelectItem];
                nextMenu = tempButton.szLink;
            }
            else if (m_szFenuStep.Count > 1)
            {
                //back.
                nextMenu = m_szFenuStep[m_szFenuStep.Count - 2];
                // Drops the current menu so the previous one becomes the last entry.
                m_szFenuStep.RemoveAt(m_szFenuStep.Count - 1);
                m_szFenuStep.TrimExcess();
            }
            else
            {
                m_szFenuStep.Clear();
                return;
            }


            if (nextMenu != null)
            {
                // Only forward moves extend the path, because a back step has already trimmed it.
                if (e.m_SelectItem >= 0)
                {
                    m_szFenuStep.Add(nextMenu);
                }
                RenderFenuData(nextMenu);
            }
            else
            {
                // Leaf button: its title and action go to the owner instead of changing menus.
                if (this.DoItemSelected != null)
                {
                    SelectFenuArgs args = new SelectFenuArgs(e.m_SelectItem);
                    tempButton = this.m_ActiveData[e.m_SelectItem];
                    args.szFenuTitle = tempButton.szTitle;
                    args.szFenuAction = tempButton.szAction;

                    this.DoItemSelected(this, args);
                }
            }

        }


        #endregion

        #region base method
        /// <summary>
        /// Keeps the list view filling the whole control.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            m_FenuView.Location = new Point(0, 0);
            m_FenuView.Size = new Size(this.Width, this.Height);
            base.OnResize(e);
        }

        /// <summary>
        /// Wires the view's events, applies outline, column width and row height, adds the view as
        /// a child, and renders the root if data is already loaded.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {

            m_FenuView.Location = new Point(0, 0);
            m_FenuView.Size = new Size(this.Width, this.Height);
            m_FenuView.DoItemSelect += new OBListView.DoItemSelectEventHandler(m_FenuView_DoItemSelect);
            m_FenuView.CursorChange += new OBListView.CursorChangeEventHandler(m_FenuView_CursorChange);
            m_FenuView.RenderType = this.m_nOutline;
            m_FenuView.ColWidth = m_nColWidth;
            m_FenuView.RowHeight = m_nRowHeight;

            Controls.Add(m_FenuView);
            ResetFenuRoot();
            base.OnParentChanged(e);
        }
        #endregion


        #region private method
        /// <summary>
        /// Renders the root menu and restarts the path with just its name. It is skipped until a
        /// root name is set and LoadCycleMenu has loaded data.
        /// </summary>
        private void ResetFenuRoot()
        {
            if (m_szRootName != null && FenuDataOk == true)
            {
                RenderFenuData(this.szRootName);
                m_szFenuStep.Clear();
                m_szFenuStep.Add(szRootName);
            }
        }

        /// <summary>
        /// Replaces the view contents with the buttons of menu FenuName. Buttons are read into
        /// m_ActiveData and filtered, their pictures are registered in DataPool.ImagePool, and one
        /// view item is added per remaining button, which keeps view and data indexes aligned.
        /// </summary>
        private void RenderFenuData(string FenuName)
        {
            string szHeadToProc;
            string szTailToProc;

            // Empties the old list before m_ActiveData is replaced by the newly read menu.
            if (m_ActiveData != null)
            {
                m_ActiveData.Clear();
                m_ActiveData.TrimExcess();
            }

            m_FenuView.Clear();
            m_ActiveData = m_FenuData.ReadFenu(FenuName);


            // A missing or empty menu leaves the view cleared.
            if (m_ActiveData == null || m_ActiveData.Count == 0)
            {
                return;
            }

            //clear non-exist file.
            for (int i = m_ActiveData.Count - 1; i >= 0; i--)
            {
                // Walking backwards lets RemoveAt drop entries without skipping the next one. A
                // button is removed when it names a menu file that is absent under
                // Common\CanCycle, when its szVisible is exactly "false", or when it has no title.
                OBFenuListData.ButtonType tempButton = m_ActiveData[i];
                if (tempButton.szMenuFile != null && !File.Exists(Paths.Res.RePath("Common\\CanCycle\\" + tempButton.szMenuFile)))
                {
                    m_ActiveData.RemoveAt(i);
                }
                else if (tempButton.szVisible == "false" || tempButton.szTitle == null)
                {
                    m_ActiveData.RemoveAt(i);
                }
            }

            //read images
            for (int i = 0; i < m_ActiveData.Count; i++)
            {
                OBFenuListData.ButtonType tempButton = m_ActiveData[i];
                if (tempButton.szPicture != null)
                {
                    // Registers the picture before items are built so that ImageIndex below can
                    // find it.
                    DataPool.ImagePool.AddImageItem(tempButton.szPicture);
                }
            }



            for (int i = 0; i < m_ActiveData.Count; i++)
            {
                OBFenuListData.ButtonType tempButton = m_ActiveData[i];
                string szTemp = tempButton.szTitle;

                // Entries without a title were removed from m_ActiveData above, so view and data
                // indexes stay aligned.
                if (szTemp != null)
                {

                    // Titles longer than five characters that start with "STR::" are resource
                    // keys, so "STR::Menu::Main" is looked up as "Menu::Main" through ResMap,
                    // while a bare "STR::" is shown as written.
                    szTemp = szTemp.Trim();
                    if (szTemp.Length > 5)
                    {
                        szHeadToProc = szTemp.Substring(0, 5);
                        szTailToProc = szTemp.Substring(5, szTemp.Length - 5);
                        if (Tools.Str.Equ(szHeadToProc, "STR::"))
                        {
                            szTemp = ResMap.Lookup(szTailToProc);
                        }
                    }

                    OBListView.OBListViewItem tempItem = new OBListView.OBListViewItem(szTemp);
                    // The index comes from the pool by picture name, so it matches the
                    // registration made above.
                    tempItem.ImageIndex = DataPool.ImagePool.ImageIndex(tempButton.szPicture);

                    m_FenuView.AddItem(tempItem);
                }

            }

            // Repaints the view once, after all items are added.
            m_FenuView.Refresh();
        }


        #endregion

        #region public event

        /// <summary>
        /// Raised for a button that has no link, with its index, title and action.
        /// </summary>
        public event DoItemSelectedEventHandler DoItemSelected;

        /// <summary>
        /// Raised whenever the view cursor moves within a non-empty menu.
        /// </summary>
        public event CursorChangeEventHandler CursorChange;

        #endregion

 


    }

}
