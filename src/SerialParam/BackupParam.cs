/*
 * Writes serial servo parameter backups: a binary header, then one fixed 21-byte record per
 * parameter plus a matching readable text line. After the file is written, GetFileCRC renames it
 * with its CRC in the name. Errors are shown in a message box instead of being thrown.
 */
using System;
using System.IO;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using static Calleno.OpenCNC.SerialServoEnum;
using FileProcess = Calleno.MMICommon.Tools.Disk.File;
using System.Windows.Forms;

namespace Calleno.MMICommon.SerialParam
{
    class BackupParam : ISerialBackup
    {
        /// <summary>
        /// Bytes per parameter record: permission byte, three ints and a long, 1 + 4 + 4 + 4 + 8 =
        /// 21.
        /// </summary>
        private const int SERIAL_PARAM_SIZE = 21;

        public void WriteBackupHeader( int nNumOfAxis, SerialParamBackupInfo BackupInfo, ref BinaryWriter BinWriter )
        {
            // Seeking first puts the header at offset 0 whatever the writer's current position.
            BinWriter.Seek( 0, SeekOrigin.Begin );
            try
            {
                BinWriter.Write( BackupInfo.BackupFileHeader );
                BinWriter.Write( BackupInfo.nHeaderSize );
                BinWriter.Write( SERIAL_PARAM_SIZE );//Param Size
                BinWriter.Write( nNumOfAxis );
                BinWriter.Write( BackupInfo.GetTotalParamCount() );
            }
            catch ( Exception ex )
            {
                ShowMessageBox.Show( "Write Backup Parameter Header Error!\n" + ex.ToString() );
            }
        }

        public bool WriteBackupFile( AxisType axis_type, Machine.SerialServo.AxisInfo AxisInfo, global::Calleno.MMICommon.SerialParamDef.SerialParamSchema ParamSchema, ref BinaryWriter BinWriter, ref TextWriter TxtWriter )
        {
            object objReadValue = new object();
            // Normal axes are read through NormalAxisServoAPI, other axis types through the servo
            // info for that type.
            if ( axis_type == AxisType.NORMAL_AXIS )
                NormalAxisServoAPI.ParamGetValue( AxisInfo.nAxisID, ParamSchema.nParamNo, ref objReadValue );
            else
            {
                IServoInfo servoInfo = Machine.SerialServo.GetServoInfo( axis_type );
                servoInfo.ParamGetValue( AxisInfo.nAxisID, ParamSchema.nParamNo, ref objReadValue );
            }
            // The permission byte starts each record: 0 for "Read Only" parameters, 1 for all
            // others.
            if ( ParamSchema.szPermission == "Read Only" )
                BinWriter.Write( (byte)0 ); //parameter read only cannot be change
            else
                BinWriter.Write( (byte)1 );
            try
            {
                BinWriter.Write( (int)AxisInfo.VendorID );
                // The axis ID is stored zero-based.
                BinWriter.Write( AxisInfo.nAxisID - 1 );
                BinWriter.Write( ParamSchema.nParamNo );
                // Unboxes the value as int before widening to long; a value boxed as another type
                // throws here, shows the error and returns false.
                BinWriter.Write( (long)(int)objReadValue );
            }
            catch ( Exception ex )
            {
                ShowMessageBox.Show( "Backup Prarmeter Error!\n" + ex.ToString() );
                return false;
            }

            // Pads the display name to 15 columns and the value to 11, then appends the
            // description.
            string szWriteValue = string.Format( "{0,-15}   {1,-11}", ParamSchema.szParamDisplay, (int)objReadValue );
            string szWritedescription = string.Format( "   {0}", ParamSchema.szDescription );
            try
            {
                TxtWriter.WriteLine( szWriteValue + szWritedescription );
            }
            catch ( Exception ex )
            {
                ShowMessageBox.Show( "Backup Prarmeter Error!\n" + ex.ToString() );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Computes the file's CRC and moves the file to path_CRC.dat, returning the new path; if
        /// the CRC fails it sets szMsg and returns the original path.
        /// </summary>
        public string GetFileCRC( string szFilePath, ref string szMsg )
        {
            string szCRC = "";
            bool bResult = FileProcess.GetCRC( szFilePath, ref szCRC );
            if ( !bResult )
            {
                szMsg = ResMap.Lookup( "MMI::Common::CalCRCFail" );
                return szFilePath;
            }
            string bakPath = szFilePath + "_" + szCRC + ".dat";
            FileProcess.CheckAndMove( szFilePath, bakPath );
            return bakPath;
        }
    }
}
