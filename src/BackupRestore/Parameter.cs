/*
 * Backup item Parameter that copies param.dat into a Parameter subfolder, using CommonDipoleCopy
 * in TCP mode and CommonCopy otherwise. Before each copy from the CNC it also writes Param.txt
 * there. That file holds a version line built from a value read through DebugVar.Dump, a header,
 * and one line per schema parameter with its number, current value and title. The text is built in
 * memory first, so its size can be checked against free disk space before any file is created.
 */
using System.Collections.Generic;
using System.IO;


namespace Calleno.MMICommon.BackupRestore
{
    class Parameter : IBackupItem
    {
        IBackupCopy m_CopyFunc;
        List<PathPair> m_PathList;
        string m_szDirname;

        public Parameter()
        {
            m_PathList = new List<PathPair>();
            InitPath();
            InitCopyFunc();
        }

        #region Public Method

        public bool CopyCNCDataTo(string szDesDir)
        {
            string szParamDir = szDesDir + @"\Parameter";
            // The folder must exist before DumpParamTxt opens Param.txt inside it.
            Calleno.MMICommon.Tools.Disk.Dir.CheckAndCreate(szParamDir);

            DumpParamTxt(szParamDir);
            return m_CopyFunc.CopyCNCDataTo(szDesDir);
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            m_CopyFunc.CopyZipDataTo(szZipDir, szDesDir);
        }

        public string GetItemName()
        {
            return m_szDirname;
        }

        public List<PathPair> GetPathList()
        {
            return m_PathList;
        }

        #endregion

        #region Private Method

        private void InitPath()
        {
            m_szDirname = "Parameter";
            //--copy parameter
            m_PathList.Add(new PathPair(Paths.CncDir.Param + @"\" + "param.dat", m_szDirname + @"\" + "param.dat"));
        }
        private void InitCopyFunc()
        {
            if (OpenCNC.OcApiTCP.IsTCPMode())
            {
                m_CopyFunc = new CommonDipoleCopy(m_PathList);
            }
            else
            {
                m_CopyFunc = new CommonCopy(m_PathList);
            }
        }

        private void WriteInfo(StreamWriter writer, string szParamVer)
        {
            // Characters 8 and 9 of the ten-digit string are parsed and turned into a letter by
            // adding 64, so 01 gives 'A'. The value 00 gives a space instead.
            int year = Num.FastIntParse(szParamVer.Substring(8, 2));
            char month = (char)(64 + year);
            if (year == 0) month = ' ';

            // Worked example: 1020304 is padded to 0001020304 and gives v00.010.03D. Character 5
            // is not used.
            string szVerion = "v" + szParamVer.Substring(0, 2)
                                + "." + szParamVer.Substring(2, 3)
                                + "." + szParamVer.Substring(6, 2)
                                + month;
            writer.WriteLine("System Version: " + szVerion);
            writer.WriteLine("No\tValue\t\tTitle");
        }

        private void WriteParam(StreamWriter writer, Calleno.OpenCNC.TParamSpec[] ps)
        {
            for (int i = 0; i < ps.Length; i++)
            {
                // A localized title keyed as Param plus the number, such as Param12, is used when
                // found. The schema title is used only when the lookup returns empty.
                string szTitle = OpenCNC.ResMap.Lookup("Param" + ps[i].No.ToString());
                if (szTitle.Length == 0) szTitle = ps[i].Title;

                writer.WriteLine(ps[i].No.ToString()
                                 + "\t"
                                 + Calleno.OpenCNC.Cnc.Param[ps[i].No].ToString()
                                 + "\t\t"
                                 + szTitle
                                 );
            }
        }

        private void DumpParamTxt(string szDumpDir)
        {
            Calleno.OpenCNC.TParamSpec[] ps = Calleno.OpenCNC.Cnc.Param.GetSchema();
            MemoryStream paramTxt = new MemoryStream();
            string szParamFile = szDumpDir + "\\Param.txt";
            int nDataInSector = Calleno.OpenCNC.Cnc.DebugVar.Dump(79, 1)[0];
            // When the read value is zero, the method returns and no Param.txt is written.
            if (nDataInSector == 0) return;
            string szParamVer = nDataInSector.ToString().PadLeft(10, '0');

            using (StreamWriter writer = new StreamWriter(paramTxt))
            {
                WriteInfo(writer, szParamVer);
                WriteParam(writer, ps);

                // If the buffered text is larger than the free space, everything is closed and no
                // file is created.
                if (System.Convert.ToUInt64(paramTxt.Length) > Calleno.MMICommon.Tools.Disk.GetFreeSpace(szDumpDir))
                {
                    writer.Flush();
                    writer.Close();
                    paramTxt.Close();
                    return;
                }
                
                // Flushing moves the writer's buffered text into paramTxt, so that WriteTo copies
                // all of it.
                writer.Flush();
                
                // FileMode.Create replaces any existing Param.txt.
                FileStream fs = File.Open(szParamFile, FileMode.Create);
                paramTxt.WriteTo(fs);
                fs.Close();

                writer.Close();
                paramTxt.Close();
            }
        }

        #endregion

    }
}
