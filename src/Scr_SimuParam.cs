/*
 * Provides a popup screen for editing simulation display settings inside an OCBrowser page loaded
 * from an XML file. The "DoSimuSetting" action runs LoadParamSet, which copies controller
 * registers into the page's input fields. Along the way it unpacks three packed colors into R, G
 * and B fields, a palette code and a swatch. The "DoOK" action runs SaveParamSet, which packs the
 * fields back and writes the registers. In between, each edit is checked by InputFormatRangeCheck
 * and then kept in step: a palette code fills R, G and B, an R, G or B edit recomputes the code,
 * and both refresh the matching Dis_ swatch. The browser field is created in On_Init and shared by
 * every other method.
 */
using Microsoft.Win32;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using System;
using System.Drawing;
using System.Windows.Forms;
using OpenCNC = Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Field keys follow a fixed pattern: the prefix Inp_Path, Inp_Cursor or Inp_Rapid plus R, G, B
    /// or Color, with the swatch named by swapping Inp for Dis. The helpers build these keys by
    /// string concatenation, so a renamed page component must be renamed here too.
    /// </summary>
    internal class Scr_SimuParam : ScreenBase
    {

        /// <summary>
        /// Created in On_Init, not in the constructor, so it is null before that; OnResize checks
        /// for this.
        /// </summary>
        Calleno.OpenCNC.Forms.OCBrowser m_ocbSimuParam;
        /// <summary>
        /// Sixteen rows of RGB text indexed by palette code 0–15, kept as strings because they are
        /// written straight into, and compared against, browser field text. Example: code 12 maps
        /// to "255","0","0".
        /// </summary>
        string[,] m_szColorArray;

        /// <summary>
        /// The palette is filled here, before CreateScreen, so ColorCodetoRGB and RGBtoColorCode
        /// can use it whenever the browser exists.
        /// </summary>
        public Scr_SimuParam()
        {
            m_szColorArray = new string[,] {{"0","0","0"}, {"0","0","128"}, {"0","128","0"}, {"0","128","128"},
               {"128","0","0"}, {"128","0","128"}, {"128","128","0"}, {"192","192","192"}, {"128","128","128"},
               {"0","0","255"}, {"0","255","0"},   {"0","255","255"}, {"255","0","0"},   {"255","0","255"},
               {"255","255","0"}, {"255","255","255"} };

            //Initial All the Components
            CreateScreen();
        }

        /// <summary>
        /// Stops page updates and refresh while hidden; On_Show turns both back on, so the two must
        /// stay paired.
        /// </summary>
        protected override void On_Hide(object sender, OpenCNC.Forms.ActionEventArgs e)
        {
            //Note: avoid reference error
            m_ocbSimuParam.UnRegisterPageUpdateInfo();
            m_ocbSimuParam.RefreshEnabled = false;
            // An empty hint clears whatever text OCB_SimuParam_OnHintChanged last pushed.
            RaisePutHint(null, new HintEventArgs(""));
        }

        protected internal override void SetChildFocus()
        {
            this.m_ocbSimuParam.Focus();
        }

        /// <summary>
        /// Creates and wires the browser. Refresh stays off here and is enabled only by On_Show.
        /// </summary>
        protected override void On_Init()
        {
            //Init Browser
            m_ocbSimuParam = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbSimuParam);
            m_ocbSimuParam.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            // These bounds are provisional: the OnResize call below replaces them with the client
            // rectangle from GetClientRect.
            m_ocbSimuParam.Location = new Point(0, 20);
            m_ocbSimuParam.Size = new Size(Width, Height);
            m_ocbSimuParam.BorderStyle = BorderStyle.Fixed3D;
            m_ocbSimuParam.BackColor = Color.FromArgb(64, 128,128 );
            m_ocbSimuParam.OnRequestEdit += new OCBrowser.RequestEditEventHandler(m_ocbSimuParam_OnRequestEdit);
            m_ocbSimuParam.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_SimuParam_OnHintChanged);
            m_ocbSimuParam.RefreshEnabled = false;

            m_ocbSimuParam.XmlDefaultSize = new Size(635,423);

            //force resize to quit the border
            OnResize(null);

            //Init Browser Pages
            m_ocbSimuParam.LoadPage(Paths.Res.RePath(@"Screen\SimuParam\Brw_SimuParam_Main.xml"), true);
        }  
        
        /// <summary>
        /// Registers page updates before making the browser visible and enabling refresh, the
        /// reverse of On_Hide.
        /// </summary>
        protected override void On_Show()
        {
            PutTitleString(ResMap.Lookup("MMI::Simu::ParamSet"));
            m_ocbSimuParam.RegisterPageUpdateInfo();
            m_ocbSimuParam.Visible = true;
            m_ocbSimuParam.RefreshEnabled = true;
        }

        /// <summary>
        /// Fits the browser to the client rectangle. The null check covers resizes that arrive
        /// before On_Init creates it, and On_Init calls this with a null argument to apply the fit
        /// once.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle tempRect = base.GetClientRect(); ;
            if (m_ocbSimuParam != null)
            {
                m_ocbSimuParam.Location = new Point(tempRect.X, tempRect.Y);
                m_ocbSimuParam.Size = new Size(tempRect.Width, tempRect.Height);
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Sets the popup geometry and binds the two page actions. DoSimuSetting loads registers
        /// into the page and DoOK writes them back; within this class only SaveParamSet writes the
        /// registers.
        /// </summary>
        void CreateScreen()
        {
            ClientSize = ReLayout.Size(724, 410);
            ScreenName = "SimuParam";
            SetPopupbase(true);
            Location = ReLayout.Point(80, 55);
            Size = ReLayout.Size(640, 450);
         
            AddAction("DoSimuSetting", this.SwitchSimuParamScr);
            AddAction("DoOK", this.SaveParamSet);

            m_szHelpFile = ScreenName;

        }        

        /// <summary>
        /// Reloads every field from the registers each time, so edits not confirmed with DoOK are
        /// lost on the next switch.
        /// </summary>
        void SwitchSimuParamScr(object sender, EventArgs e)
        {
            RaiseSwitchScreen();

            LoadParamSet();

            m_ocbSimuParam.Focus();
        }

        /// <summary>
        /// Forwards the browser's current hint text to the screen's hint line.
        /// </summary>
        void OCB_SimuParam_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(null, new HintEventArgs(m_ocbSimuParam.HintLine));
        }

        /// <summary>
        /// Handles an edit on the focused component: it reads the input line, validates it, writes
        /// it into the component and then updates linked fields. Only the default branch sets
        /// e.bHandled.
        /// </summary>
        void m_ocbSimuParam_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            m_szInputLineValue = RaiseReadInputLine();
            // An empty input line leaves the field unchanged and shows no message.
            if (m_szInputLineValue.Length == 0) return ;

            //check input format
            if (!InputFormatRangeCheck(m_szInputLineValue, e.ComponentName))
            {
                // Every validation failure shows the same numbers-only message, including a
                // palette code out of range.
                ShowMessageBox.Show(ResMap.Lookup("MMI::ErrNumberOnly"));
                return;
            }

            switch (e.ComponentName)
            {
                // Palette code edits. The range check has already limited the code to 0–15 (1–15
                // for Rapid), so the palette index is in bounds.
                case "Inp_PathColor":
                case "Inp_CursorColor":
                case "Inp_RapidColor":

                    m_ocbSimuParam.ComponentProperty[e.ComponentName + ".Value"] = m_szInputLineValue;
                    // Strips the Color suffix to get the group prefix, e.g. Inp_CursorColor
                    // becomes Inp_Cursor; the helpers extend this prefix with R, G, B or Color.
                    string PlainName = e.ComponentName.Substring(0, e.ComponentName.LastIndexOf("Color"));
                    ColorCodetoRGB(Num.FastIntParse(m_szInputLineValue), PlainName);
                    UpdateDisplayColor(PlainName);
                    break;                   

                case "Inp_PathR":
                case "Inp_PathG":
                case "Inp_PathB":
                case "Inp_CursorR":
                case "Inp_CursorG":
                case "Inp_CursorB":
                case "Inp_RapidR":
                case "Inp_RapidG":
                case "Inp_RapidB":

                    //backup origin value
                    string szBackupValue = m_ocbSimuParam.ComponentProperty[e.ComponentName + ".Value"];

                    // The new value is written before RapidColorCheck because that check reads all
                    // three Rapid fields from the browser. On failure, the saved backup restores
                    // the old value.
                    m_ocbSimuParam.ComponentProperty[e.ComponentName + ".Value"] = m_szInputLineValue;
                    // Only the Rapid group rejects black. Example: with Rapid G and B at 0,
                    // entering 0 for R gives a sum of 0, so the edit is undone.
                    if (e.ComponentName.StartsWith("Inp_Rapid") && (!RapidColorCheck()))
                    {
                        m_ocbSimuParam.ComponentProperty[e.ComponentName + ".Value"] = szBackupValue;
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Simu::RapidColorHint"));
                        return;
                    }

                    // Dropping the last character turns Inp_RapidG into Inp_Rapid. RGBtoColorCode
                    // then sets the code field to the matching palette index, or to "-" when the
                    // triple is not in the palette.
                    PlainName = e.ComponentName.Substring(0, e.ComponentName.Length - 1);
                    RGBtoColorCode(PlainName);
                    UpdateDisplayColor(PlainName);
                    break;

                // Angles and limits reach this branch after their double check. DrawMode,
                // Quadrant, SimuMode, Start and End are not listed in InputFormatRangeCheck, so
                // they are stored as typed.
                default:
                    m_ocbSimuParam.ComponentProperty[e.ComponentName + ".Value"] = m_szInputLineValue;
                    e.bHandled = true;
                    break;
            }

        }

        /// <summary>
        /// Unpacks each color register with B in the low byte, G in the next byte and R above it.
        /// Example: 16744448 % 256 gives B = 0; 65408 % 256 gives G = 128; the remaining 255 is R.
        /// The swatch therefore gets "255,128,0".
        /// </summary>
        void LoadParamSet()
        {
            int nRegValue = Cnc.RegistryVar[4001];
            int iColor, iTemp, nTemp, iRed;    

            iTemp = nRegValue % 256;
            nTemp = nRegValue / 256;
            m_ocbSimuParam.ComponentProperty["Inp_PathB.Value"] = iTemp.ToString();

            iColor = nTemp % 256;
            nTemp = nTemp / 256;
            m_ocbSimuParam.ComponentProperty["Inp_PathG.Value"] = iColor.ToString();

            iRed = nTemp % 256;
            nTemp = nTemp / 256;
            m_ocbSimuParam.ComponentProperty["Inp_PathR.Value"] = iRed.ToString();
            m_ocbSimuParam.ComponentProperty["Dis_PathColor.BackColor"] = iRed.ToString() + "," + iColor.ToString() + "," + iTemp.ToString();
            // The swatch is written directly; the palette code is then derived from the R, G and B
            // text just set.
            RGBtoColorCode("Inp_Path");

            nRegValue = Cnc.RegistryVar[4002];
            iTemp = nRegValue % 256;
            nTemp = nRegValue / 256;
            m_ocbSimuParam.ComponentProperty["Inp_CursorB.Value"] = iTemp.ToString();

            iColor = nTemp % 256;
            nTemp = nTemp / 256;
            m_ocbSimuParam.ComponentProperty["Inp_CursorG.Value"] = iColor.ToString();

            iRed = nTemp % 256;
            nTemp = nTemp / 256;
            m_ocbSimuParam.ComponentProperty["Inp_CursorR.Value"] = iRed.ToString();
             m_ocbSimuParam.ComponentProperty["Dis_CursorColor.BackColor"] = iRed.ToString() + "," + iColor.ToString() + "," + iTemp.ToString();
            RGBtoColorCode("Inp_Cursor");

            nRegValue = Cnc.RegistryVar[4008];
            // Rapid uses masks and shifts instead of % and /; for non-negative register values
            // both give the same bytes.
            iTemp = nRegValue & 0xFF;
            m_ocbSimuParam.ComponentProperty["Inp_RapidB.Value"] = iTemp.ToString();
            iColor = (nRegValue >> 8) & 0xFF;
            m_ocbSimuParam.ComponentProperty["Inp_RapidG.Value"] = iColor.ToString();
            iRed = (nRegValue >> 16) & 0xFF;
            m_ocbSimuParam.ComponentProperty["Inp_RapidR.Value"] = iRed.ToString();
            m_ocbSimuParam.ComponentProperty["Dis_RapidColor.BackColor"] = iRed.ToString() + "," + iColor.ToString() + "," + iTemp.ToString();
            RGBtoColorCode("Inp_Rapid");

            // The remaining registers are shown as plain integers, except Start and End, which are
            // read as strings.
            m_ocbSimuParam.ComponentProperty["Inp_VertAngle.Value"] = Cnc.RegistryVar[4031].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_HoriAngle.Value"] = Cnc.RegistryVar[4032].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_XMin.Value"] = Cnc.RegistryVar[4033].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_YMin.Value"] = Cnc.RegistryVar[4034].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_ZMin.Value"] = Cnc.RegistryVar[4035].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_XMax.Value"] = Cnc.RegistryVar[4036].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_YMax.Value"] = Cnc.RegistryVar[4037].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_ZMax.Value"] = Cnc.RegistryVar[4038].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_DrawMode.Value"] = Cnc.RegistryVar[4000].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_Quadrant.Value"] = Cnc.RegistryVar[4003].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_SimuMode.Value"] = Cnc.RegistryVar[4030].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_Start.Value"] = Cnc.RegistryVar.GetString(4004);
            m_ocbSimuParam.ComponentProperty["Inp_End.Value"] = Cnc.RegistryVar.GetString(4006);
        }

        /// <summary>
        /// Packs each color group back as (R*256+G)*256+B, the inverse of LoadParamSet; an empty R,
        /// G or B field counts as 0. Example: R 255, G 128, B 0 gives (65280+128)*256 = 16744448.
        /// </summary>
        void SaveParamSet(object sender, EventArgs e)
        {
            int iRegValue, iColor, iTemp,nTemp;

            //Toolpath
            iColor = 0;iTemp = 0;nTemp = 0;iRegValue = 0;
            // The variables are reset at the start of each group, so an empty field yields 0
            // rather than the previous group's value.
            if (m_ocbSimuParam.ComponentProperty["Inp_PathR.Value"].Length != 0)
            {
                iColor = Num.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_PathR.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_PathG.Value"].Length != 0)
            {
                iTemp = Num.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_PathG.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_PathB.Value"].Length != 0)
            {
                nTemp = Num.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_PathB.Value"]);
            }
            iRegValue = ((iColor * 256 + iTemp) * 256) + nTemp;
            Cnc.RegistryVar[4001] = iRegValue;
           
            //Cursor
            iColor = 0;iTemp = 0;nTemp = 0;iRegValue = 0;
            if (m_ocbSimuParam.ComponentProperty["Inp_CursorR.Value"].Length != 0)
            {
                iColor = Num.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_CursorR.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_CursorG.Value"].Length != 0)
            {
                iTemp = Num.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_CursorG.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_CursorB.Value"].Length != 0)
            {
                nTemp = Num.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_CursorB.Value"]);
            }
            iRegValue = ((iColor * 256 + iTemp) * 256) + nTemp;
            Cnc.RegistryVar[4002] = iRegValue;

            //Rapid
            iColor = 0; iTemp = 0; nTemp = 0; iRegValue = 0;
            if (m_ocbSimuParam.ComponentProperty["Inp_RapidR.Value"].Length != 0)
            {
                iColor = Num.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_RapidR.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_RapidG.Value"].Length != 0)
            {
                iTemp = Num.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_RapidG.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_RapidB.Value"].Length != 0)
            {
                nTemp = Num.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_RapidB.Value"]);
            }
            // The same packing written with shifts: 255<<16 | 128<<8 | 0 also gives 16744448.
            iRegValue = (iColor << 16) | (iTemp << 8) | nTemp;
            Cnc.RegistryVar[4008] = iRegValue;

            // An empty field leaves its register unchanged. Angles and limits are parsed as double
            // and cast to int, which truncates toward zero: "12.7" stores 12 and "-3.9" stores -3.
            if (m_ocbSimuParam.ComponentProperty["Inp_VertAngle.Value"].Length != 0)
            {
                Cnc.RegistryVar[4031] = (int)(Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_VertAngle.Value"]));
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_HoriAngle.Value"].Length != 0)
            {
                Cnc.RegistryVar[4032] = (int)(Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_HoriAngle.Value"]));
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_XMin.Value"].Length != 0)
            {
                Cnc.RegistryVar[4033] = (int)(Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_XMin.Value"]));
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_YMin.Value"].Length != 0)
            {
                Cnc.RegistryVar[4034] = (int)(Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_YMin.Value"]));
            }
            if(m_ocbSimuParam.ComponentProperty["Inp_ZMin.Value"].Length != 0)
            {
                Cnc.RegistryVar[4035] = (int)(Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_ZMin.Value"]));
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_XMax.Value"].Length != 0)
            {
                Cnc.RegistryVar[4036] = (int)(Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_XMax.Value"]));
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_YMax.Value"].Length != 0)
            {
                Cnc.RegistryVar[4037] = (int)(Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_YMax.Value"]));
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_ZMax.Value"].Length != 0)
            {
                Cnc.RegistryVar[4038] = (int)(Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_ZMax.Value"]));
            }
            // These three are parsed as integers; InputFormatRangeCheck does not check them.
            if (m_ocbSimuParam.ComponentProperty["Inp_DrawMode.Value"].Length != 0)
            {
                Cnc.RegistryVar[4000] = Num.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_DrawMode.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_Quadrant.Value"].Length != 0)
            {
                Cnc.RegistryVar[4003] = Num.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_Quadrant.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_SimuMode.Value"].Length != 0)
            {
                Cnc.RegistryVar[4030] = Num.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_SimuMode.Value"]);
            }
            // Start and End text is stored only when it is 1 to 7 characters long; an empty or
            // longer value stores a single space instead, so an 8-character entry becomes " ".
            if (m_ocbSimuParam.ComponentProperty["Inp_Start.Value"].Length > 0 && m_ocbSimuParam.ComponentProperty["Inp_Start.Value"].Length < 8)
            {
                Cnc.RegistryVar.PutString(4004, m_ocbSimuParam.ComponentProperty["Inp_Start.Value"]);
            }
            else
            {
                Cnc.RegistryVar.PutString(4004, " ");
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_End.Value"].Length > 0 && m_ocbSimuParam.ComponentProperty["Inp_End.Value"].Length < 8)
            {
                Cnc.RegistryVar.PutString(4006, m_ocbSimuParam.ComponentProperty["Inp_End.Value"]);
            }
            else
            {
                Cnc.RegistryVar.PutString(4006, " ");
            }
        }

        /// <summary>
        /// Returns false only when a listed component's text fails its rule; any other component
        /// name passes. Palette codes and R, G, B values must be non-negative integers, while
        /// coordinates and angles need only parse as double, so negative and fractional values
        /// pass.
        /// </summary>
        bool InputFormatRangeCheck(string szValue, string szComponentName)
        {
            int nInput = Num.FastIntParse(szValue);
            bool isNormalInt = Num.isNonNegativeInt(szValue);

            switch (szComponentName)
            {
                case "Inp_PathColor":
                case "Inp_CursorColor":
                    {
                        if (isNormalInt == false)
                        {
                            return false;
                        }
                        if (nInput < 0 || nInput > 15)
                        {
                            return false ;
                        }
                        break;
                    }
                // Rapid code 0 is excluded because palette row 0 is 0,0,0, the same triple
                // RapidColorCheck rejects.
                case "Inp_RapidColor":
                    {
                        if (isNormalInt == false)
                        {
                            return false;
                        }
                        if (nInput < 1 || nInput > 15)
                        {
                            return false;
                        }
                        break;
                    }              

                case "Inp_PathR":
                case "Inp_PathG":
                case "Inp_PathB":
                case "Inp_CursorR":
                case "Inp_CursorG":
                case "Inp_CursorB":
                case "Inp_RapidR":
                case "Inp_RapidG":
                case "Inp_RapidB":
                    {
                        if (isNormalInt == false)
                        {
                            return false;
                        }
                        if (nInput < 0 || nInput > 255)
                        {
                            return false;
                        }
                        break;
                    }

                case "Inp_VertAngle":
                case "Inp_HoriAngle":
                case "Inp_XMin":
                case "Inp_YMin":
                case "Inp_ZMin":
                case "Inp_XMax":
                case "Inp_YMax":
                case "Inp_ZMax":
                    {
                        double dInput;
                        if (!double.TryParse(szValue, out dInput))
                        {
                            return false;
                        }
                        break;
                    }
            }

            return true;
        }

        /// <summary>
        /// Reads the three Rapid fields from the browser and rejects only a sum of zero. Example:
        /// 0,0,0 fails while 0,0,1 passes.
        /// </summary>
        bool RapidColorCheck()
        {
            int nR, nG, nB;
            nR = Num.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_RapidR.Value"]);
            nG = Num.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_RapidG.Value"]);
            nB = Num.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_RapidB.Value"]);

            if ((nR + nG + nB) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies palette row nColourNumber into the group's R, G and B fields. Callers must pass
        /// 0–15, as the edit handler does after its range check. Example: 9 with Inp_Path sets
        /// 0,0,255.
        /// </summary>
        void ColorCodetoRGB(int nColourNumber, string szName)
        {
            m_ocbSimuParam.ComponentProperty[szName + "R.Value"] = m_szColorArray[nColourNumber, 0];
            m_ocbSimuParam.ComponentProperty[szName + "G.Value"] = m_szColorArray[nColourNumber, 1];
            m_ocbSimuParam.ComponentProperty[szName + "B.Value"] = m_szColorArray[nColourNumber, 2];
        }

        /// <summary>
        /// Scans the 16 rows in order and writes the first exact match as the code. The comparison
        /// is on strings, so only the spelling used in the palette matches. A triple outside the
        /// palette, e.g. 10,20,30, shows "-".
        /// </summary>
        void RGBtoColorCode(string szName)
        {
            for (int i = 0; i < 16; i++)
            {
                if (m_ocbSimuParam.ComponentProperty[szName + "R.Value"] == m_szColorArray[i, 0] &&
                    m_ocbSimuParam.ComponentProperty[szName + "G.Value"] == m_szColorArray[i, 1] &&
                    m_ocbSimuParam.ComponentProperty[szName + "B.Value"] == m_szColorArray[i, 2])
                {
                    m_ocbSimuParam.ComponentProperty[szName + "Color.Value"] = i.ToString();
                    return;
                }
            }

            m_ocbSimuParam.ComponentProperty[szName + "Color.Value"] = "-";
        }

        /// <summary>
        /// Builds the swatch color as "R,G,B" from the current fields. Replacing Inp with Dis maps
        /// Inp_Rapid to Dis_Rapid, giving the key Dis_RapidColor.BackColor, the same key
        /// LoadParamSet writes.
        /// </summary>
        void UpdateDisplayColor(string szName)
        {
            string R = m_ocbSimuParam.ComponentProperty[szName + "R.Value"];
            string G = m_ocbSimuParam.ComponentProperty[szName + "G.Value"];
            string B = m_ocbSimuParam.ComponentProperty[szName + "B.Value"];
            string szDisplayComponent = szName.Replace("Inp", "Dis");
            m_ocbSimuParam.ComponentProperty[szDisplayComponent + "Color.BackColor"] = R + "," + G + "," + B;

        }
    }
}
