/*
 * Appends one fixed-width record per value change to a text log under the user directory and keeps
 * a backup copy beside it. Each record holds a timestamp, the field name, the old value and the
 * new value, tab-separated and padded with spaces to 138 characters. When the log passes 22400
 * bytes, its first 7000 bytes are dropped through a temporary file before the new record is
 * appended.
 */
#region using宣告
using System;
using System.IO;
#endregion

namespace Calleno.MMICommon
{
    static class OC_LogSave
    {
        static string m_szCurrentPath = Paths.Dir.User + @"\ModificationRecord.txt";
        static string m_szBackUpPath = Paths.Dir.User + @"\ModificationRecord.bak";
        static string m_szTempPath = Paths.Dir.User + @"\temp.txt";
        const int LIMIT_OF_DATALENGTH = 140;
        /// <summary>
        /// 將修改內容記錄於檔案中
        /// </summary>
        /// <param name="szFocusName">物件名稱</param>
        /// <param name="szOldValue">修改前數值</param>
        /// <param name="szNewValue">修改後數值</param>
        public static void WriteInputHistorytoFile(String szFocusName, String szOldValue, String szNewValue)
        {
            FileInfo file = new FileInfo(m_szCurrentPath);
            String szWriteStr = DateTime.Now.ToString("yyyyMMdd_HHmmss") + "\t" + szFocusName + "\t" + szOldValue + "\t" + szNewValue + "\t";
            // Records longer than 138 characters are dropped without writing anything; shorter
            // ones are padded to exactly 138, leaving two of LIMIT_OF_DATALENGTH for the line
            // ending.
            if (szWriteStr.Length > (LIMIT_OF_DATALENGTH - 2))
            {
                return;
            }
            while (szWriteStr.Length < (LIMIT_OF_DATALENGTH - 2))
            {
                szWriteStr = szWriteStr.Insert(szWriteStr.Length, " ");
            }
            try
            {
                // With one-byte characters and a two-character line ending, each record is 140
                // bytes, so the threshold is 160 records and the 7000-byte cut removes the oldest
                // 50.
                if (file.Exists && file.Length > 22400)
                {
                    FileStream fs = new FileStream(m_szCurrentPath, FileMode.Open);
                    fs.Seek(7000, SeekOrigin.Begin);
                    try
                    {
                        using (StreamWriter sW = new StreamWriter(m_szTempPath))
                        {
                            using (StreamReader sR = new StreamReader(fs))
                            {
                                sW.Write(sR.ReadToEnd());
                                sR.Close();
                            }//毀刪sR
                            sW.Close();
                        }//毀刪sW
                    }
                    catch
                    {
                    }
                    // Errors while copying the tail are ignored above, and the temp file is still
                    // copied over the log here.
                    fs.Close();
                    File.Copy(m_szTempPath, m_szCurrentPath, true);
                    File.Delete(m_szTempPath);
                }
                using (StreamWriter sw = File.AppendText(m_szCurrentPath))
                {
                    sw.WriteLine(szWriteStr);
                    sw.Close();
                    //備份
                    File.Copy(m_szCurrentPath, m_szBackUpPath, true);
                }//毀刪sw
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // A missing user directory is created, and the append is retried once outside any
                // handler.
                DirectoryInfo di = new DirectoryInfo(Paths.Dir.User);
                if (!di.Exists)
                {
                    di.Create();
                }

                using (StreamWriter sw = File.AppendText(m_szCurrentPath))
                {
                    sw.WriteLine(szWriteStr);
                    sw.Close();
                    //備份
                    File.Copy(m_szCurrentPath, m_szBackUpPath, true);
                }
            }
            catch
            {
                // For any other failure, an existing log is overwritten from the backup made after
                // the last good write.
                if (file.Exists)
                {
                    File.Copy(m_szBackUpPath, m_szCurrentPath, true);
                }
            }

        }
    }
}
