/*
 * Builds simulation-view controls from a parameter block handed over as a native pointer, reusing
 * OCSimuView instances from a static pool. ReceiveInfoFromOCUSER copies the block into the static
 * OCSimuStruct, and GetInfos must run after it. GetInfo decodes each fixed-size UTF-16 field of
 * that copy, applies numeric settings directly to a pooled view, and records non-numeric ones as
 * R/L storage references in the returned Info. GetInfos adds that Info to the caller's list and to
 * ExtCompManager.extComps under its name. A view stays occupied until ReleaseSimuObject is called
 * with the slot saved in Info.nSimuSlotIndex.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Calleno.MMICommon
{
    class SimuView
    {
        /// <summary>
        /// The Storage fields hold register references parsed from the parameter text; they stay
        /// default, with a null type, when the value was a literal or empty.
        /// </summary>
        public class Info : ComApi.ComInfo
        {
            public ComApi.Storage fileStorage;
            public DateTime currentFileModifyTime;
            public ComApi.Storage mode;
            public ComApi.Storage verticalAngle;
            public ComApi.Storage horzontalAngle;
            public OCSimuView.TObjectMargin margin;
            /// <summary>
            /// Pool slot from GetSimuObject; pass it to ReleaseSimuObject to free the view.
            /// </summary>
            public int nSimuSlotIndex;
        }

        public static void GetInfos(List<Info> infos)
        {
            Info info = GetInfo();
            infos.Add(info);
            ExtCompManager.extComps.Add(info.name, info);
        }
        //If the object is released, mark its slot in the pool as free
        public static void ReleaseSimuObject(int nUseSlotIndex)
        {
            // Indices past the end of the pool are ignored. Slots are never removed, so an index
            // stays valid for later calls.
            if (nUseSlotIndex >= m_SimuPool.Count) {return; }

            m_SimuPool[nUseSlotIndex].bOccupied = false;
        }
        /// <summary>
        /// Returns the first free slot, marks it occupied and reports its index through
        /// nUseSlotIndex; if every slot is occupied it appends a new view. With slots [occupied,
        /// free] it returns slot 1; with two occupied slots it creates slot 2. A reused view keeps
        /// whatever settings its earlier use left on it.
        /// </summary>
        private static OCSimuView GetSimuObject(ref int nUseSlotIndex)
        {
            //Find out if there is an unoccupied object in the pool and return it.
            for (int i = 0; i < m_SimuPool.Count; i++)
            {
                if (m_SimuPool[i].bOccupied == false)
                {
                    nUseSlotIndex = i;
                    m_SimuPool[i].bOccupied = true;                    
                    return m_SimuPool[i].pOCSimu;
                }
            }
            //return a new object if there is no unoccupied object in the pool
            SimuViewResource NewResource = new SimuViewResource();
            NewResource.pOCSimu = new OCSimuView();
            NewResource.bOccupied = true;
            nUseSlotIndex = m_SimuPool.Count;
            m_SimuPool.Add(NewResource);
            return NewResource.pOCSimu;
        }


        /// <summary>
        /// Sequential layout mirrors the native block. The byte arrays are copied raw, so CharSet
        /// does not affect them. ByteArrayToString decodes them as UTF-16, allowing at most 64
        /// characters for the name, 32 for each angle and 16 for each other field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct OCSimuParam
        {
            public int nType;
            public int nLeft;
            public int nTop;
            public int nWidth;
            public int nHeight;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] byteName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteFramColor;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] bytePathColor;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteQuadrant;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteViewMode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteSimuMode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byteVerticalAngle;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byteHorizontalAngle;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteFileSource;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteInvisibleDevice;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteXmin;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteXmax;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteYmin;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteYmax;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteZmin;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byteZmax;
        }

        public static void ReceiveInfoFromOCUSER(IntPtr Param)
        {
            // Copies the block into managed memory without keeping the pointer; each call replaces
            // the settings the next GetInfos will use.
            OCSimuStruct = (OCSimuParam)Marshal.PtrToStructure(Param, typeof(OCSimuParam));
        }
        private static string ByteArrayToString(byte[] byteArray)
        {
            // Decodes the whole array as UTF-16 and trims trailing NULs, so the bytes 'R',0,'5',0
            // followed by zeros give "R5".
            return System.Text.Encoding.Unicode.GetString(byteArray, 0, byteArray.Length).TrimEnd(new char[] { '\0' });
        }
        private static Info GetInfo()
        {
            Info objInfo = new Info();
            // Takes a pooled view and stores its slot in the Info before the view is configured.
            objInfo.obj = GetSimuObject(ref objInfo.nSimuSlotIndex);
            OCSimuView simuView = (OCSimuView)objInfo.obj;
            objInfo.name = ByteArrayToString(OCSimuStruct.byteName);
            objInfo.obj.Location = new System.Drawing.Point(OCSimuStruct.nLeft, OCSimuStruct.nTop);
            objInfo.obj.Size = new System.Drawing.Size(OCSimuStruct.nWidth, OCSimuStruct.nHeight);
            simuView.FrameColor = Format.StringToColor(ByteArrayToString(OCSimuStruct.byteFramColor));
            simuView.ForeColor = Format.StringToColor(ByteArrayToString(OCSimuStruct.bytePathColor));

            string sQuadrant = ByteArrayToString(OCSimuStruct.byteQuadrant);
            string sViewMode = ByteArrayToString(OCSimuStruct.byteViewMode);
            string sSimuMode = ByteArrayToString(OCSimuStruct.byteSimuMode);
            // Quadrant and view mode accept only numbers, cast to their enums; any other text is
            // ignored.
            if (sQuadrant != "" && Num.isNumber(sQuadrant))
            {
                simuView.Quadrant = (OCSimuView.EQuadrant)Convert.ToInt32(sQuadrant);
            }
            if (sViewMode != "" && Num.isNumber(sViewMode))
            {
                simuView.ViewpointMode = (OCSimuView.EViewpointMode)Convert.ToInt32(sViewMode);
            }
            // A numeric mode is applied directly and turns AutoMargin off only for threeDimension.
            // Other text is parsed as a register reference into mode and leaves AutoMargin as the
            // view already had it.
            if (sSimuMode != "")
            {
                if (Num.isNumber(sSimuMode))
                {
                    simuView.OpMode = (OCSimuView.EOpMode)Convert.ToInt32(sSimuMode);
                    simuView.AutoMargin = simuView.OpMode == OCSimuView.EOpMode.threeDimension ? false : true;
                }
                else
                {
                    objInfo.mode = ComApi.AnalysisStorage(sSimuMode);
                }
            }
            string sVerticalAngle = ByteArrayToString(OCSimuStruct.byteVerticalAngle);
            string sHorizontalAngle = ByteArrayToString(OCSimuStruct.byteHorizontalAngle);
            // Angles follow the same rule: a number sets the view's angle, and other text becomes
            // a register reference.
            if (sVerticalAngle != "")
            {
                if (Num.isNumber(sVerticalAngle))
                {
                    simuView.VerticalAngle = Convert.ToDouble(sVerticalAngle);
                }
                else
                {
                    objInfo.verticalAngle = ComApi.AnalysisStorage(sVerticalAngle);
                }
            }
            if (sHorizontalAngle != "")
            {
                if (Num.isNumber(sHorizontalAngle))
                {
                    simuView.HorzontalAngle = Convert.ToDouble(sHorizontalAngle);
                }
                else
                {
                    objInfo.horzontalAngle = ComApi.AnalysisStorage(sHorizontalAngle);
                }
            }
            string xmin = ByteArrayToString(OCSimuStruct.byteXmin);
            string xmax = ByteArrayToString(OCSimuStruct.byteXmax);
            string ymin = ByteArrayToString(OCSimuStruct.byteYmin);
            string ymax = ByteArrayToString(OCSimuStruct.byteYmax);
            string zmin = ByteArrayToString(OCSimuStruct.byteZmin);
            string zmax = ByteArrayToString(OCSimuStruct.byteZmax);
            // Each bound is set only when its text is numeric; unset bounds keep their default.
            if (xmin != "" && Num.isNumber(xmin)) { objInfo.margin.Xmin = Convert.ToDouble(xmin); }
            if (xmax != "" && Num.isNumber(xmax)) { objInfo.margin.Xmax = Convert.ToDouble(xmax); }
            if (ymin != "" && Num.isNumber(ymin)) { objInfo.margin.Ymin = Convert.ToDouble(ymin); }
            if (ymax != "" && Num.isNumber(ymax)) { objInfo.margin.Ymax = Convert.ToDouble(ymax); }
            if (zmin != "" && Num.isNumber(zmin)) { objInfo.margin.Zmin = Convert.ToDouble(zmin); }
            if (zmax != "" && Num.isNumber(zmax)) { objInfo.margin.Zmax = Convert.ToDouble(zmax); }
            // The bounds reach the view only when AutoMargin is off, as it is after a numeric
            // threeDimension mode.
            if (simuView.AutoMargin == false)
            {
                simuView.ObjectMargin = objInfo.margin;
            }

            // File source and invisible device are always treated as references; an empty field
            // yields the default Storage, because AnalysisStorage returns it for empty text.
            objInfo.fileStorage = ComApi.AnalysisStorage(ByteArrayToString(OCSimuStruct.byteFileSource));
            objInfo.invisiStorage = ComApi.AnalysisStorage(ByteArrayToString(OCSimuStruct.byteInvisibleDevice));
            return objInfo;
        }    
        
        /// <summary>
        /// Grows only: ReleaseSimuObject clears the occupied flag but leaves the entry in place.
        /// </summary>
        static private List<SimuViewResource> m_SimuPool = new List<SimuViewResource>();
        private class SimuViewResource
        {
            public OCSimuView pOCSimu;
            public bool bOccupied;
        }

        /// <summary>
        /// Holds the last block received; its byte arrays stay null until ReceiveInfoFromOCUSER has
        /// run.
        /// </summary>
        static OCSimuParam OCSimuStruct;
    }
}
