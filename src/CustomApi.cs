/*
 * Runs text-defined custom actions against CNC storage and reads values from XML files. Action
 * strings are trimmed, upper-cased and split at "=" or at a keyword, and the first character of a
 * device reference picks the storage: R (PLC R register), P (Param), @ (GlobalVar), # (SystemVar
 * row 1) or L (RegistryVar). The rest is an index, optionally with ".bit". CustomDefineAction,
 * CustomSetDeviceStr, CustomSetDeviceValue and CustomPasswordCheck parse the strings, then hand
 * off to private helpers that read, write, add to, subtract from or scale the addressed storage.
 * Further helpers pick a fenu variant by machine type, resolve a storage reference to text, and
 * fold "ACN:"/"LNK:" candidates into a semicolon-separated command list.
 */
using System;
using System.Windows.Forms; // for DialogResult.OK
using System.Xml.Serialization;

using Calleno.OpenCNC;
using System.Runtime.InteropServices;


namespace Calleno.MMICommon
{
	public abstract partial class CustomApi
	{
        /// <summary> [依機型(銑/車)來做事]
        /// 
        /// 轉到 SystemFiles\Custom\Action.txt 所定義的 Command case 區塊
        /// * fenuname :
        /// 尋找 Action.txt 中 fenuname 指定的 case 區塊，進行後續 Command 的執行
        /// 其中，若 machineType = 銑床 (Index Type=0)，則依 FenuStyle 找名稱為 "fenuname_Mill" 或 "fenuname_Lathe" 的 case 區塊執行
        /// 若 machineType = 車床 (Index Type=1)，則找名稱為 "fenuname_" 加上機型名稱的 case 區塊執行
        /// * machineType :
        /// 指定機種類型 (銑床/車床)
        /// 銑床 Index Type=0
        /// 車床 Index Type=1
        /// </summary>
        public static void ChangeFenuDependOnType(string fenuname, int machineType)
        {
            switch (machineType)
            {
                // Any machineType other than the two handled values changes nothing.
                default:
                    break;

                case (int)CommonDefinition.FENUSTYLE_MACHINE.MACHINE_MILL:
                    
                    // In the mill case the suffix follows MMIConfig.FenuStyle, not machineType.
                    // Any style other than mill gives "_Lathe", so "Main" becomes "Main_Mill" or
                    // "Main_Lathe".
                    if ((int)MMIConfig.FenuStyle == (int)CommonDefinition.FENUSTYLE_MACHINE.MACHINE_MILL)
                    {
                        Sys.ActionCenter.ChangeFenu(fenuname + "_Mill");
                    }
                    else
                    {
                        Sys.ActionCenter.ChangeFenu(fenuname + "_Lathe");
                    }
                    break;

                case (int)CommonDefinition.FENUSTYLE_MACHINE.MACHINE_TURN:
                    // For example "Main" becomes "Main_" followed by the string form of
                    // Cnc.OptionProtect.Machine.
                    Sys.ActionCenter.ChangeFenu(fenuname + "_" + Calleno.OpenCNC.Cnc.OptionProtect.Machine);
                    break;
            }
        }


        //-----------------------------------------------------------------------------

		internal static string GetXmlNodeSubValue( string XmlFile, string NodeName, string SubName )
		{
            // Streams through the elements. Once a Name element's text matches NodeName, bFind
            // stays true, so the text of the first SubName element anywhere after that point is
            // returned. A missing file, no match or any read exception gives an empty string.
            XmlFile = Paths.Res.RePath(XmlFile);
			
			string r  = "";
			string n  = "";
			string sv = "";
			bool bFind = false;
			
			// A missing file returns before any reader is opened, so there is nothing to close.
			if ( false == System.IO.File.Exists(XmlFile) ) return sv;
			System.Xml.XmlTextReader xmlIn = CallenoDES.XmlReader(XmlFile);
						
			try
			{
                while ( xmlIn.Read() ) 
				{
					System.Xml.XmlNodeType nType = xmlIn.NodeType;
					
					switch ( nType )
					{
						case System.Xml.XmlNodeType.Element:

                            r = xmlIn.Name;

							if ( r == "Name" ) 
							{
                                // ReadString consumes the element's text and moves the reader on;
                                // the match test uses that text.
                                n = xmlIn.ReadString();
								
								// Matches text equal to NodeName, or text containing ".NodeName["
								// after at least one leading character. For example NodeName
								// "Feed" matches "Panel.Feed[2]".
								if ( n.IndexOf("."+NodeName+"[") > 0 || n == NodeName )
								{
									bFind = true;
								}
							}

							if ( bFind && r == SubName )
							{
                                sv = xmlIn.ReadString();
								// The reader is closed on each way out: an early hit, the end of
								// the file, and the catch block.
								xmlIn.Close();
								return sv;
							}

							break;

						default:
							break;
					}
				}
				xmlIn.Close();
				return sv;
			}
			catch
			{
				if ( xmlIn != null ) xmlIn.Close();
				return sv;
			}
		}

