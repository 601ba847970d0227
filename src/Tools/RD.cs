/*
 * Reads a registry flag and builds a table of key sequences, each tied to an action. A static
 * instance is created when the class is first used, so its constructor reads the flag and fills
 * the table before Key_StateMachine can run. Key_StateMachine passes every key event to the
 * StateMachine of each CmdKeys entry, in table order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using OpenNETCF.Win32;

namespace Calleno.MMICommon.Tools
{
    class RD
    {
        static bool m_isRdMode = false;
        
        //配置檔鍵盤動作表
        static List<CmdKeys> m_CmdList;

        /// <summary>
        /// Declared after m_isRdMode, so static initialization sets the flag to false before this
        /// constructor may set it to true; in the reverse order the flag would be reset. Any
        /// further new RD() also rebuilds m_CmdList.
        /// </summary>
        static RD m_RD = new RD();

        public RD()
        {
            ReadRDMode();               //讀取註冊表

            InitCmdKeys();              //初始化按鍵表格
        }

        static public bool isRdMode
        {
            get
            {
                return m_isRdMode;
            }
        }

        static public void Key_StateMachine(KeyEventArgs e)
        {
            
            for (int i = 0; i < m_CmdList.Count;)
            {
                //依按鍵表內容逐一檢查
                CmdKeys Cmd = m_CmdList[i++];

                Cmd.StateMachine(e);
            }
        }

        private void ReadRDMode()
        {
            // The key is opened for writing and created if absent; the flag stays false unless a
            // value named RDMode equals 1.
            RegistryKey InReg = Registry.LocalMachine.OpenSubKey("Comm\\FTPD", true);
            if (InReg == null)
            {
                InReg = Registry.LocalMachine.CreateSubKey("Comm\\FTPD");
            }

            var Result = InReg.GetValue("RDMode");

            if (Result != null && Convert.ToInt32(Result) == 1)
            {
                m_isRdMode = true;
            }
        }

        //初始化按鍵表格
        private void InitCmdKeys()
        {
            m_CmdList = new List<CmdKeys>();

            CmdKeys Cmd;

            Cmd = new CmdKeys(Explorer,
                    Keys.Up, Keys.Up, Keys.Down, Keys.Down,
                    Keys.Left, Keys.Right, Keys.Left, Keys.Right,
                    Keys.Escape, Keys.Escape, Keys.Escape, Keys.Down);
            m_CmdList.Add(Cmd);

            Cmd = new CmdKeys(
                        Platform.SoftReboot,
                        Keys.Up, Keys.Left, Keys.Down, Keys.Right,
                        Keys.Up, Keys.Left, Keys.Down, Keys.Right,
                        Keys.Escape, Keys.Escape, 
                        Keys.Escape, Keys.Escape);
            m_CmdList.Add(Cmd);
        }

        private void Explorer()
        {
            Process.Start("explorer.exe", null);
        }

    }
}
