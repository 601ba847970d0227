/*
 * Registers a serial state-variable monitoring service for one servo axis and exposes what that
 * service reports. The constructor registers the service right away, keeps the returned handle,
 * and reads the variable capacity, the variable specs and the number format. Each read of
 * nDataList asks the service for the current values using that handle and capacity. Dispose or the
 * finalizer unregisters the handle, at most once per instance.
 */
using System;
using System.Collections.Generic;
using Calleno.KrnlAPI.SerialServo;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    internal class DriverDataInfo : IDisposable
    {
        /// <summary>
        /// The dump call reports this value as an int and it is cast without a range check, so a
        /// value other than 0 or 1 passes through with no named member.
        /// </summary>
        internal enum DataNoFormat
        {
            Decimal = 0,
            Hexadecimal = 1,
        }
        SerialServoEnum.AxisType m_Axistype;
        DataNoFormat m_DataFormat;
        int m_nAxisID;
        int m_nHandle;
        int m_nCapacity;
        List<SerialServoStruct.TSerialStateVarSpec> m_DataSpecList = new List<SerialServoStruct.TSerialStateVarSpec>();
        private bool m_isDisposed;

        #region Interface
        public DriverDataInfo(SerialServoEnum.AxisType ASType, int nAxisID)
        {
            m_Axistype = ASType;
            m_nAxisID = nAxisID;
            GetDriverMonitorSpec();
        }
        ~DriverDataInfo()
        {
            Dispose(false);
        }
        internal int nCapacity { get { return m_nCapacity; } }
        internal List<SerialServoStruct.TSerialStateVarSpec> dataSpecList { get { return m_DataSpecList; } }
        /// <summary>
        /// Makes a fresh service query on every access, so two reads can return different lists.
        /// </summary>
        internal List<int> nDataList { get { return GetDriverMonitorData(); } }
        internal DataNoFormat dataFormat {get{ return m_DataFormat;} }
        #endregion Interface

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(Boolean isDisposing)
        {
            // A second Dispose call returns here without unregistering the handle again.
            if (m_isDisposed)
            {
                return;
            }
            API.SerialStateVarServiceUnReg(m_nHandle);
            m_isDisposed = true;
        }

        private void GetDriverMonitorSpec()
        {
            // Registration must come first: the capacity and dump calls below both need the handle
            // it fills in.
            API.SerialStateVarServiceReg(m_Axistype, m_nAxisID, out m_nHandle);
            m_nCapacity = API.SerialStateVarGetCapacity(m_nHandle);           
            int nDataFormat = 0;
            API.SerialStateVarDump(m_nHandle, m_nCapacity, out  m_DataSpecList, out nDataFormat);
            m_DataFormat = (DataNoFormat)nDataFormat;
        }

        private List<int> GetDriverMonitorData()
        {
            List<int> nDataList = new List<int>();
            API.SerialStateVarGetValue(m_nHandle, m_nCapacity, out nDataList);           
            return nDataList;
        }
    }
}
