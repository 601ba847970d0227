/*
 * Supplies two shared image lists of device pictures, built together on first access through
 * either property. NormalImageList holds eight entries, each a normal picture followed by its
 * "_NO" picture, for floppy/USB, USB disk, CF card and internet. SRIImageList holds three
 * device-state pictures. Positions are fixed by the order of the calls in InitialImageList.
 */
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace Calleno.MMICommon.OBControl
{
    class ImagePicture
    {
        #region  /****** PROPERTY ******/
        private static ImageList m_NormalImageList;
        public static ImageList NormalImageList
        {
            get
            {
                if (m_NormalImageList == null)
                {
                    // InitialImagePicture creates both lists at once, so the first access to
                    // either property also fills the other.
                    InitialImagePicture();
                }

                return m_NormalImageList;
            }
        }

        private static ImageList m_SRIImageList;
        public static ImageList SRIImageList
        {
            get
            {
                if (m_SRIImageList == null)
                {
                    InitialImagePicture();
                }

                return m_SRIImageList;
            }
        }
        #endregion


        #region  /****** PUBLIC METHOD ******/
        #endregion


        #region  /****** PRIVATE METHOD ******/
        private static void InitialImagePicture()
        {
            m_NormalImageList = new ImageList();
            m_SRIImageList = new ImageList();
            InitialImageList();
        }

        private static void InitialImageList()
        {
            // Call order sets the indexes: 0 to 7 in the normal list, and 0, 1, 2 for the normal,
            // warning and disable files in the SRI list.
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath(@"\Common\Image\FloppyUSB.jpg"));
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath(@"\Common\Image\FloppyUSB_NO.JPG"));
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath(@"\Common\Image\USBDisk.jpg"));
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath(@"\Common\Image\USBDisk_NO.JPG"));
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath(@"\Common\Image\CF_Card.jpg"));
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath(@"\Common\Image\CF_Card_NO.JPG"));
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath(@"\Common\Image\Internet.jpg"));
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath(@"\Common\Image\Internet_NO.JPG"));

            AddPictureToImageList(m_SRIImageList, Paths.Res.RePath(@"\Common\Image\SRI_DeviceNormal.jpg"));
            AddPictureToImageList(m_SRIImageList, Paths.Res.RePath(@"\Common\Image\SRI_DeviceWarning.jpg"));
            AddPictureToImageList(m_SRIImageList, Paths.Res.RePath(@"\Common\Image\SRI_DeviceDisable.jpg"));
        }

        private static void AddPictureToImageList(ImageList imageList, string szImageFileName)
        {

            FileInfo fInfo = new FileInfo(szImageFileName);
            if (fInfo.Exists)
            {
                // A missing file is replaced by a blank 40 by 40 bitmap so every later image keeps
                // its index. For example, if USBDisk.jpg is absent, CF_Card.jpg is still at index
                // 4.
                imageList.Images.Add(new Bitmap(fInfo.FullName));
            }
            else
            {
                imageList.Images.Add(new Bitmap(40, 40));
            }
        }

        #endregion
    }
}
