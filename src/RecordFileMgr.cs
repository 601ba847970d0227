/*
 * Deletes or checks for the record file that belongs to an NC program, named after the program
 * with extension "ala" and placed in the NC directory. Deletion happens only when record mode is
 * enabled and the path lies in the NC or Macro directory, while the existence check has neither
 * condition.
 */
using System;
using System.IO;

namespace Calleno.MMICommon
{
    internal class RecordFileMgr
    {
        #region ----Implement----
        public void DeleteRecordFile(string szNcPath)
        {
            if (!Machine.isRecordModeEnabled)
                return;

            if (!bCheckFileDestination(szNcPath))
                return;

            string szRecordFilePath = GetRecordFilePath(szNcPath);

            Tools.Disk.File.CheckAndRemove(szRecordFilePath);
        }

        public bool IsRecordFileExist(string szNcPath)
        {
            string szRecordFilePath = GetRecordFilePath(szNcPath);

            return Tools.Disk.File.Exist(szRecordFilePath);
        }
        #endregion

        private bool bCheckFileDestination(string szNcPath)
        {//比對是否為NC，MACRO位置
            // A substring match: true whenever either directory path appears anywhere in szNcPath.
            if ((szNcPath.IndexOf(Paths.CncDir.NC) >= 0) || (szNcPath.IndexOf(Paths.CncDir.Macro) >= 0))
                return true;

            return false;
        }

        private string GetRecordFilePath(string szNcPath)
        {
            string szAlarmRecord = "";
            // Keeps only the file name, so a program in the Macro folder also maps to the NC
            // folder, e.g. "...\Macro\O1.nc" gives NC + "\O1.ala".
            szAlarmRecord = Paths.CncDir.NC + "\\" + Path.GetFileName(szNcPath);
            string szRecordFilePath = Path.ChangeExtension(szAlarmRecord, "ala");
            return szRecordFilePath;
        }
    }
}
