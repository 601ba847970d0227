/*
 * Builds an editable OCText control from layout and style data passed in through a native pointer.
 * ReceiveInfoFromOCUSER copies that data into a static struct. GetInfos turns it into an Info,
 * adds that to the caller's list and registers it in ExtCompManager.extComps under its name, so
 * the struct must be received before GetInfos runs. Each GetInfos call creates a new control from
 * the latest struct.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;

using Calleno.Plugins;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    class TextWnd
    {
        static OCTextParam OCTextStruct;

        public class Info : ComApi.ComInfo
        {
            public ComApi.Storage fileStorage;
            public ComApi.Storage mode;
            public System.DateTime currentFileModifyTime;
            public int nAxesGp;
        }

        /// <summary>
        /// Sequential layout lets Marshal.PtrToStructure read the native block field by field; each
        /// fixed array size sets how many bytes its text field holds.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct OCTextParam
        {
            public int nType;
            public int nLeft;
            public int nTop;
            public int nWidth;
            public int nHeight;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] byteName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteForeColor;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteBackColor;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteMode;
            public int nAxesGp;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteFileSource;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteInvisibleDevice;
        }

        public static void GetInfos(List<Info> infos)
        {
            Info tInfo = TextWnd.GetInfo();
            infos.Add(tInfo);

            // The same Info object goes into the caller's list and into extComps, keyed by
            // info.name.
            ExtCompManager.extComps.Add(tInfo.name, tInfo);
        }


        public static void ReceiveInfoFromOCUSER(IntPtr Param)
        {
            OCTextStruct = (OCTextParam)Marshal.PtrToStructure(Param, typeof(OCTextParam));
        }

        /// <summary>
        /// Decodes the bytes as UTF-16 and trims trailing NULs, so the 128-byte name holds at most
        /// 64 characters.
        /// </summary>
        private static string ByteArrayToString(byte[] byteArray)
        {
            return System.Text.Encoding.Unicode.GetString(byteArray, 0, byteArray.Length).TrimEnd('\0');
        }

        private static Info GetInfo()
        {
            Info info = new Info();
            info.obj = new OCText();
            OCText tWnd = (OCText)info.obj;
            tWnd.ForeColor = System.Drawing.Color.Black;
            tWnd.BackColor = System.Drawing.Color.White;

            info.obj.Location = new System.Drawing.Point(OCTextStruct.nLeft, OCTextStruct.nTop);
            info.obj.Size = new System.Drawing.Size(OCTextStruct.nWidth, OCTextStruct.nHeight);
            info.nAxesGp = OCTextStruct.nAxesGp;
            String tStr;
            // Empty colour fields keep the black-on-white defaults set above.
            tStr = ByteArrayToString(OCTextStruct.byteForeColor);
            if (tStr != "")
                tWnd.ForeColor = Format.StringToColor(tStr);
            tStr = ByteArrayToString(OCTextStruct.byteBackColor);
            if (tStr != "")
                tWnd.BackColor = Format.StringToColor(tStr);
            tStr = ByteArrayToString(OCTextStruct.byteMode);
            // A numeric mode string is cast directly to OCText.EOpMode; any other non-empty text
            // is parsed as a storage reference into info.mode.
            if (tStr != "")
            {
                if(Num.isNumber(tStr))
                    tWnd.OpMode = (OCText.EOpMode)System.Convert.ToInt32(tStr);
                else
                    info.mode = ComApi.AnalysisStorage(tStr);
            }
            info.fileStorage = ComApi.AnalysisStorage(ByteArrayToString(OCTextStruct.byteFileSource));
            info.invisiStorage = ComApi.AnalysisStorage(ByteArrayToString(OCTextStruct.byteInvisibleDevice));
            info.name = ByteArrayToString(OCTextStruct.byteName);

            tWnd.isEditable = true;
            return info;
        }
    }
}
