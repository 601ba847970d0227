/*
 * Turns operation-log records from the CNC into display text and posts new records for user
 * actions, user changes and the date and time. Each record is a 16-bit ID plus 16-bit Data.
 * GetLogDisplay picks a decoder from exact IDs or from the ID's bits 8–11, and falls back to names
 * loaded through LogTableReader. Posting uses the same layout in reverse: PostDateTimeLog packs
 * fields the way GetDateDisplay and GetTimeDisplay unpack them, and action names without a table
 * entry are reduced to a CRC-16 checksum.
 */
using System;
using System.Text;
using Calleno.OpenCNC;
using Calleno.MMICommon;

namespace Calleno.MMICommon
{
    public class Log
    {
        /// <summary>
        /// Shared by every lookup in GetIDInfo; its LogTable maps an event ID to the name table
        /// used when posting and the data table used when displaying.
        /// </summary>
        static LogTableReader logtablerdr = new LogTableReader(); 

        /// <summary>
        /// With touch type 0, PostActionLog logs only actions whose names appear here, matched
        /// exactly and case-sensitively.
        /// </summary>
        static string[] szScrAction = new string[] 
        {
            "ShowMenuMachine",
            "ShowMenuMain",
            "ShowMenuWorkPieceCord",
            "ShowMenuProgram",
            "BackMenuProgram",
            "ShowMenuRun",
            "ShowMenuAlarm",
            "ShowMenuParameter",
            "ShowMenuDiagnostic"
        };
        /// <summary>
        /// Login records are tested by exact ID first, so they never fall into a category branch.
        /// Date, time and alarm records match on bits 8–11 alone because their low byte carries
        /// data, and everything left goes through the log table.
        /// </summary>
        public static string GetLogDisplay(Cnc.TOPLog LogDataBuffer)
        {
            string szData = "";

            if (LogDataBuffer.ID == (ushort)EOPLog.eUSER_LOGIN)
                szData = OPLogKeysConverter.ConvertToString((OPLogKeys)LogDataBuffer.Data);
            else if ( (LogDataBuffer.ID & 0xF00u) == ((ushort)EOPLog.eTOP_LOG_DATE) )
				szData = GetDateDisplay(LogDataBuffer);
			else if((LogDataBuffer.ID & 0xF00u) == ((ushort)EOPLog.eTOP_LOG_TIME))
                szData = GetTimeDisplay(LogDataBuffer);
            else if ((LogDataBuffer.ID & 0xF00u) == ((ushort)EOPLog.eTOP_LOG_ALARM))
                szData = GetAlarmDisplay(LogDataBuffer);
            else if (LogDataBuffer.ID == ((ushort)EOPLog.eTOP_LOG_TOOL_COMP_ON_CHANGE))
                szData = GetToolCompeOnChangeDisplay(LogDataBuffer);
            else
                szData = GetEventDisplay(LogDataBuffer);

            return szData;
        }

        public static void PostActionLog(string szAction)
        {
            // With touch type 0, names outside szScrAction are dropped before anything is posted;
            // other touch types log every action.
            if (Machine.Param.TouchType == 0)
            {
                if (Array.IndexOf(szScrAction, szAction) == -1)
                    return;
            }

            // A name found in the eUSER_ACTION_EXT name table is posted as its table ID.
            // Otherwise, and also when that event has no table entry, the upper-case ASCII name is
            // posted as its CRC-16 under eUSER_ACTION, so both paths ignore the case of szAction.
            IDInfo Info = GetIDInfo((ushort)EOPLog.eUSER_ACTION_EXT);
            if (Info != null)
            {
                ushort nID;
                if (Info.NameTable.TryGetValue(szAction.ToUpper(), out nID))
                {
                    Cnc.OPLogPost((ushort)EOPLog.eUSER_ACTION_EXT, nID);
                    return;
                }
                else
                {
                    Cnc.OPLogPost((ushort)EOPLog.eUSER_ACTION, Crc16Utility.ComputeChecksum(Encoding.ASCII.GetBytes(szAction.ToUpper())));
                    return;
                }
            }
            else
            {
                Cnc.OPLogPost((ushort)EOPLog.eUSER_ACTION, Crc16Utility.ComputeChecksum(Encoding.ASCII.GetBytes(szAction.ToUpper())));
            }

        }