		internal static string GetXmlAttributeValue( string  XmlFile, string NodeName, string AttributeName )
		{
            // Reads the whole file. For every element named NodeName it walks the attributes, and
            // each hit overwrites attValue, so the value from the last matching element wins.
            // Missing file, no match or an exception give an empty string.
            XmlFile = Paths.Res.RePath(XmlFile);
			
			string attValue = "";
			
			if ( false == System.IO.File.Exists(XmlFile) ) return attValue;
			System.Xml.XmlTextReader xmlIn = CallenoDES.XmlReader(XmlFile);

			try
			{
                while ( xmlIn.Read() ) 
				{
					System.Xml.XmlNodeType nType = xmlIn.NodeType;

					if ( nType == System.Xml.XmlNodeType.Element && xmlIn.Name == NodeName ) 
					{
                        // MoveToNextAttribute leaves the reader on an attribute, and the outer
                        // Read carries on from there to the next node.
                        while (xmlIn.MoveToNextAttribute())
						{
							if ( xmlIn.Name == AttributeName ) attValue = xmlIn.Value;
						}
					}
				}
				xmlIn.Close();
				return attValue;
			}
			catch
			{
				if ( xmlIn != null ) xmlIn.Close();
				return attValue;
			}
		}
		
		internal static void CustomDefineAction( string Action )
		{
			// The action is upper-cased before parsing, so program names, block text and
			// executable names passed on below are upper case too.
			string Action1 = Action;
			Action1 = Action1.Trim();
			Action1 = Action1.ToUpper();

			string ActionName, ActionIndex;
			// The split is at the first "=". For example "assign_main = o1234" gives ActionName
			// "ASSIGN_MAIN" and ActionIndex "O1234".
			int p = Action1.IndexOf("=");

			if ( p >= 0 )
			{
				ActionName = Action1.Substring(0, p);
				ActionName = ActionName.Trim();

				ActionIndex = Action1.Substring(p + 1, Action1.Length - p - 1);
				ActionIndex = ActionIndex.Trim();

				switch ( ActionName.ToUpper() )
				{
					case "ASSIGN_MAIN":
						MMIApi.AssignMainProgram(ActionIndex);
						break;

					// ActionIndex names a storage parsed by ComApi.AnalysisStorage. Only R and L
					// are read as strings; any other type returns without assigning a program.
					case "ASSIGN_MAIN_STORAGE":
						
						string storageValue;
						ComApi.Storage storage = ComApi.AnalysisStorage(ActionIndex);
						switch ( storage.szType )
						{
							case "R":
                                storageValue = Calleno.OpenCNC.Cnc.PLC.RRegister.GetString(storage.nIndex);
								break;

							case "L":
                                storageValue = Calleno.OpenCNC.Cnc.RegistryVar.GetString(storage.nIndex);
								break;

							default:
								return;
						}
						
						MMIApi.AssignMainProgram(storageValue);
						break;

					case "EXECUTEBLOCK":
						Cnc.ExecuteBlocks(ActionIndex);
						break;

				}
			}

			// This test runs whether or not the "=" branch ran. For example "EXEC_TOOL" launches
			// TOOL.exe from the shared dotnet folder on DiskC.
			if ( Action1.StartsWith("EXEC_") )
			{
				ActionIndex = Action1.Substring(5, Action1.Length - 5);
				ActionIndex = ActionIndex.Trim();

				int nRtn = WinApi.CreateProcess(@"\DiskC\Shared\dotnet\" + ActionIndex + ".exe",
					"", (IntPtr)0, (IntPtr)0, 0, 0, (IntPtr)0, (IntPtr)0, (IntPtr)0, null);
		
				// A zero return from CreateProcess is treated as a launch failure and reported
				// with the diagnostic title.
				if (nRtn == 0)
				{
					ShowMessageBox.Show(ActionIndex + ".EXE Load Fail", ResMap.Lookup("MMI::Diagnostic::Title"));
					return;
				}
			}
		}
		
