/*
 * Routes "COMP_..." action strings to external UI components that are registered by name in a
 * shared static hashtable. ProcessAction cuts the component name out of the action text and looks
 * up its ComInfo. It then uses the action prefix to cast the stored object to a simulation view, a
 * text editor or a file list, and calls the matching operation. Focus actions also record the
 * control in a static field, which focusedExtObj exposes. File-list actions end by refreshing the
 * list and moving focus to a chosen file name.
 */
using System;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Threading;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using Calleno.MMICommon.OBControl;
using Control = System.Windows.Forms.Control;
namespace Calleno.MMICommon
{
    class ExtCompManager
    {
        /// <summary>
        /// Keys are component names as they are cut from action strings. Values are ComApi.ComInfo
        /// objects, possibly subclasses such as LtView.Info. Reading a missing key gives null
        /// rather than an exception.
        /// </summary>
        private static Hashtable m_extComps = new Hashtable();
        /// <summary>
        /// Holds the last component focused through a FOCUS action. It stays null until one runs
        /// and is not cleared anywhere in this class.
        /// </summary>
        private static Control m_focusExtObj = null;

        public static Hashtable extComps
        {
            get
            {
                return m_extComps;
            }
        }
        public static Control focusedExtObj
        {
            get
            {
                return m_focusExtObj;
            }
        }
        /// <summary>
        /// Gives null when nothing is registered under name, because the Hashtable indexer returns
        /// null for a missing key and casting null succeeds.
        /// </summary>
        public static ComApi.ComInfo FindCompInfo(string name)
        {
            ComApi.ComInfo com = (ComApi.ComInfo)m_extComps[name];
            return com;
        }

