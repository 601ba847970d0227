namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// Disk 的列舉
    /// </summary>
    public static class DiskEnum
    {
        /// <summary>
        /// 目錄搬移時目的已存在的處理方式
        /// </summary>
        public enum EDirectoryOP
        {
            OverWrite,
            NonOverWrite
        }

        /// <summary>
        /// 檔案搬移時目的已存在的處理方式
        /// </summary>
        public enum EFileOP
        {
            OverWrite,
            NonOverWrite
        }

        /// <summary>
        /// CopyFileEx 的 dwCopyFlags
        /// </summary>
        public enum CopyFileOptions
        {
            None = 0
        }

        /// <summary>
        /// CopyFileEx 進度回呼的傳回值 (PROGRESS_*)
        /// </summary>
        public enum CopyFileCallbackAction
        {
            Continue = 0,
            Quiet = 3
        }
    }
}
