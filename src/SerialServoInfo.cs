/*
 * Collects identification strings for every serial servo axis and writes them into a text report.
 * The static constructor creates two lists and fills them through Refresh. Refresh asks
 * Machine.SerialServo for each axis and stores nine info strings per axis, putting spindle axes in
 * SpindleList and all others in NormalAxisList. CreateConfigTxtFile reads those lists as they
 * stood after the last Refresh, so Refresh must run again to pick up changed hardware.
 */
using System.Collections.Generic;

using Calleno.OpenCNC;
using static Calleno.OpenCNC.SerialServoEnum;

using System.IO;

namespace Calleno.MMICommon
{
    class SerialServoInfo
    {
        /// <summary>
        /// Maps each InfoItem slot to the info index requested from the device; it is the identity
        /// 0..8, so slot i holds DevInfoFuncCode value i.
        /// </summary>
        private static int[] m_nDevInfoNum = new int[9]{0,1,2,3,4,5,6,7,8};

        public struct DeviceData
        {
            public int                  AxisID;
            public int                  AxisType;
            public EVendorID            VendorID;
            public string               Name;
            /// <summary>
            /// Holds NumOfDevInfo entries after Refresh, ordered as DevInfoFuncCode.
            /// </summary>
            public string[]             InfoItem;
        }
        /// <summary>
        /// Length of InfoItem and of m_nDevInfoNum; the two must change together.
        /// </summary>
        public const int NumOfDevInfo = 9;
        private static List<DeviceData> m_NormalAxisList = null;
        private static List<DeviceData> m_SpindleList = null;

        public static List<DeviceData> NormalAxisList
        {
            get { return m_NormalAxisList; }
        }

        public static List<DeviceData> SpindleList
        {
            get { return m_SpindleList; }
        }
        /// <summary>
        /// Report file name, created inside the folder passed to CreateConfigTxtFile.
        /// </summary>
        static string m_szConfigTxtFile = "SerialServoInformation.txt";
        static SerialServoInfo()
        {
            m_NormalAxisList = new List<DeviceData>();
            m_SpindleList = new List<DeviceData>();
            Refresh();
        }
        
        public static void Refresh()
        {
            // Both lists are cleared first, so a refresh replaces their contents rather than
            // appending to them.
            m_NormalAxisList.Clear();
            m_SpindleList.Clear();
            IServoInfo serialServoInfo = Machine.SerialServo.GetServoInfo(AxisType.AXIS_TYPE_SERIAL);
            // The axis list is updated before the axis count and per-axis info are read.
            serialServoInfo.UpdateAllAxisList();
            for( int viAxis = 0 ; viAxis < serialServoInfo.GetNumOfSerialServo() ; ++viAxis)
            {
                Machine.SerialServo.AxisInfo Axis_Info = serialServoInfo.GetAxisInfo(viAxis);
                DeviceData   device = new DeviceData();
                device.AxisID       = Axis_Info.nAxisID;
                device.AxisType     = (int)Axis_Info.nAxisType;
                device.VendorID     = Axis_Info.VendorID;
                device.Name         = Axis_Info.szName;
                device.InfoItem     = new string[NumOfDevInfo];
                
                for( int viInfo = 0 ; viInfo < NumOfDevInfo ; ++viInfo)
                {
                    int nInfoIdx  = m_nDevInfoNum[viInfo];
                    // Example: slot 6 requests info index 6, which DevInfoFuncCode names the
                    // encoder resolution.
                    string strInfo = Machine.SerialServo.GetDeviceInfo(Axis_Info.nAxisType , Axis_Info.nAxisID , nInfoIdx);
                    device.InfoItem[viInfo] = strInfo;
                }
                // The split depends on the axis ID only, and each axis lands in exactly one of the
                // two lists.
                if (Machine.SerialServo.isSpindleAxis(Axis_Info.nAxisID))
                {
                    m_SpindleList.Add(device);
                }
                else
                {
                    m_NormalAxisList.Add(device);
                }
            }
        }

        /// <summary>
        /// Slot numbers inside InfoItem; the report reads slots by these values, which stay correct
        /// only while m_nDevInfoNum is the identity.
        /// </summary>
        private enum DevInfoFuncCode
        {
            SVPackModel                         = 0,
            SVPackSoftVer                       = 1,
            SVPackSN                            = 2,
            SVMotorModel                        = 3,
            SVMotorSN                           = 4,
            ENCSoftVer                          = 5,
            ENCResolution                       = 6,
            ENCSensorType                       = 7,
            ENCSN                               = 8,
        };

