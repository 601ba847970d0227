/*
 * Shows a small progress dialog while packing a list of files into a zip archive or unpacking one,
 * and separately sums the entry sizes of an archive per top-level folder. Callers create the form,
 * may set its caption and message with PutTitle and PutContext, then call Compress or Uncompress.
 * Both show the form, stream data through SharpZipLib in 4096-byte blocks, update the bar after
 * each entry and hide the form again on every exit path. They return an empty string on success
 * and a text looked up in ResMap on failure, including when the free space check on the target
 * disk fails. fetchZipDirList is static and uses no form state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    internal class ZipBox : Form
    {
        /// <summary>
        /// Compress and Uncompress rewrite the bar and the percent label after each entry; the info
        /// label holds the text from PutContext.
        /// </summary>
        System.Windows.Forms.Label m_Lab_ZipInfo;
        System.Windows.Forms.ProgressBar m_Zip_ProgressBar;
        System.Windows.Forms.Label m_Lab_Percent;

        public ZipBox()
        {
            InitializeComponent();
        }
        
        public void PutTitle(string strTitle)
        {
            this.Text = strTitle;
        }
        public void PutContext(string strContext)
        {
            m_Lab_ZipInfo.Text = strContext;
        }
        /// <summary>
        /// files and displayfiles are parallel arrays: each source path in files is stored under
        /// the entry name at the same index of displayfiles, so displayfiles needs at least as many
        /// elements. level is passed to SetLevel, and strComment is written only when it is not
        /// empty.
        /// </summary>
        public string Compress(string[] files, string[] displayfiles, string zipFileName, int level, string strComment)
        {
            Show();
            m_Lab_Percent.Text = "0%";
            // 压缩
            string[] filenames = files;

            try
            {
                // The folder is taken as the text before the last backslash, so a name without one
                // makes Substring throw and ends in the catch below. A free space under 1000 stops
                // the work before the archive is created.
                if (Disk.GetFreeSpace(zipFileName.Substring(0, zipFileName.LastIndexOf("\\"))) < 1000)
                {
                    this.Hide();
                    return ResMap.Lookup("MMI::Common::LeakMemory");
                }
                using (FileStream fileStream = new FileStream(zipFileName, FileMode.Create))
                using (ZipOutputStream zipStream = new ZipOutputStream(fileStream))
                {
                    zipStream.SetLevel(level);
                    int nProgress = 0;
                    for (int i = 0; i < filenames.Length; ++i)
                    {
                        string file = filenames[i];
                        // nProgress goes up once per file, so it equals i here and picks the
                        // matching display name.
                        ZipEntry entry = new ZipEntry(displayfiles[nProgress]);
                        zipStream.PutNextEntry(entry);

                        using (FileStream reader = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // The uncompressed length of the source is found by seeking to the end
                            // and back. It is compared with the free space before any of the
                            // file's bytes are written.
                            long nVerifySize = 0;
                            reader.Seek(0, SeekOrigin.End);
                            nVerifySize = reader.Position;
                            reader.Seek(0, SeekOrigin.Begin);
                            if (Disk.GetFreeSpace(zipFileName.Substring(0, zipFileName.LastIndexOf("\\"))) < Convert.ToUInt64(nVerifySize))
                            {
                                zipStream.Close();
                                reader.Close();
                                this.Hide();
                                return ResMap.Lookup("MMI::Common::LeakMemory");
                            }
                            byte[] buffer = new byte[4096];
                            int size = 0;
                            while ((size = reader.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                zipStream.Write(buffer, 0, size);
                            }
                            reader.Close();
                        }
                        nProgress++;

                        // The bar shows an integer percentage after each file; with 3 files it
                        // reads 33, 66 and 100.
                        m_Zip_ProgressBar.Value = (nProgress * 100) / filenames.Length;
                        m_Lab_Percent.Text = m_Zip_ProgressBar.Value.ToString() + "%";
                            // The loop runs on the UI thread, so Update forces the repaint that
                            // would otherwise wait until all the work is done.
                            this.Update();
                        
                    }

                    //SetComment
                    if (strComment.Length != 0)
                    {
                        zipStream.SetComment(strComment);
                    }
                    // Finish writes the archive's central directory, which holds the comment set
                    // above.
                    zipStream.Finish();
                    zipStream.Close();
                    fileStream.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception, from opening the file to writing an entry, is returned as the
                // failure text followed by the exception message.
                this.Hide();
                string strMessage = ResMap.Lookup("MMI::ZipFileFail") + "\n" + ex.Message;
                return strMessage;
            }
            this.Hide();
            return "";
        }
        /// <summary>
        /// Extracts into strTargetDir only the entries whose names pass FindFolderInList; an empty
        /// usedFolder array lets every entry through. Forward slashes in entry names become
        /// backslashes under the target folder.
        /// </summary>
        public string Uncompress(string zipFileName, string strTargetDir, string[] usedFolder)
        {
            Show();
            m_Lab_Percent.Text = "0%";
            try
            {

                using (ZipInputStream zipStream = new ZipInputStream(File.OpenRead(zipFileName)))
                {
                    // Create target folders
                    Disk.Dir.CheckAndCreate(strTargetDir);

                    ZipEntry theEntry;
                    // GetTotalEntry reads the archive a second time only to count entries, which
                    // gives the denominator for the percentage. Skipped entries raise nProgress,
                    // but the bar is only redrawn after an entry that passes the filter.
                    int nTotalEntry = GetTotalEntry(zipFileName);
                    int nProgress = 0;
                    while ((theEntry = zipStream.GetNextEntry()) != null)
                    {
                        if (FindFolderInList(theEntry.Name, usedFolder) == false)
                        {
                            nProgress++;
                        }
                        else
                        {
                            // theEntry.Size is -1 when the header does not record a size; such
                            // entries are extracted without the space check.
                            if (theEntry.Size >= 0 && Disk.GetFreeSpace(strTargetDir) < (ulong)theEntry.Size)
                            {
                                zipStream.Close();
                                this.Hide();
                                return ResMap.Lookup("MMI::Common::LeakMemory");
                            }
                            int size = 4096;
                            byte[] data = new byte[4096];
                            string strName = theEntry.Name.Replace("/", "\\");
                            // An entry whose resolved path leaves the target folder, such as a
                            // name containing "..\", is skipped but still counted.
                            if (!IsPathInsideFolder(strTargetDir, strTargetDir + "\\" + strName))
                            {
                                nProgress++;
                                continue;
                            }
                            // For a file this creates its parent folder. For a directory entry
                            // such as "sub/", the path ends in a backslash, so the folder itself
                            // is created.
                            CreateFolderByName(strTargetDir + "\\" + strName);

                            if (!theEntry.IsDirectory)
                            {
                                // A failure while writing one file ends the extraction as failed.
                                try
                                {
                                    // FileMode.Create overwrites an existing file of the same
                                    // name. Read returns 0 at the end of the current entry, which
                                    // ends the copy loop.
                                    using (FileStream writer = new FileStream(strTargetDir + "\\" + strName, FileMode.Create))
                                    {
                                        while (true)
                                        {
                                            size = zipStream.Read(data, 0, data.Length);
                                            if (size > 0)
                                            {
                                                writer.Write(data, 0, size);
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                        writer.Close();
                                    }
                                }
                                catch
                                {
                                    zipStream.Close();
                                    this.Hide();
                                    return ResMap.Lookup("MMI::UnZipFileFail");
                                }
                                // Directory entries do not raise nProgress, though the bar is
                                // still redrawn after them.
                                nProgress++;
                            }

                            m_Zip_ProgressBar.Value = (nProgress * 100) / nTotalEntry;
                            m_Lab_Percent.Text = m_Zip_ProgressBar.Value.ToString() + "%";
                                this.Update();
                            
                        }
                    }
                    zipStream.Close();

                }
            }
            catch (Exception)
            {
                // Errors outside the per-file write, such as a missing archive, return the generic
                // failure text without the exception message.
                this.Hide();
                return ResMap.Lookup("MMI::UnZipFileFail");
            }
            this.Hide();
            return "";

        }

        /// <summary>
        /// Groups entries by the text before the first separator and sums their Size per group. It
        /// returns null when the name does not end in .zip, the file is missing or reading throws.
        /// Example: entries A/x 10, A/y 5, B/z 3 and A/w 2 give A 17 and B 3. A is built up in
        /// folderSizeInfo and moved into the list when B starts; the later A/w is then added to the
        /// listed copy.
        /// </summary>
        public static List<FolderSizeInfo> fetchZipDirList(string zipFileName)
        {
            try
            {
                if (Disk.File.ExtNotEqu(zipFileName, ".zip") || !File.Exists(zipFileName)) { return null; }

                List<FolderSizeInfo> zipFolderList = new List<FolderSizeInfo>();                

                using (ZipInputStream zipStream = new ZipInputStream(File.OpenRead(zipFileName)))
                {
                    ZipEntry theEntry;
                    // folderSizeInfo is the group being built. It enters the list only when an
                    // entry with a new name arrives and its size is above 0, or at the end.
                    FolderSizeInfo folderSizeInfo = new FolderSizeInfo();
                    string lastFullName = "";
                    int pathPos = 0;
                    while ((theEntry = zipStream.GetNextEntry()) != null)
                    {
                        bool isContain = false;
                        int containIndex = -1;

                        // Only names with a separator count as being inside a folder; entries at
                        // the top level are ignored. SharpZipLib 1.x stores "\" as "/".
                        pathPos = theEntry.Name.IndexOfAny(new char[] { '\\', '/' });
                        if (pathPos >= 0)
                        {
                            if (zipFolderList.Count > 0)
                            {
                                for (int i = zipFolderList.Count - 1; i >= 0 ; i--)
                                {
                                    if ( zipFolderList[i].Name == theEntry.Name.Substring(0, pathPos) ) 
                                    {
                                        isContain = true;
                                        containIndex = i;
                                        break;
                                    }
                                }
                            }

                            if (!isContain)
                            {
                                if (folderSizeInfo.Name == theEntry.Name.Substring(0, pathPos))
                                {
                                    isContain = true;
                                }
                            }

                            lastFullName = theEntry.Name.Substring(0, pathPos);
                            if ( isContain == false )
                            {
                                // A group whose summed size is not above 0, for example one whose
                                // entries all report size 0, is dropped here instead of listed.
                                if (folderSizeInfo.FolderSize > 0)
                                {
                                    zipFolderList.Add(folderSizeInfo);
                                }
                                folderSizeInfo = new FolderSizeInfo();
                                folderSizeInfo.Name = theEntry.Name.Substring(0, pathPos);

                            }
                            if (containIndex >= 0)
                            {
                                // FolderSizeInfo is a struct, so the list element is copied out,
                                // changed and stored back; changing only the copy would leave the
                                // list as it was.
                                FolderSizeInfo listed = zipFolderList[containIndex];
                                listed.FolderSize += theEntry.Size;
                                zipFolderList[containIndex] = listed;
                            }
                            else
                            {
                                folderSizeInfo.FolderSize += theEntry.Size;
                            }

                        }
                    }


                    bool lastNameCon = false;
                    for (int i = zipFolderList.Count - 1; i >= 0; i--)
                    {
                        if (zipFolderList[i].Name == folderSizeInfo.Name)
                        {
                            lastNameCon = true;
                            break;
                        }
                    }
                    // At the end the group still being built is added, whatever its size, unless
                    // it is already listed. It is also left out when no entry had a separator,
                    // because its Name is then still null.
                    if (!lastNameCon && folderSizeInfo.Name != null)
                    {
                        zipFolderList.Add(folderSizeInfo);
                    }


                }

                   
                return zipFolderList;
            }
            catch (Exception)
            {
                return null;
            }
        }



        #region "Private Methods"
        /// <summary>
        /// Value type holding a top-level folder name and the summed sizes of its entries.
        /// </summary>
        public struct FolderSizeInfo
        {
            public string Name;
            public long FolderSize;
        }
        /// <summary>
        /// Builds the three controls. The form is centred on the primary screen and raised by 50
        /// pixels, and the percent label's font size is 12 scaled by MMIConfig.FontStretch.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_Lab_ZipInfo = new System.Windows.Forms.Label();
            this.m_Zip_ProgressBar = new System.Windows.Forms.ProgressBar();
            this.m_Lab_Percent = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Lab_ZipInfo
            // 
            this.m_Lab_ZipInfo.Location = new System.Drawing.Point(4, 24);
            this.m_Lab_ZipInfo.Name = "m_Lab_ZipInfo";
            this.m_Lab_ZipInfo.Size = new System.Drawing.Size(330, 36);
            this.m_Lab_ZipInfo.Text = "Zip Files";
            //
            // Zip_ProgressBar
            // 
            this.m_Zip_ProgressBar.Location = new System.Drawing.Point(12, 66);
            this.m_Zip_ProgressBar.Name = "m_Zip_ProgressBar";
            this.m_Zip_ProgressBar.Size = new System.Drawing.Size(270, 21);
            //
            // Lab_Percent
            //
            this.m_Lab_Percent.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_Lab_Percent.Location = new System.Drawing.Point(288, 66);
            this.m_Lab_Percent.Name = "m_Lab_Percent";
            this.m_Lab_Percent.Size = new System.Drawing.Size(45, 19);
            this.m_Lab_Percent.Text = "0%";


            // 
            // ZipBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.ClientSize = new System.Drawing.Size(332, 114);
            this.Location = new Point((Screen.PrimaryScreen.Bounds.Width - this.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - this.Height) / 2-50);
            this.Controls.Add(this.m_Lab_Percent);
            this.Controls.Add(this.m_Zip_ProgressBar);
            this.Controls.Add(this.m_Lab_ZipInfo);
            this.Name = "CopyBox";
            this.Text = ResMap.Lookup("MMI::ZipFile");
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Returns true for every name when usedFolder is empty. Otherwise it is a plain substring
        /// test, so "Prog" also matches "MyProg/a.txt", or a name that contains the text only in
        /// its file part.
        /// </summary>
        bool FindFolderInList(string unzipFileName, string[] usedFolder)
        {
            if (usedFolder.Length < 1)
            {
                return true;
            }

            for (int i = 0; i < usedFolder.Length; i += 1)
            {
                string folderName = usedFolder[i];

                if (unzipFileName.IndexOf(folderName) > -1)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Opens its own stream, so counting does not move the stream used for extraction.
        /// </summary>
        private int GetTotalEntry(string FileName)
        {
            int nTotalEntry = 0;
            using (ZipInputStream zipStream = new ZipInputStream(File.OpenRead(FileName)))
            {
                ZipEntry theEntry;

                while ((theEntry = zipStream.GetNextEntry()) != null)
                {
                    nTotalEntry++;
                }
            }
            return nTotalEntry;
        }
        private void CreateFolderByName(string FileName)
        {
            // Everything before the last backslash is treated as the folder; Uncompress always
            // passes a path that contains one.
            Disk.Dir.CheckAndCreate(FileName.Substring(0, FileName.LastIndexOf("\\")));
        }
        private static bool IsPathInsideFolder(string baseDir, string path)
        {
            try
            {
                // The trailing separator keeps a sibling such as C:\Data2\x from passing as inside
                // C:\Data. The comparison ignores case, and any path that GetFullPath rejects
                // counts as outside.
                string fullBase = Path.GetFullPath(baseDir.TrimEnd('\\', '/') + "\\");
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }


        #endregion
    }

}
