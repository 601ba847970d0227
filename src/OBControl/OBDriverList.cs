/*
 * Windows Forms control that shows storage devices as large icons in an inner ListView. The
 * constructor fills m_DeviceList with fixed device paths and loads icon images in present/absent
 * pairs. RefreshDeviceItem turns that list into view items and stores a bitmask of available
 * devices in m_nPreDeviceState. When runtime detection is on, a two-second timer recomputes the
 * mask in isDeviceStateChange. If the mask differs, the timer rebuilds the view and restores
 * focus. Selecting an item raises OnCursorChange and activating one raises OnDriverSelected, both
 * carrying the item's view index and text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Calleno.MMICommon.OBControl
{
    using GlobalObject;

    /// <summary>
    /// C#CF Control for directory and file operator
    /// </summary>
    public class OBDriverList : Control
    {
        // Define the Event handling for Operator Button
        #region "Event of Operator Button"
        public class SelectEventArgs : EventArgs
        {
            /// <summary>
            /// This is an index into the ListView. It can differ from the position in m_DeviceList
            /// when items are skipped.
            /// </summary>
            public int SelectIndex;
            public string SelectDevice;
            public SelectEventArgs(int nSelectItem, string szSelectDevice)
            {
                SelectIndex = nSelectItem;
                SelectDevice = szSelectDevice;
            }
        }
        public delegate void OnCursorChangeEventHandler(object sender, SelectEventArgs e);
        public event OnCursorChangeEventHandler OnCursorChange;

        public delegate void OnDriverSelectedEventHandler(object sender, SelectEventArgs e);
        public event OnDriverSelectedEventHandler OnDriverSelected;

        /// <summary>
        /// When set, this is called on every selection change in the list view.
        /// </summary>
        internal static ScreenSaver.StopHandler StopScreenSaver = null;
        #endregion

        #region "Public variable"
        public virtual int StartIndex
        {
            get
            {
                return m_nStartIndex;
            }
            set
            {
                // Zero, negatives, and values at or beyond the current item count all become 0.
                // The check uses the view's count at the moment of setting, so set this after
                // items are added.
                if (value <= 0 || value >= m_DeviceListView.Items.Count)
                {
                    m_nStartIndex = 0;
                }
                else
                {
                    m_nStartIndex = value;
                }
            }
        }

        /// <summary>
        /// Counts device paths, not view items, so absent or hidden devices are included.
        /// </summary>
        public int TotalDeviceCount
        {
            get
            {
                return m_DeviceList.Count;
            }
        }

        /// <summary>
        /// Write-only. It starts or stops the two-second device polling.
        /// </summary>
        public bool DetectRuntimeEnabled
        {
            set
            {
                m_tmrDeviceListView.Enabled = value;
            }
        }

        public Size ImageSize
        {
            set
            {
                // The size is also kept in the fields, so placeholder bitmaps for missing image
                // files match it.
                m_nImageWidth = value.Width;
                m_nImageHeight = value.Height;
                m_ImageList.ImageSize = new Size(m_nImageWidth, m_nImageHeight);
            }
        }
        #endregion

        #region "Protected variable"
        protected int m_nImageWidth = 40;
        protected int m_nImageHeight = 40;

        /// <summary>
        /// Device paths. Each entry's position decides how RefreshDeviceItem and
        /// isDeviceStateChange treat it, so the order set in InitialDeviceList matters.
        /// </summary>
        protected List<string> m_DeviceList = new List<string>();
        protected ListView m_DeviceListView = new ListView();
        protected Timer m_tmrDeviceListView = new Timer();

        protected int m_nStartIndex;
        /// <summary>
        /// Bitmask from the last rebuild: bit 2 is always set, and bit i marks device i as found.
        /// </summary>
        protected uint m_nPreDeviceState;
        protected bool m_diskAVisible = false;

        protected ImageList m_ImageList;
        #endregion

        /// <summary>
        /// Create new instance
        /// </summary>
        public OBDriverList(ImageList imageList)
        {
            m_ImageList = imageList;
            // Overrides the size of the image list passed in. ImageSize can change it later.
            m_ImageList.ImageSize = new Size(40, 40);
            m_DeviceListView = new ListView();
            m_DeviceListView.FullRowSelect = true;
            m_DeviceListView.Location = new Point(10, 10);
            m_DeviceListView.Size = new Size(100, 100);
            // Font size scales with the configured screen stretch; for example, 12 × 1.5 gives 18.
            m_DeviceListView.Font = new Font(MMIConfig.DefAppFontType, 12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_DeviceListView.BackColor = Color.White;
            m_DeviceListView.Text = "m_FileDes";
            m_DeviceListView.View = View.LargeIcon;
            // The list view is a child of this control, and OnResize later stretches it to fill
            // the control.
            m_DeviceListView.Parent = this;
            m_DeviceListView.LargeImageList = m_ImageList;
            m_DeviceListView.ItemActivate += new EventHandler(m_DeviceListView_ItemActivate);
            m_DeviceListView.SelectedIndexChanged += new EventHandler(m_DeviceListView_SelectedIndexChanged);

            m_tmrDeviceListView = new Timer();
            m_tmrDeviceListView.Interval = 2000;
            // Polling stays off until DetectRuntimeEnabled is set to true.
            m_tmrDeviceListView.Enabled = false;
            m_tmrDeviceListView.Tick += new EventHandler(m_tmrDeviceListView_Tick);

            // Paths are added before the images. The view stays empty until RefreshDeviceStatus
            // builds the items.
            InitialDeviceList();
            InitDevicePicture();
        }

        public bool DiskAVisible
        {
            get
            {
                return m_diskAVisible;
            }
            set
            {
                m_diskAVisible = value;
            }
        }

#region "Public function"
        public void SetFocus()
        {
            int i = 0;
            this.Focus();
            m_DeviceListView.Focus();
            
            if (m_DeviceListView.Items.Count > 0)
            {
                // With no selection the start index is used; one no longer below Items.Count
                // falls back to 0.
                if (m_DeviceListView.SelectedIndices.Count <= 0)
                {
                    i = m_nStartIndex < m_DeviceListView.Items.Count ? m_nStartIndex : 0;
                }
                else
                {
                    // With several items selected, the last entry in SelectedIndices is used.
                    i = GetListViewSelectedIndex();
                }

                m_DeviceListView.Items[i].Focused = true;
                m_DeviceListView.Items[i].Selected = true;
            }
            
        }

        /// <summary>
        /// Clears the current selection, then selects the first item whose text equals szDeviceName
        /// exactly, or item 0 if none matches.
        /// </summary>
        public void SetFocusTo(string szDeviceName)
        {
            int i = 0;
            this.Focus();
            m_DeviceListView.Focus();
            if (m_DeviceListView.Items.Count > 0)
            {
                i = GetListViewSelectedIndex();
                if (i >= 0)
                {
                    m_DeviceListView.Items[i].Focused = false;
                    m_DeviceListView.Items[i].Selected = false;
                }

                i = 0;
                for (int j = 0; j < m_DeviceListView.Items.Count; ++j)
                {

                    if (m_DeviceListView.Items[j].Text == szDeviceName)
                    {
                        i = j;
                        break;
                    }
                }

                m_DeviceListView.Items[i].Focused = true;
                m_DeviceListView.Items[i].Selected = true;
                // Update repaints the invalidated area at once instead of waiting for the message
                // loop.
                this.m_DeviceListView.Update();
            }
        }

        /// <summary>
        /// Adds only to the path list. The item appears after the next rebuild, and only if its
        /// position is one that RefreshDeviceItem handles.
        /// </summary>
        public void AddDeviceToList(string szDeviceName)
        {
            m_DeviceList.Add(szDeviceName);
        }

        public void AddDeviceToListView(string szDeviceName)
        {
            AddDeviceToListView(szDeviceName, 0);
        }

        public void AddDeviceToListView(string szDeviceName, int nImageIndex)
        {
            ListViewItem DeviceItem = new ListViewItem(szDeviceName);

            // An image index outside the image list leaves the item without an image instead of
            // failing.
            if (nImageIndex >= 0 && nImageIndex < m_ImageList.Images.Count)
            {
                DeviceItem.ImageIndex = nImageIndex;
            }
            m_DeviceListView.Items.Add(DeviceItem);
        }

        /// <summary>
        /// delete selected items
        /// <param name="nIndex"> the index of old item </param>
        /// </summary>
        public void RemoveListViewItem(int nIndex)
        {
           
            // Removes by view index only; m_DeviceList is left as it was.
            m_DeviceListView.Items.RemoveAt(nIndex);
        }

        public void AddPictureToImageList(string szImageFileName)
        {
            System.IO.FileInfo OFile = new System.IO.FileInfo(szImageFileName);
            if (OFile.Exists)
            {
                m_ImageList.Images.Add(new Bitmap(OFile.FullName));
            }
            else
            {
                // A missing file still adds a blank bitmap of the current size, so the images
                // after it keep the indices that devices expect.
                m_ImageList.Images.Add(new Bitmap(m_nImageWidth, m_nImageHeight));
            }
        }

        public virtual void RefreshDeviceStatus()
        {
            // Both lists are rebuilt from the fixed set, so paths added earlier with
            // AddDeviceToList are dropped.
            m_DeviceListView.Clear();
            m_DeviceList.Clear();
            InitialDeviceList();
            RefreshDeviceItem();
        }

        public virtual bool isDeviceStateChange()
        {
            uint nCurDeviceState;
            // Must start from the same value and use the same rules as RefreshDeviceItem, or every
            // tick reports a change. Position 2 never adds a bit.
            nCurDeviceState = 4;

            for (int i = 0; i < m_DeviceList.Count; ++i)
            {

                switch (i)
                {
                    case 1:	        // \\USBDisk
                        if (Directory.Exists(m_DeviceList[i]))
                        {
                            nCurDeviceState |= (uint)(0x01 << i);
                        }
                        break;
                    case 3:
                        if (NetDir.API.bConnect)
                        {
                            nCurDeviceState |= (uint)(0x01 << i);
                        }
                        break;
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                        if (Directory.Exists(m_DeviceList[i]))	// \\USBDisk1~8
                        {
                            nCurDeviceState |= (uint)(0x01 << i);
                        }
                        break;
                }
            }

            // Any difference triggers a rebuild; for example, a USB disk appearing at position 5
            // adds bit 32.
            if (nCurDeviceState != this.m_nPreDeviceState)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region "Clear"

        public void Clear()
        {
            // Empties both lists but leaves m_nPreDeviceState as it was.
            m_DeviceListView.Clear();
            m_DeviceList.Clear();
        }
        #endregion

        #region "Override"
        protected override void Dispose(bool disposing)
        {
            // Polling stops before disposal, so no further ticks are raised for this control.
            m_tmrDeviceListView.Enabled = false;

            base.Dispose(disposing);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // A key pressed on the container moves focus to the list view before it is handled.
            this.m_DeviceListView.Focus();
            base.OnKeyDown(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // The list view fills the control and takes its colours, so the constructor's location
            // and size only last until the first resize.
            m_DeviceListView.Location = new Point(0, 0);
            m_DeviceListView.Size = new Size(this.Width, this.Height);
            m_DeviceListView.ForeColor = this.ForeColor;
            m_DeviceListView.BackColor = this.BackColor;
            base.OnResize(e);
        }
#endregion

#region "Private Methods for CallenoCNC"
        /// <summary>
        /// The order in AddDeviceToList should be same as that in RefreshDeviceStatus.
        /// Please note that it needs to add the image in the following order.
        /// 
        /// Device Image order:
        /// Image[0]: Floppy
        /// Image[1]: USB
        /// Image[2]: CF_Card
        /// Image[3]: Network
        /// 
        /// </summary>
        protected void InitialDeviceList()
        {

            AddDeviceToList("\\Floppy");
            AddDeviceToList("\\USBDisk");
            AddDeviceToList("\\DiskA");
            AddDeviceToList("\\Network\\CNC");

            // Adds \USBDisk2 to \USBDisk9 at positions 4 to 11, the range that RefreshDeviceItem
            // and isDeviceStateChange check.
            for (int i = 2; i <= 9; ++i)
            {
                AddDeviceToList("\\USBDisk" + i.ToString());
            }
        }

        /// <summary>
        /// Images are added in present/absent pairs 0-1, 2-3, 4-5 and 6-7, and device position i
        /// uses pair i, so this order must match the device order.
        /// </summary>
        protected void InitDevicePicture()
        {
            //USBDisk 
            AddPictureToImageList(Paths.Res.RePath(@"\Common\Image\FloppyUSB.jpg"));
            AddPictureToImageList(Paths.Res.RePath(@"\Common\Image\FloppyUSB_NO.JPG"));
            AddPictureToImageList(Paths.Res.RePath(@"\Common\Image\USBDisk.jpg"));
            AddPictureToImageList(Paths.Res.RePath(@"\Common\Image\USBDisk_NO.JPG"));
            //CF_Card
            AddPictureToImageList(Paths.Res.RePath(@"\Common\Image\CF_Card.jpg"));
            AddPictureToImageList(Paths.Res.RePath(@"\Common\Image\CF_Card_NO.JPG"));
            //Network
            AddPictureToImageList(Paths.Res.RePath(@"\Common\Image\Internet.jpg"));
            AddPictureToImageList(Paths.Res.RePath(@"\Common\Image\Internet_NO.JPG"));
        }

        /// <summary>
        /// The order in AddDeviceToList should be same as that in RefreshDeviceStatus.
        /// 
        /// Device Image order:
        /// Image[0]: Floppy
        /// Image[1]: USB
        /// Image[2]: CF_Card
        /// Image[3]: Network
        /// </summary>
        protected void RefreshDeviceItem()
        {
            // Starts with bit 2 (value 4), the bit for position 2, which no check ever sets. For
            // example, with only the network connected the mask is 4 | 8 = 12.
            m_nPreDeviceState = 4;

            try
            {
                m_DeviceListView.Clear();

                // Position 0 has no case, so the first path is never shown.
                for (int i = 0; i < m_DeviceList.Count; ++i)
                {
                    ListViewItem DeviceItem;
                    switch (i)
                    {
                        case 1:	// \\USBDisk 
                            DeviceItem = new ListViewItem(m_DeviceList[i]);
                            if (Directory.Exists(m_DeviceList[i]))
                            {
                                DeviceItem.ImageIndex = i * 2;
                                m_nPreDeviceState |= (uint)(0x01 << i);
                            }
                            else
                            {
                                DeviceItem.ImageIndex = i * 2 + 1;
                            }
                            m_DeviceListView.Items.Add(DeviceItem);
                            break;
                        case 2:	// Internal DiskA(Internal DiskC)
                            if (DiskAVisible == false && Platform.isARM)
                            {
                                // continue skips the Add, so every later item's view index is one
                                // lower than its list position.
                                continue;
                            }

                            DeviceItem = new ListViewItem(m_DeviceList[i]);
                            DeviceItem.ImageIndex = i * 2;
                            m_DeviceListView.Items.Add(DeviceItem);
                            break;
                        case 3:     //Network
                            // The item is shown as \Network while the stored path is \Network\CNC,
                            // so the selection events carry the shorter text.
                            DeviceItem = new ListViewItem("\\Network");
                            if (NetDir.API.bConnect)
                            {
                                DeviceItem.ImageIndex = i * 2;
                                m_nPreDeviceState |= (uint)(0x01 << i);
                            }
                            else
                            {
                                DeviceItem.ImageIndex = i * 2 + 1;
                            }
                            m_DeviceListView.Items.Add(DeviceItem);
                            break;
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                        case 9:
                        case 10:
                        case 11:
                            // Internal DiskB(USB Disk 1~8)
                            if (Directory.Exists(m_DeviceList[i]))
                            {
                                // All extra USB disks share image 2, the present-USB icon. Absent
                                // ones are not listed at all.
                                m_nPreDeviceState |= (uint)(0x01 << i);
                                DeviceItem = new ListViewItem(m_DeviceList[i]);
                                DeviceItem.ImageIndex = 2;
                                m_DeviceListView.Items.Add(DeviceItem);
                            }
                            break;
                    }
                }
            }
            catch
            {
                // Any exception ends the rebuild silently and leaves the items and mask bits set
                // so far.
                return;
            }


        }
#endregion

#region "Private Methods and Function"
        private int GetListViewSelectedIndex()
        {
            int i;
            ListView.SelectedIndexCollection OSelectItem;
            OSelectItem = m_DeviceListView.SelectedIndices;
            i = -1;

            // Keeps the last selected index, or -1 when nothing is selected.
            for (int j = 0; j < OSelectItem.Count; ++j)
            {
                i = OSelectItem[j];
            }

            return i;
        }

        private void m_tmrDeviceListView_Tick(object sender, System.EventArgs e)
        {
            // Compares a freshly computed mask with the one from the last rebuild.
            // RefreshDeviceStatus then stores the new mask, so the next tick sees no change.
            if (isDeviceStateChange() == true)
            {
                RefreshDeviceStatus();
                SetFocus();
            }
        }

        private void m_DeviceListView_ItemActivate(object sender, System.EventArgs e)
        {
            int i = GetListViewSelectedIndex();
            if (i >= 0)
            {
                // The view index is passed, not the position in m_DeviceList.
                SelectEventArgs OEventArg = new SelectEventArgs(i, m_DeviceListView.Items[i].Text);
                if (OnDriverSelected != null)
                {
                    OnDriverSelected(this, OEventArg);
                }
            }
        }

        private void m_DeviceListView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            int i = GetListViewSelectedIndex();
            if (i >= 0)
            {
                SelectEventArgs OEventArg = new SelectEventArgs(i, m_DeviceListView.Items[i].Text);
                if (OnCursorChange != null)
                {
                    OnCursorChange(this, OEventArg);
                }
            }
            // Runs on every selection change, even one that leaves nothing selected.
            if (StopScreenSaver != null)
            {
                StopScreenSaver();
            }
        }
#endregion
    }
}
