/*
 * Turns a progress routine that reports running byte totals into calls that report the bytes moved
 * since the previous call, together with the source and destination FileInfo given at
 * construction.
 */
using System;
using System.IO;

namespace Calleno.MMICommon.Tools
{
    public class CopyProgress
    {
        private FileInfo m_source;       // source path
        private FileInfo m_destination;  // destination path
        private CopyFileCallback m_callback; // callback function for managed environment
        /// <summary>
        /// Running total from the last callback. It starts at zero and is never reset, so each
        /// instance tracks one copy.
        /// </summary>
        private long m_ByteTransferRecord = 0;

        public delegate int Routine(
           long totalFileSize,
           long totalBytesTransferred,
           long streamSize,
           long streamBytesTransferred,
           int streamNumber,
           int callbackReason,
           IntPtr sourceFile,
           IntPtr destinationFile,
           IntPtr data);


        public CopyProgress(FileInfo source, FileInfo destination, CopyFileCallback callback)
        {
            m_source = source;
            m_destination = destination;
            m_callback = callback;
        }

        public int CallbackHandler(
            long totalFileSize,
            long totalBytesTransferred,
            long streamSize,
            long streamBytesTransferred,
            int streamNumber,
            int callbackReason,
            IntPtr sourceFile,
            IntPtr destinationFile,
            IntPtr data)
        {
            // Example: totals of 4096 and then 10240 report 4096 and then 6144. The user
            // callback's return value is passed back, cast to int.
            long ByteTransferPerCallback = totalBytesTransferred - m_ByteTransferRecord;
            m_ByteTransferRecord = totalBytesTransferred;
            return (int)m_callback(this.m_source, this.m_destination, totalFileSize, ByteTransferPerCallback);
        }
    }
}
