/*
 * Collects controller, machine and maker details once in a static constructor and keeps them as
 * strings, with "N/A" where nothing was found. Read-only properties and a fixed-order list expose
 * them. CreateConfigTxtFile reloads the maker details and writes every value into a bilingual text
 * report in a given folder. The static field initializers, the list included, run before the
 * constructor body, so the list exists when SetupSysInfoList fills it at the end.
 */
using System;
using System.Collections.Generic;

using Calleno.OpenCNC;

namespace Calleno.MMICommon.Tools
{
    class SystemInfo
    {
        #region Private Member

        /// <summary>
        /// Highest option index to test; options are numbered from 1 up to this value.
        /// </summary>
        static int m_nOptionNumber = 0;

        static string m_szSerialNo = "N/A";
        static string m_szMachineModel = "N/A";
        static string m_szMachineType = "N/A";
        static string m_szCncVersion = "N/A";
        static string m_szPrdVersion = "N/A";
        static string m_szCpuBoard = "N/A";
        static string m_szImageVersion = "N/A";
        /// <summary>
        /// Starts empty because enabled option numbers are appended to it, and becomes "N/A" only
        /// if none are enabled.
        /// </summary>
        static string m_szCncOption = "";
        static string m_szCNCAxis = "N/A";
      
        static string m_szMKMachineModel = "N/A";
        static string m_szMKSerialNo = "N/A";
        static string m_szMKDate = "N/A";
        static string m_szMKDeveloperSN = "N/A";
        static string m_szMKPhone = "N/A";
        static string m_szUserTimeLimit = "N/A";
        static string m_szMakerID = "N/A";
        static string m_szPLCVer = "N/A";

        static string m_szConfigTxtFile = "SystemInformation.txt";

        #endregion

        /// <summary>
        /// Runs once, on first use of the class, so the values describe the controller at that
        /// moment; only the maker details are read again later, by CreateConfigTxtFile.
        /// </summary>
        static SystemInfo()
        {
            m_szSerialNo = Cnc.OptionProtect.SerialNo;
            m_szMachineModel = Machine.CncModel;
            m_szMachineType = Cnc.OptionProtect.Machine;
            m_szPrdVersion = ResMap.Lookup("ProductVerValue");

            m_szCncVersion = Ver.Kernel();
            m_nOptionNumber = Cnc.OptionProtect.getOptionNumber();

            // The board name replaces "N/A" only when it is not empty.
            if(Cnc.Hardware.MainBoardPlatformName.Length > 0)
                m_szCpuBoard = Cnc.Hardware.MainBoardPlatformName;

            // Enabled options are listed with a trailing space, so options 2 and 5 give "2 5 ".
            for (int i = 1; i <= m_nOptionNumber; i++)
            {
                if ((int)Cnc.OptionProtect.isOptionEnabled(i) == 1)
                {
                    m_szCncOption += i.ToString() + " ";
                }
            }

            if (m_szCncOption.Length == 0)
            {
                m_szCncOption = "N/A";
            }

            if (Cnc.UseTime.NoLimit)
            {
                m_szUserTimeLimit = "No Limit";
            }
            else
            {
                // In this custom format '/' is the current culture's date separator, so the text
                // can differ by culture.
                m_szUserTimeLimit = Cnc.UseTime.TimeSet.ToString("yyyy/MM/dd");
            }


            // Keeps only the first character of a seed longer than five characters, so "ABCDEF"
            // gives "A***"; shorter seeds leave "N/A".
            if (Cnc.UseTime.PassSeed.Length > 5) m_szMakerID = Cnc.UseTime.PassSeed.Substring(0, 1) + "***";

            m_szImageVersion = Platform.NKVer.Text;
            m_szCNCAxis = Machine.CncEnabledAxes.ToString( );

            // Maker details are loaded here and again by CreateConfigTxtFile, and keep "N/A" if
            // the read fails.
            UpdateMakerInfo();
            // Formatted with two decimals, so a register value of 1.5 gives "1.50".
            m_szPLCVer = Cnc.PLC.RRegister[1019].ToString("0.00");
  
            // Called last, after every value it copies has been set; it appends, so a second call
            // would add duplicates.
            SetupSysInfoList();
        }