        /// <summary>
        /// The expected action format is "COMP_&lt;KIND&gt;_&lt;name&gt;". The kind is matched on
        /// an uppercased copy, so its case does not matter. The name is cut from the original text,
        /// so its case is kept for the lookup.
        /// </summary>
        public static void ProcessAction(object sender, ActionEventArgs e)
        {
            string action = e.Action.ToUpper();
            // Points just past the first underscore after "COMP_". Example: for
            // "COMP_OCSSTEP_Sim1" the remainder "OCSSTEP_Sim1" has its '_' at 7, so idx = 7 + 5 +
            // 1 = 13 and name = "Sim1". With no second underscore, IndexOf gives -1, idx is 5, and
            // the name is everything after "COMP_".
            int idx = action.Substring("COMP_".Length).IndexOf("_") + "COMP_".Length + 1;
            string name = e.Action.Substring(idx);
            ComApi.ComInfo com = (ComApi.ComInfo)m_extComps[name];
            // Unknown names, and components whose object is still null, are ignored without any
            // message.
            if (com == null) return;
            if (com.obj == null) return;

            if (action.StartsWith("COMP_OCS"))
            {
                // The cast throws InvalidCastException if the object registered under this name is
                // not an OCSimuView.
                OCSimuView sim = (OCSimuView)(com.obj);
                if (action.StartsWith("COMP_OCSREFRESH_"))
                {
                    sim.Refresh();
                    sim.Play();
                }
                else if (action.StartsWith("COMP_OCSSTEP_"))
                {
                    sim.Step();
                }
                else if (action.StartsWith("COMP_OCSCONTINU_"))
                {
                    // The grid unit follows the CNC length-unit state before playback resumes: 0
                    // selects mm and any other value selects inch.
                    if (Cnc.State[eState.State_LengthUnit] == 0)
                        sim.GridUnitMode = OCSimuView.EGridUnitMode.mm;
                    else
                        sim.GridUnitMode = OCSimuView.EGridUnitMode.inch;

                    sim.Play();
                }
                else if (action.StartsWith("COMP_OCSABORT_"))
                {
                    sim.Abort();
                }
                else if (action.StartsWith("COMP_OCSFOCUS_"))
                {
                    sim.Focus();
                    m_focusExtObj = sim;
                }
            }
            else if (action.StartsWith("COMP_OCT"))
            {
                OCText txt = (OCText)(com.obj);
                // These checks have no trailing underscore, so any action that merely begins with
                // "COMP_OCTSAVE" matches.
                if (action.StartsWith("COMP_OCTSAVE"))
                {
                    // Saves to whatever file name the editor currently reports.
                    txt.SaveFile(txt.FileName);
                }
                else if (action.StartsWith("COMP_OCTFOCUS"))
                {
                    txt.Focus();
                    m_focusExtObj = txt;
                }
            }
            else if (action.StartsWith("COMP_FILELT"))
            {
                OBFileList fileLt = ((OBFileList)(com.obj));
                // Sets the focus target for after the refresh to the currently selected file. The
                // branches below may replace it with a new, renamed or next file.
                string destFile = fileLt.GetFileName(fileLt.FileIndex);
                if (action.StartsWith("COMP_FILELTSTOREFOCUSITEM"))
                {
                    string m_strFileName = fileLt.GetFileName(fileLt.FileIndex);
                    // The cast requires this component's info to be an LtView.Info. The selected
                    // file name is written to that object's selection storage.
                    ComApi.PutStringToStorage(((LtView.Info)com).selStorage, m_strFileName);
                }
                else if (action.StartsWith("COMP_FILELTFOCUS_"))
                {
                    fileLt.Focus();
                    m_focusExtObj = fileLt;
                }
                else if (action.StartsWith("COMP_FILELTDELFILE"))
                {
                    try
                    {
                        // The file is deleted only after a Yes answer. An exception from the
                        // dialog or from the delete shows the failure message instead.
                        if (ShowMessageBox.Show(ResMap.Lookup("MMI::Program::DelFileCheck"), "", Frm_MMIMessageBox.InputButton.YesNo) == DialogResult.Yes)
                        {
                            File.Delete(fileLt.DirPath + @"\"
                                + fileLt.GetFileName(fileLt.FileIndex));
                            // Focus moves to the name at the next index. The list is not refreshed
                            // until the end, so this read still uses the list as it was before the
                            // delete.
                            destFile = fileLt.GetFileName(fileLt.FileIndex + 1);
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Common::DelFileOK"));
                        }
                    }
                    catch
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Common::DelFileFail"));
                    }
                }
                else if (action.StartsWith("COMP_FILELTNEWFILE"))
                {
                    if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), ResMap.Lookup("MMI::FileMgr::Title"), "")
                        == DialogResult.OK)
                    {
                        string strFile = InputBox.InputValue.Trim();
                        // Blank input, or a name that already exists, does nothing. A new file
                        // gets one empty line written to it.
                        if ((strFile.Length != 0) && (!File.Exists(fileLt.DirPath + @"\" + strFile)))
                        {
                            try
                            {
                                using (StreamWriter vStreamWriter = File.CreateText(fileLt.DirPath + @"\" + strFile))
                                {
                                    vStreamWriter.WriteLine("");
                                };
                                // Makes the refresh at the end land focus on the new file.
                                destFile = strFile;
                            }
                            catch (Exception e1)
                            {
                                ShowMessageBox.Show(e1.Message, ResMap.Lookup("MMI::FileMgr::Title"));
                            }
                        }
                    }
                }
                else if (action.StartsWith("COMP_FILELTRENAMEFILE"))
                {
                    string src = fileLt.DirPath + @"\" + fileLt.GetFileName(fileLt.FileIndex);
                    if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), "")
                        == DialogResult.OK && InputBox.InputValue.Length > 0)
                    {
                        string strTarget = fileLt.DirPath + @"\" + InputBox.InputValue;
                        // check current job
                        if (Tools.Str.Equ(strTarget, Cnc.State.CurrentExeProgram(PathInterpreterPool.Id.NC), true))
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Program::RenFileInhibit"));
                            fileLt.SetFocus();
                            // This early return, like the others in rename and copy, skips the
                            // refresh at the end and only puts focus back on the list.
                            return;
                        }

                        if (File.Exists(strTarget) &&
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Program::OverWrite"), "", Frm_MMIMessageBox.InputButton.YesNo)
                            == DialogResult.No)
                        {
                            fileLt.SetFocus();
                            return;
                        }
                        try
                        {
                            // File.Move fails when the target exists, so a confirmed overwrite
                            // removes the existing target first.
                            if (File.Exists(src) && File.Exists(strTarget) && !Tools.Str.Equ(src, strTarget, true))
                                File.Delete(strTarget);
                            // An exception from the delete or from the move shows the rename
                            // failure message. destFile then stays on the original selection.
                            File.Move(src, strTarget);
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Common::RenameOK"));
                            destFile = InputBox.InputValue;
                        }
                        catch
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Common::RenameFail"));
                        }
                    }
                }
                else if (action.StartsWith("COMP_FILELTCOPYFILE"))
                {
                    // On success destFile is left unchanged, so focus returns to the source file
                    // rather than the copy.
                    destFile = fileLt.GetFileName(fileLt.FileIndex);
                    string src = fileLt.DirPath + @"\" + destFile;
                    if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), "")
                        == DialogResult.OK && InputBox.InputValue.Length > 0)
                    {
                        string dest = fileLt.DirPath + @"\" + InputBox.InputValue;
                        // check current job
                        if (Tools.Str.Equ(dest, Cnc.State.CurrentExeProgram(PathInterpreterPool.Id.NC), true))
                        {
                            // The program currently being executed may not be overwritten by a
                            // copy.
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Program::OverWriteInhibit"));
                            fileLt.SetFocus();
                            return;
                        }
                        if (File.Exists(dest) &&
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Program::OverWrite"), "", Frm_MMIMessageBox.InputButton.YesNo)
                            == DialogResult.No)
                        {
                            fileLt.SetFocus();
                            return;
                        }
                        try
                        {
                            // Any overwrite of dest has already been confirmed by the user above.
                            Tools.Disk.File.CopyFile(src, dest, false, true);
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstCopyOk"));
                        }
                        catch
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstCopyFail"));
                        }
                    }
                }
                // Runs after every file-list action, including FILELT sub-actions that match no
                // branch. It is skipped only by the early returns in rename and copy.
                fileLt.RefreshFileList();
                fileLt.SetFocus(destFile);
            }
        }
    }
}
