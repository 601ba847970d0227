/*
 * Writes an OpenInstaller configuration file that lists the DiskC, DiskA and DiskC2 folders as
 * recursive directory copies to root paths of the same names. Create passes the destination folder
 * to PrepareOpenInstallerXml. That method builds parallel source and destination lists and hands
 * them to PrepareConfigFile, which builds and saves the XML document.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Calleno.MMICommon.BackupRestore
{
    internal class OpenInstallerXml
    {
        #region PRIVATE  DATA MEMBER

        private string m_szXmlName;

        #endregion

        #region  PUBLIC DATA TYPE

        #endregion

        #region              PUBLIC METHOD

        public OpenInstallerXml()
        {
            // This value becomes the name attribute of the Install element.
            m_szXmlName = "OpenCNC Application";
        }

        public void Create(string szDestDir)
        {
            PrepareOpenInstallerXml(szDestDir);
        }
        #endregion

        #region              PRIVATE METHOD
        /// <summary>
        /// Produces an OpenInstaller root holding an Install element (name, version "0.0.0") with
        /// one Directory child per index, then an empty WindowsRegistry sibling. The result is
        /// saved as OpenInstallerConfigurationFile.xml in szDirPath. The two lists are paired by
        /// index, so szDesFilePaths needs at least as many entries as szSrcFilePaths or the indexer
        /// throws.
        /// </summary>
        private void PrepareConfigFile(string szDirPath, List<string> szSrcFilePaths, List<string> szDesFilePaths)
        {
            XmlDocument xmlDoc = new XmlDocument();

            //Element
            XmlElement element1 = xmlDoc.CreateElement("OpenInstaller");
            XmlNode node1 = xmlDoc.CreateElement("Install");
            xmlDoc.AppendChild(element1);

            //Attribute
            XmlAttribute NodeAttr_Name = xmlDoc.CreateAttribute("name");
            NodeAttr_Name.Value = m_szXmlName;

            XmlAttribute NodeAttr_Ver = xmlDoc.CreateAttribute("version");
            NodeAttr_Ver.Value = "0.0.0";

            node1.Attributes.Append(NodeAttr_Name);
            node1.Attributes.Append(NodeAttr_Ver);

            // Add elements into nodes
            for (int i = 0; i < szSrcFilePaths.Count; i++)
            {
                XmlNode node2 = xmlDoc.CreateElement("Directory");
                XmlAttribute NodeAttr_Source = xmlDoc.CreateAttribute("source");
                NodeAttr_Source.Value = szSrcFilePaths[i];
                XmlAttribute NodeAttr_Dest = xmlDoc.CreateAttribute("destination");
                NodeAttr_Dest.Value = szDesFilePaths[i];
                XmlAttribute NodeAttr_Re = xmlDoc.CreateAttribute("recursive");
                NodeAttr_Re.Value = "True";
                node1.AppendChild(node2);
                node2.Attributes.Append(NodeAttr_Source);
                node2.Attributes.Append(NodeAttr_Dest);
                node2.Attributes.Append(NodeAttr_Re);

                node1.AppendChild(node2);
            }

            element1.AppendChild(node1);

            XmlNode node2_registry = xmlDoc.CreateElement("WindowsRegistry");
            element1.AppendChild(node2_registry);

            string szfilename = szDirPath + "\\OpenInstallerConfigurationFile.xml";
            // XmlDocument.Save overwrites an existing file of that name and throws if the folder
            // does not exist.
            xmlDoc.Save(szfilename);
        }

        private void PrepareOpenInstallerXml(string szDestDir)
        {
            List<string> szSrcFilePaths = new List<string>();
            List<string> szDesFilePaths = new List<string>();

            // Sources are bare names while destinations carry a leading backslash. For example,
            // the first pair yields source "DiskC" and destination "\DiskC", and all three get
            // recursive "True".
            szSrcFilePaths.Add("DiskC");
            szDesFilePaths.Add("\\DiskC");

            szSrcFilePaths.Add("DiskA");
            szDesFilePaths.Add("\\DiskA");

            szSrcFilePaths.Add("DiskC2");
            szDesFilePaths.Add("\\DiskC2");

            PrepareConfigFile(szDestDir, szSrcFilePaths, szDesFilePaths);
        }

        #region BACKUP PARAMETER
        public delegate XmlElement DumpRegistryKeys(XmlDocument TargetXML);
        #endregion
        #endregion
    }
}
