/*
 * Provides static helpers that the HMI uses for five jobs: turning CNC alarm records into display
 * text and help-topic references, resolving the external storage path from the ExtDisk_ID
 * parameter, assigning and selecting NC main programs, routing keyboard events into PLC S-bits and
 * the operation log, and showing modal forms with matching soft keys. Alarm text is built in
 * AlarmInfo_Ex by a switch on alarm class. Each case sets a class name, a display ID, a lookup ID,
 * an object label and a hint. A localized message is then looked up under a key that is padded
 * with leading zeros until it matches. Program selection validates a file, assigns it per axis
 * group, reads back the controller's current program to confirm it took, and only then raises
 * DoSelectedMainProgram and resets the part count. The class's own static state is the event's
 * delegate field, the key-to-S-bit table and a one-shot flag that masks the next logged key press.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Calleno.OpenCNC;
using static Calleno.MMICommon.ScreenBase;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// API to provide as CNC functions
    /// </summary>
    public abstract class MMIApi
    {
        #region public

        #region main program
        /// <summary>
        /// Handler signature for DoSelectedMainProgram; both raisers in this class pass null as the
        /// sender.
        /// </summary>
        internal delegate void DoSelectedMainProgramEventHandler(object sender, MainProgramEventArgs e);

        /// <summary>
        /// Raised after a main program has been assigned. SelectMainProgram(string, string) passes
        /// the full path, while SelectMainProgramForRobot passes a bare name without extension, so
        /// subscribers must accept either form.
        /// </summary>
        internal static event DoSelectedMainProgramEventHandler DoSelectedMainProgram
        {
            // Synchronized on a static accessor locks on the MMIApi type, so concurrent subscribe
            // and unsubscribe calls cannot lose each other's delegate combination.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { M_DoSelectedMainProgram += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { M_DoSelectedMainProgram -= value; }
        }
        /// <summary>
        /// Backing delegate for the event; null means no subscribers, and both raisers check it
        /// before invoking.
        /// </summary>
        private static DoSelectedMainProgramEventHandler M_DoSelectedMainProgram = null;

        internal class MainProgramEventArgs : EventArgs
        {
            public string MainProgram;
            public MainProgramEventArgs(string mainprogram)
            {
                this.MainProgram = mainprogram;
            }
        }
        #endregion

        #region Alarm Message
        /// <summary>
        /// get UI alarm string for display
        /// </summary>
        /// <param name="ShowTimeField">whether to show alarm time</param>
        /// <param name="AlarmContent">Alarm Info</param>
        /// <returns></returns>
        public static string AlarmInfo(bool ShowTimeField, TAlarmInfo AlarmContent)
        {
            // Passes true for the ID field, so this public form always prefixes the class name and
            // display ID; calling AlarmInfo_Ex directly is the way to omit them.
            return AlarmInfo_Ex(ShowTimeField, true, AlarmContent);
        }
        #endregion

        #region Storage Device
        /// <summary>
        /// Get the path of Storage Device
        /// </summary>
        /// <returns>String id [ Floppy, Hard Disk,,, ]</returns>
        public static string ExternalDevice()
        {
            // The default overload feeds Platform.isARM in as bDiskAInvisible, so when that is
            // true case 2 returns "\USBDisk" in place of "\DiskA".
            return ExternalDevice(Platform.isARM);
        }
        /// <summary>
        /// Get the path of Storage Device
        /// </summary>
        /// <param name="bDiskAInvisible">whether DiskA is reported as USBDisk</param>
        /// <returns>String id [ Floppy, Hard Disk,,, ]</returns>
        public static string ExternalDevice(bool bDiskAInvisible)
        {
            // Stays empty when ExtDisk_ID is outside 0 to 4 or when none of the candidate folders
            // exists, so callers must treat "" as no device.
            string retString = "";
            switch (Machine.Param.ExtDisk_ID)
            {
                // Both folders are tested in turn and the later test wins, so if "\Floppy" and
                // "\Floppy Drive" both exist the result is "\Floppy Drive".
                case 0:
                    if (Directory.Exists("\\Floppy")) { retString = "\\Floppy"; }
                    if (Directory.Exists("\\Floppy Drive")) { retString = "\\Floppy Drive"; }
                    break;
                // Same ordering rule: "\Hard Disk" overrides "\USBDisk" when both are present.
                case 1:
                    if (Directory.Exists("\\USBDisk")) { retString = "\\USBDisk"; }
                    if (Directory.Exists("\\Hard Disk")) { retString = "\\Hard Disk"; }
                    break;
                case 2:
                    // Existence is tested on "\DiskA" only; the flag just picks which name is
                    // returned when it exists.
                    if (Directory.Exists("\\DiskA"))
                    {
                        if (bDiskAInvisible)
                        {
                            retString = "\\USBDisk";
                        }
                        else
                        {
                            retString = "\\DiskA";
                        }
                    }
                    break;
                case 3:
                    // The network case checks the connection flag of NetDir.API rather than the
                    // file system, so a connected share is reported without probing the folder.
                    if (NetDir.API.bConnect) { retString = "\\NetWork\\CNC"; }
                    break;
                case 4:
                    // Same later-wins rule as case 1, applied to the second pair of folders.
                    if (Directory.Exists("\\USBDisk2")) { retString = "\\USBDisk2"; }
                    if (Directory.Exists("\\Hard Disk2")) { retString = "\\Hard Disk2"; }
                    break;
                default: break;
            }
            return retString;
        }
        /// <summary>
        /// Show a Message when the Storage Device are not existed.
        /// </summary>
        /// <returns>String id [ USB Disk ]</returns>
        public static string ExternalDeviceNotExist()
        {
            // Concatenates the device's display name with the localized not-ready text; an
            // ExtDisk_ID outside 0 to 4 gives an empty name, so only the resource text remains.
            return ExternalName() + ResMap.Lookup("MMI::DiskNotReady");
        }

        /// <summary>
        /// Get the path of Storage Device set by parameter
        /// </summary>
        /// <returns>String id [ USBDisk, Hard Disk,,, ]</returns>
        internal static string GetParamExternalDevice()
        {
            // Same Platform.isARM default as ExternalDevice(), feeding the parameter-only variant.
            return GetParamExternalDevice(Platform.isARM);
        }

        /// <summary>
        /// Get the path of Storage Device set by parameter
        /// </summary>
        /// <param name="bDiskAInvisible">whether DiskA is reported as USBDisk</param>
        /// <returns>String id [ USBDisk, Hard Disk,,, ]</returns>
        internal static string GetParamExternalDevice(bool bDiskAInvisible)
        {
            // Unlike ExternalDevice, this variant returns a path even when the folder is absent;
            // only ExtDisk_ID 0 or a value outside 1 to 4 yields "".
            string retString = "";
            switch (Machine.Param.ExtDisk_ID)
            {
                // Starts from "\USBDisk" so a path comes back with nothing mounted; "\Hard Disk"
                // replaces it only when that folder exists.
                case 1:
                    retString = "\\USBDisk";
                    if (Directory.Exists("\\USBDisk")) { retString = "\\USBDisk"; }
                    if (Directory.Exists("\\Hard Disk")) { retString = "\\Hard Disk"; }
                    break;
                // No existence check here, so the name is chosen from the flag alone.
                case 2:
                    if (bDiskAInvisible)
                    {
                        retString = "\\USBDisk";
                    }
                    else
                    {
                        retString = "\\DiskA";
                    }
                    break;
                // Returned whether or not the network is connected.
                case 3:
                    retString = "\\NetWork\\CNC";
                    break;
                // Defaults to "\USBDisk2", replaced by "\Hard Disk2" only if that folder exists.
                case 4:
                    retString = "\\USBDisk2";
                    if (Directory.Exists("\\USBDisk2")) { retString = "\\USBDisk2"; }
                    if (Directory.Exists("\\Hard Disk2")) { retString = "\\Hard Disk2"; }
                    break;
                default: break;
            }
            return retString;
        }
        #endregion

        #region NC Program
        /// <summary>
        /// Select NC file and execute it.
        /// </summary>
        /// <param name="FileName">NC File Name</param>
        /// <returns>
        ///        true  : Succeeded
        ///        false : Failed
        /// </returns>
        public static bool SelectMainProgram(string FileName)
        {
            // Resolves the name against the NC directory and delegates to the two-argument
            // overload, which validates, assigns and verifies; the result is that method's success
            // flag.
            return MMIApi.SelectMainProgram(Paths.CncDir.NC + @"\" + FileName, FileName);
        }

        /// <summary>
        /// Select NC File for Robot and Execute
        /// </summary>
        /// <param name="szFileName">NC File Name</param>
        public static void SelectMainProgramForRobot(string szFileName)
        {
            // No existence or validity check is made before assignment here, unlike the
            // SelectMainProgram path.
            string FullPath = Paths.CncDir.NC + @"\" + szFileName;

            // Assigns to group 1 with a fourth argument of 0, whereas AssignMainProgram passes 1
            // or a found start line.
            Cnc.AssignMainProgram(1, FullPath, 0, 0);
            // The event gets the file name without directory or extension here, not the full path.
            if (M_DoSelectedMainProgram != null)
                M_DoSelectedMainProgram(null, new MainProgramEventArgs(Path.GetFileNameWithoutExtension(FullPath)));

            // The part count is cleared after each selection, as in SelectMainProgram.
            Cnc.PutPartCountNumber(0);
        }

        /// <summary>
        /// Editor/Test Run - Assign main program
        /// </summary>
        /// <param name="filename">NC File Name</param>
        public static void AssignMainProgram(string filename)
        {
            // Resolves against the current-main-program directory, not the NC directory used by
            // SelectMainProgram(string).
            MMIApi.AssignMainProgram(Paths.CncDir.CurMainProgNC + @"\" + filename, filename);
        }

        /// <summary>
        /// Editor/Test Run - Assign main program
        /// </summary>
        /// <param name="szFullPath">Main Program Path</param>
        /// <param name="filename">NC File Name</param>
        public static void AssignMainProgram(string szFullPath, string filename)
        {
            // A missing file returns silently with nothing assigned; SelectMainProgram detects
            // this afterwards by reading back Cnc.State.CurrentExeProgram.
            if (System.IO.File.Exists(szFullPath) == false)
            {
                return;
            }

            // Group 1 is assigned first in every case; when axes groups are enabled, the loop
            // below assigns group 1 again with its own start line.
            Cnc.AssignMainProgram(1, szFullPath, 0, 1);
            if (Machine.isEnableAxesGroup)
            {
                // One start line per configured group, indexed from 0 for group 1.
                int[] nStartLineNo = new int[Machine.AxesGroup.CurrGpNum];

                for (int i = 0; i < Machine.AxesGroup.CurrGpNum; ++i)
                {
                    // Each group's start is found by searching the file for a "$n" marker, with n
                    // the 1-based group number; for three groups the markers searched are "$1",
                    // "$2" and "$3".
                    nStartLineNo[i] = NcFile.GetAxisGroupStartLineNo(szFullPath, @"$" + ((i + 1)).ToString());
                    Cnc.AssignMainProgram(i + 1, szFullPath, 0, nStartLineNo[i] + 1);
                    // Programs named "MDIBlock" keep their start lines in the MDI array and all
                    // others in the auto array, so the two modes do not overwrite each other's
                    // offsets.
                    if (Str.Equ(filename, "MDIBlock"))
                    {
                        Machine.AxesGroup.MDIProgStartLineNo[i] = nStartLineNo[i];
                    }
                    else
                    {
                        Machine.AxesGroup.AutoProgStartLineNo[i] = nStartLineNo[i];
                    }
                }
            }
        }
        #endregion

        #region Utility Method
        #region Modify Resolution
        /// <summary>
        /// Modify UIW Wince Loader CL2002 Resolution
        /// </summary>
        internal static void ModifyCELoadResolution()
        {
            // The outer catch swallows anything the inner handler itself throws, such as a failure
            // while closing streams or showing the message box.
            try
            {
                // Declared outside the inner try so the catch can close whichever streams were
                // opened before a failure.
                StreamReader rdr = null;
                StreamWriter wtr = null;
                String szTemp = "";
                int nPos = 0;

                try
                {
                    // Does nothing when the batch file is absent.
                    if (System.IO.File.Exists(@"\DiskC\Autoexec.bat"))
                    {
                        rdr = new StreamReader(@"\DiskC\Autoexec.bat", System.Text.Encoding.ASCII);

                        if (rdr != null)
                        {
                            // Writes to a temporary file in the same folder, so the original is
                            // only replaced after the whole file has been rewritten.
                            wtr = new StreamWriter(@"\DiskC\Autoexec.tmp", false, System.Text.Encoding.ASCII);

                            // Reads to the end, copying each line unchanged unless it matches the
                            // token below.
                            while (rdr.EndOfStream == false)
                            {
                                szTemp = rdr.ReadLine();

                                // Matching is case-insensitive through ToLower, and a line that
                                // contains the token anywhere is replaced as a whole.
                                nPos = szTemp.ToLower().IndexOf("loadcepc");
                                if (nPos == -1)
                                {
                                    wtr.WriteLine(szTemp);
                                }
                                else
                                {
                                    // With width 800 and height 600 the line becomes "@loadcepc
                                    // /l:800x600x16 nk.bin"; every matching line gets the same
                                    // replacement.
                                    wtr.WriteLine(String.Format(@"@loadcepc /l:{0}x{1}x16 nk.bin", Machine.Param.ScrResolutionWidth, Machine.Param.ScrResolutionHeight));
                                }
                            }
                            // Both streams are closed before the file operations, because deleting
                            // or copying over a file still held open would fail.
                            wtr.Close();
                            rdr.Close();
                            // Delete, copy back, then remove the temporary; if the copy throws,
                            // the inner catch reports it and the rewritten content remains in
                            // Autoexec.tmp.
                            System.IO.File.Delete(@"\DiskC\Autoexec.bat");
                            System.IO.File.Copy(@"\DiskC\Autoexec.tmp", @"\DiskC\Autoexec.bat");
                            System.IO.File.Delete(@"\DiskC\Autoexec.tmp");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Depending on where the failure happened, either stream may still be null, so
                    // each is closed only if it was created.
                    if (rdr != null) { rdr.Close(); }
                    if (wtr != null) { wtr.Close(); }
                    ShowMessageBox.Show("Error: PopupAlarm => ModifyCELoadResolution " + ex.Message);
                }
            }
            catch { }
        }
        #endregion

        #region Use Time Seed
        /// <summary>
        /// Mask the seed value
        /// ex. 312845678 -> 3***45678
        /// </summary>
        /// <returns></returns>
        internal static string UseTimeSeedMaskMaker()
        {
            // Seeds shorter than 9 characters are returned unmasked.
            if (Cnc.UseTime.PassSeed.Length < 9)
            {
                return Cnc.UseTime.PassSeed;
            }

            // Keeps the first character, replaces characters 1 to 3 with "***" and keeps
            // everything from index 4, so the length is unchanged: "123456789" becomes
            // "1***56789", and a 12-character seed keeps its last 8 characters.
            return Cnc.UseTime.PassSeed.Substring(0, 1) + "***" + Cnc.UseTime.PassSeed.Substring(4, Cnc.UseTime.PassSeed.Length - 4);
        }
        #endregion
        #endregion

        #region TAlarmInfo
        /// <summary>
        /// Get UI message by alarm struct.
        /// </summary>
        /// <param name="ShowTimeField">Show time if true</param>
        /// <param name="AlarmContent">Alarm struct</param>
        /// <returns>UI Message</returns>
        internal static string AlarmInfo_Ex(bool bShowTimeField, bool bShowIdField, TAlarmInfo alarmContent)
        {
            // Assigned only in the cases that name an object; other classes leave objectName
            // empty.
            int ObjectID;
            string className = "";
            string objectName = "";
            // shortAlarmID is the key used for the resource lookup, while debugAlarmID is the text
            // shown in the ID field; most classes keep them equal, but some change only one of the
            // two.
            string shortAlarmID = alarmContent.AlarmID.ToString();
            // Starts as the raw hint; only the SRI case rewrites it.
            string hintText = alarmContent.HintText;

            string debugAlarmID = shortAlarmID;

            #region class ID
            // An unlisted class matches no case and leaves className and objectName empty, so the
            // ID field begins with spaces and the lookup key becomes "AlarmMsg::::ID=".
            switch (alarmContent.ClassID)
            {
                case EAlarmClassID.COMPILER: // 4
                    {
                        className = "Compiler";
                        break;
                    }
                case EAlarmClassID.COORDINATE: // 1
                    {
                        className = "Coordinate";
                        ObjectID = alarmContent.ObjectID;

                        // Object ID
                        if (ObjectID < 21) // 1 ~ 20 = 1st Group Axis
                        {
                            // Axis names are zero-based, so ObjectID 1 asks for axis index 0.
                            objectName = Machine.Axis.GetName(ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 41) // 21 ~ 40 = 1st Group NC
                        {
                            // ObjectID 23 becomes 3, giving the text for the third NC program.
                            ObjectID = ObjectID - 20;
                            objectName = ResMap.Lookup("MMI::Alarm::The") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::NcProgram");
                        }
                        else if (alarmContent.ObjectID < 51) // 41 ~ 50 = 1st Group Simulate
                        {
                            // ObjectID 45 becomes 5, for the fifth simulator.
                            ObjectID = ObjectID - 40;
                            objectName = ResMap.Lookup("MMI::Alarm::The") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::Simulator");
                        }
                        else
                        {
                            // Values of 51 and above get no object label.
                            objectName = "";
                        }
                        break;
                    }
                case EAlarmClassID.MACRO: // 8
                    {
                        className = "Macro";
                        break;
                    }
                case EAlarmClassID.MOTION: // 2
                    {
                        // Uses the same three ObjectID ranges as the coordinate class.
                        className = "Motion";
                        ObjectID = alarmContent.ObjectID;

                        // Object ID
                        if (ObjectID < 21) // 1 ~ 20 = 1st Group Axis
                        {
                            objectName = Machine.Axis.GetName(ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 41) // 21 ~ 40 = 1st Group NC
                        {
                            ObjectID = ObjectID - 20;
                            objectName = ResMap.Lookup("MMI::Alarm::The") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::NcProgram");
                        }
                        else if (alarmContent.ObjectID < 51) // 41 ~ 50 = 1st Group Simulate
                        {
                            ObjectID = ObjectID - 40;
                            objectName = ResMap.Lookup("MMI::Alarm::The") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::Simulator");
                        }
                        else
                        {
                            objectName = "";
                        }
                        break;
                    }
                case EAlarmClassID.OP: // 5
                    {
                        className = "Operation";
                        // Only alarm 15 decodes ObjectID here; other operation alarms get no
                        // object label.
                        if (alarmContent.AlarmID == 15) // Failed to assign the main program
                        {
                            int StartNo;
                            int EndNo;

                            // ObjectID packs the start program number above the last two digits
                            // and the count in them: 1203 gives start 12 and end 12 + 3 = 15,
                            // shown as "(O12~O15) ".
                            StartNo = alarmContent.ObjectID / 100;
                            EndNo = StartNo + (alarmContent.ObjectID % 100);

                            objectName = "(" + @"O" + StartNo.ToString() + "~" + @"O" + EndNo.ToString() + ") ";
                        }
                        break;
                    }
                case EAlarmClassID.PC: // 0
                    {
                        className = "MLC";
                        break;
                    }
                case EAlarmClassID.PCH: // 6
                    {
                        className = "MLCHint";
                        break;
                    }
                case EAlarmClassID.SPD: // 3
                    {
                        className = "Spindle";
                        ObjectID = alarmContent.ObjectID;
                        // The spindle number is appended to the resource key, so each spindle
                        // needs its own entry such as "MMI::Alarm::Spindle1".
                        objectName = ResMap.Lookup("MMI::Alarm::Spindle" + ObjectID.ToString());
                        break;
                    }
                case EAlarmClassID.MSG: // 9
                    {
                        className = "MSG";
                        break;
                    }
                case EAlarmClassID.Drv_3ERR: // 10
                    {
                        className = "Servo";
                        // Both IDs become uppercase hex with an "h" suffix, so alarm 26 gives
                        // "1Ah", and the lookup below uses that form.
                        debugAlarmID = shortAlarmID = String.Format("{0:X}", alarmContent.AlarmID) + "h";
                        ObjectID = alarmContent.ObjectID;

                        // Object ID
                        if (ObjectID < 101)
                        {
                            // ObjectID 1 to 100 names an axis by zero-based index.
                            objectName = Machine.Axis.GetName(ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 201)
                        {
                            // 101 to 200 is a serial PLC axis, so 105 becomes 5.
                            ObjectID = ObjectID - 100;
                            objectName = ResMap.Lookup("MMI::Alarm::SPLC") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 301)
                        {
                            // 201 to 300 selects a resource keyed by number, so 203 looks up
                            // "MMI::Alarm::ROT3"; above 300 there is no label.
                            ObjectID = ObjectID - 200;
                            objectName = ResMap.Lookup("MMI::Alarm::ROT" + ObjectID.ToString());
                        }
                        else
                        {
                            objectName = "";
                        }
                        break;
                    }
                case EAlarmClassID.SERIALPLCAXIS: // 11
                    {
                        className = "SERIALPLCAXIS";
                        ObjectID = alarmContent.ObjectID;
                        // Unlike the drive classes, the raw ObjectID is shown without range
                        // decoding.
                        objectName = ResMap.Lookup("MMI::Alarm::SPLC") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
                        break;
                    }

                case EAlarmClassID.SRI: // 12
                    {
                        className = "SRI";
                        // A zero or negative ObjectID omits the port label.
                        if (alarmContent.ObjectID > 0)
                        {
                            objectName = String.Format("{0}{1} ", ResMap.Lookup("MMI::Alarm::ComPortNo"), alarmContent.ObjectID);
                        }
                        if (alarmContent.HintText.Length > 0)
                        {
                            // The hint text is used as a format string whose {0} and {1} receive
                            // the localized station and module labels; braces in the hint that are
                            // not valid placeholders make String.Format throw.
                            hintText = String.Format(alarmContent.HintText, ResMap.Lookup("MMI::Alarm::StationNo"), ResMap.Lookup("MMI::Alarm::ModuleID"));
                        }
                        break;
                    }
                case EAlarmClassID.BGND: // 13
                    {
                        className = "BackgndExe";
                        if (alarmContent.ObjectID > 0)
                        {
                            // Renders the label, "No." and the number, followed by a space.
                            objectName = String.Format("{0}{1}{2} ", ResMap.Lookup("MMI::Alarm::BGND"), "No.", alarmContent.ObjectID);
                        }
                        break;
                    }

                #region Normal Drive -----------------------------
                // Each drive class in this region shows and looks up the ID in hex and decodes
                // ObjectID with the same three ranges as the Servo class.
                case EAlarmClassID.Drv_DELTA: // 100
                    {
                        className = "Drv_DELTA";
                        debugAlarmID = shortAlarmID = String.Format("{0:X}", alarmContent.AlarmID) + "h";
                        ObjectID = alarmContent.ObjectID;

                        if (ObjectID < 101)
                        {
                            objectName = Machine.Axis.GetName(ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 201)
                        {
                            ObjectID = ObjectID - 100;
                            objectName = ResMap.Lookup("MMI::Alarm::SPLC") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 301)
                        {
                            ObjectID = ObjectID - 200;
                            objectName = ResMap.Lookup("MMI::Alarm::ROT" + ObjectID.ToString());
                        }
                        else
                        {
                            objectName = "";
                        }
                        break;
                    }
                case EAlarmClassID.DRV_M2_YASKAWA: // 101
                    {
                        className = "Drv_M2_YASKAWA";
                        debugAlarmID = shortAlarmID = String.Format("{0:X}", alarmContent.AlarmID) + "h";
                        ObjectID = alarmContent.ObjectID;

                        if (ObjectID < 101)
                        {
                            objectName = Machine.Axis.GetName(ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 201)
                        {
                            ObjectID = ObjectID - 100;
                            objectName = ResMap.Lookup("MMI::Alarm::SPLC") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 301)
                        {
                            ObjectID = ObjectID - 200;
                            objectName = ResMap.Lookup("MMI::Alarm::ROT" + ObjectID.ToString());
                        }
                        else
                        {
                            objectName = "";
                        }
                        break;
                    }
                case EAlarmClassID.DRV_M2_CALLENO: // 102
                    {
                        className = "Drv_M2_CALLENO";
                        debugAlarmID = shortAlarmID = String.Format("{0:X}", alarmContent.AlarmID) + "h";
                        ObjectID = alarmContent.ObjectID;

                        if (ObjectID < 101)
                        {
                            objectName = Machine.Axis.GetName(ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 201)
                        {
                            ObjectID = ObjectID - 100;
                            objectName = ResMap.Lookup("MMI::Alarm::SPLC") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 301)
                        {
                            ObjectID = ObjectID - 200;
                            objectName = ResMap.Lookup("MMI::Alarm::ROT" + ObjectID.ToString());
                        }
                        else
                        {
                            objectName = "";
                        }
                        break;
                    }
                case EAlarmClassID.DRV_M3_YASKAWA: // 103
                    {
                        className = "Drv_M3_YASKAWA";
                        debugAlarmID = shortAlarmID = String.Format("{0:X}", alarmContent.AlarmID) + "h";
                        ObjectID = alarmContent.ObjectID;

                        if (ObjectID < 101)
                        {
                            objectName = Machine.Axis.GetName(ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 201)
                        {
                            ObjectID = ObjectID - 100;
                            objectName = ResMap.Lookup("MMI::Alarm::SPLC") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 301)
                        {
                            ObjectID = ObjectID - 200;
                            objectName = ResMap.Lookup("MMI::Alarm::ROT" + ObjectID.ToString());
                        }
                        else
                        {
                            objectName = "";
                        }
                        break;
                    }
                case EAlarmClassID.DRV_M3_CALLENO: // 104
                    {
                        className = "Drv_M3_CALLENO";
                        debugAlarmID = shortAlarmID = String.Format("{0:X}", alarmContent.AlarmID) + "h";
                        ObjectID = alarmContent.ObjectID;

                        if (ObjectID < 101)
                        {
                            objectName = Machine.Axis.GetName(ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 201)
                        {
                            ObjectID = ObjectID - 100;
                            objectName = ResMap.Lookup("MMI::Alarm::SPLC") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 301)
                        {
                            ObjectID = ObjectID - 200;
                            objectName = ResMap.Lookup("MMI::Alarm::ROT" + ObjectID.ToString());
                        }
                        else
                        {
                            objectName = "";
                        }
                        break;
                    }
                #endregion -----------------------------

                #region EtherCAT Drive -----------------------------
                case EAlarmClassID.DRV_ECAT_DELTA: // 201
                    {
                        className = "Drv_ECAT_DELTA";
                        debugAlarmID = shortAlarmID = String.Format("{0:X}", alarmContent.AlarmID) + "h";
                        ObjectID = alarmContent.ObjectID;

                        if (ObjectID < 101)
                        {
                            objectName = Machine.Axis.GetName(ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 201)
                        {
                            ObjectID = ObjectID - 100;
                            objectName = ResMap.Lookup("MMI::Alarm::SPLC") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 301)
                        {
                            ObjectID = ObjectID - 200;
                            objectName = ResMap.Lookup("MMI::Alarm::ROT" + ObjectID.ToString());
                        }
                        else
                        {
                            objectName = "";
                        }
                        break;
                    }
                case EAlarmClassID.DRV_ECAT_PANASONIC_ALM: // 203
                    {
                        className = "Drv_ECAT_PSONIC_ALM";
                        ObjectID = alarmContent.ObjectID;

                        // The decimal ID is split at its last digit for display only: 215 shows as
                        // "21.5", while shortAlarmID stays "215" for the lookup.
                        Int32 ms = alarmContent.AlarmID / 10;
                        Int32 ls = alarmContent.AlarmID % 10;
                        debugAlarmID = ms.ToString() + "." + ls.ToString();
		                if( ObjectID < 101 )
		                {
                            objectName = Machine.Axis.GetName(ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
		                }
		                else if( ObjectID < 201 )
		                {
			                ObjectID = ObjectID - 100;
                            objectName = ResMap.Lookup("MMI::Alarm::SPLC") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
		                }
		                else if( ObjectID < 301 )
		                {
			                ObjectID = ObjectID - 200;
			                objectName = ResMap.Lookup( "MMI::Alarm::ROT" + ObjectID.ToString() );
		                }
		                else
		                {
			                objectName = "";
		                }
		                break;
                    }
                case EAlarmClassID.DRV_ECAT_PANASONIC_WARN: // 204
                    {
                        className = "Drv_ECAT_PSONIC_WARN";
                        ObjectID = alarmContent.ObjectID;

                        // Warnings from this drive are shown and looked up in hex, unlike the
                        // alarm class above, which uses the split decimal form.
                        debugAlarmID = shortAlarmID = String.Format("{0:X}", alarmContent.AlarmID) + "h";
                        if (ObjectID < 101)
                        {
                            objectName = Machine.Axis.GetName(ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 201)
                        {
                            ObjectID = ObjectID - 100;
                            objectName = ResMap.Lookup("MMI::Alarm::SPLC") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 301)
                        {
                            ObjectID = ObjectID - 200;
                            objectName = ResMap.Lookup("MMI::Alarm::ROT" + ObjectID.ToString());
                        }
                        else
                        {
                            objectName = "";
                        }
                        break;
                    }

                case EAlarmClassID.DRV_RTEX_PANASONIC_ALM: // 205
                    {
                        className = "Drv_RTEX_PSONIC_ALM";
                        ObjectID = alarmContent.ObjectID;

                        // Same decimal split as the EtherCAT variant, so 123 shows as "12.3".
                        Int32 ms = alarmContent.AlarmID / 10;
                        Int32 ls = alarmContent.AlarmID % 10;
                        debugAlarmID = ms.ToString() + "." + ls.ToString();
                        if (ObjectID < 101)
                        {
                            objectName = Machine.Axis.GetName(ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 201)
                        {
                            ObjectID = ObjectID - 100;
                            objectName = ResMap.Lookup("MMI::Alarm::SPLC") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 301)
                        {
                            ObjectID = ObjectID - 200;
                            objectName = ResMap.Lookup("MMI::Alarm::ROT" + ObjectID.ToString());
                        }
                        else
                        {
                            objectName = "";
                        }
                        break;
                    }
                    case EAlarmClassID.DRV_RTEX_PANASONIC_WARN: // 206
                    {
                        className = "Drv_RTEX_PSONIC_WARN";
                        ObjectID = alarmContent.ObjectID;

                        // Hex for both display and lookup, as with the EtherCAT warning class.
                        debugAlarmID = shortAlarmID = String.Format("{0:X}", alarmContent.AlarmID) + "h";
                        if (ObjectID < 101)
                        {
                            objectName = Machine.Axis.GetName(ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 201)
                        {
                            ObjectID = ObjectID - 100;
                            objectName = ResMap.Lookup("MMI::Alarm::SPLC") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (ObjectID < 301)
                        {
                            ObjectID = ObjectID - 200;
                            objectName = ResMap.Lookup("MMI::Alarm::ROT" + ObjectID.ToString());
                        }
                        else
                        {
                            objectName = "";
                        }
                        break;
                    }
                #endregion -----------------------------

                case EAlarmClassID.ROT: // 14
                    {
                        className = "ROT";
                        ObjectID = alarmContent.ObjectID;
                        // The raw ObjectID selects the rotary resource directly, with no offset
                        // subtracted.
                        objectName = ResMap.Lookup("MMI::Alarm::ROT" + ObjectID.ToString());
                        break;
                    }
                case EAlarmClassID.LASERCTRL: // 15
                    {
                        className = "LaserCtrl";
                        break;
                    }
                case EAlarmClassID.STA: // 16
                    {
                        className = "Station";
                        // Station alarms are shown and looked up in hex, and the object label uses
                        // the ordinal pattern with the raw ObjectID.
                        debugAlarmID = shortAlarmID = String.Format("{0:X}", alarmContent.AlarmID) + "h";
                        ObjectID = alarmContent.ObjectID;
                        objectName = ResMap.Lookup("MMI::Alarm::The") + ObjectID.ToString() + ResMap.Lookup("MMI::Alarm::Station");
                        break;
                    }
                case EAlarmClassID.CIP: // 30
                    {
                        className = "CIP";
                        break;
                    }
                case EAlarmClassID.ENIP: // 31
                    {
                        className = "ENIP";
                        break;
                    }
                case EAlarmClassID.ROBOTALARM: // 50
                    {
                        className = "RobotAlarm";
                        break;
                    }
                case EAlarmClassID.ROBOTWARNING: // 51
                    {
                        className = "RobotWarning";
                        break;
                    }
                case EAlarmClassID.ROBOTCRITICAL: // 52
                    {
                        className = "RobotCritical";
                        break;
                    }
                case EAlarmClassID.DRV_SERVOVALUE_ERR_ECAT_SVTRONIX: // 207
                    {
                        className = "Drv_ECAT_SVTRONIX_ALM";
                        ObjectID = alarmContent.ObjectID;
                        // These two classes treat ObjectID only as an axis number, with no SPLC or
                        // ROT ranges.
                        objectName = Machine.Axis.GetName(ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                        break;
                    }
                case EAlarmClassID.DRV_SERVOVALUE_WRN_ECAT_SVTRONIX: // 208
                    {
                        className = "Drv_ECAT_SVTRONIX_WRN";
                        ObjectID = alarmContent.ObjectID;
                        objectName = Machine.Axis.GetName(ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                        break;
                    }
                case EAlarmClassID.DRV_ECAT_MITSU_ALM: // 209
                    {
                        className = "Drv_ECAT_MITSU_ALM";
                        // The hex text gets a dot before its last digit for display, while the
                        // lookup uses plain hex with "h": 0x1A3 (419) shows as "1A.3" and looks up
                        // "1A3h", and a one-digit value such as 5 shows as ".5".
                        string szHexAlarmID = String.Format("{0:X}", alarmContent.AlarmID);
                        shortAlarmID = String.Format("{0:X}h", alarmContent.AlarmID);
                        debugAlarmID = szHexAlarmID.Insert(szHexAlarmID.Length - 1, ".");
                        break;
                    }
                case EAlarmClassID.DRV_ECAT_MITSU_WRN: // 210
                    {
                        className = "Drv_ECAT_MITSU_WRN";
                        string szHexAlarmID = String.Format("{0:X}", alarmContent.AlarmID);
                        shortAlarmID = String.Format("{0:X}h", alarmContent.AlarmID);
                        debugAlarmID = szHexAlarmID.Insert(szHexAlarmID.Length - 1, ".");
                        break;
                    }
            }
            #endregion

            // Built in this order: the optional class and display ID, the optional time, then the
            // object label, the hint and the looked-up text.
            string strMessageToShow = "";

            #region id & time
            if (bShowIdField)
            {
                // Fields are separated by three spaces.
                strMessageToShow += className + "   " + debugAlarmID + "   ";
            }

            if (bShowTimeField)
            {
                // The time is appended as the struct provides it, with no formatting here.
                strMessageToShow += alarmContent.Time + "   ";
            }
            #endregion

            #region get resource
            // Resource keys take the form "AlarmMsg::<class>::ID=<id>".
            String szLocationIDAlarm = "AlarmMsg::" + className + "::ID=";
            // Tries the ID as is, then with one more leading zero per pass until it would pass six
            // characters: "15" tries "15", "015", "0015" and "00015", and "1Ah" tries "1Ah",
            // "01Ah" and "001Ah". An ID of six or more characters is never looked up.
            for (int i = shortAlarmID.Length; i <= 5; i++)
            {
                String resIDLookupTable = szLocationIDAlarm + shortAlarmID;
                if (ResMap.RemoteLookup(resIDLookupTable) != null)
                {
                    // The first key found ends the search, and its text is appended after the hint
                    // and one space.
                    return strMessageToShow + objectName + hintText + " "
                          + ResMap.RemoteLookup(resIDLookupTable);
                }
                else
                {
                    shortAlarmID = "0" + shortAlarmID;
                }
            }
            #endregion
            // With no resource match, the message ends with the object label, the hint and a
            // trailing space.
            return strMessageToShow + objectName + hintText + " ";
        }
        #endregion

        #region Help
        /// <summary>
        /// Get the description of alarm or message
        /// </summary>
        /// <param name="AlarmContent">Text alarm's data or the message's data</param>
        /// <returns>Description</returns>
        internal static CncHelpEventArgs GetHelpData(TAlarmInfo AlarmContent)
        {
            // Classes not listed below keep this default file with an empty section.
            CncHelpEventArgs hp = new CncHelpEventArgs("HelpSystemAlarm.htm", "");

            String szAlarmNum = AlarmContent.AlarmID.ToString();
            // Decimal sections are zero-padded to three digits, so alarm 7 becomes "007"; numbers
            // of three or more digits are unchanged.
            szAlarmNum = PaddingZero(szAlarmNum);

            switch (AlarmContent.ClassID)
            {

                case EAlarmClassID.OP:
                    { hp.HelpFile = "OP"; hp.HelpSection = szAlarmNum; break; }
                case EAlarmClassID.COMPILER:
                    { hp.HelpFile = "COM"; hp.HelpSection = szAlarmNum; break; }
                case EAlarmClassID.COORDINATE:
                    { hp.HelpFile = "COR"; hp.HelpSection = szAlarmNum; break; }
                case EAlarmClassID.MOTION:
                    { hp.HelpFile = "MOT"; hp.HelpSection = szAlarmNum; break; }
                case EAlarmClassID.SPD:
                    { hp.HelpFile = "SPD"; hp.HelpSection = szAlarmNum; break; }

                case EAlarmClassID.ROBOTALARM:
                    { hp.HelpFile = "RBT"; hp.HelpSection = szAlarmNum; break; }
                case EAlarmClassID.ROBOTWARNING:
                    { hp.HelpFile = "RBTWRN"; hp.HelpSection = szAlarmNum; break; }
                case EAlarmClassID.ROBOTCRITICAL:
                    { hp.HelpFile = "RBTCRI"; hp.HelpSection = szAlarmNum; break; }

                case EAlarmClassID.PC:
                    { hp.HelpFile = "AlarmPLC"; hp.HelpSection = szAlarmNum; break; }
                // Hint alarms share the PLC file but use a prefixed section, such as
                // "AlarmPLCHint_012" for hint 12.
                case EAlarmClassID.PCH:
                    { hp.HelpFile = "AlarmPLC"; hp.HelpSection = "AlarmPLCHint_" + szAlarmNum; break; }

                case EAlarmClassID.MACRO:
                    { hp.HelpFile = "Macro"; hp.HelpSection = szAlarmNum; break; }
                case EAlarmClassID.MSG:
                    { hp.HelpFile = "HelpMacroMessage.htm"; hp.HelpSection = "MacroMessage_" + szAlarmNum; break; }

                // Hex sections are not padded, so servo alarm 26 gives "ServoAlarm_1A".
                case EAlarmClassID.Drv_3ERR:
                    { hp.HelpFile = "HelpServoAlarm.htm"; hp.HelpSection = "ServoAlarm_" + String.Format("{0:X}", AlarmContent.AlarmID); break; }

                case EAlarmClassID.Drv_DELTA:
                    { hp.HelpFile = "HelpDrvDeltaAlarm.htm"; hp.HelpSection = "DeltaAlarm_" + String.Format("{0:X}", AlarmContent.AlarmID); break; }
                case EAlarmClassID.DRV_M2_YASKAWA:
                    { hp.HelpFile = "M2YaskawaAlarm"; hp.HelpSection = String.Format("{0:X}", AlarmContent.AlarmID); break; }
                case EAlarmClassID.DRV_M2_CALLENO:
                    { hp.HelpFile = "M2CallenoAlarm"; hp.HelpSection = String.Format("{0:X}", AlarmContent.AlarmID); break; }
                case EAlarmClassID.DRV_M3_YASKAWA:
                    { hp.HelpFile = "M3YaskawaAlarm"; hp.HelpSection = String.Format("{0:X}", AlarmContent.AlarmID); break; }
                case EAlarmClassID.DRV_M3_CALLENO:
                    { hp.HelpFile = "M3CallenoAlarm"; hp.HelpSection = String.Format("{0:X}", AlarmContent.AlarmID); break; }

                case EAlarmClassID.DRV_ECAT_DELTA:
                    { hp.HelpFile = "ECATDeltaAlarm"; hp.HelpSection = String.Format("{0:X}", AlarmContent.AlarmID); break; }
                // The Panasonic alarm classes use the padded decimal number and their warning
                // classes use hex, matching the lookup ID forms in AlarmInfo_Ex.
                case EAlarmClassID.DRV_ECAT_PANASONIC_ALM:
                    { hp.HelpFile = "ECATPanasonicAlarm"; hp.HelpSection = szAlarmNum; break; }
                case EAlarmClassID.DRV_ECAT_PANASONIC_WARN:
                    { hp.HelpFile = "ECATPanasonicWarn"; hp.HelpSection = String.Format("{0:X}", AlarmContent.AlarmID); break; }

                case EAlarmClassID.DRV_RTEX_PANASONIC_ALM:
                    { hp.HelpFile = "RTEXPanasonicAlarm"; hp.HelpSection = szAlarmNum; break; }
                case EAlarmClassID.DRV_RTEX_PANASONIC_WARN:
                    { hp.HelpFile = "RTEXPanasonicWarn"; hp.HelpSection = String.Format("{0:X}", AlarmContent.AlarmID); break; }

                case EAlarmClassID.SERIALPLCAXIS:
                    { hp.HelpFile = "SERIALPLCAXIS"; hp.HelpSection = szAlarmNum; break; }
                case EAlarmClassID.ROT:
                    { hp.HelpFile = "ROT"; hp.HelpSection = szAlarmNum; break; }
                case EAlarmClassID.LASERCTRL:
                    { hp.HelpFile = "LASERCTRL"; hp.HelpSection = szAlarmNum; break; }
                case EAlarmClassID.SRI:
                    { hp.HelpFile = "SRI"; hp.HelpSection = szAlarmNum; break; }
                case EAlarmClassID.BGND:
                    { hp.HelpFile = "BGND"; hp.HelpSection = szAlarmNum; break; }
                case EAlarmClassID.STA:
                    { hp.HelpFile = "STA"; hp.HelpSection = String.Format("{0:X}", AlarmContent.AlarmID); break; }
                case EAlarmClassID.DRV_ECAT_MITSU_ALM:
                    { hp.HelpFile = "ECATMitsuAlarm"; hp.HelpSection = "MitsuAlarm_" + String.Format("{0:X}", AlarmContent.AlarmID); break; }
                case EAlarmClassID.DRV_ECAT_MITSU_WRN:
                    { hp.HelpFile = "ECATMitsuWrn"; hp.HelpSection = "MitsuWrn_" + String.Format("{0:X}", AlarmContent.AlarmID); break; }

                case EAlarmClassID.CIP:
                    { hp.HelpFile = "CIP"; hp.HelpSection = szAlarmNum; break; }
                case EAlarmClassID.ENIP:
                    { hp.HelpFile = "ENIP"; hp.HelpSection = szAlarmNum; break; }
            }

            return hp;
        }
        #endregion

        #region Keyborad Mapping
        /// <summary>
        /// HMI will parse F1 ~F8 if the key down event is fired
        /// </summary>
        internal static void CaptureForm_KeyUp(object sender, KeyEventArgs e)
        {
            // Keyboard type 9 skips the S-bit mapping on release, mirroring the same test in
            // CaptureForm_KeyDown so presses and releases stay paired.
            if (Machine.Param.KeyboardType != 9)
            {
                KeyUpMapToSBits(e);
            }
        }

        /// <summary>
        /// One-shot flag: when set, the next key press is logged as OemPeriod instead of the real
        /// key, and the flag is cleared; the S-bit mapping still sees the real key.
        /// </summary>
        internal static bool bProtectOPLogPostKeydown = false;

        /// <summary>
        /// HMI will parse F1 ~F8 if the key down event is fired
        /// </summary>
        internal static void CaptureForm_KeyDown(object sender, KeyEventArgs e)
        {
            // The state machine sees each key before the other handlers, including keys that map
            // to no S-bit.
            RD.Key_StateMachine(e);

            // The auto-test module gets the key only when one is loaded.
            if (MMICommon.ScreenManager.AutoTestModule != null)
            {
                MMICommon.ScreenManager.AutoTestModule.On_KeyDown(sender, e);
            }

            if (Machine.Param.KeyboardType != 9)
            {
                KeyDownMapToSBits(e);
            }

            if (bProtectOPLogPostKeydown == true)
            {
                // Replaces only the local argument, so this affects the log entry alone.
                e = new KeyEventArgs(Keys.OemPeriod);
                bProtectOPLogPostKeydown = false;
            }
            
            // Each key press is logged whatever the keyboard type; key releases are not logged.
            PostKeyDownLog(e);
        }
        #endregion

        #region keyboard/Msg Fenu
        /// <summary>
        /// Shows a form modally while the soft-key bar displays matching buttons, then restores the
        /// bar that was active before; returns the form's DialogResult.
        /// </summary>
        internal static DialogResult ShowDialogAndChangeFenu(Form mmiForm, Frm_MMIMessageBox.InputButton inputbutton)
        {
            String szOriFenu = "";
            // Before the main window exists (the install recovery at start) there are no soft keys.
            if (Sys.Fenubar.Button == null) return mmiForm.ShowDialog();
            // Saved before the bar is switched, so it can be restored after the dialog closes.
            szOriFenu = Sys.Fenubar.ActiveFenu;
            Frm_MMIMessageBox frm_MsgBox;
            // The exact type test means a subclass of Frm_MMIMessageBox takes the F1/F2 branch.
            if (mmiForm.GetType() == typeof(Frm_MMIMessageBox))
            {
                frm_MsgBox = (Frm_MMIMessageBox)mmiForm;
                // The message box's own keys name the buttons to use, so Key1 = F3 makes "BtnF3"
                // the first button.
                ChangeFenuByMsgType(inputbutton, frm_MsgBox.Key1, frm_MsgBox.Key2);
            }
            else
            {
                // Other forms get F1 and F2.
                ChangeFenuByMsgType(inputbutton, Keys.F1, Keys.F2);
            }

            DialogResult result = mmiForm.ShowDialog();

            // If the message-box bar is still active when the dialog returns, the exit action is
            // dispatched before the saved bar is restored.
            if (Sys.Fenubar.ActiveFenuIs("MESSAGEBOX"))
            {
                Sys.ActionCenter.Process(Calleno.MMICommon.ActionSpace.ActionType.ScreenMrg, "ExitMessageBox");
            }

            // Runs on every path after the dialog, so the caller's soft keys come back whatever
            // the result.
            Sys.ActionCenter.ChangeFenu(szOriFenu);
            return result;
        }

        #endregion

        #endregion

        #region private

        #region Main Program
        /// <summary>
        /// Returns true on success or when the requested program is already current, and false
        /// otherwise; a failed assignment is rolled back to the previous program.
        /// </summary>
        internal static bool SelectMainProgram(string szPath, String szFileName)
        {
            // The current program name is read from group 1.
            string szOriProgram = Cnc.State.CurrentExeProgram(1);
            // An exact string match on the full path under the current-main-program directory; a
            // path built from another directory string goes through full selection.
            if (szPath == Paths.CncDir.CurMainProgNC + @"\" + szOriProgram)
            {
                // Skips validation, assignment, the event and the part-count reset.
                return true;
            }

            // Any status other than Normal fails without a message from this method.
            NcFile.EFileStatus fs = NcFile.CheckNCFileValid(szPath, szFileName);

            if (fs != NcFile.EFileStatus.Normal)
            {
                return false;
            }

            //刀路搬移,以前是斷的,因為軸數不同
            //有可能不同軸數換刀軌跡會爆掉
            if (!NcFile.isFitAxesGpNumber(szPath))
            {
                // A message is shown only for the axes-group mismatch and the encoding check
                // below.
                ShowMessageBox.Show(
                    ResMap.Lookup("MMI::AssignMain::IsNotFirAxesGroup")//只有在1-path的硬體下才可執行
                    );
                return false;
            }
            // Assigns without a result value; success is judged by reading back the controller's
            // current program.
            AssignMainProgram(szPath, szFileName);

            // If group 1 does not report the new file name after assignment, the previous program
            // is reassigned and an error message is shown.
            if (Cnc.State.CurrentExeProgram(1) != szFileName)
            {
                AssignMainProgram(Paths.CncDir.CurMainProgNC + @"\" + szOriProgram, szOriProgram);
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::EncodingErr"));  // 離開併編碼程序中
                return false;
            }

            // Raised only after the controller has accepted the new program, and carries the full
            // path.
            if (M_DoSelectedMainProgram != null)
                M_DoSelectedMainProgram(null, new MainProgramEventArgs(szPath));

            // Clears the part counter for the newly selected program.
            Calleno.OpenCNC.Cnc.PutPartCountNumber(0);
            return true;
        }
        #endregion

        /// <summary>
        /// Switches to the message-box bar, hides all buttons, then shows and captions key1 and
        /// key2 as the button set requires.
        /// </summary>
        private static void ChangeFenuByMsgType(Frm_MMIMessageBox.InputButton buttons, Keys key1, Keys key2)
        {
            Sys.ActionCenter.ChangeFenu("MMIMessageBox");
            ClearCurrentFenu();
            // Names come from the Keys enum, so Keys.F2 gives "BtnF2".
            String btn_F1 = "Btn" + key1.ToString();
            String btn_F2 = "Btn" + key2.ToString();
            switch (buttons)
            {
                // None and OK both show a single OK button.
                case Frm_MMIMessageBox.InputButton.None:
                case Frm_MMIMessageBox.InputButton.OK:
                    {
                        Sys.Fenubar.Button[btn_F1].Visible();
                        Sys.Fenubar.Button[btn_F1].Caption = ResMap.Lookup("MMI::Common::BtnOK");
                        break;
                    }
                case Frm_MMIMessageBox.InputButton.OKCancel:
                    {
                        Sys.Fenubar.Button[btn_F1].Visible();
                        Sys.Fenubar.Button[btn_F2].Visible();
                        Sys.Fenubar.Button[btn_F1].Caption = ResMap.Lookup("MMI::Common::BtnOK");
                        Sys.Fenubar.Button[btn_F2].Caption = ResMap.Lookup("MMI::Common::BtnCancel");
                        break;
                    }
                case Frm_MMIMessageBox.InputButton.YesNo:
                    {
                        Sys.Fenubar.Button[btn_F1].Visible();
                        Sys.Fenubar.Button[btn_F2].Visible();
                        Sys.Fenubar.Button[btn_F1].Caption = ResMap.Lookup("MMI::Common::BtnYes");
                        Sys.Fenubar.Button[btn_F2].Caption = ResMap.Lookup("MMI::Common::BtnNo");
                        break;
                    }
                // Empty leaves all soft keys hidden after the clear above.
                case Frm_MMIMessageBox.InputButton.Empty:
                    {
                        break;
                    }
            }
        }

        private static void ClearCurrentFenu()
        {
            // The button count is 5 on a five-key bar and 8 otherwise; buttons are named from
            // "BtnF1" up.
            int intFenuButtonNumber = 8;

            if (Machine.is5KeyFenu)
            {
                intFenuButtonNumber = 5;
            }

            // i runs from 1 to the count inclusive, matching the 1-based button names.
            for (int i = 1; i < intFenuButtonNumber + 1; i++)
            {
                String btn_F = "BtnF" + i.ToString();
                Sys.Fenubar.Button[btn_F].Caption = "";
                Sys.Fenubar.Button[btn_F].Invisible();
            }
        }

        #region Private Method
        /// <summary>
        /// "" => ""
        /// "1" ==> "001"
        /// "12" ==> "012"
        /// "123" ==> "123"
        /// </summary>
        /// <param name="szAlarmNum"></param>
        /// <returns></returns>
        private static string PaddingZero(string szAlarmNum)
        {
            // The empty case is left as is, and strings of three or more characters pass through
            // unchanged.
            if (szAlarmNum.Length == 0) { szAlarmNum = ""; }
            // The checks run in sequence, so a padded one-character string is already three long
            // when the next check runs and is not padded again.
            if (szAlarmNum.Length == 1) { szAlarmNum = "00" + szAlarmNum; }
            if (szAlarmNum.Length == 2) { szAlarmNum = "0" + szAlarmNum; }
            return szAlarmNum;
        }

        /// <summary>
        /// Show the Name of Storage Device path.
        /// </summary>
        /// <returns>String id [ USB Disk ]</returns>
        private static string ExternalName()
        {
            // Display names for the same ExtDisk_ID values that ExternalDevice uses; an unknown ID
            // gives "".
            string retString = "";
            switch (Machine.Param.ExtDisk_ID)
            {
                case 0:
                    retString = "USB Floppy";
                    break;
                case 1:
                    retString = "USB Disk";
                    break;
                case 2:
                    retString = "User Disk";
                    break;
                case 3:
                    retString = "Network Disk";
                    break;
                case 4:
                    retString = "USB Disk2";
                    break;
                default: break;
            }
            return retString;
        }
        #endregion

        #region KeyMapping
        /// <summary>
        /// Indexed by KeyEventArgs.KeyValue; each entry is an S-bit number, or -1 for a key with no
        /// mapping, and key values past the last entry are also unmapped.
        /// </summary>
        private static int[] CncKeyToSBit = new int[]
        { //ASCII Value
        /*00*/ -1, -1, -1, -1, -1, -1, -1, -1,
        /*08*/ 414, 415, -1, -1, 476/*clear*/, 428, -1, -1,
        /*16*/ 454, 429, 456, -1, 458, -1, -1, -1,
        /*24*/ -1, -1, -1, 401, -1, -1, -1, -1,
        /*32*/ 457, 473, 481, 479, 471, 475, 472, 477,
        /*40*/ 480, -1, -1, -1, -1, 482, 483, -1,
        /*48*/ 411, 402, 403, 404, 405, 406, 407, 408,
        /*56*/ 409, 410, -1, -1, -1, -1, -1, -1,
        /*64*/ -1, 430/*A*/, 448/*B*/, 446/*C*/, 432/*D*/, 418/*E*/, 433/*F*/, 434/*G*/,
        /*72*/ 435/*H*/, 423/*I*/, 436/*J*/, 437/*K*/, 438/*L*/, 450/*M*/, 449/*N*/, 424/*O*/,
        /*80*/ 425/*P*/, 416/*Q*/, 419/*R*/, 431/*S*/, 420/*T*/, 422/*U*/, 447/*V*/, 417/*W*/,
        /*88*/ 445/*X*/, 421/*Y*/, 444/*Z*/, -1, -1, -1, -1, -1,
        /*96*/ 482/*NUM_0*/, 479/*NUM_1*/, 480/*NUM_2*/, 481/*NUM_3*/, 475/*NUM_4*/, 476/*NUM_5*/, 477/*NUM_6*/, 471/*NUM_7*/,
        /*104*/ 472/*NUM_8*/, 473/*NUM_9*/, 455/*NUM_PROD*/, 478/*NUM_ADD*/, -1, 474/*NUM_SUB*/, 483/*NUM_POINT*/, -1,
        /*112*/ 458/*F1*/, 460/*F2*/, 461/*F3*/, 462/*F4*/, 463/*F5*/, 464/*F6*/, 465/*F7*/, 466/*F8*/,
        /*120*/ 467/*F9*/, 468/*F10*/, 469/*F11*/, 470/*F12*/, -1, -1, -1, -1,
        /*128*/ -1, -1, -1, -1, -1, -1, -1, -1,
        /*136*/ -1, -1, -1, -1, -1, -1, -1, -1,
        /*144*/ 469/*F22  //For White Keyboard*/, 470/*F24  //For White Keyboard*/, -1, -1, -1, -1, -1, -1,
        /*152*/ -1, -1, -1, -1, -1, -1, -1, -1,
        /*160*/ -1, -1, -1, -1, -1, -1, 355/*User define keys*/, 356,
        /*168*/ 357, 358, 359, 360, 361, 362, 363, 364,
        /*176*/ 365, 366, 367, 368, 369, 370, 371, 372,
        /*184*/ 373, 374, 439/*equal ;->*/, 413/*;*/, 451/*comma , */, 412/*-	*/, 452/*period ..*/, 453/*slash /*/,
        /*192*/ 441/*apostrophe '*/, -1, -1, -1, -1, -1, -1, -1,
        /*200*/ -1, -1, -1, -1, -1, -1, -1, -1,
        /*208*/ -1, -1, -1, -1, -1, -1, -1, -1,
        /*216*/ -1, -1, -1, 426, 443, 427, 440, -1,
        /*224*/ -1, -1, -1, -1, -1, -1, -1, -1,
        /*232*/ -1, 489, 490, 491, 492, 493, 494, 495,
        /*240*/ 496, 497, 498, 499
        };
        /// <summary>
        /// When the CNC key release, to set the value
        /// to SBit[bit num] 0
        /// </summary>
        /// <param name="e"></param>
        private static void KeyUpMapToSBits(KeyEventArgs e)
        {
            // Rejects values outside the table before indexing.
            if ((e.KeyValue < 0) || (e.KeyValue >= CncKeyToSBit.Length)) { return; }
            int index = CncKeyToSBit[e.KeyValue];
            if (index == -1) { return; }
            // Releasing a mapped key clears its bit to 0.
            Cnc.PLC.SBit[index] = 0;
        }
        /// <summary>
        /// When the CNC key down, to set the value
        /// to SBit[bit num] 255 TRUE
        /// </summary>
        /// <param name="e"></param>
        private static void KeyDownMapToSBits(KeyEventArgs e)
        {
            if ((e.KeyValue < 0) || (e.KeyValue >= CncKeyToSBit.Length)) { return; }
            int index = CncKeyToSBit[e.KeyValue];
            if (index == -1) { return; }
            // Pressing a mapped key sets its bit to 255, and it stays set until the matching
            // key-up clears it.
            Cnc.PLC.SBit[index] = 255;
        }

        /// <summary>
        /// Post key down event to HMI OP debug log
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private static bool PostKeyDownLog(KeyEventArgs e)
        {
            // KeyData includes the modifier flags, so the converter receives the key combined with
            // Shift, Ctrl or Alt, and its result is cast to ushort for the log record;
            // CaptureForm_KeyDown ignores the returned flag.
            return Cnc.OPLogPost(new Cnc.TOPLog((ushort)Cnc.TOPLog.EOPScreenType.OP_KEY_PRESS
                                              , (ushort)OPLogKeysConverter.ConvertFrom(e.KeyData)));
        }
        #endregion
        #endregion
    }
}
