/*
 * Plain data classes whose public string fields start empty, so a new object never holds null
 * text. ServiceInfoObjectWechat repeats every field of ServiceInfoObjectCommon and adds a list and
 * one more string. YASAxObj and SYNAxObj differ in their preset Type and in their other fields.
 * None of the classes has methods.
 */
using System;
using System.Windows.Forms;

using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

using System.IO.Ports;
using System.Security.Cryptography;

using System.Net.NetworkInformation;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.QRCodeClass
{
    public class ServiceInfoObjectCommon
    {
        public String QR = "";
        public String PAGE = "";
        public String CNCSN = "";
        public String CNCMo = ""; 
        public String CNCType = "";
        public String CNCAxis = "";
        public String CNCDate = "";
        public String CNCOp = "";//		string  CNC 出廠日期
        public String CPU = "";
        public String Image = "";
        public String CNCSW = "";
        public String MKMo = "";
        public String MKSN = "";
        public String MKDate = "";
        public String DPSN = "";
        public String MKPh = "";
        public String MCHCode = "";
        public String PLCVer = "";
    }
    /// <summary>
    /// Same fields as ServiceInfoObjectCommon in the same order, with CNCAx and CNCAL at the end.
    /// The two classes share no base type, so a field added to one is not added to the other.
    /// </summary>
    public class ServiceInfoObjectWechat
    {
        public String QR = "";
        public String PAGE = "";
        public String CNCSN = "";
        public String CNCMo = ""; 
        public String CNCType = "";
        public String CNCAxis = "";
        public String CNCDate = "";
        public String CNCOp = "";//		string  CNC 出廠日期
        public String CPU = "";
        public String Image = "";
        public String CNCSW = "";
        public String MKMo = "";
        public String MKSN = "";
        public String MKDate = "";
        public String DPSN = "";
        public String MKPh = "";
        public String MCHCode = "";
        public String PLCVer = "";
        /// <summary>
        /// Starts as an empty list rather than null, so items can be added without creating it
        /// first.
        /// </summary>
        public List<String> CNCAx = new List<string>();
        public String CNCAL = "";
    }
    public class YASAxObj
    {
        /// <summary>
        /// Preset to YAS while SYNAxObj presets SYN, but the field stays public and writable.
        /// </summary>
        public String Type =  "YAS" ;
        public String AxID = "";// string  0x00
        public String DrvMo = "";// string  驅動器型號 
        public String MotorMo = "";// string  馬達型號 
    }
    public class SYNAxObj
    {
        public String Type =  "SYN";//		string 馬達類型
        public String AxID = "";// string  0x00
        public String DrvSN = "";// string  驅動器序號 
        public String DrvFW = "";// string  驅動器FW 
        public String MotorSN = "";// string  馬達序號 
        public String EncFW = "";// string  Encoder FW 
    }
}
