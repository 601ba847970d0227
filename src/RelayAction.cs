/*
 * Builds a lookup from action names to handlers that forward each action to one of two custom XML
 * screens. Most handlers check whether the popup custom XML screen is the active screen and call
 * the same-named method on it, otherwise on the main custom XML screen. CUSTOMXML and CUSTOMTABLE
 * always go to the main screen, and POPUPXML always goes to the popup. The table is filled once in
 * the constructor and exposed through ActionsDictionary.
 */
using System.Collections.Generic;
using Calleno.MMICommon;

namespace Calleno.MMICommon
{
    #region 一般註解
    /// <summary>
    /// 繼電器動作
    /// </summary>
    #endregion
    sealed internal class RelayAction
    {
        /// <summary>
        /// Keys are the action names exactly as registered below, and lookups use the default
        /// case-sensitive string comparer.
        /// </summary>
        Dictionary<string, ScreenBase.DoActionHandler> m_RelayDoAction = new Dictionary<string, ScreenBase.DoActionHandler>();
        public RelayAction()
        {
            InitFenuActionDic();
        }

        /// <summary>
        /// Returns the same dictionary instance, so changes made by a caller affect later lookups
        /// through this object.
        /// </summary>
        internal Dictionary<string, ScreenBase.DoActionHandler> ActionsDictionary
        {
            get { return m_RelayDoAction; }
        }

        #region 一般註解
        /// <summary>
        /// 初始化功能選單指向動作的函式陣列
        /// </summary>
        #endregion
        private void InitFenuActionDic()
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so each name can be
            // registered only once here.
            m_RelayDoAction.Add("CUSTOMFILE", CUSTOMFILE);
            m_RelayDoAction.Add("LOADCYCFILE", LOADCYCFILE);
            m_RelayDoAction.Add("SAVECYCFILE", SAVECYCFILE);
            m_RelayDoAction.Add("CUSTOMXML", CUSTOMXML);
            m_RelayDoAction.Add("CUSTOMTABLE", CUSTOMTABLE);
            m_RelayDoAction.Add("CUSTOMATTR", CUSTOMATTR);
            m_RelayDoAction.Add("CUSTOMDEFAULT", CUSTOMDEFAULT);

            m_RelayDoAction.Add("POPUPXML", POPUPXML);
            m_RelayDoAction.Add("POPUPPAN", POPUPPAN);
            m_RelayDoAction.Add("DOCLOSEPOPUP", DOCLOSEPOPUP);

        }
        /// <summary>
        /// 執行繼電器功能或切換檔案
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CUSTOMFILE(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            // The active screen is checked when the action runs, so the same key reaches whichever
            // screen is active at that moment.
            if (Sys.ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
                ScreenManager.Screen_PopupCustomXML.CUSTOMFILE(sender, e);
            else
                ScreenManager.Screen_CustomXML.CUSTOMFILE(sender, e);
        }

        /// <summary>
        /// 切換檔案
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LOADCYCFILE(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            if (Sys.ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
                ScreenManager.Screen_PopupCustomXML.LOADCYCFILE(sender, e);
            else
                ScreenManager.Screen_CustomXML.LOADCYCFILE(sender, e);
        }

        private void SAVECYCFILE(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            if (Sys.ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
                ScreenManager.Screen_PopupCustomXML.SAVECYCFILE(sender, e);
            else
                ScreenManager.Screen_CustomXML.SAVECYCFILE(sender, e);
        }

        private void CUSTOMXML(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            // Always routed to the main screen, even while the popup is active.
            ScreenManager.Screen_CustomXML.CUSTOMXML(sender, e);
        }
        private void CUSTOMTABLE(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            // Also always routed to the main screen.
            ScreenManager.Screen_CustomXML.CUSTOMTABLE(sender, e);
        }
        private void CUSTOMATTR(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            if (Sys.ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
                ScreenManager.Screen_PopupCustomXML.CUSTOMATTR(sender, e);
            else
                ScreenManager.Screen_CustomXML.CUSTOMATTR(sender, e);
        }

        private void CUSTOMDEFAULT(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            if (Sys.ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
                ScreenManager.Screen_PopupCustomXML.CUSTOMDEFAULT(sender, e);
            else
                ScreenManager.Screen_CustomXML.CUSTOMDEFAULT(sender, e);
        }

        private void POPUPXML(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            // Always routed to the popup screen, whichever screen is active.
            ScreenManager.Screen_PopupCustomXML.POPUPXML(sender, e);
        }
        private void POPUPPAN(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            if (Sys.ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
                ScreenManager.Screen_PopupCustomXML.POPUPPAN(sender, e);
            else
                ScreenManager.Screen_CustomXML.POPUPPAN(sender, e);
        }
        private void DOCLOSEPOPUP(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            if (Sys.ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
                ScreenManager.Screen_PopupCustomXML.DOCLOSEPOPUP(sender, e);
            else
                ScreenManager.Screen_CustomXML.DOCLOSEPOPUP(sender, e);
        }
    }
}