		internal static void CustomSetDeviceStr( string Action )
		{
			// Form is "DEST = SRC", where the first character of DEST is its kind and the rest its
			// index. For example "R10 = L5" copies the string held by L5 into R10. Text with no
			// "=" does nothing.
			string Action1 = Action;
			Action1 = Action1.Trim();
			Action1 = Action1.ToUpper();

			string DevName, DevValue, DevKind;
			int p = Action1.IndexOf("=");

			if ( p >= 0 )
			{
				DevName = Action1.Substring(0, p);
				DevName = DevName.Trim();

				DevValue = Action1.Substring(p + 1, Action1.Length - p - 1);
				DevValue = DevValue.Trim();

				DevKind = DevName.Substring(0, 1);
				DevName = DevName.Substring(1, DevName.Length - 1);
			
				ChangeDevStr(DevKind, DevName, DevValue);
			}
		}

		internal static void CustomSetDeviceValue( string Action )
		{
			// The forms below are tested one after another without else, so a single string can
			// match more than one of them. Exceptions from AddDevValue, MinusDevValue and these
			// Substring calls are not caught here.
			string Action1 = Action;
			Action1 = Action1.Trim();
			Action1 = Action1.ToUpper();

			string DevName, DevValue, DevKind;
			int p = Action1.IndexOf("=");

			// "R10 = 5" stores 5, "R10 = P3" copies Param 3, and "R10.3 = 1" sets bit 3;
			// ChangeDevValue does the value resolution and bit handling.
			if ( p >= 0 )
			{
				DevName = Action1.Substring(0, p);
				DevName = DevName.Trim();

				DevValue = Action1.Substring(p + 1, Action1.Length - p - 1);
				DevValue = DevValue.Trim();

				DevKind = DevName.Substring(0, 1);
				DevName = DevName.Substring(1, DevName.Length - 1);
			
				ChangeDevValue(DevKind, DevName, DevValue);
			}

			// "R10++" adds 1 and "R10--" subtracts 1. The two-character suffix is cut off before
			// the kind and index are split.
			if ( Action1.EndsWith("++") )
			{
				DevName = Action1.Substring(0, Action1.Length - 2);
				DevName = DevName.Trim();

				DevKind = DevName.Substring(0, 1);
				DevName = DevName.Substring(1, DevName.Length - 1);
			
				AddDevValue(DevKind, DevName, 1);
			}

			if ( Action1.EndsWith("--") )
			{
				DevName = Action1.Substring(0, Action1.Length - 2);
				DevName = DevName.Trim();

				DevKind = DevName.Substring(0, 1);
				DevName = DevName.Substring(1, DevName.Length - 1);
			
				MinusDevValue(DevKind, DevName, 1);
			}

			// "BLU @5" rescales global variable 5; BLUDevValue acts only on the @ kind.
			if ( Action1.StartsWith("BLU ") )
			{
				DevName = Action1.Substring(4, Action1.Length - 4);
				DevName = DevName.Trim();

				DevKind = DevName.Substring(0, 1);
				DevName = DevName.Substring(1, DevName.Length - 1);
			
                BLUDevValue(DevKind, DevName);
			}

			// ON, OFF and INV write "1", "0" and "-1" through ChangeDevValue. With a bit index, -1
			// toggles the bit; without one, -1 itself is stored.
			if ( Action1.StartsWith("ON ") )
			{
				DevName = Action1.Substring(3, Action1.Length - 3);
				DevName = DevName.Trim();

				DevKind = DevName.Substring(0, 1);
				DevName = DevName.Substring(1, DevName.Length - 1);
			
				ChangeDevValue(DevKind, DevName, "1");
			}

			if ( Action1.StartsWith("OFF ") )
			{
				DevName = Action1.Substring(4, Action1.Length - 4);
				DevName = DevName.Trim();

				DevKind = DevName.Substring(0, 1);
				DevName = DevName.Substring(1, DevName.Length - 1);
			
				ChangeDevValue(DevKind, DevName, "0");
			}

			if ( Action1.StartsWith("INV ") )
			{
				DevName = Action1.Substring(4, Action1.Length - 4);
				DevName = DevName.Trim();

				DevKind = DevName.Substring(0, 1);
				DevName = DevName.Substring(1, DevName.Length - 1);
			
				ChangeDevValue(DevKind, DevName, "-1");
			}

			// Substring(4) drops "ADD" and one following character. The "+" must be at position 2
			// or later so the kind and at least one index digit come first. For example "ADD
			// R10+5" gives kind R, index "10" and an amount of 5.
			if ( Action1.StartsWith("ADD") )
			{
				Action1 = Action1.Substring(4);
				Action1 = Action1.Trim();
				int p1  = Action1.IndexOf("+");
				if ( p1 <= 1 ) return;
				
				DevKind		= Action1.Substring(0, 1);
				DevName		= Action1.Substring(1, p1 - 1);
				string add	= Action1.Substring(p1 + 1);

				AddDevValue(DevKind, DevName, Num.FastIntParse(add));
				return;
			}

			// Substring(6) drops "MINUS" and one following character. For example "MINUS R10-5"
			// subtracts 5 from R10; a "-" at position 0 or 1 returns without change.
			if ( Action1.StartsWith("MINUS") )
			{
				Action1 = Action1.Substring(6);
				Action1 = Action1.Trim();
				int p1	= Action1.IndexOf("-");
				if ( p1 <= 1 ) return;
				
				DevKind		 = Action1.Substring(0, 1);
				DevName		 = Action1.Substring(1, p1 - 1);
				string minus = Action1.Substring(p1 + 1);

				MinusDevValue(DevKind, DevName, Num.FastIntParse(minus));
			}
		}