        public static void PostUserOnChangeLog(string szName)
        {
            // The time is taken before posting, so the date and time records describe the moment
            // the change began.
            DateTime DTNow = DateTime.Now;
            // The current user ID comes from the PLC R register and is cut to 16 bits to fit Data.
            Cnc.OPLogPost((ushort)EOPLog.eUSER_ON_CHANGE, (ushort)Cnc.PLC.RRegister[(int)RID.R_CURR_USER_ID]);
            // Encoding.Default follows the system code page, so the checksum of a non-ASCII name
            // depends on that setting.
            byte[] NameBytes = Encoding.Default.GetBytes(szName);
            Cnc.OPLogPost((ushort)EOPLog.eUSER_ON_CHANGE_NAME, Crc16Utility.ComputeChecksum(NameBytes));

            PostDateTimeLog(DTNow);
        }

        /// <summary>
        /// Maps a class to its short prefix; GetAlarmClassID is its exact inverse for every class
        /// listed, and any other class gives an empty string.
        /// </summary>
        public static string GetAlarmClassIDName(EAlarmClassID ClassID)
        {
            string szClassIDName = "";
            switch (ClassID)
            {
                case EAlarmClassID.eMC_Comm: szClassIDName = "COM"; break;
                case EAlarmClassID.eMC_Core: szClassIDName = "COR"; break;
                case EAlarmClassID.eMC_Manual: szClassIDName = "MAR"; break;
                case EAlarmClassID.eMC_Motion: szClassIDName = "MOT"; break;
                case EAlarmClassID.eMC_Operation: szClassIDName = "OP"; break;
                case EAlarmClassID.eMC_PLC: szClassIDName = "PLC"; break;
                case EAlarmClassID.eMC_PLCH: szClassIDName = "PLCH"; break;
                case EAlarmClassID.eMC_SpeedControl: szClassIDName = "SPD"; break;
                case EAlarmClassID.eSM_Messages: szClassIDName = "MSG"; break;
                case EAlarmClassID.eSM_Servo: szClassIDName = "SERVO"; break;
                case EAlarmClassID.eSM_SPLCAlarm: szClassIDName = "SPLCA"; break;
                case EAlarmClassID.eSM_SRI: szClassIDName = "SRI"; break;
                case EAlarmClassID.eSM_Background: szClassIDName = "BGND"; break;
                case EAlarmClassID.eSM_M2Yas: szClassIDName = "M2Yas"; break;
                case EAlarmClassID.eSM_M2Syn: szClassIDName = "M2Syn"; break;
                case EAlarmClassID.eSM_M3Yas: szClassIDName = "M3Yas"; break;
                case EAlarmClassID.eSM_M3Syn: szClassIDName = "M3Syn"; break;
                case EAlarmClassID.ECAT_DRIVER: szClassIDName = "ECAT_D"; break;
                case EAlarmClassID.ECAT_PARAM_ALARM: szClassIDName = "ECAT_P_A"; break;
                case EAlarmClassID.ECAT_PARAM_WARNING: szClassIDName = "ECAT_P_W"; break;
                case EAlarmClassID.RTEX_PARAM_ALARM: szClassIDName = "RTEX_P_A"; break;
                case EAlarmClassID.RTEX_PARAM_WARNING: szClassIDName = "RTEX_P_W"; break;
                case EAlarmClassID.eSM_RotaryAxisAlarm: szClassIDName = "ROT"; break;
                case EAlarmClassID.eSM_LaserAlarm: szClassIDName = "LASER"; break;
                case EAlarmClassID.eSM_StationAlarm: szClassIDName = "STATION"; break;
                case EAlarmClassID.eSM_Robot: szClassIDName = "RBT"; break;
                case EAlarmClassID.ROBOT_WARNING: szClassIDName = "RBTWRN"; break;
                case EAlarmClassID.ROBOT_CRITICAL: szClassIDName = "RBTCRI"; break;

                case EAlarmClassID.EIP_CIP: szClassIDName = "CIP"; break;
                case EAlarmClassID.EIP_ENIP: szClassIDName = "ENIP"; break;
            }
            return szClassIDName;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. An empty or unknown name gives eMC_Unknown,
        /// including the empty string GetAlarmClassIDName returns for unlisted classes.
        /// </summary>
        public static EAlarmClassID GetAlarmClassID(string szClassIDName)
        {
            EAlarmClassID ClassID;
            switch (szClassIDName)
            {
                case "COM": ClassID = EAlarmClassID.eMC_Comm; break;
                case "COR": ClassID = EAlarmClassID.eMC_Core; break;
                case "MAR": ClassID = EAlarmClassID.eMC_Manual; break;
                case "MOT": ClassID = EAlarmClassID.eMC_Motion; break;
                case "OP": ClassID = EAlarmClassID.eMC_Operation; break;
                case "PLC": ClassID = EAlarmClassID.eMC_PLC; break;
                case "PLCH": ClassID = EAlarmClassID.eMC_PLCH; break;
                case "SPD": ClassID = EAlarmClassID.eMC_SpeedControl; break;
                case "MSG": ClassID = EAlarmClassID.eSM_Messages; break;
                case "SERVO": ClassID = EAlarmClassID.eSM_Servo; break;
                case "SPLCA": ClassID = EAlarmClassID.eSM_SPLCAlarm; break;
                case "SRI": ClassID = EAlarmClassID.eSM_SRI; break;
                case "BGND": ClassID = EAlarmClassID.eSM_Background; break;
                case "M2Yas": ClassID = EAlarmClassID.eSM_M2Yas; break;
                case "M2Syn": ClassID = EAlarmClassID.eSM_M2Syn; break;
                case "M3Yas": ClassID = EAlarmClassID.eSM_M3Yas; break;
                case "M3Syn": ClassID = EAlarmClassID.eSM_M3Syn; break;
                case "ECAT_D": ClassID = EAlarmClassID.ECAT_DRIVER; break;
                case "ECAT_P_A": ClassID = EAlarmClassID.ECAT_PARAM_ALARM; break;
                case "ECAT_P_W": ClassID = EAlarmClassID.ECAT_PARAM_WARNING; break;
                case "RTEX_P_A": ClassID = EAlarmClassID.RTEX_PARAM_ALARM; break;
                case "RTEX_P_W": ClassID = EAlarmClassID.RTEX_PARAM_WARNING; break;
                case "ROT": ClassID = EAlarmClassID.eSM_RotaryAxisAlarm; break;
                case "LASER": ClassID = EAlarmClassID.eSM_LaserAlarm; break;
                case "STATION": ClassID = EAlarmClassID.eSM_StationAlarm; break;
                case "CIP": ClassID = EAlarmClassID.EIP_CIP; break;
                case "ENIP": ClassID = EAlarmClassID.EIP_ENIP; break;
                case "RBT": ClassID = EAlarmClassID.eSM_Robot; break;
                case "RBTWRN": ClassID = EAlarmClassID.ROBOT_WARNING; break;
                case "RBTCRI": ClassID = EAlarmClassID.ROBOT_CRITICAL; break;
                default:
                    ClassID = EAlarmClassID.eMC_Unknown;
                    break;
            }
            return ClassID;
        }
        /// <summary>
        /// Returns null rather than throwing when the ID has no entry, and both callers in this
        /// class check for null.
        /// </summary>
        internal static IDInfo GetIDInfo(ushort nEventID)
        {
            IDInfo Info;
            if (logtablerdr.LogTable.TryGetValue(nEventID, out Info))
                return Info;
            return null;
        }
        
        /// <summary>
        /// Classes named here have their alarm index shown in hexadecimal with an h suffix instead
        /// of decimal.
        /// </summary>
        private static bool isServoAlarm(string szClassID)
        {
            switch (szClassID)
            {
                case "M2Yas":
                case "M2Syn":
                case "M3Yas":
                case "M3Syn":
                case "SERVO":
                    return true;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Reads the layout PostDateTimeLog writes: the two-digit year is in the ID's low byte, the
        /// month in Data's high byte and the day in its low byte. Each is printed with two digits
        /// and slashes.
        /// </summary>
        private static string GetDateDisplay(Cnc.TOPLog LogDataBuffer)
        {
            string szDate = "";
            int nYear = LogDataBuffer.ID & 0xFF;
            int nMonth = ((int)LogDataBuffer.Data & 0xFF00) >> 8;
            int nDay = LogDataBuffer.Data & 0x00FF;
            szDate = nYear.ToString("00") + "/" + nMonth.ToString("00") + "/" + nDay.ToString("00");

            return szDate;
        }

        /// <summary>
        /// Same layout for time: seconds sit in the ID's low byte, while the hour and minute sit in
        /// Data's high and low bytes.
        /// </summary>
        private static string GetTimeDisplay(Cnc.TOPLog LogDataBuffer)
        {
            string szTime = "";
            int nSec = LogDataBuffer.ID & 0xFF;
            int nHour = (LogDataBuffer.Data & 0xFF00) >> 8;
            int nMin = LogDataBuffer.Data & 0x00FF;
            szTime = nHour.ToString("00") + ":" + nMin.ToString("00") + ":" + nSec.ToString("00");
            return szTime;
        }

        private static string GetAlarmDisplay(Cnc.TOPLog LogDataBuffer)
        {
            string szDisplay = "";
            string szClassID = GetAlarmClassIDName((EAlarmClassID)(LogDataBuffer.ID & 0xFF));
            string szIndexDisplay = "";
            // The index joins Data's low 10 bits with the ID's top four bits moved down to bits
            // 8–11. For example, ID top nibble 1 and Data 0x0005 give 0x105, shown as 261, or as
            // 105h for a class that isServoAlarm accepts.
            int nIndex = (LogDataBuffer.Data & 0x3FF) | ((LogDataBuffer.ID & 0xF000) >> 4);
            if (isServoAlarm(szClassID))
                szIndexDisplay = nIndex.ToString("X")+"h";
            else
                szIndexDisplay = nIndex.ToString();
            // Data's top six bits become the number after the space; Data 0x0805 gives index part
            // 5 and a trailing 2.
            string szSvoID = (LogDataBuffer.Data >> 10).ToString();

            szDisplay = szClassID + szIndexDisplay + " " + szSvoID;
            return szDisplay;
        }

        /// <summary>
        /// Data carries the tool number in its high byte and the direction in its low four bits;
        /// only X_1 and Z_1 add a group number taken from bits 4–7.
        /// </summary>
        private static string GetToolCompeOnChangeDisplay(Cnc.TOPLog LogDataBuffer)
        {
            string szDisplay = "";
            // For example, Data 0x0531 gives tool 5, direction code 1 and group 3.
            string szToolNo = (LogDataBuffer.Data >> 8).ToString();
            Cnc.ToolCompenstation Direction = (Cnc.ToolCompenstation)(LogDataBuffer.Data & 0x0F);
            if (Direction == Cnc.ToolCompenstation.X_1 || Direction == Cnc.ToolCompenstation.Z_1)
            {
                string szGroup = ((LogDataBuffer.Data & 0xF0) >> 4).ToString();
                szDisplay = szToolNo + "." + Direction.ToString() + szGroup + "Modified";
            }
            else
            {
                szDisplay = szToolNo + "." + Direction.ToString() + "Modified";
            }
            return szDisplay;
        }

        /// <summary>
        /// Tries in order: no table entry gives the raw hex form, and an exact match in the entry's
        /// data table gives its text. Otherwise the entry's Default format string receives Data as
        /// argument {0}, or the raw hex form is used when Default is null.
        /// </summary>
        private static string GetEventDisplay(Cnc.TOPLog LogDataBuffer)
        {
            string szDisplay = "";

            IDInfo Info;
            ushort ID = LogDataBuffer.ID;
            ushort Data = LogDataBuffer.Data;
            Info = GetIDInfo(ID);
            if (Info == null)
            {
                // Both values print as four hex digits, so ID 0x0123 with Data 0x0045 gives
                // "0x01230045".
                szDisplay = String.Format("0x{0:X4}{1:X4}", ID, Data);
                return szDisplay;
            }
            if (Info.DataTable.TryGetValue(Data, out szDisplay))
            {
                return szDisplay;
            }
            if (Info.Default != null)
            {
                szDisplay = String.Format(Info.Default, Data);
            }
            else
            {
                szDisplay = String.Format("0x{0:X4}{1:X4}", ID, Data);
            }

            return (szDisplay);
        }

        /// <summary>
        /// Posts the date record, then the time record. The year and the seconds are added into the
        /// low byte of each event ID, where the display side reads them back with &amp; 0xFF.
        /// </summary>
        static void PostDateTimeLog(DateTime dateTime)
        {
            // date
            ushort eventID = (ushort)EOPLog.eTOP_LOG_DATE; 
            // Only the last two digits of the year are stored, so the value always fits in one
            // byte.
            eventID += System.Convert.ToUInt16((dateTime.Year % 100).ToString(), 10);
            ushort data = System.Convert.ToUInt16(dateTime.Day.ToString(), 10);
            // Shifting the month left by eight fills Data's high byte. Converting through a
            // decimal string only turns the int into a ushort.
            data += System.Convert.ToUInt16((dateTime.Month << 8).ToString(), 10);
            Calleno.OpenCNC.Cnc.OPLogPost(eventID, data);

            // time
            eventID = (ushort)EOPLog.eTOP_LOG_TIME; 
            eventID += System.Convert.ToUInt16((dateTime.Second).ToString(), 10);
            data = System.Convert.ToUInt16(dateTime.Minute.ToString(), 10);
            // For 14:05:09 the ID gets 9 added and Data becomes 0x0E05; the largest hour, 23,
            // still fits well within 16 bits.
            data += System.Convert.ToUInt16((dateTime.Hour << 8).ToString(), 10);
            Calleno.OpenCNC.Cnc.OPLogPost(eventID, data);
        }

        /// <summary>
        /// Contains methods to compute CRC-16 checksums of byte array.
        /// </summary>
        internal static class Crc16Utility
        {
            /// <summary>
            /// Reflected form of the 0x8005 polynomial. With a zero start value and no final XOR,
            /// it gives the CRC-16 variant that processes bits least significant first.
            /// </summary>
            const ushort POLYNOMIAL = 0xA001;
            static ushort[] ntable;

            /// <summary>
            /// Computes the hash value of a byte array using CRC-16 algorithm.
            /// </summary>
            /// <param name="bytes">Input byte array used for computing the hash value.</param>
            public static ushort ComputeChecksum(byte[] bytes)
            {
                // Empty input returns 0. Each byte XORed with the low byte of the running value
                // picks a table entry that stands for the eight bits shifted out.
                ushort crc = 0;
                for (int i = 0; i < bytes.Length; ++i)
                {
                    byte index = (byte)(crc ^ bytes[i]);
                    crc = (ushort)((crc >> 8) ^ ntable[index]);
                }
                return crc;
            }

            /// <summary>
            /// Computes the hash value of a byte array using CRC-16 algorithm.
            /// The hash value is returned in byte array format.
            /// </summary>
            /// <param name="bytes">Input byte array used for computing the hash value.</param>
            public static byte[] ComputeChecksumBytes(byte[] bytes)
            {
                ushort crc = ComputeChecksum(bytes);
                // BitConverter orders the two bytes by the platform's byte order.
                return BitConverter.GetBytes(crc);
            }

            /// <summary>
            /// Runs once before first use and fills each of the 256 entries with the CRC of that
            /// single byte, computed one bit at a time; entry 1, for example, becomes 0xC0C1.
            /// </summary>
            static Crc16Utility()
            {
                ntable = new ushort[256];

                ushort crc, data;
                for (ushort i = 0; i < ntable.Length; ++i)
                {
                    crc = 0;
                    data = i;
                    for (byte j = 0; j < 8; ++j)
                    {
                        if (((crc ^ data) & 1) != 0)
                        {
                            crc = (ushort)((crc >> 1) ^ POLYNOMIAL);
                        }
                        else
                        {
                            crc >>= 1;
                        }
                        data >>= 1;
                    }
                    ntable[i] = crc;
                }
            }
        }
    }
}
