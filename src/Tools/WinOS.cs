/*
 * Static helpers over Windows API calls for the OS major version, the local date and time, and
 * available memory.
 */
using System;
using System.Windows.Forms;

namespace Calleno.MMICommon.Tools
{
    public class WinOS
    {
        /// <summary>
        /// 獲得作業系統的版本號別
        /// </summary>
        public static int Ver
        {
            get 
            {
                // Only the major number is returned, so versions that differ only in the minor
                // number give the same result.
                return Environment.OSVersion.Version.Major; 
            }
        }
        
        /// <summary>
        /// 設定系統日期
        /// </summary>
        public static bool SetSystemDate(Int16 nYear, Int16 nMonth, Int16 nDay)
        {
            // Reads the current local time first so fields not passed in, such as the time of day,
            // keep their values. Returns whether SetLocalTime succeeded.
            WinApiStruct.SystemTime sysTime = new WinApiStruct.SystemTime();
            WinApi.GetLocalTime(ref sysTime);
            sysTime.wDay = nDay;
            sysTime.wMonth = nMonth;
            sysTime.wYear = nYear;
            return WinApi.SetLocalTime(ref sysTime);
        }

        /// <summary>
        /// 設定系統時間
        /// </summary>
        public static bool SetSystemTime(Int16 nHour, Int16 nMinute, Int16 nSecond)
        {

            // Same read-modify-write as SetSystemDate, changing only hour, minute and second; the
            // date and milliseconds keep the values just read.
            WinApiStruct.SystemTime sysTime = new WinApiStruct.SystemTime();
            WinApi.GetLocalTime(ref sysTime);
            sysTime.wHour = nHour;
            sysTime.wMinute = nMinute;
            sysTime.wSecond = nSecond;
            return WinApi.SetLocalTime(ref sysTime);
        }

        /// <summary>
        /// Mem
        /// </summary>
        public class Mem
        {
            /// <summary>
            /// 獲取虛擬記憶體
            /// </summary>
            public static UInt32 GetVirtualAvailable()
            {
                    // Both getters fill a fresh MemoryStatus through GlobalMemoryStatus and return
                    // one unsigned 32-bit field of it.
                    WinApiStruct.MemoryStatus mstatus = new WinApiStruct.MemoryStatus();
                    WinApi.GlobalMemoryStatus(out mstatus);
                    return mstatus.AvailableVirtual;
            }

            /// <summary>
            /// 獲取實體記憶體
            /// </summary>
            public static UInt32 GetPhysicalAvailable()
            {
                WinApiStruct.MemoryStatus mstatus = new WinApiStruct.MemoryStatus();
                WinApi.GlobalMemoryStatus(out mstatus);
                return mstatus.AvailablePhysical;
            }
        }

    } //class

}//namespace
