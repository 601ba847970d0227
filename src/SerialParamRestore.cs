/*
 * Restores serial servo parameters for one axis type from a backup file in szSourceDir, reporting
 * Success, Fail or FileNotFound. The file is found by name pattern. A restore action chosen for
 * that file must then accept the file header and the axis count before RestoreSerialParam runs.
 */
using Calleno.MMICommon.SerialParam;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using System.IO;
using SerialParamConverter;

namespace Calleno.MMICommon
{
    class SerialParamRestore
    {
        public enum ERestoreResult
        {
            Success,
            Fail,
            FileNotFound
        }
        static public ERestoreResult RestoreSerialParam(SerialServoEnum.AxisType axis_type, string szSourceDir)
        {
            SerialParamBackupInfo restoreInfo = new SerialParamBackupInfo(axis_type);
            if ("" == restoreInfo.szBackupFileName)
            {
                return ERestoreResult.FileNotFound;
            }
            // Matches files that start with the backup name and end in "dat"; only the first match
            // is used.
            string[] szFilenames = Directory.GetFiles(szSourceDir, restoreInfo.szBackupFileName + "*dat");

            //connot found file
            if (szFilenames.Length == 0)
            {
                return ERestoreResult.FileNotFound;
            }

            string szSourceFile = szFilenames[0];
            // No restore action for the file counts as Fail, not FileNotFound.
            ISerialRestore pRestore = restoreInfo.GetSerialRestoreAction(szSourceFile);
            if (null == pRestore)
            {
                return ERestoreResult.Fail;
            }

            //check if it is a legal file.
            //str here means the first lines recorded in backuped file.
            //form backup stage
            if (!pRestore.isLegalFile(restoreInfo.BackupFileHeader))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SerialParamRestore::IllegalFile"));
                return ERestoreResult.Fail;
            }

            //check number of axis
            if (!pRestore.CheckNumOfAxis())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SerialParamRestore::DifferentAxisNo"));
                return ERestoreResult.Fail;
            }

            string szError = "";
            pRestore.RestoreSerialParam(ref szError);

            // Errors gathered during the restore are shown, but the result still counts as
            // Success.
            if (szError != "")
            {
                ShowMessageBox.Show(szError);
            }

            return ERestoreResult.Success;
        }
    }
}
