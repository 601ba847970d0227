/*
 * Device list variant that rebuilds its view in RefreshDeviceStatus without reloading the device
 * paths, and that reads StartIndex as a one-based number. The rebuild follows the same position
 * rules as the base class's RefreshDeviceItem. It stores the bitmask of found devices in
 * m_nPreDeviceState, which the base isDeviceStateChange compares on each timer tick.
 */
using System.IO;
using System.Windows.Forms;

namespace Calleno.MMICommon.OBControl
{
    public class OBCallenoDriverList : OBDriverList
    {
        #region "Public variable"

        public override int StartIndex
        {
            get
            {
                return m_nStartIndex;
            }
            set
            {
                // Negative values and values above the item count give 0. Otherwise the value is
                // taken as one-based, so 3 becomes index 2. While DiskAVisible is false, 2 also
                // gives 0.
                if (value < 0 || value > m_DeviceListView.Items.Count)
                {
                    m_nStartIndex = 0;
                }
                else
                {
                    if (m_diskAVisible == false && value == 2)
                    {
                        m_nStartIndex = 0;
                    }
                    else
                    {
                        m_nStartIndex = value - 1;
                    }
                }
            }
        }
        #endregion
        public OBCallenoDriverList() :
            base(ImagePicture.NormalImageList)
        {
            InitialDeviceList();
        }

        public override void RefreshDeviceStatus()
        {
            // Bit 2 starts set, and bit i is added for each device found at list position i. For
            // example, the USB disk at position 1 plus a network connection gives 4 | 2 | 8 = 14.
            m_nPreDeviceState = 4;

            try
            {
                m_DeviceListView.Clear();

                for (int i = 0; i < m_DeviceList.Count; ++i)
                {
                    ListViewItem DeviceItem;
                    switch (i)
                    {
                        case 1:	// \\USBDisk 
                            DeviceItem = new ListViewItem(m_DeviceList[i]);
                            if (Directory.Exists(m_DeviceList[i]))
                            {
                                // Images come in present/absent pairs per device type, so position
                                // i uses image i*2 when present and i*2+1 when absent.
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
                                // Skipping the item on ARM makes every later item's view index one
                                // lower than its list position.
                                continue;
                            }

                            DeviceItem = new ListViewItem(m_DeviceList[i]);
                            DeviceItem.ImageIndex = i * 2;
                            m_DeviceListView.Items.Add(DeviceItem);
                            break;
                        case 3:     //Network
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
                                // Extra USB disks are listed only when their directory exists, and
                                // all of them use image 2.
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
                // Any exception ends the rebuild silently and leaves whatever items and bits were
                // already set.
                return;
            }


        }

        /// <summary>
        /// Appends a view item with image 4 without touching m_DeviceList or the device-state mask.
        /// </summary>
        public void AddInternalDiskItem()
        {
            ListViewItem DeviceItem;
            
            DeviceItem = new ListViewItem("Internal Disk");
            DeviceItem.ImageIndex = 4;
            
            m_DeviceListView.Items.Add(DeviceItem);

        }
    }
}