		/// <summary>
		/// 
		/// 檢查自訂動作 (action) 區塊中，參數指定的密碼
		/// </summary>
		/// <param name="Action"> 動作指令 </param>
		/// <returns> true=密碼正確，false=密碼錯誤 </returns>
		internal static bool CustomPasswordCheck( string Action )
		{
			// The optional pre-write uses the trimmed, upper-cased copy, but the password is taken
			// from the original Action text.
			string Action1 = Action;
			Action1 = Action1.Trim();
			Action1 = Action1.ToUpper();

			string DevName, DevValue, DevKind;
			
			string password = "";
			int p = Action1.IndexOf("=");

            // 有 SetDevice 型態字串
            //  ex. PasswordCheck = R100 = 9527
            //      檢查前 (按螢幕按鈕後)，先寫入 R100 的值為 9527
			if ( p >= 0 )
			{
				DevName = Action1.Substring(0, p);
				DevName = DevName.Trim();

				DevValue = Action1.Substring(p + 1, Action1.Length - p - 1);
				DevValue = DevValue.Trim();
				
				// Only an R target is written before the check; other kinds on the left of "=" are
				// ignored.
				if ( DevName.Substring(0, 1) == "R" )
				{
                    DevKind = DevName.Substring(0, 1);
                    DevName = DevName.Substring(1, DevName.Length - 1);

					ChangeDevValue(DevKind, DevName, DevValue);
				}
			}

            // 確定檢查的密碼值 (password)
            if (Tools.Str.Equ(Action.Substring(0, 1), "R")) // R100，代表密碼值要先寫入 R100，再讀取其值做密碼比對
			{
                DevValue = Action.Substring(1, Action.Length - 1);
				try
				{
                    // If the index cannot be parsed or read, the whole Action text becomes the
                    // expected password.
                    password = Calleno.OpenCNC.Cnc.PLC.RRegister[Num.FastIntParse(DevValue)].ToString();
				}
				catch { password = Action; }
			}
			else // Action=1234 代表密碼值是 1234
			{
                password = Action;
			}
			

            // 顯示訊息，要求輸入密碼
			
			InputBox.SetPasswordChar('*');
			// Masking is switched on for the prompt and reset to '\0' on every path out. Any
			// result other than OK returns false with no message; a wrong entry shows
			// PasswordError and also returns false. The comparison is an exact string match.
			if ( InputBox.Show(ResMap.Lookup("MMI::Parameter::PassInputHint"), ResMap.Lookup("MMI::Custom::Title"), "") 
				== DialogResult.OK )
			{
                // 比對輸入的密碼是否正確
				if ( InputBox.InputValue == password )
				{
					InputBox.SetPasswordChar('\0');
					return true;
				}
				else
				{
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::PasswordError"), ResMap.Lookup("MMI::Custom::Title"));
				}
			}

			InputBox.SetPasswordChar('\0');
			return false;
		}

