/*
 * Routes a servo tuning session to one flow object. StartStep creates the flow that matches the
 * axis vendor and its limit support, and every other method forwards to that flow. StartStep must
 * therefore be called first, and each call replaces the previous flow along with its state. Until
 * a flow exists, any forwarding method fails on the null m_CurFlow.
 */
using System;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    class TuneFlowManager
    {
        /// <summary>
        /// Flow created by the last StartStep; null before the first call and after a StartStep
        /// with an unlisted vendor.
        /// </summary>
        FlowChart m_CurFlow = null;

        public TuneFlowManager()
        {

        }

        /// <summary>
        /// Vendor IDs fall into three groups. Within each group, an axis with isSupportLimit false
        /// gets the _SPD flow and any other axis gets the plain flow; for example, an axis in the
        /// third group that supports limits gets FlowChart_CallenoM3.
        /// </summary>
        public void StartStep(Machine.SerialServo.AxisInfo CurAxisInfo, FlowChart.HandleStateCallback callFunc)
        {
            // Cleared first so an unmatched vendor never reuses the flow of an earlier axis. With
            // no match, the StartStep call below throws NullReferenceException.
            m_CurFlow = null;

            switch (CurAxisInfo.VendorID)
            {
                case SerialServoEnum.EVendorID.Yaskawa:
                case SerialServoEnum.EVendorID.Yaskawa_SERVO_AXIS:
                case SerialServoEnum.EVendorID.Yaskawa_SERVO_SPINDLE:
                case SerialServoEnum.EVendorID.YaskawaEtherCAT:
                case SerialServoEnum.EVendorID.YaskawaEtherCAT_Spindle:
                    if (CurAxisInfo.isSupportLimit == false)
                    {
                        m_CurFlow = new FlowChart_Yaskawa_SPD();
                    }
                    else
                    {
                        m_CurFlow = new FlowChart_Yaskawa();
                    }
                    break;

                case SerialServoEnum.EVendorID.Calleno_M2:
                    if (CurAxisInfo.isSupportLimit == false)
                    {
                        m_CurFlow = new FlowChart_CallenoM2_SPD();
                    }
                    else
                    {
                        m_CurFlow = new FlowChart_CallenoM2();
                    }
                    break;

                case SerialServoEnum.EVendorID.Calleno_M3:
                case SerialServoEnum.EVendorID.Calleno_M3_EtherCAT:
                    if (CurAxisInfo.isSupportLimit == false)
                    {
                        m_CurFlow = new FlowChart_CallenoM3_SPD();
                    }
                    else
                    {
                        m_CurFlow = new FlowChart_CallenoM3();
                    }
                    break;
            }

            // The new flow receives the axis type and the state callback passed in.
            m_CurFlow.StartStep(CurAxisInfo.nAxisType, callFunc);
        }

        /// <summary>
        /// This and the step and tuning calls below return the flow's ErrCode unchanged; the
        /// wrapper adds no checks of its own.
        /// </summary>
        public FlowChart.ErrCode PrevStep()
        {
            return m_CurFlow.PrevStep();
        }

        /// <summary>
        /// ret is passed by reference, so the flow can fill or replace the result array the caller
        /// sees.
        /// </summary>
        public FlowChart.ErrCode NextStep(Object[] param, ref FlowChart.AT_ResultInfo[] ret)
        {
            return m_CurFlow.NextStep(param, ref ret);
        }

        /// <summary>
        /// Maps to the flow's StartTun; EnterAutoTuning and StartAutoTuning are separate calls on
        /// the flow.
        /// </summary>
        public FlowChart.ErrCode StartAutoTuning()
        {
            return m_CurFlow.StartTun();
        }

        public FlowChart.ErrCode EnterAutoTuning()
        {
            return m_CurFlow.EnterAutoTuning();
        }

        public void HoldAutoTuning()
        {
            m_CurFlow.HoldAutoTuning();
        }
        
        public void AutoTuningDone()
        {
            m_CurFlow.AutoTuningDone();
        }

        public void SetParameter(Object[] param)
        {
            m_CurFlow.SetParameter(param);
        }

        public FlowChart.ErrCode EnableAuxFunction(Object[] param)
        {
            return m_CurFlow.EnableAuxFunction(param);
        }

        /// <summary>
        /// Jog and stop map to the flow's Execute-prefixed methods.
        /// </summary>
        public FlowChart.ErrCode JogMotor()
        {
            return m_CurFlow.ExecuteJogMotor();
        }

        public FlowChart.ErrCode StopMotor()
        {
            return m_CurFlow.ExecuteStopMotor();
        }
        public string[] GetScrUsedParamName()
        {
            return m_CurFlow.GetScrUsedParamName();
        }

        public void ChooseCase(FlowChart.Branch Tune_Case)
        {
            m_CurFlow.ChooseCase(Tune_Case);
        }

        /// <summary>
        /// The chosen flow computes the gains for the given bandwidth, so the array's length and
        /// order depend on the class StartStep picked.
        /// </summary>
        public int[] CalculateGain(int nBandwidth)
        {
            return m_CurFlow.CalculateGain(nBandwidth);
        }
        public string[] QueryActionParamList(string szAction)
        {
            return m_CurFlow.QueryActionParamList(szAction);
        }

        public void AbortAutoTuning()
        {
            m_CurFlow.AbortAutoTuning();
        }

        public bool ParamSave()
        {
            return m_CurFlow.ParamSave();
        }

        /// <summary>
        /// The answer comes from the flow class StartStep chose, so it can change after each
        /// StartStep.
        /// </summary>
        public bool isSupportAdvanceTunging()
        {
            return m_CurFlow.isSupportAdvanceTuning();
        }
    }
}
