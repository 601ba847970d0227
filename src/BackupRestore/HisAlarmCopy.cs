/*
 * Backs up alarms by writing the controller's current pending and history alarm lists as text, and
 * restores by copying the path-pair files back from the archive folder. Backup ignores the path
 * list: it writes Actalm.txt and Histalm.txt under a HistoryAlarm sub-folder and returns true
 * without reporting whether anything was written. Restore uses the same per-pair copy as
 * CommonCopy.CopyZipDataTo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    // 備份歷史警報資料夾
    class HisAlarmCopy : IBackupCopy
    {
        private List<PathPair> m_PathList;
        public HisAlarmCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();
            foreach (PathPair p in PathList)
                m_PathList.Add(p);
        }

        public Boolean CopyCNCDataTo(String szDesDir)
        {
            DumpAlarm(szDesDir + "\\HistoryAlarm");
            return true;
        }

        public void CopyZipDataTo(String szZipDir, String szDesDir)
        {
            String srcPath;
            String dstPath;
            foreach (PathPair p in m_PathList)
            {
                srcPath = szZipDir + "\\" + p.ZipPath;
                dstPath = szDesDir + "\\" + p.CNCPath;
                DiskUI.m_FileCopyBox.CopyTo(srcPath, dstPath, true, true);
            }
        }

        #region DumpAlarm from PowerOn
        /// <summary>
        /// One memory stream and one writer are reused for both files. The pending-alarm text is
        /// built in memory and written out, and then the buffer is emptied so the history text can
        /// be built in it.
        /// </summary>
        void DumpAlarm(String szDestFolder)
        {
            MemoryStream msActAlarm = new MemoryStream();
            StreamWriter sw = new StreamWriter(msActAlarm);

            TAlarmInfo[] AlarmList = null;
            // The folder has to exist before File.Open can create files in it.
            Disk.Dir.CheckAndCreate(szDestFolder);

            AlarmList = Cnc.Alarm.GetPending();
            // Create truncates any existing file, so only the new text remains.
            FileStream actFile = File.Open(szDestFolder + "\\Actalm.txt", FileMode.Create);
            // When GetPending returns null, Actalm.txt is still created but is left empty.
            if (AlarmList != null)
            {
                for (int i = 0; i < AlarmList.Length; i++)
                {
                    sw.WriteLine(MMIApi.AlarmInfo(true, AlarmList[i]));
                }
                // Flush moves the writer's buffered text into the memory stream. Without it,
                // WriteTo would copy an incomplete buffer.
                sw.Flush();
                msActAlarm.WriteTo(actFile);
            }

            actFile.Close();

            // Truncating the buffer here keeps the pending alarms out of Histalm.txt. The earlier
            // flush means the writer holds no leftover text that would reappear in it.
            msActAlarm.SetLength(0);

            AlarmList = Cnc.Alarm.GetHistory();
            FileStream hisFile = File.Open(szDestFolder + "\\Histalm.txt", FileMode.Create);
            if (AlarmList != null)
            {
                for (int i = 0; i < AlarmList.Length; i++)
                {
                    sw.WriteLine(MMIApi.AlarmInfo(true, AlarmList[i]));
                }
                sw.Flush();
                msActAlarm.WriteTo(hisFile);
            }
            hisFile.Close();

            sw.Close();
            msActAlarm.Close();
        }
        #endregion
    }
}
