using System.Collections.Generic;

namespace Calleno.MMICommon.BackupRestore
{
    /// <summary>
    /// 備份項目: 名稱即 zip 內的資料夾名稱, 路徑對列出 CNC 與 zip 內的檔案
    /// </summary>
    interface IBackupItem : IBackupCopy
    {
        string GetItemName();
        List<PathPair> GetPathList();
    }

    /// <summary>
    /// 拷貝處理器: CNC -> 暫存目錄 (備份) 與 解壓目錄 -> 目的目錄 (還原)
    /// </summary>
    interface IBackupCopy
    {
        bool CopyCNCDataTo(string szDesDir);
        void CopyZipDataTo(string szZipDir, string szDesDir);
    }

    /// <summary>
    /// 以索引管理備份項目, bool[] 的第 i 個元素選取第 i 個項目
    /// </summary>
    interface IBackupItemMgr
    {
        void CopyCNCDataTo(bool[] bEnumArray, string szDesDir, ref string szCopySizeInfo);
        void CopyZipDataTo(bool[] bEnumArray, string szSrcDir, string szDesPath);
        ulong GetBackupNeedSize(bool[] bEnumArray);
        ulong GetRestoreNeedSize(bool[] bEnumArray, string szZipFilePath);
        string GetZipFileComment(string szFullFilePath);
        bool[] GetZipDirBoolArray(string szFullFilePath);
        List<string> GetRestoreItemDirList(bool[] bList);
        string GetItemName(int Index);
    }

    interface IBackupAction
    {
        void SetDestPath(string szDestDirPath, string szFileName);
        void SetZipFileComment(string szFileComment);
        void DoBackUpFile(bool bCheckMachineStatus);
    }

    /// <summary>
    /// 手動備份/還原項目; 名稱即還原頁面上的 "BackupItemGroup.名稱" 元件, 共 21 項
    /// </summary>
    public enum EBackupItem
    {
        Ladder,
        Parameter,
        ParameterExt,
        Macro,
        Registry,
        OCRes,
        BootPicture,
        SysData,
        MakerInfo,
        IOMap,
        HistoryAlarm,
        OPLog,
        DataLog,
        DriverParameter,
        SPLCAData,
        ECamData,
        RotData,
        AuthoData,
        LogRestore,
        HiddenDevice,
        SriParameter,
        Count
    }

    /// <summary>
    /// 自動備份的三個動作, 作為 AB 內各陣列的索引
    /// </summary>
    public enum E_AB_Action
    {
        AB_DiskC,
        AB_DiskA,
        AB_DiskC_OCRes
    }

    public enum E_AB_STATE
    {
        E_AB_START,
        E_AB_BACKUP_DISKA,
        E_AB_BACKUP_DISKC,
        E_AB_BACKUP_OCRES,
        E_AB_END
    }

    /// <summary>
    /// 自動備份項目, ABBackupNumber 為項目總數
    /// </summary>
    enum EABBackupItem
    {
        ABLadder,
        ABParameter,
        ABParameterExt,
        ABMacro,
        ABAuthoData,
        ABRegistry,
        ABOCRes,
        ABBackupNumber
    }
}

namespace Calleno.MMICommon
{
    /// <summary>
    /// 一筆 TCP 傳檔: 本機檔名與遠端 (控制器) 檔名
    /// </summary>
    public struct TFileTransferParameter
    {
        public string szLocalFileName;
        public string szRemoteFileName;
    }
}
