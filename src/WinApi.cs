/*
 * Collects the native bindings and Win32 constants the MMI uses on Windows CE, mostly from
 * coredll, plus ScanVolumeEx from fatutil and GetAdaptersInfo from iphlpapi. Callers combine them
 * in the usual Win32 patterns: open or find a handle, use it, then release it with the matching
 * close call. Imports marked SetLastError let callers read Marshal.GetLastWin32Error straight
 * after the call. UartWriteLine is the only managed helper; it writes a formatted line to kernel
 * debug output.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using Calleno.OpenCNC.Threading;
using Calleno.OpenCNC;
namespace Calleno.MMICommon
{
	public class WinApi
	{
		/// <summary>
		/// Declared as a class, so CreateProcess gets it by reference and fills in the handles and
		/// ids; hProcess and hThread start as IntPtr.Zero until then.
		/// </summary>
		public sealed class PROCESS_INFORMATION
		{
			public IntPtr hProcess = IntPtr.Zero;

			public IntPtr hThread = IntPtr.Zero;

			public int dwProcessID;

			public int dwThreadID;
		}

		/// <summary>
		/// Passed by ref to WNetAddConnection3, so the field order must match the native record;
		/// the string fields are raw pointers, so the caller must keep that memory valid during the
		/// call and compile with unsafe enabled.
		/// </summary>
		public struct UnmanagedNETRESOURCEA
		{
			internal int nScope;

			internal int nType;

			internal int nDisplayType;

			internal int nUsage;

			internal unsafe char* szlpLocalName;

			internal unsafe char* szlpRemoteName;

			internal unsafe char* szlpComment;

			internal unsafe char* szlpProvider;
		}

		/// <summary>
		/// Flags for LocalAlloc and LocalReAlloc; LPTR equals LMEM_FIXED | LMEM_ZEROINIT, that is 0
		/// | 64 = 64.
		/// </summary>
		public const uint LMEM_FIXED = 0u;

		public const uint LMEM_MOVEABLE = 2u;

		public const uint LMEM_ZEROINIT = 64u;

		public const uint LPTR = 64u;

		/// <summary>
		/// Negative index values for GetWindowLong and SetWindowLong that select fixed fields of a
		/// window rather than extra window bytes.
		/// </summary>
		public const int GWL_WNDPROC = -4;

		public const int GWL_HINSTANCE = -6;

		public const int GWL_HWNDPARENT = -8;

		public const int GWL_STYLE = -16;

		public const int GWL_EXSTYLE = -20;

		public const int GWL_USERDATA = -21;

		public const int GWL_ID = -12;

		/// <summary>
		/// The value WaitForSingleObject returns when the timeout runs out before the object is
		/// signaled.
		/// </summary>
		public const int WAIT_TIMEOUT = 258;

		/// <summary>
		/// Window style bits for the dwStyle parameter of CreateWindowEx; they are uint because
		/// WS_POPUP is the top bit and would not fit in a positive int.
		/// </summary>
		public const uint WS_POPUP = 2147483648u;

		public const uint WS_BORDER = 8388608u;

		public const uint WS_CHILD = 1073741824u;

		public const uint WS_VISIBLE = 268435456u;

		/// <summary>
		/// WS_CAPTION includes the WS_BORDER bit: 12582912 = 8388608 + 4194304.
		/// </summary>
		public const uint WS_CAPTION = 12582912u;

		/// <summary>
		/// Must be turned into an IntPtr before it is passed as the window handle to PostMessage or
		/// SendMessage, for example to broadcast WM_FONTCHANGE after a font is added or removed.
		/// </summary>
		public const uint HWND_BROADCAST = 65535u;

		public const int WM_FONTCHANGE = 29;

		/// <summary>
		/// Commands for GetWindow; to walk sibling windows, start with GW_HWNDFIRST, then repeat
		/// GW_HWNDNEXT until IntPtr.Zero is returned.
		/// </summary>
		public const int GW_HWNDFIRST = 0;

		public const int GW_HWNDLAST = 1;

		public const int GW_HWNDNEXT = 2;

		public const int GW_HWNDPREV = 3;

		public const int GW_OWNER = 4;

		public const int GW_CHILD = 5;

		/// <summary>
		/// dwFlags for keybd_event; a full keystroke is one call without KEYEVENTF_KEYUP and then
		/// one call with it.
		/// </summary>
		public const int KEYEVENTF_EXTENDEDKEY = 1;

		public const int KEYEVENTF_KEYUP = 2;

		/// <summary>
		/// dwFlags for mouse_event; a left click is MEF_LEFTDOWN followed by MEF_LEFTUP.
		/// </summary>
		public const int MEF_LEFTDOWN = 2;

		public const int MEF_LEFTUP = 4;

		/// <summary>
		/// Creation and attribute values for the int-returning CreateFile import below.
		/// </summary>
		public const uint OPEN_EXISTING = 3u;

		public const uint FILE_ATTRIBUTE_NORMAL = 128u;

		/// <summary>
		/// An int so it can be compared directly with the CreateFile result; FindFirstFile returns
		/// an IntPtr, so its result must be compared with new IntPtr(-1).
		/// </summary>
		public const int INVALID_HANDLE_VALUE = -1;

		/// <summary>
		/// GetAdaptersInfo returns this when the buffer is too small and puts the needed size in
		/// nSize, so callers call it again with a buffer of that size.
		/// </summary>
		public const int ERROR_BUFFER_OVERFLOW = 111;

		public const int IOCTL_NDIS_REBIND_ADAPTER = 1507374;

		public const int GETINFOSUCCESS = 0;

		/// <summary>
		/// Length limits of the fixed-size fields in the adapter records that GetAdaptersInfo
		/// writes.
		/// </summary>
		public const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;

		public const int MAX_ADAPTER_NAME_LENGTH = 256;

		public const int MAX_ADAPTER_ADDRESS_LENGTH = 8;

		[DllImport("coredll.dll", SetLastError = true)]
		public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

		/// <summary>
		/// Returns IntPtr.Zero on failure; each block must be released with LocalFree.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern IntPtr LocalAlloc(uint uFlags, int uBytes);

		[DllImport("coredll.dll")]
		public static extern IntPtr LocalFree(IntPtr hMem);

		/// <summary>
		/// If it fails it returns IntPtr.Zero and the old block stays valid, so assign the result
		/// to a new variable before overwriting the old pointer.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern IntPtr LocalReAlloc(IntPtr hMem, int uBytes, uint uFlags);

		/// <summary>
		/// The SYSTEMTIME is passed as a raw pointer, so the caller must marshal it; the result is
		/// a FILETIME count of 100-nanosecond intervals held in a long.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern int SystemTimeToFileTime(IntPtr lpSystemTime, ref long lpFileTime);

		[DllImport("Coredll.dll", SetLastError = true)]
		public static extern bool GetLocalTime(ref WinApiStruct.SystemTime lpSystemTime);

		[DllImport("Coredll.dll", SetLastError = true)]
		public static extern bool SetLocalTime(ref WinApiStruct.SystemTime lpSystemTime);

		/// <summary>
		/// A valid handle returned here must be closed with FindClose, not CloseHandle.
		/// </summary>
		[DllImport("Coredll.dll", EntryPoint = "FindFirstFileW", SetLastError = true)]
		public static extern IntPtr FindFirstFile(string lpFileName, ref WinApiStruct.WIN32_FIND_DATA lpFindFileData);

		[DllImport("Coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool FindClose(IntPtr hFindFile);

		[DllImport("Coredll.dll")]
		public static extern void GlobalMemoryStatus(out WinApiStruct.MemoryStatus status);

		/// <summary>
		/// PostMessage queues the message and returns at once, while SendMessage below waits until
		/// the target window has handled it.
		/// </summary>
		[DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("coredll.dll")]
		public static extern IntPtr GetWindow(IntPtr hwnd, int wCmd);

		/// <summary>
		/// cch is the capacity of sb including the terminating null, so sb needs at least that much
		/// capacity.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "GetWindowTextW")]
		public static extern int GetWindowText(IntPtr hwnd, StringBuilder sb, int cch);

		[DllImport("coredll.dll", EntryPoint = "FindWindowW")]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("coredll.dll", EntryPoint = "CreateWindowExW")]
		public static extern IntPtr CreateWindowEx(int dwExStyle, string ClassName, string WindowName, uint dwStyle, int X, int Y, int nWidth, int nHeight, IntPtr hParent, int hMenu, int hInstance, IntPtr lpParam);

		[DllImport("coredll.dll")]
		public static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

		[DllImport("coredll.dll", EntryPoint = "SendMessageW")]
		public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr WParam, IntPtr LParam);

		/// <summary>
		/// SetWindowLong returns the previous value, which callers can keep to restore the field
		/// later, for example the old GWL_WNDPROC.
		/// </summary>
		[DllImport("coredll.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("coredll.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

		[DllImport("coredll.dll", CharSet = CharSet.Auto)]
		public static extern void keybd_event(int bVk, int bScan, int dwFlags, int dwExtraInfo);

		[DllImport("coredll.dll")]
		public static extern int SetForegroundWindow(IntPtr hwnd);

		[DllImport("coredll.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr GetForegroundWindow();

		/// <summary>
		/// Fills three byte counts; the first is the free space this caller may use, which can be
		/// less than the total free space.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern bool GetDiskFreeSpaceEx(string directory, ref ulong lpFreeBytesAvailableToCaller, ref ulong lpTotalNumberOfBytes, ref ulong lpTotalNumberOfFreeBytes);

		/// <summary>
		/// Writes the string to the kernel debug output; UartWriteLine below is the formatted
		/// wrapper.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern void NKDbgPrintfW(string strMsg);

		/// <summary>
		/// Both return the number of fonts added or removed, with zero meaning failure.
		/// </summary>
		[DllImport("coredll")]
		public static extern int AddFontResource([In][MarshalAs(UnmanagedType.LPWStr)] string fontSource);

		[DllImport("coredll")]
		public static extern int RemoveFontResource([In][MarshalAs(UnmanagedType.LPWStr)] string fontSource);

		/// <summary>
		/// The counts are in pages, so multiply by pageSize to get bytes.
		/// </summary>
		[DllImport("coredll", SetLastError = true)]
		public static extern int GetSystemMemoryDivision(ref int storage, ref int ram, ref int pageSize);

		[DllImport("coredll", SetLastError = true)]
		public static extern int SetSystemMemoryDivision(int pages);

		/// <summary>
		/// A nonzero result means success and pi holds new handles; close both through CloseHandle
		/// when they are no longer needed.
		/// </summary>
		[DllImport("coredll", SetLastError = true)]
		public static extern int CreateProcess(string pszImageName, string pszCmdLine, IntPtr psaProcess, IntPtr psaThread, int fInheritHandles, int fdwCreate, IntPtr pvEnvironment, IntPtr pszCurDir, IntPtr psiStartInfo, PROCESS_INFORMATION pi);

		[DllImport("coredll.dll", SetLastError = true)]
		public static extern int WaitForSingleObject(IntPtr handle, int milliseconds);

		/// <summary>
		/// Reads the exit code only after the process has ended, for example once
		/// WaitForSingleObject on hProcess returns something other than WAIT_TIMEOUT.
		/// </summary>
		[DllImport("coredll.dll", SetLastError = true)]
		public static extern bool GetExitCodeProcess(IntPtr ProcessHandle, out int ExitCode);

		/// <summary>
		/// Like CreateEvent, a named mutex that already exists still returns a handle and sets
		/// ERROR_ALREADY_EXISTS.
		/// </summary>
		[DllImport("coredll.dll", SetLastError = true)]
		public static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

		[DllImport("coredll.dll", SetLastError = true)]
		public static extern int ReleaseMutex(IntPtr hMutex);

		[DllImport("coredll.dll")]
		public static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

		[DllImport("coredll.dll")]
		public static extern int ShowCursor(bool bShow);

		[DllImport("coredll.dll")]
		public static extern bool SetCursorPos(int X, int Y);

		[DllImport("coredll.dll")]
		public static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, IntPtr dwExtraInfo);

		[DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool DeleteFile(string path);

		[DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool SetFileAttributes(string path, int dwFileAttributes);

		/// <summary>
		/// The progress delegate must stay referenced until the copy returns; setting pbCancel to
		/// true makes the copy stop.
		/// </summary>
		[DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool CopyFileEx(string lpExistingFileName, string lpNewFileName, Tools.CopyProgress.Routine lpProgressRoutine, IntPtr lpData, ref bool pbCancel, int dwCopyFlags);

		/// <summary>
		/// Partition and store searches use a first/next/close pattern: FindNext returns false when
		/// no more entries remain, and the search handle goes to the matching FindClose call.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern IntPtr FindFirstPartition(IntPtr hStore, ref WinApiStruct.TPartInfo pInfo);

		[DllImport("coredll.dll")]
		public static extern bool FindNextPartition(IntPtr hSearch, ref WinApiStruct.TPartInfo pInfo);

		[DllImport("coredll.dll")]
		public static extern bool FindClosePartition(IntPtr hSearch);

		[DllImport("coredll.dll")]
		public static extern IntPtr FindFirstStore(ref WinApiStruct.TStoreInfo sInfo);

		[DllImport("coredll.dll")]
		public static extern bool FindNextStore(IntPtr hSearch, ref WinApiStruct.TStoreInfo sInfo);

		[DllImport("coredll.dll")]
		public static extern bool FindCloseStore(IntPtr hSearch);

		[DllImport("coredll.dll")]
		public static extern IntPtr OpenStore(string szDeviceName);

		/// <summary>
		/// IntPtr overload for handles such as events, processes and stores; the int overload below
		/// is for the int handle from CreateFile.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern bool CloseHandle(IntPtr hObject);

		[DllImport("coredll.dll")]
		public static extern IntPtr OpenPartition(IntPtr hStore, string szPartitionName);

		[DllImport("coredll.dll")]
		public static extern bool MountPartition(IntPtr hPartition);

		[DllImport("coredll.dll")]
		public static extern bool DismountPartition(IntPtr hPartition);

		[DllImport("fatutil.dll")]
		public static extern int ScanVolumeEx(IntPtr hVolume, ref WinApiStruct.TScanParams pScanParams);

		/// <summary>
		/// Erases the whole store, so it should only run on a store that is no longer in use.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern bool FormatStore(IntPtr hStore);

		[DllImport("coredll.dll")]
		public static extern bool DismountStore(IntPtr hStore);

		[DllImport("coredll.dll")]
		public static extern bool CreatePartition(IntPtr hStore, string szPartitionName, long nNumberSectors);

		/// <summary>
		/// Version info is read in three steps: get the size, allocate a buffer of that size, fill
		/// it here, then pull sub-blocks out with VerQueryValue.
		/// </summary>
		[DllImport("coredll", SetLastError = true)]
		public static extern bool GetFileVersionInfo(string filename, int handle, int len, IntPtr buffer);

		[DllImport("coredll", SetLastError = true)]
		public static extern int GetFileVersionInfoSize(string filename, ref int handle);

		[DllImport("coredll", SetLastError = true)]
		public static extern bool VerQueryValue(IntPtr buffer, string subblock, ref IntPtr blockbuffer, ref int len);

		/// <summary>
		/// Returns zero on success or a Win32 error code otherwise.
		/// </summary>
		[DllImport("Coredll.dll", CharSet = CharSet.Auto)]
		public static extern int WNetAddConnection3(IntPtr hWndOwner, ref UnmanagedNETRESOURCEA lpNetResource, string szlpPassword, string szlpUserName, int dwFlags);

		[DllImport("Coredll.dll", CharSet = CharSet.Auto)]
		public static extern int WNetCancelConnection2(string szlpName, int dwFlags, bool bForce);

		/// <summary>
		/// Returns the handle as an int, so compare it with INVALID_HANDLE_VALUE, pass it to
		/// DeviceIoControl and close it with the int CloseHandle overload.
		/// </summary>
		[DllImport("coredll.dll", SetLastError = true)]
		public static extern int CreateFile(string FileName, uint dwDesiredAccess, uint dwShareMode, uint lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, uint hTemplateFile);

		[DllImport("coredll.dll")]
		public static extern bool CloseHandle(int hObject);

		/// <summary>
		/// pBytesReturned and pOverlapped are ints here, so callers can only pass zero for them.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern bool DeviceIoControl(int hDevice, int dwIoControlCode, IntPtr InBuffer, int nInBufferSize, IntPtr OutBuffer, int nOutBufferSize, int pBytesReturned, int pOverlapped);

		[DllImport("iphlpapi.dll")]
		public static extern int GetAdaptersInfo(IntPtr abyAdaptor, ref int nSize);

		/// <summary>
		/// To turn a file time into local calendar fields, call FileTimeToLocalFileTime first and
		/// then FileTimeToSystemTime.
		/// </summary>
		[DllImport("Coredll.dll", SetLastError = true)]
		public static extern int FileTimeToLocalFileTime(ref OpenCNC.FILETIME FileTime, ref OpenCNC.FILETIME LocalFileTime);

		[DllImport("Coredll.dll", SetLastError = true)]
		public static extern int FileTimeToSystemTime(ref OpenCNC.FILETIME FileTime, ref WinApiStruct.SystemTime SystemTime);

		/// <summary>
		/// Appends CRLF to the format string before formatting; for example ("x={0}", 5) writes
		/// "x=5\r\n". Literal braces in strFormat must be doubled, otherwise string.Format throws.
		/// </summary>
		public static void UartWriteLine(string strFormat, params object[] objs)
		{
			NKDbgPrintfW(string.Format(strFormat + "\r\n", objs));
		}
	}
}
