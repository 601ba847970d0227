/*
 * Watches PLC R register 5998 on the 50 ms system tick, and when its value changes it runs, in
 * order, the actions of the first loaded ACTIONLIST whose VALUE matches the new value. The
 * constructor subscribes to the tick immediately. Init records the register's current value as the
 * baseline and loads the lists from the background browser file, so the value present at Init does
 * not trigger actions. Lists without a VALUE or without any ACTION are discarded while loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

using Calleno.MMICommon.ActionListClass;
using Calleno.MMICommon.Tools;
namespace Calleno.MMICommon
{
    ///<summary>
    ///Backgrounf browser action list.
    ///</summary>
    /////**************** [R5998] *******************************/
    // the actions of the list whose VALUE equals R5998 are run when R5998 changes
    /////// ***************** Example ***********************//////////
    //<ACTIONLIST>
    //  <VALUE>0</VALUE>
    //  <ACTIONS>
    //      <ACTION>backgnd</ACTION>
    //      <ACTION>view</ACTION>
    //      <ACTION>diagmsg_view</ACTION>
    //  </ACTIONS>
    //</ACTIONLIST>

    //<ACTIONLIST>
    //  <VALUE>1</VALUE>
    //  <ACTIONS>
    //      <ACTION>modalmsg_show</ACTION>
    //      <ACTION>auto</ACTION>
    //   </ACTIONS>
    //</ACTIONLIST>
	internal sealed class BackgndActionList
	{
        /// <summary>
        /// Number of the R register that selects the action list.
        /// </summary>
        const int m_nR_ActionList = 5998;  
        /// <summary>
        /// Last seen register value; actions run only when a poll differs from it.
        /// </summary>
        int m_nR5998;
        List<ActionList> m_backgnd_action_list;

        #region Sys_CTOR
        public BackgndActionList()
        {
            this.m_backgnd_action_list = new List<ActionList>();

            Sys.Timer.Tick_50ms += this.tmr_50ms_Tick;
        }
        #endregion

        #region Sys_Method

        public void Init()
        {
            // Taking the baseline here keeps the value already present at start-up from firing its
            // list.
            this.m_nR5998 = Cnc.PLC.RRegister[m_nR_ActionList];
            this.Load_Backgnd_File(Sys.BackgndBrowser.szBackgndFilePath);
        }

        #endregion
        
        #region Action_file

        private void Load_Backgnd_File(string Filename)
        {
            // A missing file leaves the list empty, so register changes then run nothing.
            if (!File.Exists(Filename))
                return;
            try
            {
                XmlDocument doc = new XmlDocument();
                // Clearing the resolver keeps the loader from fetching external DTDs or entities.
                doc.XmlResolver = null;
                doc.Load(CallenoDES.Reader(Filename));

                XmlNode rootNode = doc.DocumentElement;
                // Only direct children of the root named ACTIONLIST are read; other nodes are
                // ignored.
                for (int i = 0; i < rootNode.ChildNodes.Count; i++)
                {
                    XmlNode backgndActionListNode = rootNode.ChildNodes[i];
                    if (Str.Equ(backgndActionListNode.Name, "ACTIONLIST"))
                        this.add_action_list(backgndActionListNode);
                }
            }
            catch (Exception e)
            {
                // Any load failure is rethrown as a plain Exception carrying the original
                // exception's text.
                throw new Exception("Load Backgnd ActionList Failure:" + e.ToString());
            }
        }
        private void check_action()
        {
            int nR_ActionList = Cnc.PLC.RRegister[m_nR_ActionList];
            for (int i = 0; i < m_backgnd_action_list.Count; i++)
			{
                ActionList tempAL = m_backgnd_action_list[i];
                try
                {
                    // Matching is exact string equality on the decimal value, so register value 1
                    // matches VALUE "1" but not "01" or " 1".
                    if (nR_ActionList.ToString() == tempAL.Value)
                    {
                        for (int x = 0; x < tempAL.Actions.Count; x++)
                        {
                            string strAction = tempAL.Actions[x];
                            Sys.ActionCenter.ProcessOld(this, new ActionEventArgs(strAction));
                        }
                        // Only the first matching list runs; later lists with the same VALUE are
                        // never reached.
                        break;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Check Backgnd ActionList Failure:" + e.ToString());
                }
			}

        }
        private void add_action_list(XmlNode xmlNode)
        {
            // ACTION elements are accepted directly under ACTIONLIST or inside ACTIONS, in
            // document order. If VALUE appears more than once, the last one wins.
            string szValue = "";
            List<string> actionStrList = new List<string>();
            for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
            {
                XmlNode xNode = xmlNode.ChildNodes[i];
                if (Str.Equ(xNode.Name, "VALUE"))
                    szValue = xNode.InnerText;
                else if (Str.Equ(xNode.Name, "ACTION"))
                    actionStrList.Add(xNode.InnerText);
                else if (Str.Equ(xNode.Name, "ACTIONS"))
                {
                    for (int x = 0; x < xNode.ChildNodes.Count; x++)
                    {
                        XmlNode yNode = xNode.ChildNodes[x];
                        if (Str.Equ(yNode.Name, "ACTION"))
                            actionStrList.Add(yNode.InnerText);
                    }
                }
            }
            // Incomplete lists are silently skipped rather than reported.
            if (szValue.Length == 0 || actionStrList.Count == 0)
            {
                return;
            }
            ActionList al = new ActionList(szValue, actionStrList);
            m_backgnd_action_list.Add(al);
        }
        #endregion


        #region EventHandlers

        void tmr_50ms_Tick(object sender, EventArgs e)
        {
            int nNowReg = Cnc.PLC.RRegister.Polling(m_nR_ActionList);
            try
            {
                // A value that changes and then returns before the next 50 ms poll is not seen,
                // and a value held steady runs its actions once.
                if (this.m_nR5998 != nNowReg)
                {
                    this.m_nR5998 = nNowReg;
                    this.check_action();
                }
            }
            catch (Exception exp)
            {
                // Failures from check_action are shown in a message box instead of escaping the
                // timer handler; m_nR5998 has already been updated, so the same value is not
                // retried.
                ShowMessageBox.Show("Error: R5998_TimerTick " + exp.Message);
            }
        }
        #endregion
    }
}
