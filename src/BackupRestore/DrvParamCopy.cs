/*
 * Backs up and restores serial servo drive parameters. Backup creates DriverParameter and
 * SystemInfoTxt folders under the target and writes a system-info text file after refreshing the
 * servo info. It then saves each axis group in a fixed order and stops at the first error. Restore
 * reads from the DriverParameter folder and wraps all axis restores between a start and an end
 * kernel call. The parameter steps run only when the servo protocol is supported, but the info
 * file is written regardless.
 */
using System.Collections.Generic;
using System.IO;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.BackupRestore;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Install_Backup;
using Calleno.KrnlAPI.SerialServo;


namespace Calleno.MMICommon.BackupRestore
{
    class DrvParamCopy : IBackupCopy
    {
        private List<PathPair> m_PathList;
        public DrvParamCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();
            foreach (PathPair path in PathList)
            {
                m_PathList.Add(path);
            }
        }
        ///  <summary>
        ///  Copy cnc data to zip
        ///  </summary>
        ///  <param name="szDesDir">Path to zip cnc data </param>
        public bool CopyCNCDataTo(string szDesDir)
        {
            //串列伺服專用
            string szError = "";
            // Both folders are created before anything is written. Paths join with a single
            // backslash, so a szDesDir with a trailing separator produces a doubled one.
            string szSerialParamDir = szDesDir + @"\" + "DriverParameter";
            string szSystemInfoTxt = szDesDir + @"\" + "SystemInfoTxt";
            Disk.Dir.CheckAndCreate(szSerialParamDir);
            Disk.Dir.CheckAndCreate(szSystemInfoTxt);

            //產生 SystemInfo.txt
            SerialServoInfo.Refresh();
            SerialServoInfo.CreateConfigTxtFile(szSystemInfoTxt);

            //備份驅器參數的動作
            if (Machine.SerialServo.isProtocolSupport == true)
            {
                //主軸參數
                SerialParamBackup.BackupSerialParam(Calleno.OpenCNC.SerialServoEnum.AxisType.Spindle, szSerialParamDir, ref szError);
                // A non-empty szError after any call returns false at once and skips the remaining
                // axis groups. Parameter files already written stay in the folder.
                if (szError.Length > 0)
                {
                    return false;
                }

                //Tool 軸
                SerialParamBackup.BackupSerialParam(Calleno.OpenCNC.SerialServoEnum.AxisType.Tool, szSerialParamDir, ref szError);
                if (szError.Length > 0)
                {
                    return false;
                }

                //子通道軸
                if (Machine.isEnableSerialPLCAxis == true)
                {
                    SerialParamBackup.BackupSerialParam(Calleno.OpenCNC.SerialServoEnum.AxisType.PLC, szSerialParamDir, ref szError);
                    if (szError.Length > 0)
                    {
                        return false;
                    }
                }

                //Rotary Turrent 軸
                if (Machine.isEnableRotTurrent == true)
                {
                    SerialParamBackup.BackupSerialParam(Calleno.OpenCNC.SerialServoEnum.AxisType.RotTurrent, szSerialParamDir, ref szError);
                    if (szError.Length > 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        ///  <summary>
        ///  Copy zip data to cnc
        ///  </summary>
        ///  <param name="szZipDir">Zip direction</param>
        ///  <param name="szDesDir">des direction</param>
        ///*****************************************//
        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            //串列伺服專用
            if (Machine.SerialServo.isProtocolSupport == true)
            {
                // The start and end calls bracket every axis restore in this block.
                Calleno.KrnlAPI.SerialServo.API.SerialParamRestoreStart();
                SerialParamRestore.ERestoreResult eRestoreResult = SerialParamRestore.ERestoreResult.Fail;
                eRestoreResult = SerialParamRestore.RestoreSerialParam(
                        Calleno.OpenCNC.SerialServoEnum.AxisType.Tool,
                        szZipDir + @"\" + @"DriverParameter"
                        );
                // Only a FileNotFound result for the tool axis triggers the spindle fallback.
                // Other results, and the results of the later restores, are not acted on, so the
                // method reports nothing back.
                if (eRestoreResult == SerialParamRestore.ERestoreResult.FileNotFound)
                {
                    //向前相容性 : 當找不到TOOL軸就搜尋SP軸
                    SerialParamRestore.RestoreSerialParam(
                        Calleno.OpenCNC.SerialServoEnum.AxisType.Spindle,
                        szZipDir + @"\" + @"DriverParameter"
                        );
                }

                //子通道軸
                if (Machine.isEnableSerialPLCAxis == true)
                {
                    // Restored only when the current machine enables this axis group, whatever the
                    // backup folder holds.
                    SerialParamRestore.RestoreSerialParam(
                        Calleno.OpenCNC.SerialServoEnum.AxisType.PLC,
                        szZipDir + @"\" + @"DriverParameter"
                        );
                }

                //Rotary Turrent 軸
                if (Machine.isEnableRotTurrent == true)
                {
                    SerialParamRestore.RestoreSerialParam(
                        Calleno.OpenCNC.SerialServoEnum.AxisType.RotTurrent,
                        szZipDir + @"\" + @"DriverParameter"
                        );
                }
                Calleno.KrnlAPI.SerialServo.API.SerialParamRestoreEnd();
            }
        }
    }
}