        /// <summary>
        /// Returns the full path on success and an empty string on any exception.
        /// </summary>
        public static string CreateConfigTxtFile(string szDstFolder)
        {
            // Example: folder X:\Report gives X:\Report\SerialServoInformation.txt.
            string szFullPath = szDstFolder + "\\" + m_szConfigTxtFile;
            Tools.Disk.File.CheckAndRemove(szFullPath);

            try
            {
                // The whole report is built in memory first, so the file is only opened once all
                // the text is written.
                MemoryStream memStream = new MemoryStream();
                using (StreamWriter writer = new StreamWriter(memStream))
                {
                    // One header line, then nine lines per normal axis: its name and eight info
                    // items; ENCSensorType is not written.
                    writer.WriteLine("串列资讯(SerialServo Info.)");
                    for (int i = 0; i < NormalAxisList.Count;i++ )
                    {
                        writer.WriteLine("\t" + NormalAxisList[i].Name);
                        writer.WriteLine("\t驱动器型号(Drive Model):\t\t" + NormalAxisList[i].InfoItem[(int)DevInfoFuncCode.SVPackModel]);
                        writer.WriteLine("\t驱动器韧体版本(Drive Software):\t\t" + NormalAxisList[i].InfoItem[(int)DevInfoFuncCode.SVPackSoftVer]);
                        writer.WriteLine("\t驱动器序号(Drive S/N):\t\t\t" + NormalAxisList[i].InfoItem[(int)DevInfoFuncCode.SVPackSN]);
                        writer.WriteLine("\t马达型号(Motor Model):\t\t\t" + NormalAxisList[i].InfoItem[(int)DevInfoFuncCode.SVMotorModel]);
                        writer.WriteLine("\t马达序号(Motor S/N):\t\t\t" + NormalAxisList[i].InfoItem[(int)DevInfoFuncCode.SVMotorSN]);
                        writer.WriteLine("\t编码器韧体版本(Enc. Software):\t\t" + NormalAxisList[i].InfoItem[(int)DevInfoFuncCode.ENCSoftVer]);
                        writer.WriteLine("\t编码器分辨率(Enc. Resolution):\t\t" + NormalAxisList[i].InfoItem[(int)DevInfoFuncCode.ENCResolution]);
                        writer.WriteLine("\t编码器序号(Enc. S/N):\t" + NormalAxisList[i].InfoItem[(int)DevInfoFuncCode.ENCSN]);
                    }
                    writer.Flush();
                    // Spindle axes follow in the same layout, with no separate header.
                    for (int i = 0; i < SpindleList.Count; i++)
                    {
                        writer.WriteLine("\t" + SpindleList[i].Name);
                        writer.WriteLine("\t驱动器型号(Drive Model):\t\t" + SpindleList[i].InfoItem[(int)DevInfoFuncCode.SVPackModel]);
                        writer.WriteLine("\t驱动器韧体版本(Drive Software):\t\t" + SpindleList[i].InfoItem[(int)DevInfoFuncCode.SVPackSoftVer]);
                        writer.WriteLine("\t驱动器序号(Drive S/N):\t\t\t" + SpindleList[i].InfoItem[(int)DevInfoFuncCode.SVPackSN]);
                        writer.WriteLine("\t马达型号(Motor Model):\t\t\t" + SpindleList[i].InfoItem[(int)DevInfoFuncCode.SVMotorModel]);
                        writer.WriteLine("\t马达序号(Motor S/N):\t\t\t" + SpindleList[i].InfoItem[(int)DevInfoFuncCode.SVMotorSN]);
                        writer.WriteLine("\t编码器韧体版本(Enc. Software):\t\t" + SpindleList[i].InfoItem[(int)DevInfoFuncCode.ENCSoftVer]);
                        writer.WriteLine("\t编码器分辨率(Enc. Resolution):\t\t" + SpindleList[i].InfoItem[(int)DevInfoFuncCode.ENCResolution]);
                        writer.WriteLine("\t编码器序号(Enc. S/N):\t" + SpindleList[i].InfoItem[(int)DevInfoFuncCode.ENCSN]);
                    }
                    // Flush moves the buffered text into memStream before WriteTo copies it.
                    writer.Flush();
                    // CreateNew throws if a file is still at the path; that exception, like any
                    // other here, yields the empty result.
                    using (FileStream fileStream = File.Open(szFullPath, FileMode.CreateNew))
                    {
                        memStream.WriteTo(fileStream);
                        fileStream.Close();
                    }
                    writer.Close();
                    memStream.Close();

                }
            }
            catch
            {
                return "";
            }
            return szFullPath;
        }




    }
}
