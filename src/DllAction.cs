/*
 * Maps action IDs to methods in external assemblies and runs them for a screen. Each static
 * DoAction call first rebuilds the action table. It scans the DllAction.config file under each
 * resource root in Res.ListRes and then the project file, copying each DllAction element inside a
 * DllActionDecl block into a small XML fragment. A DllActionUtil parses that fragment into five
 * string settings. The first entry whose ID matches invokes the named procedure through LDFS,
 * passing a DllActionParameter built from the screen and, in the longer overload, the browser and
 * input strings.
 */
using System;
using System.Collections.Generic;
using static Calleno.MMICommon.Paths;
using System.IO;
using System.Xml;
using System.Security;
using Calleno.MMICommon.Tools;
using System.Resources;
using LDFS;

namespace Calleno.MMICommon
{
    class DllAction
    {
        /// <summary>
        /// Rebuilt from scratch by PreLoad on every DoAction call, so config edits apply to the
        /// next action. IDs are unique in it because PreLoad keeps only the first entry for each
        /// ID.
        /// </summary>
        static List<DllActionUtil> DllActionList;
        public static void DoAction(string DllActionID, ScreenBase screen,Calleno.OpenCNC.Forms.OCBrowser scr_browser, string focusname, string inputstring, string oldinputstring)
        {
            PreLoad();

            for (int i = 0; i < DllActionList.Count; i++)
            {
                DllActionUtil _DllActionUtil = DllActionList[i];
                // Only the first match runs; an unknown ID does nothing and raises no error.
                if (Str.Equ(_DllActionUtil.DllActionID, DllActionID))
                {
                    _DllActionUtil.DoAction(screen,scr_browser,focusname,inputstring,oldinputstring);
                    break;
                }
            }
        }

        public static void DoAction(string DllActionID, ScreenBase screen)
        {
            PreLoad();

            for (int i = 0; i < DllActionList.Count; i++)
            {
                DllActionUtil _DllActionUtil = DllActionList[i];
                if (Str.Equ(_DllActionUtil.DllActionID, DllActionID))
                {
                    _DllActionUtil.DoAction(screen);
                    break;
                }
            }
        }

        static void PreLoad()
        {
            DllActionList = new List<DllActionUtil>();

            // safeData collects the rebuilt markup of the current DllAction element and is cleared
            // only after its end tag. DllActionDeclFlag tells whether the reader is inside a
            // non-empty DllActionDecl block.
            String safeData = "";
            String szData;
            Boolean DllActionDeclFlag = false;
            //File List
            List<String> DllActionConfigPath = new List<string>();

            //In Path [resource]\Common\DllAction\Config\DllAction.config
            for (int i = 0; i < Res.ListRes.Count; i++)
            {
                // Resource roots are scanned in list order and the project file is added last. For
                // a duplicate ID, a resource config wins over the project file, and an earlier
                // root wins over a later one.
                if (File.Exists(Res.ListRes[i] + "\\Common\\DllAction\\Config\\DllAction.config"))
                {
                    DllActionConfigPath.Add(Res.ListRes[i] + "\\Common\\DllAction\\Config\\DllAction.config");
                }
            }

            if (File.Exists(Res.Maker.RePath("Common\\AppData\\Project.beproj")))
            {
                DllActionConfigPath.Add(Res.Maker.RePath("Common\\AppData\\Project.beproj"));
            }

    
            //Read
            for (int i = 0; i < DllActionConfigPath.Count; i++)
            {
                XmlTextReader xmlR = new XmlTextReader(DllActionConfigPath[i]);
                // With a null resolver the reader does not fetch external DTDs or entities
                // referenced by the file.
                xmlR.XmlResolver = null;

                try
                {
                while (xmlR.Read())
                     {
                         switch (xmlR.NodeType)
                         {
                             case XmlNodeType.Element:
                                 if (xmlR.Name == "DllActionDecl")
                                 {
                                     // A self-closing <DllActionDecl/> has no end tag, so the flag
                                     // is set only when a matching end element will later clear
                                     // it.
                                     DllActionDeclFlag = !xmlR.IsEmptyElement;
                                     break;
                                 }

                                 // Elements outside a declaration block are ignored. So is a
                                 // self-closing <DllAction/>, which has no end tag to trigger
                                 // creating an entry.
                                 if (DllActionDeclFlag == false || (xmlR.IsEmptyElement && xmlR.Name == "DllAction"))
                                 {
                                     break;
                                 }

                                 //Splice current node name
                                 szData = xmlR.Name;
                                 //Read current node attribute count
                                 Int32 m = xmlR.AttributeCount;
                                 // Captured before moving to the attributes, because once the
                                 // reader sits on an attribute IsEmptyElement no longer describes
                                 // the element.
                                 Boolean isEmpty = xmlR.IsEmptyElement;
                                 //Splice current node attributes
                                 for (Int32 j = 0; j < m; j++)
                                 {
                                     xmlR.MoveToNextAttribute();
                                     // The reader returns attribute values unescaped, so they are
                                     // escaped again; otherwise a value containing & or < would
                                     // make LoadXml fail on the fragment.
                                     szData += " " + xmlR.Name + "=\"" + SecurityElement.Escape(xmlR.Value) + "\"";
                                 }
                                 // Example: an element FileName with attribute a="1" becomes
                                 // <FileName a="1">, and an empty element ends in "/>" instead.
                                 szData = '<' + szData + (isEmpty ? "/>" : ">");

                                 //splice
                                 safeData += szData;
                                 break;

                             case XmlNodeType.Text:
                                 if (DllActionDeclFlag == true)
                                 {
                                     // Text is escaped for the same reason as attribute values.
                                     safeData += SecurityElement.Escape(xmlR.Value);
                                 }
                                 break;

                             case XmlNodeType.EndElement:
                                 if (xmlR.Name == "DllActionDecl")
                                 {
                                     DllActionDeclFlag = false;
                                     break;
                                 }

                                 if (DllActionDeclFlag == false)
                                 {
                                     break;
                                 }

                                 // A closing tag is added for each element inside the block, so
                                 // the fragment nests as the source does.
                                 safeData += "</" + xmlR.Name + ">\r\n";


                                 //Consolidate
                                 Boolean ProcessFlag = false;
                                 // At the end of a DllAction element the collected fragment is
                                 // parsed. A new entry is dropped if its ID is already loaded, but
                                 // the buffer is cleared either way.
                                 if (xmlR.Name == "DllAction")
                                 {
                                    DllActionUtil buDllAction=new DllActionUtil(safeData, DllActionConfigPath[i]);
                                    for(int queue=0;queue<DllActionList.Count;queue++)
                                    {
                                        if(buDllAction.DllActionID==DllActionList[queue].DllActionID)
                                         {
                                             ProcessFlag=true;
                                             break;
                                         }

                                    }

                                    if(ProcessFlag==false) 
                                    DllActionList.Add(new DllActionUtil(safeData,DllActionConfigPath[i]));
                                    safeData = "";
                                 }

                                 break;
                             case XmlNodeType.Attribute:
                                 break;
                             default:
                                 break;
                         }
                     }
                }
                finally
                {
                    // Closing in finally frees the file even when malformed XML makes Read throw;
                    // that exception propagates out of PreLoad and DoAction.
                    xmlR.Close();
                }
            }
        }

    }

