/*
 * Static wrapper over the serial-servo API for normal axes. Initialize fills a shared list with
 * the axes whose serial parameters are supported; GetAxisInfo and GetNumOfSerialServo index that
 * list, and each call to Initialize appends to it. Parameter writes and restores go straight to
 * the API. For a few parameter numbers they are followed by a reload, sometimes after a 400 ms
 * wait. SaveSerialParam asks each listed axis to save its parameters to memory and polls until the
 * save finishes.
 */
using System.Collections.Generic;
using System.Linq;
using static Calleno.MMICommon.Machine.SerialServo;
using Calleno.KrnlAPI.SerialServo;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon
{
    internal sealed class NormalAxisServoAPI
    {
        static List<AxisInfo> m_AxisServoList = new List<AxisInfo>();

        public static void Initialize()
        {
            InitConnectSvoList();
        }

        public static bool ParamGetValue(int nID, int nParamNo, ref object value)
        {
            SerialServoEnum.EParamStatus epsStatus = API.AxisParamGetValue_NormalAxis(nID, nParamNo, ref value);
            // Only GET_SUCCESS counts as success; every other status gives false.
            if (epsStatus == SerialServoEnum.EParamStatus.GET_SUCCESS)
                return true;

            return false;
        }

        public static void ParamPutValue(int nID, int nParamNo, object value)
        {
            API.AxisParamPutValue_NormalAxis(nID, nParamNo, value);
            // isNeedReload runs after the write, so its 400 ms wait for 3904 and 2030 falls
            // between the write and the reload.
            if(isNeedReload(nParamNo)) ParamReloadValue(nID, nParamNo);
        }
        public static void ParamRestoreValue(int nID, int nParamNo, object value)
        {
            API.AxisParamRestoreValue_NormalAxis(nID, nParamNo, value);
            if (isNeedReload(nParamNo)) ParamReloadValue(nID, nParamNo);
        }

        public static AxisInfo GetAxisInfo(int nIndex)
        {
            // nIndex is a position in the list of supported axes, not an axis ID. Axes without
            // serial parameter support are skipped, so the two can differ.
            return m_AxisServoList[nIndex];
        }

        public static int GetNumOfSerialServo()
        {
            return m_AxisServoList.Count;
        }
        public static SerialServoEnum.EParamSaveResult SaveSerialParam(List<int> AxisIDList)
        {
            // Axes are saved one after another. The first unsupported or failed axis ends the loop
            // with a message, which leaves earlier axes saved and later ones untouched. An empty
            // list returns Success.
            for (int i = 0; i < AxisIDList.Count; i++)
            {
                int nAxisID = AxisIDList[i];

                bool bRet = API.AxisParamMemorySave(SerialServoEnum.AxisType.NORMAL_AXIS, nAxisID);
                if (!bRet)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::NotSupportMemorySave"));
                    return SerialServoEnum.EParamSaveResult.NotSupport;
                }

                // Start Save
                SerialServoEnum.EParamSaveStatus eStatus = API.AxisParamSaveResult(SerialServoEnum.AxisType.NORMAL_AXIS, nAxisID);
                // Polls every 500 ms with no time limit; any final status other than FAIL counts
                // as done.
                while (eStatus == SerialServoEnum.EParamSaveStatus.IN_PROGRESS)
                {
                    MMI_Thread.Sleep(500);
                    eStatus = API.AxisParamSaveResult(SerialServoEnum.AxisType.NORMAL_AXIS, nAxisID);
                }
                if (eStatus == SerialServoEnum.EParamSaveStatus.FAIL)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ParamSaveFailed"));
                    return SerialServoEnum.EParamSaveResult.Fail;
                }
            }

            return SerialServoEnum.EParamSaveResult.Success;
        }

        private static void ParamReloadValue(int nID, int nParamNo)
        {
            API.AxisParamReloadValue_NormalAxis(nID, nParamNo);
        }

        private static bool isNeedReload(int nParamNo)
        {
            switch (nParamNo)
            {
                case 3904:
                    MMI_Thread.Sleep(400);
                    return true;
                case 2031:
                case 2033:
                    return true;
                case 2030:
                    MMI_Thread.Sleep(400); 
                    return true;
                default:
                    return false;
            }
        }

        private static void InitConnectSvoList()
        {
            int AxisNum = Cnc.GetSvoDevNum(SerialServoEnum.AxisType.NORMAL_AXIS);
            int[] AxisIDList = Cnc.GetSvoDevIDArray(SerialServoEnum.AxisType.NORMAL_AXIS, AxisNum);

            for (int i = 0; i < AxisNum; i++)
            {
                int nAxisID = AxisIDList[i];
                if (API.SerialParamIsSupport_NormalAxis(nAxisID))
                {
                    AxisInfo node = new AxisInfo();
                    node.nAxisID = nAxisID;
                    node.nAxisType = SerialServoEnum.AxisType.NORMAL_AXIS;

                    int nNameID = (int)Cnc.AxisVar[SerialServoEnum.AxisType.NORMAL_AXIS, nAxisID, (int)AxisVar.NAME];
                    // The displayed name comes from the resource table under a key built from the
                    // axis's name ID; for example, name ID 5 gives AxisName::ID=5.
                    node.szName = ResMap.Lookup("AxisName::ID=" + nNameID);
                    node.VendorID = (SerialServoEnum.EVendorID)Cnc.AxisVar[SerialServoEnum.AxisType.NORMAL_AXIS, nAxisID, (int)AxisVar.AXISCONFIG_VENDORID];
                    m_AxisServoList.Add(node);
                }
            }
        }
    }
}
