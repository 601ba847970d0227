/*
 * Keeps every user and their per-item rights in one XmlDocument, which each editing method writes
 * back at once through Save. Init loads that document and creates the M, U and DEFAULT records if
 * they are absent. Init has to run first: before it, m_Doc is null, FindUser returns null and
 * every user edit fails. The current user name is shared state that Init, LogIn, LogOut and
 * DeleteUser set through SetCurrentUser, which raises OnUserChanged. CheckActionValid and
 * SetItemValue compare levels from GetValue with what an action needs or with the current user's
 * own level. AuthoFenu's handler reads CurrentUser to enable or disable the login keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

using Calleno.OpenCNC;
using Calleno.MMICommon.AuthoManagerClass;

namespace Calleno.MMICommon.Authority
{
    /// <summary>
    /// 權限管理: 使用者 (名稱, 密碼) 與各權限項目的設定值, 存於控制器參數目錄的 AuthoUser.xml (AuthoXMLPath).
    /// 設定值 0 關閉, 1 僅顯示 (DisplayOnlySetable 項目的 1 即開啟), 2 開啟; 沒有記錄的項目為開啟.
    /// CALLENO 為原廠內建帳號, 密碼由驗證碼推得而不在本機, 所以無法登入; M (機械廠) 擁有全部權限;
    /// U 與終端使用者依設定值; 未登入時使用 DEFAULT 的設定.
    /// </summary>
    public static class AuthoManager
    {
        /// <summary>
        /// GetItemSetType returns Normal for three-level items (those with child actions) and
        /// DisplayOnlySetable for two-level ones.
        /// </summary>
        public enum DisplayType
        {
            Normal,
            DisplayOnlySetable
        }

        /// <summary>
        /// Raised by SetCurrentUser with a null sender on every call, even when the name does not
        /// change (for example LogOut while already on DEFAULT).
        /// </summary>
        public static event EventHandler OnUserChanged;

        /// <summary>
        /// These four names are reserved: isEndUser excludes all of them, so none can be added,
        /// renamed, deleted or given a password through the end-user methods.
        /// </summary>
        private const string CALLENO = "CALLENO", MAKER = "M", ADMIN = "U", DEFAULT = "DEFAULT";

        /// <summary>
        /// 權限項目. 有子動作的項目為三態: 子動作 (顯示畫面) 需 1 以上, 項目本身 (編輯) 需 2;
        /// 沒有子動作的項目為兩態 (DisplayOnlySetable), 需 1. 不在表中的動作一律允許.
        /// </summary>
        private static readonly List<DefineAction> m_Actions = new List<DefineAction>
        {
            new DefineAction("EditAuthority", "1", ""),
            new DefineAction("EditProgram", "2", "ShowMenuProgram"),
            new DefineAction("EditParam", "3", "ShowMenuParameter"),
            new DefineAction("EditSerialTuningParam", "4", ""),
            new DefineAction("EditHSHPParam", "5", ""),
            new DefineAction("EditToolSet", "6", "ShowMenuToolSetMill;ShowMenuToolSetWithoutFenuMill;ShowMenuToolSetLathe;ShowMenuToolSetWithoutFenuLathe"),
            new DefineAction("EditToolWear", "7", ""),
            new DefineAction("EditToolLength", "8", ""),
            new DefineAction("EditToolNose", "9", ""),
            new DefineAction("EditWorkPiece", "10", "ShowMenuWorkPieceCord;ShowMenuWorkPieceCordWithoutFenu"),
            new DefineAction("EditWorkShift", "11", ""),
            new DefineAction("EditAutoToolInpMode", "12", ""),
            new DefineAction("EditAutoCenter", "13", ""),
            new DefineAction("EditTotalAcumPartCount", "14", ""),
            new DefineAction("EditAcumPartCount", "15", ""),
            new DefineAction("EditRequiredPartCount", "16", ""),
            new DefineAction("EditSystemSet", "17", ""),
            new DefineAction("EditNetworkSet", "18", ""),
            new DefineAction("EditKernelServer", "19", ""),
            new DefineAction("EditRemoteServer", "20", ""),
            new DefineAction("EditMakerInfo", "21", "")
        };

        /// <summary>
        /// FindUser and isNewName reject any name that fails this check, so only 1 to 8 letters or
        /// digits ever reach the XPath queries.
        /// </summary>
        private static readonly Regex m_rxName = new Regex("^[A-Za-z0-9]{1,8}$");
        /// <summary>
        /// Zero length is allowed, so an empty password is valid; NewUser also starts every user
        /// with an empty one.
        /// </summary>
        private static readonly Regex m_rxPassword = new Regex("^[A-Za-z0-9]{0,8}$");
        private static readonly Random m_Random = new Random();
        /// <summary>
        /// Holds one code per user name for the life of the process, so repeated requests return
        /// the same code until restart.
        /// </summary>
        private static readonly Dictionary<string, string> m_Validate = new Dictionary<string, string>();
        private static XmlDocument m_Doc = null;
        /// <summary>
        /// Starts as DEFAULT, so rights are read from the DEFAULT record until someone logs in.
        /// </summary>
        private static string m_szCurrentUser = DEFAULT;

        public static string AuthoXMLPath { get { return Paths.CncDir.Param + "\\AuthoUser.xml"; } }

        private static string CncBackupXmlPath { get { return Paths.Dir.UserTmp + "\\Autho.xml.nc"; } }

        public static string CurrentUser { get { return m_szCurrentUser; } }

        #region Init / Backup
        public static bool Init()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                if (File.Exists(AuthoXMLPath))
                    doc.Load(AuthoXMLPath);
                else
                    doc.AppendChild(doc.CreateElement("Authority"));
                // Assigned before the loop because FindUser and NewUser both work on m_Doc.
                m_Doc = doc;
                // 新機器只有 M, U 與 DEFAULT, 密碼為空, 權限全開
                foreach (string szName in new string[] { MAKER, ADMIN, DEFAULT })
                {
                    if (FindUser(szName) == null) NewUser(szName, null);
                }
                string szMsg = "";
                // Saves at once so the file holds the three built-in users; a failed save returns
                // false but leaves the loaded document in place.
                if (!Save(AuthoXMLPath, ref szMsg)) return false;
            }
            catch
            {
                // A load or parse error leaves no document, so later user edits fail and GetValue
                // returns each item's maximum.
                m_Doc = null;
                return false;
            }
            // Only reached on success, so a failed Init leaves the current user as it was.
            SetCurrentUser(DEFAULT);
            return true;
        }

        /// <summary>
        /// 把目前設定寫回 AuthoXMLPath 供備份, 失敗時傳回空字串
        /// </summary>
        public static string BackupLocalXml()
        {
            string szMsg = "";
            return Save(AuthoXMLPath, ref szMsg) ? AuthoXMLPath : "";
        }

        public static void RemoveMakerBackupXml()
        {
            if (File.Exists(CncBackupXmlPath)) File.Delete(CncBackupXmlPath);
        }

        /// <summary>
        /// 遠端模式: 匯出目前設定到使用者暫存目錄的 Autho.xml.nc, 失敗時傳回空字串
        /// </summary>
        public static string BackUpCncXml()
        {
            string szMsg = "";
            return Save(CncBackupXmlPath, ref szMsg) ? CncBackupXmlPath : "";
        }
        #endregion

        #region Log in / out
        /// <summary>
        /// The order of checks decides the message. CALLENO always gets PasswordError. An existing
        /// user with a wrong password also gets PasswordError. An unknown name, DEFAULT, or a name
        /// containing SAMPLE gets NameIsNotFound, even when the password is right (for example
        /// "SAMPLE1"). A name that fails the name pattern, such as nine characters, is not found.
        /// </summary>
        public static bool LogIn(string szName, string szPassword, ref string szError)
        {
            XmlElement user = FindUser(szName);
            if (szName == CALLENO || (user != null && user.GetAttribute("Password") != szPassword))
            {
                szError = ResMap.Lookup("Autho::PasswordError");
                return false;
            }
            if (user == null || szName == DEFAULT || szName.IndexOf("SAMPLE") >= 0)
            {
                szError = ResMap.Lookup("Autho::NameIsNotFound");
                return false;
            }
            SetCurrentUser(szName);
            return true;
        }

        public static void LogOut()
        {
            SetCurrentUser(DEFAULT);
        }

        /// <summary>
        /// 每次開機為每個使用者產生一組 8 位數驗證碼; 不存在的使用者傳回空字串
        /// </summary>
        public static string GetValidatedNumber(string szName)
        {
            // CALLENO has no record but still gets a code; any other unknown or malformed name
            // gets "", which ResetPassword uses to choose NameIsNotFound.
            if (szName != CALLENO && FindUser(szName) == null) return "";
            // Random.Next's upper bound is exclusive, so the code lies between 10000000 and
            // 99999999 and always has 8 digits.
            if (!m_Validate.ContainsKey(szName)) m_Validate[szName] = m_Random.Next(10000000, 100000000).ToString();
            return m_Validate[szName];
        }

        /// <summary>
        /// 重設碼由原廠依驗證碼給出, 其算法不在本機, 無法驗證, 所以不會通過
        /// </summary>
        public static bool ResetPassword(string szName, string szValidatedNumber, ref string szError)
        {
            szError = ResMap.Lookup(GetValidatedNumber(szName).Length == 0 ? "Autho::NameIsNotFound" : "Autho::ValidatedNumberError");
            return false;
        }

        public static bool ChangePassword(string szNowPassword, string szNewPassword, string szConfirmPassword, ref string szError)
        {
            // Checks run in this order: logged in (not DEFAULT), current password, confirmation
            // match, new password pattern; only the first failure is reported.
            XmlElement user = FindUser(m_szCurrentUser);
            if (user == null || m_szCurrentUser == DEFAULT)
                szError = ResMap.Lookup("Autho::NotLogIn");
            else if (user.GetAttribute("Password") != szNowPassword)
                szError = ResMap.Lookup("Autho::PasswordError");
            else if (szNewPassword != szConfirmPassword)
                szError = ResMap.Lookup("Autho::PasswordNotMatch");
            else if (!m_rxPassword.IsMatch(szNewPassword))
                szError = ResMap.Lookup("Autho::PasswordLengthIllegal");
            else
            {
                user.SetAttribute("Password", szNewPassword);
                // On a write error, szError receives the exception message from Save.
                return Save(AuthoXMLPath, ref szError);
            }
            return false;
        }
        #endregion

        #region Users
        /// <summary>
        /// 終端使用者名稱, 依檔案中的順序
        /// </summary>
        public static List<string> GetEndUserNameList()
        {
            List<string> list = new List<string>();
            // Before Init succeeds, an empty list is returned rather than null.
            if (m_Doc == null) return list;
            foreach (XmlElement user in m_Doc.DocumentElement.SelectNodes("User"))
            {
                if (isEndUser(user.GetAttribute("Name"))) list.Add(user.GetAttribute("Name"));
            }
            return list;
        }

        /// <summary>
        /// Returns "" both for an unknown user and for a user whose password is empty.
        /// </summary>
        public static string GetUserPassword(string szName)
        {
            XmlElement user = FindUser(szName);
            return (user == null) ? "" : user.GetAttribute("Password");
        }

        public static bool SetUserPassword(string szName, string szPassword, ref string szMsg)
        {
            XmlElement user = FindUser(szName);
            // Only end users qualify, so M, U and DEFAULT passwords can only be changed by that
            // user through ChangePassword.
            if (user == null || !isEndUser(szName))
                szMsg = ResMap.Lookup("Autho::NameIsNotFound");
            else if (!m_rxPassword.IsMatch(szPassword))
                szMsg = ResMap.Lookup("Autho::PasswordLengthIllegal");
            else
            {
                user.SetAttribute("Password", szPassword);
                return Save(AuthoXMLPath, ref szMsg);
            }
            return false;
        }

        public static bool SetUserName(string szOldName, string szNewName, ref string szMsg)
        {
            XmlElement user = FindUser(szOldName);
            if (user == null || !isEndUser(szOldName))
            {
                szMsg = ResMap.Lookup("Autho::NameIsNotFound");
                return false;
            }
            // isNewName rejects reserved and existing names, so a rename cannot create a duplicate
            // record.
            if (!isNewName(szNewName, ref szMsg)) return false;
            user.SetAttribute("Name", szNewName);
            // Assigned directly rather than through SetCurrentUser, so OnUserChanged is not
            // raised; the renamed user stays logged in.
            if (m_szCurrentUser == szOldName) m_szCurrentUser = szNewName;
            return Save(AuthoXMLPath, ref szMsg);
        }

        /// <summary>
        /// 新使用者的權限取自 DEFAULT, 密碼為空
        /// </summary>
        public static bool AddUser(string szName)
        {
            string szMsg = "";
            if (m_Doc == null || !isNewName(szName, ref szMsg)) return false;
            // If the DEFAULT record is missing, NewUser builds an empty User, and that user has
            // every right because unrecorded items count as open.
            NewUser(szName, FindUser(DEFAULT));
            return Save(AuthoXMLPath, ref szMsg);
        }

        /// <summary>
        /// 複製權限設定, 密碼為空
        /// </summary>
        public static bool CopyUser(string szFromUser, string szToUser)
        {
            string szMsg = "";
            XmlElement from = FindUser(szFromUser);
            // M is refused as a source; U, DEFAULT and end users can be copied, and
            // CloneNode(true) brings all their Item children along.
            if (from == null || szFromUser == MAKER || !isNewName(szToUser, ref szMsg)) return false;
            NewUser(szToUser, from);
            return Save(AuthoXMLPath, ref szMsg);
        }

        public static bool DeleteUser(string szName)
        {
            string szMsg = "";
            XmlElement user = FindUser(szName);
            if (user == null || !isEndUser(szName)) return false;
            m_Doc.DocumentElement.RemoveChild(user);
            // Deleting the logged-in user logs out to DEFAULT and raises OnUserChanged.
            if (m_szCurrentUser == szName) SetCurrentUser(DEFAULT);
            return Save(AuthoXMLPath, ref szMsg);
        }
        #endregion

        #region Rights
        public static bool CheckActionValid(string szAction)
        {
            return CheckActionValid(szAction, true);
        }

        /// <summary>
        /// 目前使用者是否可執行此動作; 不受管理的動作一律允許
        /// </summary>
        public static bool CheckActionValid(string szAction, bool bShowMessage)
        {
            foreach (DefineAction act in m_Actions)
            {
                // Children is a ';'-separated list. For example, "ShowMenuProgram" matches
                // EditProgram's child list.
                bool bChild = act.Children.Length > 0 && Array.IndexOf(act.Children.Split(';'), szAction) >= 0;
                if (act.Name != szAction && !bChild) continue;
                // Example: with EditProgram stored as 1, ShowMenuProgram needs 1 and passes, while
                // EditProgram itself needs 2 and is refused.
                int nNeed = (bChild || act.Children.Length == 0) ? 1 : 2;
                // GetValue returns -1 when the current user has no record, which is below any
                // requirement and so refuses the action.
                if (GetValue(m_szCurrentUser, act.Name) >= nNeed) continue;
                if (bShowMessage) ShowMessageBox.Show(ResMap.Lookup("Autho::NoAuthority"), ResMap.Lookup("Autho::Error"));
                return false;
            }
            return true;
        }

        public static List<string> GetActionList()
        {
            return m_Actions.ConvertAll(act => act.Name);
        }

        /// <summary>
        /// An action not in the table also gets DisplayOnlySetable.
        /// </summary>
        public static DisplayType GetItemSetType(string szAction)
        {
            DefineAction act = m_Actions.Find(a => a.Name == szAction);
            return (act != null && act.Children.Length > 0) ? DisplayType.Normal : DisplayType.DisplayOnlySetable;
        }

        /// <summary>
        /// 依序傳回各項目的設定值; 使用者不存在時傳回 null
        /// </summary>
        public static List<int> GetItemValue(string szName, List<string> szActionList)
        {
            // CALLENO and M need no record here; any action not in the table yields -1 in the
            // list.
            if (szName != CALLENO && szName != MAKER && FindUser(szName) == null) return null;
            return szActionList.ConvertAll(szAction => GetValue(szName, szAction));
        }

        /// <summary>
        /// M 的權限固定全開; 設定值不能超過目前使用者自己的值
        /// </summary>
        public static bool SetItemValue(string szName, string szAction, int nValue, ref string szMsg)
        {
            DefineAction act = m_Actions.Find(a => a.Name == szAction);
            XmlElement user = FindUser(szName);
            // The upper bound comes from the item: 2 for items with child actions, 1 otherwise;
            // for example, 2 for EditAuthority is rejected.
            if (act == null || user == null || szName == MAKER || nValue < 0 || nValue > MaxValue(act))
            {
                szMsg = ResMap.Lookup("Autho::Error");
                return false;
            }
            // A user cannot grant more than they hold: a U with EditParam at 1 cannot set anyone's
            // EditParam to 2.
            if (nValue > GetValue(m_szCurrentUser, szAction))
            {
                szMsg = ResMap.Lookup("Autho::NoAuthority");
                return false;
            }
            // The existing Item is updated, or a new one is appended, so each user keeps at most
            // one Item per action.
            XmlElement item = (XmlElement)user.SelectSingleNode("Item[@Name='" + szAction + "']");
            if (item == null)
            {
                item = m_Doc.CreateElement("Item");
                item.SetAttribute("Name", szAction);
                user.AppendChild(item);
            }
            item.SetAttribute("Value", nValue.ToString());
            return Save(AuthoXMLPath, ref szMsg);
        }
        #endregion

        #region Private
        private static int MaxValue(DefineAction act)
        {
            return (act.Children.Length > 0) ? 2 : 1;
        }

        /// <summary>
        /// Unknown action gives -1. CALLENO, M, or no loaded document give the item's maximum.
        /// </summary>
        private static int GetValue(string szName, string szAction)
        {
            DefineAction act = m_Actions.Find(a => a.Name == szAction);
            if (act == null) return -1;
            if (szName == CALLENO || szName == MAKER || m_Doc == null) return MaxValue(act);
            XmlElement user = FindUser(szName);
            if (user == null) return -1;
            XmlElement item = (XmlElement)user.SelectSingleNode("Item[@Name='" + szAction + "']");
            int nValue;
            // A missing Item, or a Value that does not parse, counts as fully open.
            if (item == null || !int.TryParse(item.GetAttribute("Value"), out nValue)) return MaxValue(act);
            // Larger stored values are capped: "5" on EditAuthority reads as 1. Negative values
            // are not raised, so they refuse every check.
            return Math.Min(nValue, MaxValue(act));
        }

        private static XmlElement FindUser(string szName)
        {
            // A null or malformed name returns null before querying, which keeps quotes out of the
            // XPath literal.
            if (m_Doc == null || !m_rxName.IsMatch(szName ?? "")) return null;
            return (XmlElement)m_Doc.DocumentElement.SelectSingleNode("User[@Name='" + szName + "']");
        }

        private static void NewUser(string szName, XmlElement from)
        {
            // When cloning, the copied Name and Password are overwritten below, so only the Item
            // children carry over.
            XmlElement user = (from != null) ? (XmlElement)from.CloneNode(true) : m_Doc.CreateElement("User");
            user.SetAttribute("Name", szName);
            user.SetAttribute("Password", "");
            m_Doc.DocumentElement.AppendChild(user);
        }

        private static bool isEndUser(string szName)
        {
            return szName != CALLENO && szName != MAKER && szName != ADMIN && szName != DEFAULT;
        }

        private static bool isNewName(string szName, ref string szMsg)
        {
            // A reserved name is reported as NameLengthIllegal, the same message as a bad pattern.
            if (!m_rxName.IsMatch(szName ?? "") || !isEndUser(szName))
                szMsg = ResMap.Lookup("Autho::NameLengthIllegal");
            else if (FindUser(szName) != null)
                szMsg = ResMap.Lookup("Autho::NameIsExist");
            else
                return true;
            return false;
        }

        private static bool Save(string szPath, ref string szMsg)
        {
            try
            {
                // The parent directory is taken up to the last backslash. A path with none makes
                // Substring throw, which is caught below like any write error.
                Directory.CreateDirectory(szPath.Substring(0, szPath.LastIndexOf('\\')));
                m_Doc.Save(szPath);
                return true;
            }
            catch (Exception ex)
            {
                szMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Every change of login that should notify listeners goes through here.
        /// </summary>
        private static void SetCurrentUser(string szName)
        {
            m_szCurrentUser = szName;
            if (OnUserChanged != null) OnUserChanged(null, EventArgs.Empty);
        }
        #endregion
    }

    /// <summary>
    /// 依目前使用者切換登入相關的功能鍵
    /// </summary>
    public static class AuthoFenu
    {
        /// <summary>
        /// Compares the same literals as the private reserved-name constants, so renaming those
        /// constants would break this match.
        /// </summary>
        public static void OnUserChanged(object sender, EventArgs e)
        {
            if (Sys.Fenubar == null) return;
            string szUser = AuthoManager.CurrentUser;
            // Any user other than DEFAULT counts as logged in, so LogOut is enabled and the two
            // password-recovery keys are disabled.
            bool bLogIn = szUser != "DEFAULT";
            SetButton("LogOut", bLogIn);
            SetButton("ForgetPassword", !bLogIn);
            SetButton("ResetPassword", !bLogIn);
            SetButton("AuthorityManager", szUser == "CALLENO" || szUser == "M" || szUser == "U");
        }

        private static void SetButton(string szName, bool bEnable)
        {
            if (bEnable) Sys.Fenubar.Button[szName].Enable();
            else Sys.Fenubar.Button[szName].Disable();
        }
    }
}