    /// <summary>
    /// Holds one action's settings in m_szArrayUtil, indexed in parallel with the element names in
    /// m_szArrayIndex.
    /// </summary>
    class DllActionUtil
    {
        /// <summary>
        /// The position of a name gives its slot: 0 ID, 1 FileName, 2 NameSpace, 3 ClassName, 4
        /// ProcName.
        /// </summary>
        String[] m_szArrayIndex = new String[]{
            "ID",
            "FileName",
            "NameSpace",
            "ClassName",
            "ProcName",
        };
        String[] m_szArrayUtil = new String[]{
            "",//ID
            "",//FileName
            "",//NameSpace
            "",//ClassName
            "",//ProcName
        };
        public String DllActionID
        {
            get { return m_szArrayUtil[0]; }
        }

        //Analysis
        public DllActionUtil(String DataIn, String configDir)
        {
            // LoadXml throws on a malformed fragment. The variable i holds the slot of the latest
            // start element, and each text node goes into that slot. Text under an unlisted
            // element (index -1) is discarded, and a repeated element overwrites the earlier
            // value.
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            xDoc.LoadXml(DataIn);
            XmlNodeReader xR = new XmlNodeReader(xDoc);
            int i = -1;
            while (xR.Read())
            {
                switch (xR.NodeType)
                {
                    case XmlNodeType.Element:
                        i = Array.IndexOf(m_szArrayIndex, xR.Name);
                        break;

                    case XmlNodeType.Text:

                        if (i < 5 && i > -1)
                        {
                            // The match is case-insensitive. For a config at
                            // ...\Common\DllAction\Config\DllAction.config, the directory
                            // ...\Common\DllAction\Config becomes ...\Common\DllAction\Dll\ and
                            // the file name is appended. Replace changes every "Config" in the
                            // directory. Project-file entries keep FileName as written.
                            if (i == 1 && configDir.ToUpper().IndexOf("\\COMMON\\DLLACTION") > 0)
                            {
                                this.m_szArrayUtil[i] = Path.GetDirectoryName(configDir).Replace("Config", "Dll\\") + xR.Value;

                            }
                            else
                            {
                                this.m_szArrayUtil[i] = xR.Value;
                            }


                        }
                        break;

                    default:
                        break;

                }
            }
        }

        public void DoAction(ScreenBase screen, Calleno.OpenCNC.Forms.OCBrowser _scr_browser, String _focusname, String _inputstring, String _oldinputstring)
        {
            // If any setting is empty, the action returns silently, so an entry missing any of the
            // five elements never runs.
            for (int i = 0; i < m_szArrayUtil.Length; i++)
            {
                String szTemp = m_szArrayUtil[i];
                if (szTemp.Length <= 0)
                {
                    return;
                }
            }

            LDFS.LDFS mLDFS = new LDFS.LDFS(); //instantiation DLL
            try
            {
                mLDFS.Invoke(this.m_szArrayUtil[1], this.m_szArrayUtil[2], this.m_szArrayUtil[3],
                    this.m_szArrayUtil[4], new Object[] { new DllActionParameter(screen, _scr_browser, _focusname, _inputstring, _oldinputstring) });
            }
            catch (Exception ex)
            {
                // Rewrapping as a plain Exception keeps the original text and stack trace in the
                // message but drops the original exception type and inner exception.
                throw new Exception(ex.ToString());
            }
        }

        //Act
        public void DoAction(ScreenBase screen)
        {
            for (int i = 0; i < m_szArrayUtil.Length; i++)
            {
                String szTemp = m_szArrayUtil[i];
                if (szTemp.Length <= 0)
                {
                    return;
                }
            }

            LDFS.LDFS mLDFS = new LDFS.LDFS(); //instantiation DLL
            
            try
            {
                // Same checks and invocation as the longer overload, except that the parameter
                // carries only the screen.
                mLDFS.Invoke(this.m_szArrayUtil[1], this.m_szArrayUtil[2], this.m_szArrayUtil[3],
                    this.m_szArrayUtil[4], new Object[] { new DllActionParameter(screen) });
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }
    }
}