		internal static string ProcessCycFileName(string Storage)
		{
			// Turns a storage reference into text. For example "R10" becomes the value of R
			// register 10 as a string. Another letter with a positive number, or a zero index such
			// as "R0", comes back trimmed but unchanged.
			string Storage1 = Storage.Trim();
			int nTemp = -1;
			try
			{
                // 只取 Storage1 = ? 變數顯示除了第一個字母的數字部分資料 => 如 R10 取 10
				nTemp = System.Convert.ToInt32(Storage1.Substring(1));
			}
			catch
			{
				// Text whose tail is not an integer, including an empty string where Substring(1)
				// throws, yields an empty result.
				Storage1 = "";
			}

            // 如果 Storage1 = R10，前面是 R 字母 => 得到 PLC Register R10 數值，即可當成代號預設值
			if ( nTemp > 0 )
			{
                // Only an upper-case 'R' is looked up.
                char cType = Storage1[0];
				if ( cType == 'R')
				{
                    Storage1 = Calleno.OpenCNC.Cnc.PLC.RRegister[nTemp].ToString();
				}
			}

            
			return Storage1;
		}

		
		internal static void ParseActions(string[] strCandidator, string szOption, ref string szCommands)
		{
			// A match is only searched for within the first 4 + szOption.Length characters, so the
			// option and tag must sit at the start of the candidate. For example, with szOption
			// "F1" and szCommands "X", "F1ACN:A,B" makes "X;A;B" and "F1LNK:Menu" then makes
			// "X;A;B;LNK_Menu".
			int nIndex = -1;

			for (int i = 0; i < strCandidator.Length; ++i)
			{
				string strOneCandidator = strCandidator[i];

				if ((nIndex = strOneCandidator.IndexOf(szOption + "ACN:", 0, Math.Min(4 + szOption.Length, strOneCandidator.Length))) != -1)// found.
				{
					// The length passed to Substring assumes the tag begins at index 0, which the
					// limited search window enforces.
					string strCmd = strOneCandidator.Substring(nIndex + 4 + szOption.Length, strOneCandidator.Length - 4 - szOption.Length);
					string[] strPackTestSet = strCmd.Split(",".ToCharArray());

					Byte nCount=0;
                    if (szCommands.Length != 0)
					{
                        szCommands += ";";
					}
					foreach (string strPackageTestAction in strPackTestSet)
					{						
                        szCommands += strPackageTestAction;
						nCount += 1;
						if (strPackTestSet.Length != nCount)
						{
                            szCommands += ";";
						}
					}
				}
				else if ((nIndex = strOneCandidator.IndexOf(szOption + "LNK:", 0, Math.Min(4 + szOption.Length, strOneCandidator.Length))) != -1)// found.
				{
					string strCmd = strOneCandidator.Substring(nIndex + 4 + szOption.Length, strOneCandidator.Length - 4 - szOption.Length);
                    if (szCommands.Length != 0)
					{
                        szCommands += ";";
					}
                    szCommands += "LNK_" + strCmd;
				}
			}

		}
		
