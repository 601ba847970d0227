/*
 * Builds, for one disk name, a table of auto-backup item objects keyed by the integer value of
 * EABBackupItem, plus a parallel flag array that marks which entries are enabled. The constructor
 * picks one of three builders by exact disk name; any other name leaves the dictionary empty and
 * every flag false. Callers read both results through the two getters, which return the instances
 * this object holds.
 */
using System.Collections.Generic;

namespace Calleno.MMICommon.BackupRestore
{
    internal class AB_BackupList
    {
        public AB_BackupList(string szDiskname)
        {
            m_szDiskname = szDiskname;
            // Sized by ABBackupNumber so that index i lines up with the enum value i used as the
            // dictionary key.
            m_isEnabledList = new bool[(int) EABBackupItem.ABBackupNumber];

            switch (m_szDiskname)
            {
                case "DiskC":
                    CreateDiskcBackupList();
                    break;
                case "DiskC_OCRes":
                    CreateDiskcOCResBackupList();
                    break;
                case "DiskA":
                    CreateDiskaBackupList();
                    break;
            }
        }

        public Dictionary<int, IBackupItem> GetAutoBackupList() { return m_AutoBackupList; }

        public bool[] GetAutoBackupEnabledList() { return m_isEnabledList; }

        private void CreateDiskcBackupList()
        {
            // Every enum value below ABBackupNumber gets a key, enabled or not, so callers should
            // use the flag array rather than the dictionary's keys to tell which items are active.
            for (int i = 0; i < (int) EABBackupItem.ABBackupNumber; ++i)
            {
                EABBackupItem item = (EABBackupItem) i;
                switch (item)
                {
                    case EABBackupItem.ABLadder:
                        m_AutoBackupItem = new AB_Ladder();
                        m_isEnabledList[i] = true;
                        break;
                    case EABBackupItem.ABParameter:
                        m_AutoBackupItem = new AB_Parameter();
                        m_isEnabledList[i] = true;
                        break;
                    case EABBackupItem.ABParameterExt:
                        m_AutoBackupItem = new AB_ParameterExt();
                        m_isEnabledList[i] = true;
                        break;
                    case EABBackupItem.ABMacro:
                        m_AutoBackupItem = new AB_Macro();
                        m_isEnabledList[i] = true;
                        break;
                    case EABBackupItem.ABAuthoData:
                        m_AutoBackupItem = new AB_AuthoData();
                        m_isEnabledList[i] = true;
                        break;
                }
                // A value with no case above stores whatever m_AutoBackupItem last held (null
                // before any match), and its flag stays false.
                m_AutoBackupList.Add((int) item, m_AutoBackupItem);
            }
        }

        private void CreateDiskcOCResBackupList()
        {
            // Only the ABOCRes slot is flagged here; every other flag stays false and the
            // dictionary holds this single entry.
            m_isEnabledList[(int) EABBackupItem.ABOCRes] = true;
            m_AutoBackupItem = new AB_OCRes();
            m_AutoBackupList.Add((int) EABBackupItem.ABOCRes, m_AutoBackupItem);
        }

        private void CreateDiskaBackupList()
        {
            m_isEnabledList[(int) EABBackupItem.ABRegistry] = true;
            m_AutoBackupItem = new AB_Registry();
            m_AutoBackupList.Add((int) EABBackupItem.ABRegistry, m_AutoBackupItem);
        }

        private Dictionary<int, IBackupItem> m_AutoBackupList = new Dictionary<int, IBackupItem>();
        private bool[] m_isEnabledList;
        /// <summary>
        /// Scratch field that passes each newly built item from a builder's switch to its Add call.
        /// </summary>
        private IBackupItem m_AutoBackupItem;
        private string m_szDiskname;
    }
}
