/*
 * Backs up CNC parameter data into a "Parameter" subfolder, and restores files from an unzipped
 * backup into the CNC directory. CopyCNCDataTo creates that folder, writes a text dump of every
 * schema parameter with its title, then copies param.dat and CParam1.dat to CParam4.dat through
 * the shared file copy box. CopyZipDataTo walks the path pairs given to the constructor and copies
 * each zip-relative file to its CNC-relative location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calleno.MMICommon.Tools;
using System.IO;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    /// <summary>
    /// Copy cnc parameter setting
    /// </summary>
    internal class ParamterCopy : IBackupCopy
    {

        /// <summary>
        /// The class's own list, filled in the constructor, so adding or removing entries in the
        /// caller's list later does not change what is restored.
        /// </summary>
        List<PathPair> m_PathList;

        public ParamterCopy(List<PathPair> PathList)
        {

            m_PathList = new List<PathPair>();
            // A null PathList throws here.
            foreach (var item in PathList)
            {

                m_PathList.Add(item);
            }
        }


        /// <summary>
        /// Copy cnc data to the dest folder 
        /// </summary>
        /// <param name="szDesDir">the destination directory</param>
        /// <returns>always true</returns>
        public bool CopyCNCDataTo(string szDesDir)
        {
            string szParamDir = szDesDir + "\\Parameter";
            Tools.Disk.Dir.CheckAndCreate(szParamDir);


            DumpParamTxt(szParamDir);

            CopyParamDat(szParamDir);

            CopyCParamDat(szParamDir);

            return true;
        }



        /// <summary>
        /// Copy zip data to the cnc path
        /// </summary>
        /// <param name="szZipDir">the zip data folder(unzipped)</param>
        /// <param name="szDesDir">the cnc directory</param>
        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {

            foreach (var item in m_PathList)
            {
                // Despite the names, desPath is the source inside the unzipped folder and srcPath
                // is the target under the CNC directory, so the copy runs from zip to CNC.
                string desPath = szZipDir + "\\" + item.ZipPath;
                string srcPath = szDesDir + "\\" + item.CNCPath;

                //copy zip to cnc
                DiskUI.m_FileCopyBox.CopyTo(desPath, srcPath, true, true);

            }


        }


        void DumpParamTxt(string szDumpDir)
        {
            TParamSpec[] specs = Cnc.Param.GetSchema();

            // The whole text is built in memory first, so its size can be checked against free
            // disk space before any file is created.
            MemoryStream ms = new MemoryStream();
            string szPath = szDumpDir + "\\Param.txt";
            using (StreamWriter SW = new StreamWriter(ms))
            {
                // A system version of 0 ends the dump early, and no Param.txt is written.
                int nVersion = Cnc.DebugVar.Dump((int)DEBVAR.NSYSVERNO, 1)[0];
                if (nVersion == 0)
                {
                    SW.Flush();
                    SW.Close();
                    ms.Close();
                    return;
                }

                // Padded to ten digits and split by position, with the digit at index 5 unused:
                // 1020300502 gives "1020300502", read as v10.203.05 plus patch 02, and 64 + 2
                // makes 'B', so "v10.203.05B". A patch of 00 gives a trailing space.
                String sVersion = nVersion.ToString().PadLeft(10, '0');
                int nPatch = Num.FastIntParse(sVersion.Substring(8, 2));
                char patch = (char)(64 + nPatch);
                if (nPatch == 0)
                    patch = ' ';
                String version = "v" + sVersion.Substring(0, 2) + "." + sVersion.Substring(2, 3) + "." + sVersion.Substring(6, 2) + patch;
                SW.WriteLine("System Version: " + version);
                SW.WriteLine("No\tValue\t\tTitle");
                for (int i = 0; i < specs.Length; i++)
                {
                    // A localized title keyed by "Param" plus the parameter number is tried first;
                    // an empty result falls back to the schema title.
                    string szTitle = ResMap.Lookup("Param" + specs[i].No.ToString());
                    if (szTitle.Length == 0)
                    {
                        szTitle = specs[i].Title;
                    }
                    SW.WriteLine(specs[i].No.ToString() + "\t" + Cnc.Param[specs[i].No].ToString() + "\t\t" + szTitle);
                }

                // If the text is larger than the free space, debug builds raise an assertion and
                // the file is skipped.
                if (Convert.ToUInt64(ms.Length) > Disk.GetFreeSpace(szDumpDir))
                {
                    System.Diagnostics.Debug.Assert(false,
                                                    "no enough space for param.txt" + Environment.NewLine +
                                                    "filesize : " + ms.Length + Environment.NewLine +
                                                    "freespace : " + Disk.GetFreeSpace(szDumpDir) + Environment.NewLine);


                    SW.Flush();
                    SW.Close();
                    ms.Close();
                    return;
                }
                else
                {
                    SW.Flush();
                    // FileMode.Create replaces any existing Param.txt.
                    FileStream file = File.Open(szPath, FileMode.Create);
                    ms.WriteTo(file);
                    file.Close();
                    SW.Close();
                }


                SW.Close();
                ms.Close();
            }
        }
        void CopyParamDat(string szDesDir)
        {
            string szDesPath = szDesDir + "\\param.dat";

            string szSrcPath = Paths.CncDir.Param + "\\param.dat";

            DiskUI.m_FileCopyBox.CopyTo(szSrcPath, szDesPath, true, true);
        }
        void CopyCParamDat(string szDesDir)
        {
            // Exactly four files, CParam1.dat to CParam4.dat, are copied from the CNC parameter
            // folder.
            for (int i = 1; i <= 4; i++)
            {
                string szFileName = "CParam" + i.ToString() + ".dat";

                string szDesPath = szDesDir + "\\" + szFileName;

                string szSrcPath = Paths.CncDir.Param + "\\" + szFileName;

                DiskUI.m_FileCopyBox.CopyTo(szSrcPath, szDesPath, true, true);
            }
        }

    }
}