		internal static int GetDevValue(string szStorageType, string szIndex)
		{
			// For R, an index like "10.3" reads bit 3 of R10. The mask is 2^3 = 8, so R10 = 12
			// (binary 1100) returns 1, and a clear bit falls through to return 0.
			int nIndex = Num.FastIntParse(szIndex);
			
			switch ( szStorageType.ToUpper() )
			{
				case "R":
                    string[] wnIndex = szIndex.Split(new Char[] { '.' });
                    if (wnIndex.Length > 1)
                    {
                        int nIndex1 = Num.FastIntParse(wnIndex[0]);
                        int nIndex2 = Num.FastIntParse(wnIndex[1]);
                        int nRegValue = Calleno.OpenCNC.Cnc.PLC.RRegister[nIndex1];
                        int nHitValue = (int)Math.Pow((double)2, (double)nIndex2);
                        if ((nRegValue & nHitValue) == nHitValue)
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        return Calleno.OpenCNC.Cnc.PLC.RRegister[nIndex];
                    }

					break;
				// P, @, # and L are read whole; @ and # go through Convert.ToInt32, and # always
				// uses SystemVar row 1. An unknown kind returns 0.
				case "P":
					return Calleno.OpenCNC.Cnc.Param[nIndex];
				case "@":
					return Convert.ToInt32(Calleno.OpenCNC.Cnc.GlobalVar[nIndex]);
				case "#":
					return Convert.ToInt32(Calleno.OpenCNC.Cnc.SystemVar[1, nIndex]);
				case "L":
					return Calleno.OpenCNC.Cnc.RegistryVar[nIndex];
			}
			
			return 0;
		}
		
		
		private static int GetDevValue(string DevValue)
		{			
			// A leading digit, '+' or '-' makes the text a literal number, so "-5" gives -5.
			// Otherwise the first character is a kind, so "P3" reads Param 3. Empty text or any
			// exception gives 0.
			try
			{
				DevValue = DevValue.Trim();
				if ( DevValue.Length == 0 )	return 0;

				string DevKind		= DevValue.Substring(0, 1);
                string DevName = "";
                char TempChar = Convert.ToChar(DevKind);
                if (TempChar >= '0' && TempChar <= '9' || TempChar == '+' || TempChar == '-') // 號碼
                {
                    return Num.FastIntParse(DevValue);	
                }
                else
                {
                    DevName = DevValue.Substring(1, DevValue.Length - 1);
                    return GetDevValue(DevKind, DevName);
                }	
            }
			catch { return 0; }
		}
		
		private static string GetDevStr(string DevValue)
		{
            string DevKind, DevName;
			int nIndex = 0;

            // Only R, @ and L have a string form here. Other kinds, empty text or any exception
            // return an empty string.
            try
            {
                DevValue = DevValue.Trim();
                if (DevValue.Length == 0) return "";

                DevKind = DevValue.Substring(0, 1);
                DevName = DevValue.Substring(1, DevValue.Length - 1);

                nIndex = Num.FastIntParse(DevName);

                switch (DevKind.ToUpper())
                {
                    case "R":
                        return Calleno.OpenCNC.Cnc.PLC.RRegister.GetString(nIndex);
                    case "@":
                        return Calleno.OpenCNC.Cnc.GlobalVar.GetString(nIndex);
                    case "L":
                        return Calleno.OpenCNC.Cnc.RegistryVar.GetString(nIndex);
                }
            }
            catch { return ""; }
            return "";
		}
		
