/*
 * Collects the per-language string resources into .str files for export and returns their paths.
 * For each standard-resource language directory, the ops and engs string XML files are copied to
 * .str files beside them. For each maker-resource language directory, the other XML files in its
 * String folder are merged into one String_OcRes file and then deleted, and the merged file is
 * copied to .str. MergeStringXmlFiles first creates the destination skeleton and then calls
 * AppendXmlFile once per source. AppendXmlFile reloads and resaves the destination on each call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using System.Xml;
using System.IO;



namespace Calleno.MMICommon
{
    class ResString
    {
        public ResString()
        {
        }

        /// <summary>
        /// Standard-resource paths come first in the result, two per language directory.
        /// Maker-resource paths follow, at most one per language directory.
        /// </summary>
        public List<String> GetXmlFilesList()
        {
            List<string> szTotalFileList = new List<string>();
            szTotalFileList.AddRange(GetStdResString());
            szTotalFileList.AddRange(GetOCResResString());

            return szTotalFileList;
        }
        
        private List<String> GetStdResString()
      {
            List<String> szSourceFileList = new List<String>();
            List<String> languageDirs = Paths.Res.Std.GetLanguageDirs();

            for (int i = 0; i < languageDirs.Count; ++i)
            {
                // The language code is the last path segment. If there is no backslash,
                // LastIndexOf gives -1 and the whole string is kept. A directory ending in \Common
                // maps to COM, so its ops file is String_CncOps_COM.xml.
                String removeHead = languageDirs[i].Substring(languageDirs[i].LastIndexOf("\\") + 1);

                if (Str.Equ(removeHead, "Common"))
                    removeHead = "COM";

                String szFullPath = languageDirs[i] + @"\String\String_CncOps_" + removeHead + ".xml";
                Disk.File.CopyFile(szFullPath, szFullPath.Replace(".xml", ".str"), false, false);
                szSourceFileList.Add(szFullPath.Replace(".xml", ".str"));

                szFullPath = languageDirs[i] + @"\String\String_CncEngs_" + removeHead + ".xml";
                Disk.File.CopyFile(szFullPath, szFullPath.Replace(".xml", ".str"), false, false);
                szSourceFileList.Add(szFullPath.Replace(".xml", ".str"));
            }
            return szSourceFileList;
        }
        private List<String> GetOCResResString()
        {
            List<String> szSourceFileList = new List<String>();
            List<String> languageDirs = Paths.Res.Maker.GetLanguageDirs();

            for (int i = 0; i < languageDirs.Count; ++i)
            {
                // The same segment rule as for standard resources names the merged file, so a
                // Common directory produces String_OcRes_COM.xml.
                String removeHead = languageDirs[i].Substring(languageDirs[i].LastIndexOf("\\") + 1);

                if (Str.Equ(removeHead, "Common"))
                    removeHead = "COM";

                String szDesFile = languageDirs[i] + @"\String\String_OcRes_"
                                    + removeHead + ".xml";
                String szSrcPath = languageDirs[i] + @"\String";
                List<String> szSrcFiles = Disk.Dir.GetFiles(szSrcPath, true);

                // The PLC alarm, macro alarm and parameter extension files are taken out of the
                // merge list so that they are neither merged nor deleted. List.Remove needs the
                // exact path string to match.
                szSrcFiles.Remove(languageDirs[i] + @"\String\AlarmPLC_" + removeHead + ".xml");
                szSrcFiles.Remove(languageDirs[i] + @"\String\AlarmMacro_" + removeHead +  ".xml");
                szSrcFiles.Remove(languageDirs[i] + @"\String\ParamExt_" + removeHead + ".xml");
                szSrcFiles.Remove(languageDirs[i] + @"\String\ParamExt_Rbit_" + removeHead + ".xml");
                

                // An empty String folder short-circuits the merge, and that language adds nothing
                // to the result.
                bool bIsSuccessful = szSrcFiles.Count > 0 && MergeStringXmlFiles(szSrcFiles, szDesFile, true);
                if (bIsSuccessful == true)
                {
                    Disk.File.CopyFile(szDesFile, szDesFile.Replace(".xml", ".str"), false, false);
                    szSourceFileList.Add(szDesFile.Replace(".xml", ".str"));
                }
            }
            return szSourceFileList;
        }

        /// <summary>
        /// Returns false only when a missing destination cannot be created. Exceptions thrown while
        /// appending are not caught here. An existing destination keeps its Message elements, and
        /// new ones are appended after them.
        /// </summary>
        private bool MergeStringXmlFiles(List<String> szXmlFileList, String szDestXmlFile, bool isRemoveSrc)
        {
            // Create Dest File
            if (Disk.File.Exist(szDestXmlFile) == false)
            {
                try
                {
                    StreamWriter srWriter = new StreamWriter(szDestXmlFile, false, System.Text.Encoding.UTF8);
                    srWriter.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    srWriter.WriteLine("<ResMap>");
                    srWriter.WriteLine("</ResMap>");
                    srWriter.Close();
                }
                catch
                {
                    return false;
                }
            }

            // Point Xml File Main Part into Dest Xml file
            for (int i = 0; i < szXmlFileList.Count; ++i)
            {
                AppendXmlFile(szXmlFileList[i], szDestXmlFile);
                // With isRemoveSrc set, each source is deleted after its append, except the
                // destination itself. The destination can appear in the list because it lives in
                // the same String folder.
                if( isRemoveSrc == true && Str.NotEqu(szXmlFileList[i], szDestXmlFile)== true)
                {
                    Disk.File.CheckAndRemove(szXmlFileList[i]);
                }
            }

            return true;
        }

        /// <summary>
        /// Skips the destination itself (compared case-insensitively), missing files, and names
        /// that contain ".xml" nowhere.
        /// </summary>
        private void AppendXmlFile(String szAppendFile, String szDestFile)
        {
            if (String.Compare(szAppendFile, szDestFile, true) == 0)
                return;
            if (Disk.File.Exist(szAppendFile) == false) return;
            if (szAppendFile.IndexOf(".xml", StringComparison.CurrentCultureIgnoreCase) < 0) return;

            XmlDocument destFile = new XmlDocument();
            // A null resolver stops the loader from fetching external DTDs or entities.
            destFile.XmlResolver = null;
            destFile.Load(szDestFile);

            XmlDocument appendFile = new XmlDocument();
            appendFile.XmlResolver = null;
            appendFile.Load(szAppendFile);

            // Only Message elements directly under a ResMap root are copied. ImportNode with deep
            // set to true is needed because a node owned by the source document cannot be appended
            // to the destination document.
            XmlNodeList nodeList = appendFile.SelectNodes("/ResMap/Message");
            XmlNode endElement = destFile.DocumentElement;
            for (int i = 0; i < nodeList.Count; ++i)
            {
                XmlNode node = destFile.ImportNode(nodeList[i], true);
                endElement.AppendChild(node);
            }
            destFile.Save(szDestFile);
        }
    }
}
