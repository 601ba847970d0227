/*
 * Routes serial-parameter schema lookups to one of three static DriverInfo instances, chosen by
 * axis type: the axis instance, the spindle instance (EAT_Spindle) or the rotary instance
 * (EAT_Rot). GetDriverInfo and GetDriverInfoByVendorID map the same axis types to the same
 * instance and return null for any other type. SerialParamDump dumps all three instances and only
 * then marks the class ready, which isReady reports.
 */
using System.Collections.Generic;

using Calleno.OpenCNC;
using static Calleno.OpenCNC.SerialServoEnum;

namespace Calleno.MMICommon
{
    // Class for Serial Parameter Definition
    class DriverInfoAPI
    {
        static DriverInfo m_AxisDriverInfo = new DriverInfo(AxisType.EAT_Axis);
        static DriverInfo m_SPLCADriverInfo = new DriverInfo(AxisType.EAT_Spindle);
        static DriverInfo m_RotDriverInfo = new DriverInfo(AxisType.EAT_Rot);
        /// <summary>
        /// Starts false and is set only at the end of SerialParamDump; nothing in this class sets
        /// it back to false.
        /// </summary>
        static bool m_bReady = false;

        public static List<SerialParamSchemaList> GetDriverInfo(AxisType axisType)
        {
            switch (axisType)
            {
                // EAT_Axis, EAT_Axis_1 and EAT_Virtual_SV return the axis list,
                // as in GetDriverInfoByVendorID.
                case AxisType.EAT_Axis:
                case AxisType.EAT_Axis_1:
                case AxisType.EAT_Virtual_SV:
                    return m_AxisDriverInfo.GetDriverInfo();
                case AxisType.EAT_Spindle:
                    return m_SPLCADriverInfo.GetDriverInfo();
                case AxisType.EAT_Rot:
                    return m_RotDriverInfo.GetDriverInfo();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns one schema list for the vendor from the instance picked by axis type, rather
        /// than every list as GetDriverInfo does.
        /// </summary>
        public static SerialParamSchemaList GetDriverInfoByVendorID(AxisType axisType, EVendorID VendorID)
        {
            switch (axisType)
            {
                case AxisType.EAT_Axis:
                case AxisType.EAT_Axis_1:
                case AxisType.EAT_Virtual_SV:
                    return m_AxisDriverInfo.GetDriverInfoByVendorID(VendorID);
                case AxisType.EAT_Spindle:
                    return m_SPLCADriverInfo.GetDriverInfoByVendorID(VendorID);
                case AxisType.EAT_Rot:
                    return m_RotDriverInfo.GetDriverInfoByVendorID(VendorID);
                default:
                    return null;
            }
        }

        // Dump collection in memory
        public static void SerialParamDump()
        {
            m_AxisDriverInfo.SerialParamDump();
            m_SPLCADriverInfo.SerialParamDump();
            m_RotDriverInfo.SerialParamDump();

            // Set after all three dumps, so an exception in any of them leaves isReady false.
            m_bReady = true;
        }

        public static bool isReady
        {
            get
            {
                return (m_bReady);
            }
        }
    }
}
