namespace Calleno.MMICommon
{
    using Calleno.KrnlAPI;
    using Calleno.OpenCNC;
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    internal class NotchFilterDisplay
    {
        private const int MAX_SETCOUNT = 3;
        private SerialServoEnum.AxisType m_axisType;
        private NotchFilterDisplayUnits m_Display;
        private Calleno.KrnlAPI.NotchFilter m_Filter;

        public NotchFilterDisplay(SerialServoEnum.AxisType axisType, NotchFilterDisplayUnits DisplayUnits, Calleno.KrnlAPI.NotchFilter Filter)
        {
            m_axisType = axisType;
            m_Display = DisplayUnits;
            m_Filter = Filter;
        }

        public int SelectedAxisID
        {
            get
            {
                return GetComponentValue("ListInp_Axis");
            }
        }

        public void UpdateFilter(int nAxisID)
        {
            LoadSettingToInput(nAxisID);
        }

        public void SaveNotchFilterData(int nAxisID)
        {
            for (int i = 1; i <= 3; i++)
            {
                bool enabled = GetEnabledSetting(i);
                int freq = GetFrequencySetting(i);
                int Q = GetQValSetting(i);
                int depth = GetDepthSetting(i);
                m_Filter.SaveData(nAxisID, i, enabled, freq, Q, depth);
            }
        }

        public void FillAxisListInput()
        {
            List<int> axisIdList = new List<int>();
            axisIdList = m_Filter.SupportAxisIdList;
            if (axisIdList.Count == 0)
            {
                return;
            }
            List<string> axisNameList = new List<string>();
            List<string> axisValueList = new List<string>();
            for (int i = 0; i < axisIdList.Count; i++)
            {
                string strAxisName = Machine.Axis.GetName(axisIdList[i] - 1);
                if (m_axisType == SerialServoEnum.AxisType.SPD)
                {
                    strAxisName = "S" + axisIdList[i].ToString();
                }
                axisNameList.Add(strAxisName);
                axisValueList.Add(axisIdList[i].ToString());
            }
            SetComponentProperty("ListInp_Axis", "ListItems", ConstructListItemString(axisNameList, axisValueList));
            SetComponentProperty("ListInp_Axis", "Value", axisIdList[0].ToString());
        }

        public int GetComponentValue(string szComponentName)
        {
            string strValue = m_Display.OCB.ComponentProperty[szComponentName + ".Value"];
            return Num.FastIntParse(strValue);
        }

        public double GetComponentDoubleValue(string szComponentName)
        {
            string strValue = m_Display.OCB.ComponentProperty[szComponentName + ".Value"];
            return double.Parse(strValue);
        }

        public void SetComponentProperty(string szComponentName, string szProperty, string szValue)
        {
            m_Display.OCB.ComponentProperty[szComponentName + "." + szProperty] = szValue;
        }

        public string ConstructListItemString(List<string> szCaptionList, List<string> szValueList)
        {
            if ((null == szCaptionList) || (null == szValueList))
            {
                return null;
            }
            if (szCaptionList.Count != szValueList.Count)
            {
                return null;
            }
            string xml = "<ListItems>";
            for (int i = 0; i < szCaptionList.Count; i++)
            {
                xml = xml + "<Item>";
                xml = xml + string.Format("<ItemCaption>{0}</ItemCaption>", szCaptionList[i]);
                xml = xml + string.Format("<ItemValue>{0}</ItemValue>", szValueList[i]);
                xml = xml + "</Item>";
            }
            xml = xml + "</ListItems>";
            return xml;
        }

        public bool isValidBoundary(TDisplayBoundary boundary)
        {
            if (boundary.nLowerFreq != 0)
            {
                return true;
            }
            if (boundary.nMidFreq != 0)
            {
                return true;
            }
            if (boundary.nUpperFreq != 0)
            {
                return true;
            }
            if (boundary.nMagnitude != 0)
            {
                return true;
            }
            return false;
        }

        public void DrawResultDataDisplay(int nAxisID)
        {
            int fftDataLength = m_Filter.GetFftDataLength(nAxisID);
            List<int> frequencyData = new List<int>();
            List<int> gainData = new List<int>();
            List<int> phaseData = new List<int>();
            int count = fftDataLength / 0x100000;
            for (int i = 0; i < count; i++)
            {
                frequencyData.AddRange(m_Filter.GetFrequencyData(nAxisID, 0x100000 * i, 0x100000));
                gainData.AddRange(m_Filter.GetGainData(nAxisID, 0x100000 * i, 0x100000));
                phaseData.AddRange(m_Filter.GetPhaseData(nAxisID, 0x100000 * i, 0x100000));
            }
            frequencyData.AddRange(m_Filter.GetFrequencyData(nAxisID, 0x100000 * count, fftDataLength % 0x100000));
            gainData.AddRange(m_Filter.GetGainData(nAxisID, 0x100000 * count, fftDataLength % 0x100000));
            phaseData.AddRange(m_Filter.GetPhaseData(nAxisID, 0x100000 * count, fftDataLength % 0x100000));
            OCCurve gainDateCurve = new OCCurve(Color.Red, "Identify", 1f);
            OCCurve phaseDateCurve = new OCCurve(Color.Red, "Identify", 1f);
            List<Point> gainPoints = new List<Point>();
            List<Point> phasePoints = new List<Point>();
            for (int j = 0; j < fftDataLength; j++)
            {
                if (frequencyData[j] >= 1)
                {
                    gainPoints.Add(new Point(frequencyData[j], gainData[j]));
                    phasePoints.Add(new Point(frequencyData[j], phaseData[j]));
                }
            }
            gainDateCurve.DataPoints = gainPoints;
            phaseDateCurve.DataPoints = phasePoints;
            m_Display.GainGraph.AddCurve(gainDateCurve);
            m_Display.PhaseGraph.AddCurve(phaseDateCurve);
        }

        public void DrawNotchFilterDisplay(int nAxisID)
        {
            Color[] filterColor = new Color[] { Color.Green, Color.SkyBlue, Color.Yellow };
            OCCurve[] curveArray = new OCCurve[4];
            for (int i = 1; i <= 3; i++)
            {
                TDisplayBoundary boundary = m_Filter.GetBoundary(nAxisID, i);
                if (isValidBoundary(boundary))
                {
                    List<Point> boundaryPoint = new List<Point>();
                    boundaryPoint.Add(new Point(boundary.nLowerFreq, 0));
                    boundaryPoint.Add(new Point(boundary.nMidFreq, boundary.nMagnitude));
                    boundaryPoint.Add(new Point(boundary.nUpperFreq, 0));
                    string filterName = "Filter" + i.ToString();
                    curveArray[i] = new OCCurve(filterColor[i - 1], filterName, 1f);
                    curveArray[i].DataPoints = boundaryPoint;
                    m_Display.GainGraph.AddCurve(curveArray[i]);
                }
            }
            m_Display.GainGraph.Draw();
            m_Display.PhaseGraph.Draw();
            for (int j = 1; j <= 3; j++)
            {
                m_Display.GainGraph.RemoveCurve(curveArray[j]);
                m_Display.PhaseGraph.RemoveCurve(curveArray[j]);
            }
        }

        public void ShowMaxResonanceData(int nAxisID)
        {
            int freq = m_Filter.GetResonanceFrequency(nAxisID);
            int peak = m_Filter.GetResonancePeak(nAxisID);
            if (m_axisType == SerialServoEnum.AxisType.SPD)
            {
                SetComponentProperty("lbl_frequency", "Caption", ResMap.Lookup("MMI::Resonance::MaxFreq") + freq.ToString() + " (Hz)");
                SetComponentProperty("lbl_peak", "Caption", ResMap.Lookup("MMI::Resonance::MaxGain") + peak.ToString() + " (dB)");
            }
            m_Display.GainGraph.DrawGridLine(freq);
            m_Display.PhaseGraph.DrawGridLine(freq);
        }

        private void LoadSettingToInput(int nAxisID)
        {
            for (int i = 1; i <= 3; i++)
            {
                TNotchFilterData notchFilterData = m_Filter.GetData(nAxisID, i);
                if (notchFilterData.bEnable)
                {
                    SetComponentProperty("ListInp_Enable" + i.ToString(), "Value", "1");
                }
                else
                {
                    SetComponentProperty("ListInp_Enable" + i.ToString(), "Value", "0");
                }
                SetComponentProperty("Inp_Frequency" + i.ToString(), "Value", notchFilterData.nFrequency.ToString());
                SetComponentProperty("Inp_Q" + i.ToString(), "Value", notchFilterData.nQValue.ToString());
                SetComponentProperty("Inp_Depth" + i.ToString(), "Value", notchFilterData.nDepth.ToString());
            }
        }

        private bool GetEnabledSetting(int nFilterID)
        {
            int nValue = GetComponentValue("ListInp_Enable" + nFilterID.ToString());
            if (nValue == 1)
            {
                return true;
            }
            return false;
        }

        private int GetFrequencySetting(int nFilterID)
        {
            return GetComponentValue("Inp_Frequency" + nFilterID.ToString());
        }

        private int GetQValSetting(int nFilterID)
        {
            return GetComponentValue("Inp_Q" + nFilterID.ToString());
        }

        private int GetDepthSetting(int nFilterID)
        {
            return GetComponentValue("Inp_Depth" + nFilterID.ToString());
        }
    }
}
