/*
 * Writes serial servo parameters into a binary backup stream and a readable text listing, one
 * record per parameter, plus a header. The header's leading fields are written at the start of the
 * binary stream, and the version and axis count are appended at its end. GetFileCRC only moves the
 * finished file to a .dat path and returns that path.
 */
using System;

namespace Calleno.MMICommon.SerialParam
{
    class BackupM2Param : ISerialBackup
    {
        const int VERSION = 999;
        //===================================================================================================
        public void WriteBackupHeader(int nNumOfAxis, SerialParamBackupInfo BackupInfo, ref System.IO.BinaryWriter BinWriter)
        {
            // The first fields overwrite the start of the stream; writing then resumes at the end
            // to append the version and axis count.
            BinWriter.Seek(0, System.IO.SeekOrigin.Begin);
            try
            {
                BinWriter.Write(BackupInfo.BackupFileHeader);
                BinWriter.Write(BackupInfo.GetTotalParamCount());
                BinWriter.Seek(0, System.IO.SeekOrigin.End);
                BinWriter.Write(VERSION);
                BinWriter.Write(nNumOfAxis);

            }
            catch (Exception ex)
            {
                ShowMessageBox.Show("Write M2 Backup Parameter Header Error!\n" + ex.ToString());
            }
        }
        //===================================================================================================
        public bool WriteBackupFile(OpenCNC.SerialServoEnum.AxisType axis_type, Machine.SerialServo.AxisInfo AxisInfo,
            Calleno.MMICommon.SerialParamDef.SerialParamSchema ParamSchema, ref System.IO.BinaryWriter BinWriter, ref System.IO.TextWriter TxtWriter)
        {
            // Record layout: a permission byte (0 read-only, 1 writable), int device code, short
            // axis number, int address, int size, then the value widened to Int64.
            int nDevice = (int)Machine.SerialServo.TransferTo_OldVendor(AxisInfo.VendorID);

            // Axis IDs are 1-based, hence the - 1 when indexing the correspondence table.
            int nBioAxisNo = (int)Machine.Param.AxisCorrespond[AxisInfo.nAxisID - 1]; // 0~7
            object intvalue = null;
            NormalAxisServoAPI.ParamGetValue(AxisInfo.nAxisID, ParamSchema.nParamNo, ref intvalue);
            if (ParamSchema.szPermission == "Read Only")
                BinWriter.Write((byte)0);
            else
                BinWriter.Write((byte)1);
            try
            {
                //Write Binary Stream
                BinWriter.Write(nDevice);
                BinWriter.Write((short)nBioAxisNo);
                // Addresses are offset by 8192, so parameter 5 is stored as 8197.
                BinWriter.Write(ParamSchema.nParamNo + 8192); // address 8192 ~ 12288
                BinWriter.Write((int)ParamSchema.nSize);
                BinWriter.Write((Int64)(Int32)intvalue);
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show("Backup M2 Prarmeter Error!\n" + ex.ToString());
                return false;
            }

            //Write PlainTxt
            string szParamValue = string.Format("{0,-15}   {1,-11}", ParamSchema.szParamDisplay, (Int64)(Int32)intvalue);
            // The text line has the display name left-aligned in 15 characters and the value in
            // 11, followed by the description.
            string szDescription = string.Format("   {0}", ParamSchema.szDescription);
            try
            {
                TxtWriter.WriteLine(szParamValue + szDescription);
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show("Backup M2 Prarmeter Error!\n" + ex.ToString());
                return false;
            }
            return true;
        }
        //===================================================================================================
        public string GetFileCRC(string szFilePath, ref string szMsg)
        {
            // No checksum is computed here; the file is moved to a .dat name, that name is
            // returned, and szMsg is left unchanged.
            string szM2CrcFile = szFilePath + ".dat";
            //move file to .dat file
            Tools.Disk.File.CheckAndMove(szFilePath, szM2CrcFile);
            return szM2CrcFile;
        }
        //===================================================================================================
    }
}
