/*
 * Dialog that shows an XML file's folder and name plus a Fenu name, with buttons that copy the
 * file name or the Fenu name to the clipboard. The constructor builds the controls, replaces their
 * captions with localized strings from ResMap and then fills the value labels. Showing and closing
 * the form each call Sys.ActionCenter.ChangeFenu.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.Dialog
{
    sealed partial class Frm_ShowName : Form
    {
        internal Frm_ShowName(string szXmlname, string szFenuName)
        {
            InitializeComponent();
            TranslateToCurrentLanguage();
            SetBrowserFilename(szXmlname);
            SetFenuName(szFenuName);
        }

        void m_btnCpyXMLName_Click(object sender, EventArgs e)
        {
            // The name label stays empty when the file did not exist, so in that case nothing is
            // copied.
            if (m_lblBrowserName.Text != "")
            {
                Clipboard.SetText(Disk.File.NameAndExt(m_lblBrowserName.Text));
            }
        }

        void m_btnCpyFenuname_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(m_lblFenuName.Text);
        }

        void Frm_ShowName_Shown(object sender, EventArgs e)
        {
            // Paired with the call in Frm_ShowName_FormClosed, which passes ".." once the dialog
            // closes.
            Sys.ActionCenter.ChangeFenu("Empty");
        }

        void Frm_ShowName_FormClosed(object sender, FormClosedEventArgs e)
        {
            Sys.ActionCenter.ChangeFenu("..");
        }

        void SetBrowserFilename(string szXmlname)
        {
            // A missing file leaves both the path and name labels blank.
            if (!Disk.File.Exist(szXmlname))
                return;

            m_lblBrowserPath.Text = Path.GetDirectoryName(szXmlname);
            m_lblBrowserName.Text = Path.GetFileName(szXmlname);
        }

        void SetFenuName(string szFenuName)
        {
            m_lblFenuName.Text = szFenuName;
        }

        void TranslateToCurrentLanguage()
        {
            m_lblXMLFilenameHint.Text = ResMap.Lookup("MMI::ShowName::CurXMLFileName");
            m_lblXMLFilePathHint.Text = ResMap.Lookup("MMI::ShowName::CurXMLFilePath");
            m_lblXMLNameHint.Text = ResMap.Lookup("MMI::ShowName::CurXMLName");
            m_lblFenunameHint.Text = ResMap.Lookup("MMI::ShowName::CurFenuName");
            m_btnCpyFenuname.Text = ResMap.Lookup("MMI::ShowName::CopyFenuName");
            m_btnCpyXMLName.Text = ResMap.Lookup("MMI::ShowName::CopyXMLName");
            m_btnOK.Text = ResMap.Lookup("MMI::ShowName::OK");
        }
    }
}
