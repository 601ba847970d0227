/*
 * Holds the six lists of CNC/zip path pairs that drive backup and restore, kept as restore and
 * backup lists for Dipole files, UIC registers and OCRes data. PathPair ties one CNC-side path to
 * a path inside the zip and to an existence flag. Its XmlElement Order attributes fix the
 * serialized element order as CNCPath, ZipPath, isExistCNC. After the settings are loaded,
 * ConvertPath rewrites every CNCPath through Paths.ConvertPath with the CNC folder target and
 * leaves ZipPath as written, so the copy classes receive resolved CNC paths.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    public struct PathPair
    {
        /// <summary>
        /// for CNC Download
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public string CNCPath;  
        
        
        /// <summary>
        /// Path for generate Zip file
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public string ZipPath;   

        /// <summary>
        /// isExist in CNC or not
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order = 3)]
        public bool isExistCNC;     

        /// <summary>
        /// The zip path comes first and the CNC path second, the reverse of the field order, so
        /// callers must pass the arguments in that order.
        /// </summary>
        public PathPair(string zip, string cnc, bool isExist)
        {
            CNCPath = cnc;
            ZipPath = zip;
            isExistCNC = isExist;
        }

        public string ToString()
        {
            // Produces text such as "A <-> B ( True ) ", with the CNC path on the left and the
            // flag in the bool's default text form.
            return CNCPath +" <-> "+ ZipPath+ " ( "+isExistCNC +" ) ";
        }
    }

    public class BackupSetting
    {
        public List<PathPair> DipoleRestoreFilePathList { get; set; }
        public List<PathPair> DipoleBackupFilePathList { get; set; }
        public List<PathPair> UICRestoreRegisterPathList { get; set; }
        public List<PathPair> UICBackupRegisterPathList { get; set; }
        public List<PathPair> OCResRestorePathList { get; set; }
        public List<PathPair> OCResBackupPathList { get; set; }

        /// <summary>
        /// Every list starts empty rather than null, so a newly built setting can be iterated and
        /// filled without null checks.
        /// </summary>
        public BackupSetting()
        {
            DipoleRestoreFilePathList = new List<PathPair>();
            DipoleBackupFilePathList = new List<PathPair>();
            UICRestoreRegisterPathList = new List<PathPair>();
            UICBackupRegisterPathList = new List<PathPair>();
            OCResRestorePathList = new List<PathPair>();
            OCResBackupPathList = new List<PathPair>();
        }

        /// <summary>
        /// Convert all Path of BackupSetting.xml into real path.
        /// </summary>
        public void ConvertPath()
        {
            // A list that has been set to null is skipped instead of throwing, and an empty list
            // runs zero iterations; each of the five blocks below follows the same rule.
            if (DipoleRestoreFilePathList != null)
            {
                for (int j = 0; j < DipoleRestoreFilePathList.Count; j++)
                {
                    // PathPair is a struct, so the indexer returns a copy. The changed copy must
                    // be written back into the list, or the conversion would be lost; each later
                    // block repeats this copy, change and store-back step.
                    PathPair listItem = DipoleRestoreFilePathList[j];
                    // Only the CNC side is converted; ZipPath stays as written because it names a
                    // place inside the zip.
                    listItem.CNCPath = Paths.ConvertPath(Paths.PathTarget.CNC_FolderPath, listItem.CNCPath);
                    DipoleRestoreFilePathList[j] = listItem;
                }
            }

            if (DipoleBackupFilePathList != null)
            {
                for (int j = 0; j < DipoleBackupFilePathList.Count; j++)
                {
                    PathPair listItem = DipoleBackupFilePathList[j];
                    listItem.CNCPath = Paths.ConvertPath(Paths.PathTarget.CNC_FolderPath, listItem.CNCPath);
                    DipoleBackupFilePathList[j] = listItem;
                }
            }

            if (UICRestoreRegisterPathList != null)
            {
                for (int j = 0; j < UICRestoreRegisterPathList.Count; j++)
                {
                    PathPair listItem = UICRestoreRegisterPathList[j];
                    listItem.CNCPath = Paths.ConvertPath(Paths.PathTarget.CNC_FolderPath, listItem.CNCPath);
                    UICRestoreRegisterPathList[j] = listItem;
                }
            }

            if (UICBackupRegisterPathList != null)
            {
                for (int j = 0; j < UICBackupRegisterPathList.Count; j++)
                {
                    PathPair listItem = UICBackupRegisterPathList[j];
                    listItem.CNCPath = Paths.ConvertPath(Paths.PathTarget.CNC_FolderPath, listItem.CNCPath);
                    UICBackupRegisterPathList[j] = listItem;
                }
            }

            if (OCResRestorePathList != null)
            {
                for (int j = 0; j < OCResRestorePathList.Count; j++)
                {
                    PathPair listItem = OCResRestorePathList[j];
                    listItem.CNCPath = Paths.ConvertPath(Paths.PathTarget.CNC_FolderPath, listItem.CNCPath);
                    OCResRestorePathList[j] = listItem;
                }
            }

            if (OCResBackupPathList != null)
            {
                for (int j = 0; j < OCResBackupPathList.Count; j++)
                {
                    PathPair listItem = OCResBackupPathList[j];
                    listItem.CNCPath = Paths.ConvertPath(Paths.PathTarget.CNC_FolderPath, listItem.CNCPath);
                    OCResBackupPathList[j] = listItem;
                }
            }
        }
    }
}