		private static void ChangeDevValue(string DevKind, string DevName, string DevValue)
		{
			int p, p1, p2;
			int nTemp = 0;
			
			try
			{
				// DevValue is resolved first, so the right side may be a literal or another
				// device, as in "R10 = R11". Any exception ends the call silently.
				p = DevName.IndexOf(".");
				int nvalue	= GetDevValue(DevValue);

				if ( p == -1 )
				{
					// Kinds are matched case-sensitively; the public entry points upper-case their
					// input before reaching here.
					switch ( DevKind )
					{
						case "R":
							Calleno.OpenCNC.Cnc.PLC.RRegister[Num.FastIntParse(DevName)] = nvalue;
                            break;
						case "P":
							Calleno.OpenCNC.Cnc.Param[Num.FastIntParse(DevName)] = nvalue;
							break;
						case "@":
							Calleno.OpenCNC.Cnc.GlobalVar[Num.FastIntParse(DevName)] = nvalue;
                            break;
						case "#":
							Calleno.OpenCNC.Cnc.SystemVar[1, Num.FastIntParse(DevName)] = nvalue;
							break;
						case "L":
							Calleno.OpenCNC.Cnc.RegistryVar[Num.FastIntParse(DevName)] = nvalue;
							break;
                    }
				}
				else
				{
					// With "p1.p2" the whole value at p1 is read, one bit is changed, and the
					// result is written back.
					p1 = Num.FastIntParse(DevName.Substring(0, p));
					p2 = Num.FastIntParse(DevName.Substring(p + 1, DevName.Length - p - 1));
					
					switch ( DevKind )
					{
						case "R":
                            nTemp = Calleno.OpenCNC.Cnc.PLC.RRegister[p1];
							break;
						case "P":
							nTemp = Calleno.OpenCNC.Cnc.Param[p1];
							break;
						case "@":
							nTemp = Num.FastIntParse(Calleno.OpenCNC.Cnc.GlobalVar[p1].ToString());
							break;
						case "#":
							nTemp = Num.FastIntParse(Calleno.OpenCNC.Cnc.SystemVar[1, p1].ToString());
							break;
						case "L":
							nTemp = Calleno.OpenCNC.Cnc.RegistryVar[p1];
							break;
					}

					// A positive value sets the bit, zero clears it, and a negative value toggles
					// it. For example R10 = 5 (binary 101) with "R10.1 = -1" uses HitBit 2, finds
					// it clear, and stores 7.
					int HitBit = (int)Math.Pow((double)2, (double)p2);
					if ( nvalue > 0 ) nTemp = nTemp | HitBit;
					else if ( nvalue == 0 )	nTemp = nTemp & ~HitBit;
					else
                    {
						if ((nTemp & HitBit) == HitBit)	nTemp = nTemp & ~HitBit;
						else nTemp = nTemp | HitBit;
					}
					
					switch ( DevKind )
					{
						case "R":
							Calleno.OpenCNC.Cnc.PLC.RRegister[p1] = nTemp;
                            break;
						case "P":
							Calleno.OpenCNC.Cnc.Param[p1] = nTemp;  
							break;
						case "@":
							Calleno.OpenCNC.Cnc.GlobalVar[p1] = nTemp;
							break;
						case "#":
							Calleno.OpenCNC.Cnc.SystemVar[1, p1] = nTemp;
							break;
						case "L":
							Calleno.OpenCNC.Cnc.RegistryVar[p1] = nTemp;
							break;
					}
				}
			}
			catch 
			{
			}
		}
		
		private static void ChangeDevStr(string DevKind, string DevName, string DevValue)
		{
			try
			{
                // The source is resolved through GetDevStr. An empty result is replaced by a
                // single space before PutString; kinds other than R, @ and L write nothing.
                string Temp = GetDevStr(DevValue);
				if (Temp.Length == 0) Temp = " ";
				switch ( DevKind )
				{
					case "R":
                        Calleno.OpenCNC.Cnc.PLC.RRegister.PutString(Num.FastIntParse(DevName), Temp);
                        break;
					case "@":
						Calleno.OpenCNC.Cnc.GlobalVar.PutString(Num.FastIntParse(DevName), Temp);
						break;
					case "L":
						Calleno.OpenCNC.Cnc.RegistryVar.PutString(Num.FastIntParse(DevName), Temp);
						break;
				}
			}
			catch 
			{
			}
		}
		
		private static void AddDevValue(string DevKind, string DevName, int nValue)
		{
			// There is no try block here, so a bad index or read failure propagates to the caller.
			// @ and # are read through Convert.ToInt32, increased, and written back.
			switch ( DevKind )
			{
				case "R":
					Calleno.OpenCNC.Cnc.PLC.RRegister[Num.FastIntParse(DevName)] += nValue;
                    break;
				case "P":
					Calleno.OpenCNC.Cnc.Param[Num.FastIntParse(DevName)] += nValue;
					break;
				case "@":
					Calleno.OpenCNC.Cnc.GlobalVar[Num.FastIntParse(DevName)] = Convert.ToInt32(Calleno.OpenCNC.Cnc.GlobalVar[Num.FastIntParse(DevName)]) + nValue;
                    break;
				case "#":
					Calleno.OpenCNC.Cnc.SystemVar[1, Num.FastIntParse(DevName)] = Convert.ToInt32(Calleno.OpenCNC.Cnc.SystemVar[1, Num.FastIntParse(DevName)]) + nValue;
					break;
				case "L":
					Calleno.OpenCNC.Cnc.RegistryVar[Num.FastIntParse(DevName)] += nValue;
					break;
			}
		}
    