        private static void UpdateMakerInfo()
        {
            TMakerConfigInfo makerCfgInfo = new TMakerConfigInfo();

            bool success = Cnc.GetMakerConfigInfo(ref makerCfgInfo);
            // A failed read keeps the values already held: "N/A" on the first call, or the last
            // loaded values after that.
            if (!success)
            {
                return;
            }
            m_szMKMachineModel = makerCfgInfo.Model;
            m_szMKSerialNo = makerCfgInfo.MachSN;
            m_szMKDate = makerCfgInfo.Date;
            m_szMKDeveloperSN = makerCfgInfo.DevSN;
            m_szMKPhone = makerCfgInfo.Phone;
        }
        #region Public Property

        /// -----------------------------------------------------------------------------------------
        /// <summary>
        /// Cnc序列号
        /// </summary> 
        public static string SerialNo
        {
            get
            {
                return m_szSerialNo;
            }
        }

        /// -----------------------------------------------------------------------------------------
        /// <summary>
        /// K8/K17
        /// </summary> 
        public static string MachineModel
        {
            get
            {
                return m_szMachineModel;
            }
        }

        public static string MachineType
        {
            get
            {
                return m_szMachineType;
            }
        }
        /// -----------------------------------------------------------------------------------------
        /// <summary>
        /// Cnc软件版本
        /// </summary> 
        public static string CncVersion
        {
            get
            {
                return m_szCncVersion;
            }
        }

        /// -----------------------------------------------------------------------------------------
        /// <summary>
        /// 产品软件版本
        /// </summary> 
        public static string PrdVersion
        {
            get
            {
                return m_szPrdVersion;
            }
        }

        /// -----------------------------------------------------------------------------------------
        /// <summary>
        /// Cpu主机板型号
        /// </summary> 
        public static string CpuBoard
        {
            get
            {
                return m_szCpuBoard;
            }
        }

        /// -----------------------------------------------------------------------------------------
        /// <summary>
        /// CE印象档版本
        /// </summary> 
        public static string ImageVersion
        {
            get
            {
                return m_szImageVersion;
            }
        }


        /// -----------------------------------------------------------------------------------------
        /// <summary>
        /// Cnc选项版本
        /// </summary> 
        public static string CncOption
        {
            get { return m_szCncOption; }
        }


        /// -----------------------------------------------------------------------------------------
        /// <summary>
        /// 使用期限
        /// </summary> 
        public static string UserTimeLimit
        {
            get { return m_szUserTimeLimit; }
        }

        /// -----------------------------------------------------------------------------------------
        /// <summary>
        /// 制造商ID
        /// </summary> 
        public static string MakerID
        {
            get { return m_szMakerID; }
        }

        /// <summary>
        /// Filled once by the static constructor; SystemInfoList returns this same list, so any
        /// change a caller makes is seen by every later reader.
        /// </summary>
        static List<string> m_SystemInfoList = new List<string>();
        /// <summary>
        /// Return the System Info List
        /// No.1 SerialNo.;
        /// No.2 Machine Model;
        /// No.3 Machine Type;
        /// No.4 Number of Axes;
        /// No.5 Cnc Use Time;
        /// No.6 Cnc Option;
        /// No.7 Cpu Board;
        /// No.8 CE Version;
        /// No.9 Cnc Version;
        /// No.10 Maker ID;
        /// </summary>
        public static List<string>  SystemInfoList
        {
            get
            {
                return m_SystemInfoList;
            }
        }

        #endregion


