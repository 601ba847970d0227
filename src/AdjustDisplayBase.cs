/*
 * Provides the shared machinery behind an adjustment page shown in an OCBrowser. Derived classes
 * supply the parameter list, generate the NC code and display results. The base reads a tagged
 * block from the adjust template, fills its placeholders from two input lists and mirrors the
 * lines into a ListBox. ExecuteAdjustment sends m_szNcCode to the CNC, while a 100 ms timer,
 * started once code is built and stopped by ExitAdjust, highlights the line now executing in the
 * current axis group. When axis groups are enabled the code is wrapped in per-channel sections,
 * and FinishAdjustment raises OnFinishAdjustment before showing any result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.IO;

namespace Calleno.MMICommon
{
    /// <summary>
    /// AdjustDisplayBase
    ///     1. 這是Adjust顯示的Base
    ///         Adjust Step1:
    ///             要有製作NC Code的List, 是將製作完的NC Code塞到List中
    ///         Adjust Step2:
    ///             當下NC Code內的可調整變數是以OC Browser的Component呈現
    ///         Adjust Step3:
    ///             當全部調整完後, 就Show此Adjust Page
    /// </summary>

    internal abstract class AdjustDisplayBase
    {
        /// <summary>
        /// Number of channel sections AddAxisGroupNcCode writes, so the generated program always
        /// has a "$1" and a "$2" section when axis groups are enabled.
        /// </summary>
        private const int MAX_AXIS_GROUP = 2;
        #region FinishAdjustHandler
        /// <summary>
        /// Subscribers receive only the finishing state; the ResultData passed to FinishAdjustment
        /// is used solely by ShowAdjustResult.
        /// </summary>
        public delegate void FinishAdjustEventHandler(AdjustEnum.EAdjustState AD_STATE);
        public event FinishAdjustEventHandler OnFinishAdjustment;
        #endregion

        #region Members
        protected OCBrowser m_ocbBrowser;
        protected string m_szPageName;
        protected AdjustEnum.EAdjustType m_CurAdjustType;
        protected int m_nParamInputNum;
        protected int m_nProgInputNum;
        protected string m_szNcCode;
        /// <summary>
        /// Starts null in Init, so a derived class must assign it before calling
        /// RetrieveCodeFromInputLists, which clears and fills it.
        /// </summary>
        protected ListBox m_ListBox;
        protected int m_nAdjustResultNum;
        /// <summary>
        /// One-based axis group; it selects the channel that receives the real code and the channel
        /// whose executing line number is polled.
        /// </summary>
        protected int m_nCurAxisGroup;
        /// <summary>
        /// Drives the line highlighting in the ListBox; enabled by RetrieveCodeFromInputLists and
        /// disabled by ExitAdjust.
        /// </summary>
        private Timer m_tmr_UpdateLineNo;
        #endregion

        #region Constructor
        public AdjustDisplayBase(OCBrowser OCB)
        {
            m_nCurAxisGroup = 1;
            this.m_ocbBrowser = OCB;
            // Init runs before any derived constructor body, so values a derived constructor
            // assigns are not overwritten by these defaults.
            this.Init();
        }
        #endregion

        #region public_properties
        public bool isNcCodeEmpty
        {
            get
            {
                // m_szNcCode is set to an empty string in Init, so this reports true until a
                // derived class stores generated code.
                if (this.m_szNcCode.Length > 0)
                    return false;
                return true;
            }
        }
        
        public bool isActiveAxisGroup
        {
            get
            {
                return Machine.Axis.isActiveAxisGroup(
                    this.m_nCurAxisGroup);
            }
        }

        public AdjustEnum.EAdjustType CurrentAdjustType
        {
            get
            {
                return this.m_CurAdjustType;
            }
        }

        #endregion

        #region Public_Method
        public abstract List<object> GetAdjustParamList();
        public abstract bool GenerateAdjustCode();
        
        public virtual void OCB_OnValueChanged(string szComponentName)
        {
        }

        public virtual string OCB_OnHintChanged()
        {
            return m_ocbBrowser.HintLine;
        }

        public virtual bool ExecuteAdjustment()
        {
            // The result is true whether or not the CNC accepts the blocks.
            Cnc.ExecuteBlocks(m_szNcCode);
            return true;
        }

        public virtual void FinishAdjustment(AdjustEnum.EAdjustState state, AdjustEnum.ResultData result)
        {
            // The event fires before the result page is built, and it still fires when the result
            // has no channels.
            if (this.OnFinishAdjustment != null)
                this.OnFinishAdjustment(state);
            // An empty channel list means there is nothing to display, so ShowAdjustResult is
            // skipped.
            if (result.tChannelList.Count == 0)
                return;
            this.ShowAdjustResult(result);
        }

        public virtual bool Show()
        {
            // m_szPageName is empty until a derived class sets it.
            this.m_ocbBrowser.LoadPage(this.m_szPageName, true);
            return true;
        }
    
        public virtual void ExitAdjust()
        {
            // Stops the highlighting only; the ListBox stays visible.
            this.m_tmr_UpdateLineNo.Enabled = false;
        }

        public virtual void ReloadDescription()
        {
        }

        /// <summary>
        /// 將Adjust結果存入Serail Param,有些Adjust不需存Param則不必實作此Function
        /// </summary>
        /// <returns> 回傳true代表Save成功 回傳false代表Save失敗 </returns>
        public virtual bool SaveSerialParam()
        {
            // Default for adjustments that store nothing, reported as a successful save.
            return true;
        }
        #endregion

        #region Protected_Method
        protected abstract void ShowAdjustResult(AdjustEnum.ResultData result);

        /// <summary>
        /// Scans the template line by line, skipping everything until a line starting with the
        /// opening tag, then stops at the first line starting with the closing tag. Each line in
        /// between has its [n] placeholders filled from szInputList1 and its {n} placeholders from
        /// szInputList2. Lines that end up empty are dropped, and the rest are joined with CRLF and
        /// copied into the ListBox.
        /// </summary>
        protected string RetrieveCodeFromInputLists(List<string> szInputList1, List<string> szInputList2, string szTagName)
        {
            string szTotalCode = "";
            string szStartToken = "<" + szTagName + ">";
            string szEndToken = "</" + szTagName + ">";
            m_ListBox.Items.Clear();
            using (StreamReader sr = CallenoDES.Reader(Paths.Res.RePath(@"\Common\Schema\AdjustTemplate.xml")))
            {
                // With no reader, the method returns an empty string without showing the list or
                // starting the timer, though the ListBox has already been cleared.
                if (sr == null)
                    return szTotalCode;
                string szLineCode = "";
                bool bNeedParseLine = false;
                while ((szLineCode = sr.ReadLine()) != null)
                {
                    // The closing tag is tested first, so a closing tag met before the opening tag
                    // ends the scan with nothing collected.
                    if (szLineCode.StartsWith(szEndToken))
                        break;
                    if (szLineCode.StartsWith(szStartToken))
                    {
                        bNeedParseLine = true;
                        continue;
                    }
                    if (bNeedParseLine)
                    {
                        szLineCode = ParseLineCode(szLineCode, szInputList1, "[", "]");
                        szLineCode = ParseLineCode(szLineCode, szInputList2, "{", "}");
                        if (szLineCode.Length > 0)
                        {
                            szTotalCode += szLineCode + "\r\n";
                            m_ListBox.Items.Add(szLineCode);
                        }
                    }
                }
            }
            // Showing the list and starting the timer here means highlighting only runs after a
            // successful template read.
            this.m_ListBox.Visible = true;
            this.m_ListBox.BringToFront();
            this.m_tmr_UpdateLineNo.Enabled = true;
            // Without axis groups the raw block list is returned; otherwise it is wrapped per
            // channel.
            if(!Machine.Param.isEnableAxesGroup())
                return szTotalCode;
            return this.AddAxisGroupNcCode(szTotalCode);
        }

        /// <summary>
        /// Builds the ListItems markup for a browser list component, pairing captions and values by
        /// position. For example, ["X"] and ["1"] give
        /// "&lt;ListItems&gt;&lt;Item&gt;&lt;ItemCaption&gt;X&lt;/ItemCaption&gt;&lt;ItemValue&gt;1&lt;/ItemValue&gt;&lt;/Item&gt;&lt;/ListItems&gt;",
        /// and two empty lists give "&lt;ListItems&gt;&lt;/ListItems&gt;". The text is inserted as
        /// is, and a null or length mismatch yields null.
        /// </summary>
        protected string ConstructListItemString(List<string> szCaptionList, List<string> szValueList)
        {
            if (szCaptionList == null || szValueList == null)
                return null;
            if (szCaptionList.Count != szValueList.Count)
                return null;
            string szListItems = "<ListItems>";
            for (int i = 0; i < szCaptionList.Count; i++)
            {
                szListItems += "<Item>";
                szListItems += string.Format("<ItemCaption>{0}</ItemCaption>",
                    szCaptionList[i]);
                szListItems += string.Format("<ItemValue>{0}</ItemValue>",
                    szValueList[i]);
                szListItems += "</Item>";
            }
            szListItems += "</ListItems>";
            return szListItems;
        }
        #endregion

        #region Private_Method
        /// <summary>
        /// 初始化這個Object的所有Object元件及成員變數
        /// </summary>
        private void Init()
        {
            this.m_tmr_UpdateLineNo = new Timer();
            this.m_tmr_UpdateLineNo.Interval = 100;
            this.m_tmr_UpdateLineNo.Enabled = false;
            this.m_tmr_UpdateLineNo.Tick += this.m_tmr_UPdateListBox_Tick;
            this.m_ListBox = null;
            // NotSupport remains the reported type until a derived class sets its own.
            this.m_CurAdjustType = AdjustEnum.EAdjustType.NotSupport;
            this.m_szPageName = "";
            this.m_nParamInputNum = 0;
            this.m_nProgInputNum = 0;
            this.m_nAdjustResultNum = 0;
            this.m_szNcCode = "";
        }

        /// <summary>
        /// 當正在做Adjustment時, Adjustment Page上的ListBox會自動更新當下這行的Code
        /// 所以此Method負責回讀NC State來更新當下的NC Code
        /// </summary>
        void m_tmr_UPdateListBox_Tick(object sender, EventArgs e)
        {
            if (m_ListBox == null)
                return;
            if (m_ListBox.Items.Count == 0)
                return;
            // Line numbers come from the CNC state for the current axis group, and the ListBox
            // index is zero-based.
            int nCurrentLine = Cnc.State.CurrentExecuteBlockLineno(m_nCurAxisGroup);
            if (Machine.Param.isEnableAxesGroup())
            {
                m_ListBox.SelectedIndex = Math.Max(nCurrentLine - 2, 0);
                return;
            }
            m_ListBox.SelectedIndex = Math.Max(nCurrentLine - 1, 0);
        }

        /// <summary>
        /// 增加Axis Group NC Code, 依照現在Axis Group是否為Active, 來決定產生何種NC Code
        /// </summary>
        /// <param name="szNcCode"></param>
        /// <returns></returns>
        private string AddAxisGroupNcCode(string szNcCode)
        {
            string szTotalCode = "";
            // Dwell block given to every channel other than the current one.
            string szUnactiveCode = "G04.1 P1\r\n";

            // For example, with m_nCurAxisGroup 2 and code "G01 X10\r\n" the result is
            // "$1\r\nG04.1 P1\r\n$2\r\nG01 X10\r\n". A group outside 1..2 would leave every
            // channel with only the dwell and drop the code.
            for (int i = 1; i <= MAX_AXIS_GROUP; i++)
            {
                string szCurrentChannel = string.Format("${0}\r\n", i);
                if (m_nCurAxisGroup == i)
                {
                    szTotalCode += szCurrentChannel + szNcCode;
                    continue;
                }
                szTotalCode += szCurrentChannel + szUnactiveCode;
            }
            return szTotalCode;
        }

        /// <summary>
        /// 傳入Strat Token與End Token來解析某一行Code, 
        /// 會將Token之間的數字轉換成Index, 如果List中此Index的字串有值則以其取代TOKEN,
        /// 否則將TOKEN連同前一個字元移除
        /// </summary>
        /// <param name="szLineCode">傳入的Code字串</param>
        /// <param name="szInputList">用來取代TOKEN的字串List</param>
        /// <param name="szStartToken">要取代的起始TOKEN</param>
        /// <param name="szEndToken">要取代的結束TOKEN</param>
        /// <returns></returns>
        private string ParseLineCode(string szLineCode,
            List<string> szInputList,
            string szStartToken, 
            string szEndToken)
        {
            // Works on the first start token and the first end token, and repeats until either is
            // missing; a token placed later in the line than another end token is not paired
            // correctly. Each parsed number must be a valid index into szInputList.
            string szTempLineCode = szLineCode;
            int nStartIndex = szTempLineCode.IndexOf(szStartToken);
            int nEndIndex = szTempLineCode.IndexOf(szEndToken);
            while (nStartIndex >= 0 && nEndIndex >= 0)
            {
                int nWhichIndex = Num.FastIntParse(
                    szTempLineCode.Substring(nStartIndex + 1, nEndIndex - (nStartIndex + 1))
                    );
                string szReplace = string.Format("{0}{1}{2}",
                    szStartToken, nWhichIndex, szEndToken);
                // Replace swaps every occurrence of the same token at once, so a repeated [0] is
                // filled in a single pass.
                if (szInputList[nWhichIndex].Length >0)
			    {
                    szTempLineCode = szTempLineCode.Replace(
                    szReplace, szInputList[nWhichIndex]
                    );
			    }
                else
			    {
                    // Removes the token together with the one character before it, normally the
                    // address letter. For example, "G01 X[0] F{1}" with list1[0] "10" and an empty
                    // list2[1] becomes "G01 X10 ", then "G01 X10" after Trim.
                    szTempLineCode = szTempLineCode.Remove(
                        nStartIndex - 1, 
                        (nEndIndex - (nStartIndex - 1) + 1));
			    }
                

                nStartIndex = szTempLineCode.IndexOf(szStartToken);
                nEndIndex = szTempLineCode.IndexOf(szEndToken);
            }
            // Trimming lets a line whose tokens were all removed become empty, so the caller drops
            // it.
            szTempLineCode = szTempLineCode.Trim();
            return szTempLineCode;
        }
        #endregion
    }
}