		private static void MinusDevValue(string DevKind, string DevName, int nValue)
		{
			// Mirror of AddDevValue for "--" and MINUS: same kinds, same conversions, and no
			// exception handling.
			switch ( DevKind )
			{
				case "R":
					Calleno.OpenCNC.Cnc.PLC.RRegister[Num.FastIntParse(DevName)] -= nValue;
                    break;
				case "P":
					Calleno.OpenCNC.Cnc.Param[Num.FastIntParse(DevName)] -= nValue;
					break;
				case "@":
					Calleno.OpenCNC.Cnc.GlobalVar[Num.FastIntParse(DevName)] = Convert.ToInt32(Calleno.OpenCNC.Cnc.GlobalVar[Num.FastIntParse(DevName)]) - nValue;
                    break;
				case "#":
					Calleno.OpenCNC.Cnc.SystemVar[1, Num.FastIntParse(DevName)] = Convert.ToInt32(Calleno.OpenCNC.Cnc.SystemVar[1, Num.FastIntParse(DevName)]) - nValue;
					break;
				case "L":
					Calleno.OpenCNC.Cnc.RegistryVar[Num.FastIntParse(DevName)] -= nValue;
					break;
			}
		}

        private static void BLUDevValue(string DevKind, string DevName)
        {
            // Only the @ kind is handled. The value is multiplied by 0.1 raised to Param[17] + 1.
            // For example, with Param[17] = 3, 12345 becomes 1.2345. A conversion or write failure
            // is swallowed and leaves the variable unchanged.
            switch ( DevKind )
            {
                case "@":
                    int BLUValue = Calleno.OpenCNC.Cnc.Param[17];
                    try
                    {
                        double TmpChange = Convert.ToDouble(Calleno.OpenCNC.Cnc.GlobalVar[Num.FastIntParse(DevName)]);
                        TmpChange = TmpChange * Math.Pow((double)0.1, (double)BLUValue + 1);
                        Calleno.OpenCNC.Cnc.GlobalVar[Num.FastIntParse(DevName)] = TmpChange;
                    }
                    catch { }
                    break;
            }
        }
		
		
		/// <summary>
		/// Obsolete with error set to true, so any use of this member, or of the members marked the
		/// same way below, stops compilation.
		/// </summary>
		[Obsolete("CustomApi.ChangeFenuBtnAttr() 不再支援! 請改用 Sys.Fenubar.Button[ \"xxx\" ] 相關屬性", true )]
		public static void ChangeFenuBtnAttr( string btnName, string btnAttr, string btnAttrValue )
		{
		}

		[Obsolete("CustomApi.GetPanelRectangle 不再支援! 請改用 PanelRectangle class", true )]
		internal static PanelRectangle GetPanelRectangle( string XmlFile, string PanelName )
		{
			return new PanelRectangle(XmlFile, PanelName);
		}

		[Obsolete("CustomApi.GetXmlObjectStatus 不再支援!", true )]
		public static bool GetXmlObjectStatus( string XmlFile, string PanelName, string ObjName )
		{
            return false;
		}

		[Obsolete("CustomApi.KeyHandler 不再支援!", true)]
		public delegate void KeyHandler();
		
		[Obsolete("CustomApi.MouseHandler 不再支援!", true)]
		public delegate void MouseHandler();

		public static readonly string CallenoVacant = "Calleno.OpenCNC.Vacant";
		
		/// <summary>
		/// Set from Paths.CncDir.GNC when the class is first initialized, and public and writable
		/// after that.
		/// </summary>
		public static string m_XMLDB_DataBaseDir = Paths.CncDir.GNC;

        public static OpenCNC.Forms.OCCycleEdit OCC_Custom = null;
		[Obsolete("CustomApi.Fbr_FunctionKey 不再支援! 請改用 Sys.Fenubar", true)]
		public static OpenCNC.Forms.OCFenuBar Fbr_FunctionKey;
		[Obsolete("CustomApi.OCB_Backgnd 不再支援! 請改用 Sys.Browser", true)]
		public static OpenCNC.Forms.OCBrowser OCB_Backgnd;
		[Obsolete("CustomApi.OCT_Monitor_First 不再支援!", true)]
		public static OpenCNC.Forms.OCText OCT_Monitor_First;
		[Obsolete("CustomApi.OCT_Monitor_Second 不再支援!", true)]
		public static OpenCNC.Forms.OCText OCT_Monitor_Second;
		[Obsolete("CustomApi.OCS_Monitor 不再支援!", true)]
		public static OpenCNC.Forms.OCSimuView OCS_Monitor;
	}
	
}
