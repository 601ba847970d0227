/*
 * Shows a bilingual error report box built from a status, a code and an optional debug string.
 * Show looks up a title for the status, a description for the code and a fixed suggestion, then
 * formats them into four lines. A status or code that has no case in the lookups gives empty text.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Calleno.OpenCNC.BridgeAPI;


namespace Calleno.MMICommon
{
    class Err
    {
        #region ================= Public =============================
        /// <summary>
        /// Status only selects the report title. Code selects the description and, except for
        /// RDUse, is also printed as a number.
        /// </summary>
        public enum Status
        {
            UnKnown = 0,
            InitializingCNC = 1
        }

        public enum Code
        {
            RDUse = 0,
            UnKnown = 9990
        }

        public static void Show(Status ErrStatus, Code ErrCode, string DebugCode)
        {
            // For RDUse the caller's DebugCode is shown as the code. Any other code prints as its
            // four-digit number, so UnKnown prints 9990 and a value of 7 would print 0007.
            string szMessage = string.Format(
                 "錯誤(Error) : {0}\r\n錯誤碼(ErrorCode) : {1}\r\n" +
                 "錯誤碼說明(Description) : {2}\r\n錯誤建議(Suggestion) : {3}",
                 GetTitleFromErrorStatus(ErrStatus),
                 ErrCode == Code.RDUse ? DebugCode : ((int)ErrCode).ToString("D4"),
                 GetErrorSummaryFromErrorCode(ErrCode),
                 GetSuggestion()
                 );

            ShowMessageBox.Show(szMessage, "錯誤回報(ErrorReport)");
        }
        #endregion
		
		#region ================= Private ============================
        #region TranslateErrorCodeToString
        private static string GetTitleFromErrorStatus(Status status)
        {
            switch (status)
            {
                case Status.UnKnown:
                    return "未知的錯誤(Unknown error)";
                case Status.InitializingCNC:
                    return "CNC初始化錯誤(An error occurred while initializing CNC)";
            }

            return "";
        }
        private static string GetErrorSummaryFromErrorCode(Code code)
        {
            switch (code)
            {
                case Code.RDUse:
                    return "提供研發人員協助排除問題的錯誤碼(Error code for R&D engineer)";
                case Code.UnKnown:
                    return "未知的錯誤(Unknown error)";
            }
            return "";
        }
        private static string GetSuggestion()
        {
            return "請連絡供應商處理, 並提供錯誤碼(Please contact the vendor, and provide the error code)";
        }
        #endregion
        #endregion
    }
}
