/*
 * Builds a file-list component description from layout and display settings passed in from native
 * code. ReceiveInfoFromOCUSER must run first: it copies the native structure into the static
 * FileListStruct. GetInfos then turns that snapshot into an Info with a configured OBFileList,
 * adds it to the caller's list, and registers it under its decoded name. Each text field arrives
 * as a fixed-size buffer of UTF-16 bytes padded with zeros.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Calleno.MMICommon.OBControl;
using System.Drawing;

namespace Calleno.MMICommon
{
    internal class LtView
    {
        /// <summary>
        /// Adds to the common component info the storage and the action string decoded from the
        /// SelectedStorage and SelectedActions buffers.
        /// </summary>
        [Serializable]
        public class Info : ComApi.ComInfo
        {
            public ComApi.Storage selStorage;
            public string szSelActions;
        }

        /// <summary>
        /// The field order and the SizeConst byte counts must match the native structure exactly,
        /// because PtrToStructure copies it field by field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct FileListParam
        {
            public int nType;
            public int nLeft;
            public int nTop;
            public int nWidth;
            public int nHeight;

            /// <summary>
            /// 128 bytes hold at most 64 UTF-16 characters; the shorter buffers hold 16 and the
            /// 256-byte buffers hold 128.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] byteName;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteForeColor;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteBackColor;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] byteFilter;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] byteDirectoryPath;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] byteSelectedActions;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteSelectedStorage;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteInvisibleDevice;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteNameLength;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteSizeLength;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteTimeLength;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteCommentLength;
        }

        /// <summary>
        /// Static, so it holds only the last structure received, and GetInfo reads whatever that
        /// snapshot contains.
        /// </summary>
        private static LtView.FileListParam FileListStruct;

        public static void GetInfos(List<LtView.Info> infos)
        {
            LtView.Info item = LtView.GetInfo();
            infos.Add(item);
            // Keyed by the name decoded from byteName, so the same name is used in both places.
            ExtCompManager.extComps.Add(item.name, item);
        }

        public static void ReceiveInfoFromOCUSER(IntPtr Param)
        {
            // Its byte arrays stay null until this copy has run.
            LtView.FileListStruct = (LtView.FileListParam)Marshal.PtrToStructure(Param, typeof(LtView.FileListParam));
        }

        private static string ByteArrayToString(byte[] byteArray)
        {
            // Decodes the bytes as UTF-16 and trims trailing '\0' characters; for example, bytes
            // 41 00 42 00 followed by zeros give "AB".
            return System.Text.Encoding.Unicode.GetString(byteArray, 0, byteArray.Length).TrimEnd(new char[1]);
        }

        private static LtView.Info GetInfo()
        {
            LtView.Info info = new LtView.Info();
            info.obj = new OBFileList();
            OBFileList obj = (OBFileList)info.obj;
            info.name = LtView.ByteArrayToString(LtView.FileListStruct.byteName);
            info.obj.Location = new Point(LtView.FileListStruct.nLeft, LtView.FileListStruct.nTop);
            info.obj.Size = new Size(LtView.FileListStruct.nWidth, LtView.FileListStruct.nHeight);
            string colorString = LtView.ByteArrayToString(LtView.FileListStruct.byteForeColor);

            // An empty buffer gives an empty string after trimming, which selects black text here
            // and a white background below.
            if (colorString == "")
            {
                obj.ForeColor = Color.Black;
            }
            else
            {
                obj.ForeColor = Format.StringToColor(colorString);
            }

            string backColorString = LtView.ByteArrayToString(LtView.FileListStruct.byteBackColor);

            if (backColorString == "")
            {
                obj.BackColor = Color.White;
            }
            else
            {
                obj.BackColor = Format.StringToColor(backColorString);
            }

            info.invisiStorage = ComApi.AnalysisStorage(LtView.ByteArrayToString(LtView.FileListStruct.byteInvisibleDevice));
            info.selStorage = ComApi.AnalysisStorage(LtView.ByteArrayToString(LtView.FileListStruct.byteSelectedStorage));
            info.szSelActions = LtView.ByteArrayToString(LtView.FileListStruct.byteSelectedActions);
            obj.DirPath = LtView.ByteArrayToString(LtView.FileListStruct.byteDirectoryPath);
            obj.Filter = LtView.ByteArrayToString(LtView.FileListStruct.byteFilter);
            string nameLengthStr = LtView.ByteArrayToString(LtView.FileListStruct.byteNameLength);
            string sizeLengthStr = LtView.ByteArrayToString(LtView.FileListStruct.byteSizeLength);
            string timeLengthStr = LtView.ByteArrayToString(LtView.FileListStruct.byteTimeLength);
            string commentLengthStr = LtView.ByteArrayToString(LtView.FileListStruct.byteCommentLength);

            // A length field is applied only if it is non-empty and numeric; otherwise the
            // OBFileList keeps its own value.
            if (nameLengthStr != "" && Num.isNumber(nameLengthStr))
            {
                obj.NameLength = Convert.ToInt32(nameLengthStr);
            }

            if (sizeLengthStr != "" && Num.isNumber(sizeLengthStr))
            {
                obj.SizeLength = Convert.ToInt32(sizeLengthStr);
            }

            if (timeLengthStr != "" && Num.isNumber(timeLengthStr))
            {
                obj.DateLength = Convert.ToInt32(timeLengthStr);
            }

            if (commentLengthStr != "" && Num.isNumber(commentLengthStr))
            {
                obj.CommentLength = Convert.ToInt32(commentLengthStr);
            }

            return info;
        }
    }
}
