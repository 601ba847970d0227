/*
 * Describes one backup item for the serial PLC axis parameter files, one per axis, stored under
 * SPLCAData in the archive. Only files that exist on the controller when the item is constructed
 * are listed, so the list can be empty. The copy strategy is chosen by TCP mode in the same way as
 * RotData, and all copy calls pass through to it.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using SerialPLCAxis = Calleno.KrnlAPI.SerialPLCAxis;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    // 備份 SerialPLC 軸參數項目
    class SPLCAData : IBackupItem
    {
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private String m_szDirname;

        public SPLCAData()
        {
            m_PathList = new List<PathPair>();
            InitPath();
            InitCopyFunc();
        }

        public Boolean CopyCNCDataTo(String szDesDir)
        {
            return m_CopyFunc.CopyCNCDataTo(szDesDir);
        }

        public void CopyZipDataTo(String szZipDir, String szDesDir)
        {
            m_CopyFunc.CopyZipDataTo(szZipDir, szDesDir);
        }

        public String GetItemName()
        {
            return m_szDirname;
        }

        public List<PathPair> GetPathList()
        {
            return m_PathList;
        }

        private void InitPath()
        {
            m_szDirname = "SPLCAData";
            int SPLCAxisSize = SerialPLCAxis.API.NumOfAxis;
            // Axis files are numbered from 1. With NumOfAxis = 3 the candidates end in
            // SerialPLCParam1.dat, SerialPLCParam2.dat and SerialPLCParam3.dat. If NumOfAxis is 0
            // or less, nothing is added.
            for (int i = 1; i <= SPLCAxisSize; ++i)
            {
                string szCncPath = Paths.CncDir.Param +
                                        "\\SerialPLC\\Param\\SerialPLCParam" + i.ToString() + ".dat";
                string szZipPath = "SPLCAData\\SerialPLCParam" + i.ToString() + ".dat";

                // Existence is checked once, at construction. A file that appears later is not
                // backed up by this instance.
                if (Disk.File.CncExist(szCncPath))
                    m_PathList.Add(new PathPair(szCncPath, szZipPath));
            }
        }

        private void InitCopyFunc()
        {
            // The path list is already complete at this point, which matters because CommonCopy
            // takes a copy of it.
            if (OcApiTCP.IsTCPMode())
                m_CopyFunc = new CommonDipoleCopy(m_PathList);
            else
                m_CopyFunc = new CommonCopy(m_PathList);
        }
    }
}
