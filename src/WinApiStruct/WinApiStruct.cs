/*
 * Managed layouts of Windows and Windows CE structures passed to native calls by P/Invoke.
 * Sequential layout keeps the fields in declaration order so the native side reads them at the
 * offsets it expects; the Unicode structs carry fixed-size inline character arrays through
 * ByValTStr. Several structs start with a size field the caller fills in before the call.
 */
using System;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace Calleno.MMICommon.WinApiStruct
{
    /// <summary>
    /// SYSTEMTIME (GetLocalTime/SetLocalTime)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SystemTime
    {
        /// <summary>
        /// Each field is a 16-bit short standing for a WORD of the native struct.
        /// </summary>
        public short wYear;
        public short wMonth;
        public short wDayOfWeek;
        public short wDay;
        public short wHour;
        public short wMinute;
        public short wSecond;
        public short wMilliseconds;
    }

    /// <summary>
    /// MEMORYSTATUS (GlobalMemoryStatus)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MemoryStatus
    {
        /// <summary>
        /// Length is the struct size in bytes, set by the caller before GlobalMemoryStatus; eight
        /// uints give 32.
        /// </summary>
        public uint Length;
        public uint MemoryLoad;
        public uint TotalPhysical;
        public uint AvailablePhysical;
        public uint TotalPageFile;
        public uint AvailablePageFile;
        public uint TotalVirtual;
        public uint AvailableVirtual;
    }

    /// <summary>
    /// WIN32_FIND_DATA of Windows CE (FindFirstFileW)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_DATA
    {
        public uint dwFileAttributes;
        public FILETIME ftCreationTime;
        public FILETIME ftLastAccessTime;
        public FILETIME ftLastWriteTime;
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint dwOID;
        /// <summary>
        /// cFileName is marshalled as an inline buffer of 260 UTF-16 characters, so the struct
        /// holds the name by value rather than through a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
    }

    /// <summary>
    /// STOREINFO (FindFirstStore/FindNextStore)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TStoreInfo
    {
        public uint cbSize;
        /// <summary>
        /// SizeConst counts characters, so with CharSet.Unicode sizes of 8 and 32 take 16 and 64
        /// bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string szDeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szStoreName;
        public uint dwDeviceClass;
        public uint dwDeviceType;
        public uint sdi_cbSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string sdi_szProfile;
        public uint sdi_dwDeviceClass;
        public uint sdi_dwDeviceType;
        public uint sdi_dwDeviceFlags;
        public uint dwDeviceFlags;
        public ulong snNumSectors;
        public uint dwBytesPerSector;
        public ulong snFreeSectors;
        public ulong snBiggestPartCreatable;
        public FILETIME ftCreated;
        public FILETIME ftLastModified;
        public uint dwAttributes;
        public uint dwPartitionCount;
        public uint dwMountCount;
    }

    /// <summary>
    /// PARTINFO (FindFirstPartition/FindNextPartition)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TPartInfo
    {
        public uint cbSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szPartitionName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szFileSys;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szVolumeName;
        public ulong snNumSectors;
        public FILETIME ftCreated;
        public FILETIME ftLastModified;
        public uint dwAttributes;
        /// <summary>
        /// bPartType is a single byte and the last field; because the struct holds ulong fields,
        /// sequential layout can pad after it up to the struct's alignment.
        /// </summary>
        public byte bPartType;
    }

    /// <summary>
    /// SCAN_PARAMS of fatutil (ScanVolumeEx), with its SCAN_RESULTS inline
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TScanParams
    {
        public uint cbSize;
        public uint dwFatToUse;
        public uint dwFlags;
        public uint dwLostClusters;
        public uint dwLostChains;
        public uint dwInvalidClusters;
        public uint dwInvalidDirs;
        public uint dwInvalidFiles;
        public uint dwTotalErrors;
        public uint dwPercentFrag;
        public int fErrorNotFixed;
        /// <summary>
        /// The two callback fields are IntPtr, so their size follows the process: 4 bytes in a
        /// 32-bit process and 8 in a 64-bit one.
        /// </summary>
        public IntPtr pfnProgress;
        public IntPtr pfnMessage;
    }
}