        public static string CreateConfigTxtFile(string szDstFolder)
        {
            // The file is always named SystemInformation.txt inside the given folder.
            string szFullPath = szDstFolder + "\\" + m_szConfigTxtFile;
            UpdateMakerInfo();

            // Removed first because the file is later opened with FileMode.CreateNew, which throws
            // if the file already exists.
            Tools.Disk.File.CheckAndRemove(szFullPath);

            try
            {
                // The text is built in memory and written to disk in one step after the whole
                // report is formatted.
                System.IO.MemoryStream outMemStream = new System.IO.MemoryStream();
                // StreamWriter uses UTF-8 by default, so the Chinese labels are stored as UTF-8.
                using (System.IO.StreamWriter outputStream = new System.IO.StreamWriter(outMemStream))
                {
                    // Cnc Information
                    outputStream.WriteLine("Cnc资讯(Cnc Info.)");

                    outputStream.WriteLine("\t控制器序号(Serial No.):\t\t" + m_szSerialNo);
                    outputStream.WriteLine("\t机型代码(Machine Model):\t" + m_szMachineModel);
                    outputStream.WriteLine("\t机床属性(Machine Type):\t\t" + m_szMachineType);
                    outputStream.WriteLine("\t软件版本(CNC Version):\t\t" + m_szCncVersion);
                    outputStream.WriteLine("\t主机板型号(CPU Board):\t\t" + m_szCpuBoard);
                    outputStream.WriteLine("\t印象档版本(Image Version):\t" + m_szImageVersion);
                    outputStream.WriteLine("\t软件功能选项(CNC Option):\t" + m_szCncOption);
                    // WriteLine("\n") writes a newline plus a line terminator, which leaves a
                    // blank line before the next section.
                    outputStream.WriteLine("\n");


                    // Maker Information
                    outputStream.WriteLine("机械厂资讯(Maker Info.)");
                    outputStream.WriteLine("\t机台型号(Machine Model):\t" + m_szMKMachineModel);
                    outputStream.WriteLine("\t机台序号(Serial No.):\t\t" + m_szMKSerialNo);
                    outputStream.WriteLine("\t机台出厂日(Maker Date):\t\t" + m_szMKDate);
                    outputStream.WriteLine("\t电控序号(Developer SN):\t\t" + m_szMKDeveloperSN);
                    outputStream.WriteLine("\t机械厂电话(Maker Phone):\t" + m_szMKPhone);
                    outputStream.WriteLine("\t使用期限(Use Until):\t\t" + m_szUserTimeLimit);
                    outputStream.WriteLine("\t机械厂代码(Maker ID):\t\t" + m_szMakerID);
                    outputStream.WriteLine("\tPLC版本(PLC Ver.):\t\t\t" + m_szPLCVer);

                    // Flush moves buffered text into the memory stream; without it WriteTo could
                    // copy an incomplete report.
                    outputStream.Flush();
                    System.IO.FileStream inFileStream = System.IO.File.Open(szFullPath, System.IO.FileMode.CreateNew);
                    outMemStream.WriteTo(inFileStream);
                    inFileStream.Close();
                    outputStream.Close();
                    outMemStream.Close();
                }
            }
            catch
            {
                // Any exception, such as a missing folder or a file in use, returns an empty
                // string instead of a path.
                return "";
            }

            return szFullPath;
        }

        private static void SetupSysInfoList()
        {
            // Index 0 is the serial number, so the summary's No.1 is index 0, and so on up to
            // index 9 for the maker ID; the PLC version and maker details are not in the list.
            m_SystemInfoList.Add(m_szSerialNo);
            m_SystemInfoList.Add(m_szMachineModel);
            m_SystemInfoList.Add(m_szMachineType);
            m_SystemInfoList.Add(m_szCNCAxis);                
            // Use Time
            m_SystemInfoList.Add(m_szUserTimeLimit);
            m_SystemInfoList.Add(m_szCncOption);
            m_SystemInfoList.Add(m_szCpuBoard);
            m_SystemInfoList.Add(m_szImageVersion);
            m_SystemInfoList.Add(m_szCncVersion);
            m_SystemInfoList.Add(m_szMakerID);
        }
    }
}
