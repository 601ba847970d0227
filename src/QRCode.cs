/*
 * Builds service QR code bitmaps that describe the controller and keeps them in one bitmap list
 * per encode type. Encode starts a background thread that holds the static m_QRLock, records the
 * requested type and calls DoEncodeQRCode. That method gathers system info and serial servo info,
 * which are cached after the first fetch, and then runs one of the two content builders. Each
 * builder serializes a service object to JSON after a fixed URL prefix, splices extra text into
 * empty placeholders, renders one or more doubled-size bitmaps into the list for the current type,
 * and raises ServiceInfoQRFinish. Callers read the results through GetQRCode.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon
{
    /// <summary>
    /// A single instance is reached through Action. It owns both bitmap lists, the cached system
    /// and servo data, the servo-load error flag and the 3DES key used for the machine code.
    /// </summary>
    internal class QRCode
    {
        /// <summary>
        /// Content length threshold. Wechat content at or below 750 characters goes into one QR
        /// code. Longer content is split, and each later page carries at most 750 characters of the
        /// remainder plus its page header.
        /// </summary>
        private const int m_nMaxQRContentLength = 750; // Max JSON Content Length
        /// <summary>
        /// At most this many history alarms are taken, counting back from the end of the history
        /// array.
        /// </summary>
        private const int m_nHistoryAlarmCount = 30;   // Max HistoryAlarm Count

        /// <summary>
        /// Handlers run on the encoding worker thread with a null sender and null args. That
        /// happens after the new bitmaps are in the list and while m_QRLock is still held.
        /// </summary>
        public static event EventHandler ServiceInfoQRFinish
        {
            // For a static accessor, Synchronized locks on the type object. Adding and removing
            // handlers are therefore serialized with each other, but not with raising the event,
            // which reads the field directly.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                event_ServiceInfoQRFinish += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                event_ServiceInfoQRFinish -= value;
            }
        }

        /// <summary>
        /// Selects both the content builder and the bitmap list that gets filled. Only
        /// OnlineServiceWechat adds servo and alarm data and may split the content across several
        /// QR codes.
        /// </summary>
        public enum EEncodeType
        { 	
            OnlineServiceWechat = 0,
            OnlineServiceCommon
        }

        /// <summary>
        /// Lazily creates the one instance on first access. The constructor sets the default type
        /// and loads the 3DES key.
        /// </summary>
        public static QRCode Action
        {
            get
            {
                if (m_QRCode == null)
                {
                    m_QRCode = new QRCode();
                }
                return m_QRCode;
            }
        }
        /*======================================================
        <Method> : Encode

        <Description> : Generate QR code bitmap

        <Input> : EType

        <Output> : nothing
        =========================================================*/
        public void Encode(EEncodeType EType)
        {   
            // The worker sets m_EEncodeType under m_QRLock just before encoding, so the type chosen
            // here is the one that gets encoded.
            MMI_Thread ThreadEncode ;
		    // Every call creates a new thread. Concurrent calls queue on the static m_QRLock, so
		    // encodes run one at a time, in the order the threads acquire the lock.
		    ThreadEncode = new MMI_Thread(new System.Threading.ThreadStart(delegate
		    {
		        lock (m_QRLock)
		        {
		            m_EEncodeType = EType;
		            this.DoEncodeQRCode();
		        }
		    }));
		    // As a background thread it does not keep the process alive, so an encode still
		    // running at shutdown is abandoned.
		    ThreadEncode.IsBackground = true;
		    ThreadEncode.Priority = MMI_ThreadPriority.Normal;
		    ThreadEncode.Start();
        }
        /*======================================================
        <Method> : GetQRCode

        <Description> : Get QR code bitmap list

        <Input> : EncodeType

        <Output> : QR code bitmap list
        =========================================================*/
        public List<Bitmap> GetQRCode(EEncodeType EncodeType)
        {   
            // Returns the field list itself, not a copy. The next encode of the same type disposes
            // these bitmaps and clears this same list in place.
            return GetQRCodeBmpList(EncodeType);
        }

        /// <summary>
        /// One list per encode type. ClearPrevServiceQRBmp empties a list in place, so references
        /// handed out earlier keep pointing at the live list.
        /// </summary>
        List<Bitmap> m_bmpServiceQRWechat =new List<Bitmap>() ;
        List<Bitmap> m_bmpServiceQRCommon = new List<Bitmap>();

        /// <summary>
        /// Milliseconds that GetSerialServoInfo waits for the servo schema, polling once per
        /// second. With 20000 it sleeps at most 20 times.
        /// </summary>
        int m_nServoInfoTimeOut = 20000;

        /// <summary>
        /// Static, so every encode shares it. Encode's lock statement and DoEncodeQRCode's
        /// Monitor.Enter take this same object on the same thread.
        /// </summary>
        static object m_QRLock = new object();
        static EventHandler event_ServiceInfoQRFinish = null ;
        
        static QRCode m_QRCode = null;
        /// <summary>
        /// Private, so the instance exists only through Action.
        /// </summary>
        QRCode()
        {             
            m_EEncodeType = EEncodeType.OnlineServiceWechat;

            // The key and IV are set once here and then reused by every GetMachineCode call.
            Define3DESKey();
        }
        /*======================================================
        <Method> : GetQRCodeBmpList

        <Description> : Get ref to QRCodeBmpList acc. to m_EEncodeType

        <Input> : Nothing

        <Output> : QR code bitmap list
        =========================================================*/
        List<Bitmap> GetQRCodeBmpList()
        {
            // Uses the type set by the worker, so the encode helpers write into the list of the
            // type being encoded.
            return GetQRCodeBmpList(m_EEncodeType);
        }
        /*======================================================
        <Method> : GetQRCodeBmpList

        <Description> : Get ref to QRCodeBmpList acc. to inputtype

        <Input> : EncodeType

        <Output> : QR code bitmap list
        =========================================================*/
        List<Bitmap> GetQRCodeBmpList(EEncodeType EncodeType)
        {   
            // Unknown enum values get a fresh list that is not stored anywhere, so bitmaps added
            // to it cannot be read back through GetQRCode.
            List<Bitmap> BmpList = null;

            switch (EncodeType)
            {   
                case EEncodeType.OnlineServiceWechat:
                    BmpList = m_bmpServiceQRWechat;
                    break;
                case EEncodeType.OnlineServiceCommon:
                    BmpList = m_bmpServiceQRCommon;
                    break;
                default:
                    BmpList = new List<Bitmap>();
                    break;
            }

            return BmpList;
        }
        /*======================================================
        <Method> : DoEncodeQRCode

        <Description> : Do the real encoding QR code

        <Input> : nothing

        <Output> : nothing
        =========================================================*/
        void DoEncodeQRCode()
        {  
            // Encode's thread already holds m_QRLock when it calls this. Monitor is reentrant, so
            // the Enter below succeeds at once, and the copy matches the type Encode set.
            EEncodeType TempType = m_EEncodeType; // make a copy for thread safety

            System.Threading.Monitor.Enter(m_QRLock);
            try
            {
                //----------------------------------------------------------------------------------------
                GetSystemInfo();
                // Runs after GetSystemInfo, because both builders index m_SystemInfoList. It can
                // block this thread for up to m_nServoInfoTimeOut while the servo schema is not
                // ready.
                GetSerialServoInfo();

                // An unmatched type builds nothing, leaves both lists as they are and raises no
                // finish event.
                switch ( TempType )
                {   
                    case EEncodeType.OnlineServiceWechat:                     
                        CreateServiceQRWechat();                    
                        break;
                    case EEncodeType.OnlineServiceCommon:
                        CreateServiceQRCommon();
                        break;
                    default: break;
                }            
                //----------------------------------------------------------------------------------------
            }
            finally
            {
                // Released in finally so that an exception from a builder does not leave this
                // extra lock count held. Encode's lock statement releases the outer one.
                System.Threading.Monitor.Exit(m_QRLock);
            }
        }
        /*======================================================
        <Method> : GetSystemInfo

        <Description>: Get System Info

        <Input> : Nothing

        <Output> : Nothing
        =========================================================*/
        void GetSystemInfo()
        {
            // The first non-null result is kept for the object's lifetime. Later encodes reuse it
            // and never re-read the system info.
            if (m_SystemInfoList != null) 
            {
                return;
            }

            m_SystemInfoList = Calleno.MMICommon.Tools.SystemInfo.SystemInfoList;
        }
        /*======================================================
        <Method> : GetSerialServoInfo

        <Description>: Get Serial Servo Info

        <Input> : Nothing

        <Output> : Nothing
        =========================================================*/
        void GetSerialServoInfo()
        {
            // Both lists are set together, so a previous attempt, even one that timed out with
            // empty lists, stops all further fetching.
            if ( (m_NormalAxisInfoList != null) && (m_SpindleAxisInfoList != null) ) 
            {
                return;
            }

            // On a non-serial-servo machine both lists stay null. Every later reader checks
            // Machine.isSerialServo first and returns before touching them.
            if( Machine.isSerialServo == false)
            {
                return;
            }

            // The lists are created before the wait. A timeout therefore leaves two empty,
            // non-null lists, which the check above then treats as already fetched.
            m_NormalAxisInfoList = new List<SerialServoInfo.DeviceData>();
            m_SpindleAxisInfoList = new List<SerialServoInfo.DeviceData>();

            // The counter starts at 1 and is checked before each sleep. With the 20000 ms timeout,
            // count 20 gives 20000, which is not greater, so a 20th sleep happens. Count 21 gives
            // 21000 and returns, after roughly 20 seconds without reading servo data.
            int nTimeOutCount = 1;
            while (Machine.SerialServo.isSchemaReady == false)
            {   
                if (nTimeOutCount * 1000 > m_nServoInfoTimeOut)
                {
                    return;
                }

                nTimeOutCount++;
                MMI_Thread.Sleep(1000);
            }

            try
            {
                // The refresh must come before reading NormalAxisList and SpindleList so that the
                // lists reflect the current drives.
                SerialServoInfo.Refresh();

                m_NormalAxisInfoList = SerialServoInfo.NormalAxisList;
                m_SpindleAxisInfoList = SerialServoInfo.SpindleList;
            }
            catch
            {
                // Nothing in this class clears this flag again. After one failed refresh, servo
                // info is omitted from every later Wechat QR code.
                m_bLoadServoErr = true;
            }
        }
        /*======================================================
        <Method> : CreateServiceQRCommon

        <Description> : Encode OnlineServiceCommon QR Code

        <Input> : nothing

        <Output> : nothing
        =========================================================*/
        void CreateServiceQRCommon()
        {
            // The serialized JSON is appended directly after this prefix, so the whole string,
            // prefix included, is what the QR code encodes.
            string szURLAddress = "http://crm.example/CRM/CRMAdd.aspx?json= ";

            string szContent = "";
            // The Common variant carries only system and maker fields. It never splits, so it
            // always yields exactly one bitmap.
            QRCodeClass.ServiceInfoObjectCommon ObjCommon = new QRCodeClass.ServiceInfoObjectCommon();

            #region AddInfo
            // GetMakerConfigInfo fills Config through ref. When it returns false, every maker
            // field and the machine code stay at the object's defaults.
            TMakerConfigInfo Config = new TMakerConfigInfo();
            //@M计vQR, PAGE, CNCSN, CNCMo, CNCType, CNCAxis, CNCDate, CNCOp, CPU, Image, CNCSW
            ObjCommon.QR = "2";
            ObjCommon.PAGE = "";
            // The system info list is read by fixed position, so it must hold at least nine
            // entries in this order. Entries that read "N/A" are blanked by ContentFilter.
            ObjCommon.CNCSN   = ContentFilter(m_SystemInfoList[0]);
            ObjCommon.CNCMo   = ContentFilter(m_SystemInfoList[1]);
            ObjCommon.CNCType = ContentFilter(m_SystemInfoList[2]);
            ObjCommon.CNCAxis = ContentFilter(m_SystemInfoList[3]);
            ObjCommon.CNCDate = ContentFilter(m_SystemInfoList[4]);
            ObjCommon.CNCOp   = ContentFilter(m_SystemInfoList[5]);
            ObjCommon.CPU     = ContentFilter(m_SystemInfoList[6]);
            ObjCommon.Image   = ContentFilter(m_SystemInfoList[7]);
            ObjCommon.CNCSW   = ContentFilter(m_SystemInfoList[8]);

            //@M计vMK, MKMo, MKSN, MKDate, DPSN, MKPh, MCHCode, PLCVer
            if (Cnc.GetMakerConfigInfo(ref Config))
            {
                ObjCommon.MKMo    = Config.Model;
                ObjCommon.MKSN    = Config.MachSN;
                ObjCommon.MKDate  = Config.Date;
                ObjCommon.DPSN    = Config.DevSN;
                ObjCommon.MKPh    = Config.Phone;
                // GetMachineCode returns an empty string when the pass seed is too short, so
                // MCHCode can be empty even when the config was read.
                ObjCommon.MCHCode = GetMachineCode();
                ObjCommon.PLCVer = GetPLCVer();
            } 
            #endregion

            // ConvertJSON returns an empty string if serialization fails, in which case the QR
            // code encodes only the URL prefix.
            szContent = ConvertJSON(ObjCommon);
            szContent = szURLAddress + szContent;

            // Replaces the bitmaps of the current type with a single one labelled page "1".
            EncodeOneServiceQRCode(szContent);

            // Fired only after the new bitmap is in the list, so handlers can call GetQRCode right
            // away.
            if (event_ServiceInfoQRFinish != null)
            {
                event_ServiceInfoQRFinish(null, null);
            } 
        }
        /*======================================================
        <Method> : CreateServiceQRWechat

        <Description> : Encode OnlineServiceWechat QR Code

        <Input> : nothing

        <Output> : nothing
        =========================================================*/
        void CreateServiceQRWechat()
        {
            string szURLAddress = "http://crm.example/CRM/CRMAdd.aspx?json= ";

            string szContent = "";
            string szServoInfo = "";
            string szHisAlarmInfo = "";
            // The Wechat object also carries the servo (CNCAx) and alarm (CNCAL) placeholders,
            // which are filled by text insertion after serialization.
            QRCodeClass.ServiceInfoObjectWechat ObjWechat = new QRCodeClass.ServiceInfoObjectWechat();

            #region AddInfo            
            TMakerConfigInfo Config = new TMakerConfigInfo();
            //@M计vQR, PAGE, CNCSN, CNCMo, CNCType, CNCAxis, CNCDate, CNCOp, CPU, Image, CNCSW
            ObjWechat.QR = "2";
            ObjWechat.PAGE = "";
            ObjWechat.CNCSN   = ContentFilter(m_SystemInfoList[0]);
            ObjWechat.CNCMo   = ContentFilter(m_SystemInfoList[1]);
            ObjWechat.CNCType = ContentFilter(m_SystemInfoList[2]);
            ObjWechat.CNCAxis = ContentFilter(m_SystemInfoList[3]);
            ObjWechat.CNCDate = ContentFilter(m_SystemInfoList[4]);
            ObjWechat.CNCOp   = ContentFilter(m_SystemInfoList[5]);
            ObjWechat.CPU     = ContentFilter(m_SystemInfoList[6]);
            ObjWechat.Image   = ContentFilter(m_SystemInfoList[7]);
            ObjWechat.CNCSW   = ContentFilter(m_SystemInfoList[8]);

            //@M计vMK, MKMo, MKSN, MKDate, DPSN, MKPh, MCHCode, PLCVer
            if (Cnc.GetMakerConfigInfo(ref Config))
            {
                ObjWechat.MKMo    = Config.Model;
                ObjWechat.MKSN    = Config.MachSN;
                ObjWechat.MKDate  = Config.Date;
                ObjWechat.DPSN    = Config.DevSN;
                ObjWechat.MKPh    = Config.Phone;
                ObjWechat.MCHCode = GetMachineCode();
                ObjWechat.PLCVer  = GetPLCVer();
            } 
            #endregion
             
            // Both strings are produced before serialization and then spliced in as text. This way
            // the serializer sees only the empty placeholders.
            szServoInfo = GetServiceServoInfo();
            szHisAlarmInfo = GetHisAlarmInfo();

            // The order matters. Servo text goes into the CNCAx brackets first. AdjustJSONContent
            // then removes the CNCAx placeholder on non-serial machines. The alarm text is
            // inserted last, so the final string still contains the markers that
            // EncodeMultiServiceQRCode splits on.
            szContent = ConvertJSON(ObjWechat);
            szContent = szURLAddress + szContent;
            szContent = ManualInsertServoInfoToJSON(szContent, szServoInfo);
            szContent = AdjustJSONContent(szContent);
            szContent = ManualInsertHisAlarmInfoToJSON(szContent, szHisAlarmInfo);            

            // The length includes the URL prefix and all inserted servo and alarm text. For
            // example, a 900-character string goes to the multi-page path.
            if (szContent.Length <= m_nMaxQRContentLength)
            {
                EncodeOneServiceQRCode(szContent);
            }
            else
            {   
                // Splitting starts at the alarm or servo key, so the fixed fields stay together on
                // page one.
                EncodeMultiServiceQRCode(szContent);
            }

            if (event_ServiceInfoQRFinish != null)
            {
                event_ServiceInfoQRFinish(null, null);
            } 
        }
        /*======================================================
        <Method> : EncodeOneServiceQRCode

        <Description> : Encode one Service QR Code

        <Input> : szContent

        <Output> : nothing
        =========================================================*/
        void EncodeOneServiceQRCode(string szContent)
        {
            Bitmap bmpResult = null;

            // Disposes and removes the previous bitmaps of this type before the new one is added,
            // so the list holds exactly one bitmap afterwards.
            ClearPrevServiceQRBmp();
            // Fills the empty PAGE value with "1" to mark a single-page result.
            szContent = ManualInsertQRPageToJSON(szContent, "1");
            bmpResult = GenerateQRcode(szContent, Color.Black, Color.White);

            // Fetched after rendering, so it is the list for the type the worker set.
            List<Bitmap> BmpList = GetQRCodeBmpList();
            BmpList.Add(bmpResult);

            return;
        }
        /*======================================================
        <Method> : EncodeMultiServiceQRCode

        <Description> : Encode multiple Service QR Code

        <Input> : szContent

        <Output> : nothing
        =========================================================*/
        void EncodeMultiServiceQRCode(string szContent)
        {
            // Splits content into a head page and fixed-size tail pages. The head runs up to the
            // first ",\"CNCAL\"" on non-serial machines, or the first ",\"CNCAx\"" otherwise. The
            // tail, from that marker to the end, is cut into chunks of m_nMaxQRContentLength
            // characters.
            string szChangePageHintData = "";
            string szSubContent = "";
            string szContentLeft = "";
            int nChangePageHintDataIndex = 0;
            int nTotalPage = 0;
            
            Color QRColor = Color.Black;
            Bitmap bmpResult = null;
            List<Bitmap> BmpList = new List<Bitmap>();

            // Clears the list first, so it ends up holding exactly nTotalPage bitmaps in page
            // order.
            ClearPrevServiceQRBmp();
            BmpList = GetQRCodeBmpList();

            if (Machine.isSerialServo == false)
            {
                szChangePageHintData = ",\"CNCAL\"";
            }
            else
            {
                szChangePageHintData = ",\"CNCAx\"";
            }
            // The first occurrence of the marker is taken as the split point.
            nChangePageHintDataIndex = szContent.IndexOf(szChangePageHintData);

            // The head excludes the marker, which starts with a comma, so the head ends just after
            // the last field before the servo or alarm data.
            szSubContent = szContent.Substring(0, nChangePageHintDataIndex);
            szContentLeft = szContent.Substring(nChangePageHintDataIndex, szContent.Length - nChangePageHintDataIndex);

            // The head is one page, plus one page per started chunk of the tail. For example, a
            // tail of 1600 characters gives ceil(1600/750) = 3, so nTotalPage is 4: the head, then
            // chunks at offsets 0, 750 and 1500, the last one 100 characters long. A tail of
            // exactly 1500 gives 3 pages, and the last chunk is a full 750.
            nTotalPage = 1 + Convert.ToInt16(Math.Ceiling((double)szContentLeft.Length / (double)m_nMaxQRContentLength));

            for (int i = 1; i <= nTotalPage; i++)
            {
                // Odd pages are black and even pages blue, so neighbouring pages differ in colour.
                QRColor = ((i % 2) != 0) ? Color.Black : Color.Blue;

                if (i == 1)
                {
                    // The head gets a label such as "4-1" in its PAGE placeholder. A closing brace
                    // is then appended, because the cut removed the object's original closing
                    // brace along with the tail.
                    szSubContent = ManualInsertQRPageToJSON(szSubContent, nTotalPage.ToString() + "-1");
                    szSubContent = szSubContent + "}";
                    bmpResult = GenerateQRcode(szSubContent, QRColor, Color.White);
                    BmpList.Add(bmpResult);
                }
                else
                {   
                    string szContentLeftSection = "";
                    string szSectionHead = "";                    
                    // For example, page 2 of 4 starts with "PAGE":"4-2"## followed by the raw
                    // chunk. Tail pages are plain text fragments, not complete JSON.
                    szSectionHead = "\"PAGE\":\"" + nTotalPage.ToString() + "-" + i.ToString() + "\"##";

                    if (i == nTotalPage)
                    {
                        // The last page takes everything from its offset to the end, which can be
                        // shorter than 750 characters.
                        szContentLeftSection = szContentLeft.Substring((i - 2) * m_nMaxQRContentLength);
                    }
                    else
                    {
                        // Middle pages take exactly 750 characters. Page i starts at (i - 2) * 750
                        // in the tail, because page 1 holds the head.
                        szContentLeftSection = szContentLeft.Substring((i - 2) * m_nMaxQRContentLength, m_nMaxQRContentLength);
                    }

                    szContentLeftSection = szSectionHead + szContentLeftSection;
                    bmpResult = GenerateQRcode(szContentLeftSection, QRColor, Color.White);
                    BmpList.Add(bmpResult);
                }                
            }
        }
        /*======================================================
        <Method> : ClearPrevServiceQRBmp

        <Description> : Clear prev Service QR Code

        <Input> : nothing

        <Output> : nothing
        =========================================================*/
        void ClearPrevServiceQRBmp()
        {
            // Works on the list for m_EEncodeType. Each bitmap is disposed before Clear, so the
            // list object is kept but emptied.
            List<Bitmap> prevbmpList = GetQRCodeBmpList();
            if (prevbmpList.Count != 0)
            {
                foreach (Bitmap BmpIndx in prevbmpList)
                {
                    BmpIndx.Dispose();
                }

                prevbmpList.Clear();
            }
        }
        /*======================================================
        <Method> : GetServiceServoInfo

        <Description> : Generate Service servo info

        <Input> : nothing

        <Output> : Servo info JSON
        =========================================================*/
        string GetServiceServoInfo()
        {
            // Returns an empty string on non-serial machines or after a servo load error.
            // Otherwise it returns two JSON objects joined by a comma, without brackets, ready to
            // go inside the CNCAx array.
            string szJsonServoInfo = "";
            QRCodeClass.YASAxObj YASAxDelimitObj = new QRCodeClass.YASAxObj();
            QRCodeClass.SYNAxObj SYNAxDelimitObj = new QRCodeClass.SYNAxObj();

            if (Machine.isSerialServo == false)
            {
                return szJsonServoInfo;
            }

            if( m_bLoadServoErr == true )
            {
                return szJsonServoInfo;
            }

            // Normal axes are handled before spindles, so in every field the normal axes come
            // first. Drives that match neither vendor check are skipped.
            for (int i = 0; i < m_NormalAxisInfoList.Count; i++) 
            {
                if(bYASAKAWAVendorID(m_NormalAxisInfoList[i].VendorID))
                {
                    // Each field collects one comma-terminated value per matching drive. This
                    // group reads InfoItem entries 0 and 3, so such drives need at least four
                    // entries.
                    YASAxDelimitObj.AxID   += ContentFilter(m_NormalAxisInfoList[i].Name) + ",";
                    YASAxDelimitObj.DrvMo  += ContentFilter(m_NormalAxisInfoList[i].InfoItem[0]) + ",";
                    YASAxDelimitObj.MotorMo += ContentFilter(m_NormalAxisInfoList[i].InfoItem[3]) + ",";                   
                }
                else if (bCALLENOVendorID(m_NormalAxisInfoList[i].VendorID))
                {
                    // This group reads InfoItem entries 1, 2, 4 and 5, so such drives need at
                    // least six entries.
                    SYNAxDelimitObj.AxID    += ContentFilter(m_NormalAxisInfoList[i].Name) + ",";
                    SYNAxDelimitObj.DrvSN   += ContentFilter(m_NormalAxisInfoList[i].InfoItem[2]) + ",";
                    SYNAxDelimitObj.DrvFW   += ContentFilter(m_NormalAxisInfoList[i].InfoItem[1]) + ",";
                    SYNAxDelimitObj.MotorSN += ContentFilter(m_NormalAxisInfoList[i].InfoItem[4]) + ",";
                    SYNAxDelimitObj.EncFW   += ContentFilter(m_NormalAxisInfoList[i].InfoItem[5]) + ",";
                }
            }

            for (int i = 0; i < m_SpindleAxisInfoList.Count; i++)
            {
                if(bYASAKAWAVendorID(m_SpindleAxisInfoList[i].VendorID))
                {
                    YASAxDelimitObj.AxID    += ContentFilter(m_SpindleAxisInfoList[i].Name) + ",";
                    YASAxDelimitObj.DrvMo   += ContentFilter(m_SpindleAxisInfoList[i].InfoItem[0]) + ",";
                    YASAxDelimitObj.MotorMo += ContentFilter(m_SpindleAxisInfoList[i].InfoItem[3]) + ",";
                }
                else if (bCALLENOVendorID(m_SpindleAxisInfoList[i].VendorID))
                {
                    SYNAxDelimitObj.AxID    += ContentFilter(m_SpindleAxisInfoList[i].Name) + ",";
                    SYNAxDelimitObj.DrvSN   += ContentFilter(m_SpindleAxisInfoList[i].InfoItem[2]) + ",";
                    SYNAxDelimitObj.DrvFW   += ContentFilter(m_SpindleAxisInfoList[i].InfoItem[1]) + ",";
                    SYNAxDelimitObj.MotorSN += ContentFilter(m_SpindleAxisInfoList[i].InfoItem[4]) + ",";
                    SYNAxDelimitObj.EncFW   += ContentFilter(m_SpindleAxisInfoList[i].InfoItem[5]) + ",";
                }
            }

            // Drops the final comma of each joined field. For example, "X,Z," becomes "X,Z". The
            // step runs only when at least one drive list is non-empty.
            if ((m_NormalAxisInfoList.Count > 0) || (m_SpindleAxisInfoList.Count > 0))
            {
                YASAxDelimitObj.AxID   = TrimLastComma(YASAxDelimitObj.AxID);
                YASAxDelimitObj.DrvMo  = TrimLastComma(YASAxDelimitObj.DrvMo);
                YASAxDelimitObj.MotorMo = TrimLastComma(YASAxDelimitObj.MotorMo);

                SYNAxDelimitObj.AxID    = TrimLastComma(SYNAxDelimitObj.AxID);
                SYNAxDelimitObj.DrvSN   = TrimLastComma(SYNAxDelimitObj.DrvSN);
                SYNAxDelimitObj.DrvFW   = TrimLastComma(SYNAxDelimitObj.DrvFW);
                SYNAxDelimitObj.MotorSN = TrimLastComma(SYNAxDelimitObj.MotorSN);
                SYNAxDelimitObj.EncFW   = TrimLastComma(SYNAxDelimitObj.EncFW);
            }

            // A failed serialization of either object yields an empty string for that part, but
            // the comma is still inserted.
            szJsonServoInfo = ConvertJSON(YASAxDelimitObj) + "," + ConvertJSON(SYNAxDelimitObj);

            return szJsonServoInfo;
        }
        /*======================================================
        <Method> : ManualInsertServoInfoToJSON

        <Description> : Manually insert Servo Info into JSON Content

        <Input> : szContent, szServoInfo

        <Output> : JSON Content
        =========================================================*/
        string ManualInsertServoInfoToJSON(string szContent, string szServoInfo)
        {
            // Inserts before the last character of the empty CNCAx array, its closing bracket.
            // ",\"CNCAx\":[]" becomes ",\"CNCAx\":[{...},{...}]". Only the first occurrence is
            // filled, and content without the placeholder is returned unchanged.
            if (Machine.isSerialServo == false)
            {
                // Non-serial and error cases return early, leaving the placeholder for
                // AdjustJSONContent to handle.
                return szContent;
            }

            if (m_bLoadServoErr == true)
            {
                return szContent;
            }

            string szSubContent = ",\"CNCAx\":[]";
            int nSubContentLength = szSubContent.Length;
            int nInsertIndex = 0;
            nInsertIndex = szContent.IndexOf(szSubContent);
            if (nInsertIndex >= 0)
            {
                szContent = szContent.Insert(nInsertIndex + nSubContentLength - 1, szServoInfo);
            }

            return szContent;
        }
        /*======================================================
        <Method> : ManualInsertHisAlarmInfoToJSON

        <Description> : Manually insert Alarm Info into JSON Content

        <Input> : szContent, szHisAlarmInfo

        <Output> : JSON Content
        =========================================================*/
        string ManualInsertHisAlarmInfoToJSON(string szContent, string szHisAlarmInfo)
        {
            // Inserts before the closing quote of the empty CNCAL value, so "CNCAL":"" becomes
            // "CNCAL":"A15-...". Only the first occurrence is filled.
            string szSubContent = "\"CNCAL\":\"\"";
            int nSubContentLength = szSubContent.Length;
            int nInsertIndex = 0;
            nInsertIndex = szContent.IndexOf(szSubContent);
            if (nInsertIndex >= 0)
            {
                // The alarm text is inserted as is. It is built only from letters, digits, '-',
                // '~', parentheses, spaces, commas and axis names.
                szContent = szContent.Insert(nInsertIndex + nSubContentLength - 1, szHisAlarmInfo);
            }

            return szContent;
        }
        /*======================================================
        <Method> : ManualInsertQRPageToJSON

        <Description> : Manually insert QR Page into JSON Content

        <Input> : szContent, szQRPage

        <Output> : JSON Content
        =========================================================*/
        string ManualInsertQRPageToJSON(string szContent, string szQRPage)
        {
            // Inserts before the closing quote of the empty PAGE value. With "4-1", "PAGE":""
            // becomes "PAGE":"4-1". Content that already has a page label is left unchanged.
            string szSubContent = "\"PAGE\":\"\"";
            int nSubContentLength = szSubContent.Length;
            int nInsertIndex = 0;
            nInsertIndex = szContent.IndexOf(szSubContent);
            if (nInsertIndex >= 0)
            {
                szContent = szContent.Insert(nInsertIndex + nSubContentLength - 1, szQRPage);
            }

            return szContent;
        }
        /*======================================================
        <Method> : TrimLastComma

        <Description> : Remove last comma

        <Input> : szContent

        <Output> : Trimmed content
        =========================================================*/
        string TrimLastComma(string szContent)
        {
            // Removes the last character whatever it is, so callers pass strings that end in the
            // comma they appended. Empty strings come back unchanged.
            string szTrimString = "";
            szTrimString = szContent;

            if (szTrimString.Length > 0)
            {
                szTrimString = szTrimString.Remove(szTrimString.Length - 1, 1);
            }

            return szTrimString;
        }
        /*======================================================
        <Method> : GetHisAlarmInfo

        <Description> : Get history Alarm Info

        <Input> : nothing

        <Output> : History Alarm Info
        =========================================================*/
        string GetHisAlarmInfo()
        {
            // Builds a comma-separated alarm list from the end of the history array backwards.
            // Each entry has the form class letter + alarm ID, optionally "-" + object label, then
            // "-" + time as MMddHHmm. An example shape is "B12-NC1-MMddHHmm".
            int nHisAlarmCount = 0;
            string szHisAlarmInfos = "";
            TAlarmInfo[] HisAlarmInfoArray = null;

            HisAlarmInfoArray = Cnc.Alarm.GetHistory();
            // A null history yields an empty string, so the CNCAL placeholder stays empty.
            if (HisAlarmInfoArray == null)
            {
                return szHisAlarmInfos;
            }

            // Caps the count at 30. With 45 alarms, i runs from 44 down to 15. With 10 alarms, it
            // runs from 9 down to 0.
            if (HisAlarmInfoArray.Length < m_nHistoryAlarmCount)
            {
                nHisAlarmCount = HisAlarmInfoArray.Length;
            }
            else
            {
                nHisAlarmCount = m_nHistoryAlarmCount;
            }

            for (int i = (HisAlarmInfoArray.Length - 1); i >= (HisAlarmInfoArray.Length - nHisAlarmCount); i--)
            {
                string szAlarmClassID = "";
                string szAlarmAxisnName = "";
                string szAlarmID = "";
                string szAlarmFormatData = "";

                // The three strings start empty for every alarm. Classes that set no letter or
                // label contribute nothing for those parts.
                TranslateAlarmInfo(HisAlarmInfoArray[i],
                                       ref szAlarmClassID, 
                                       ref szAlarmAxisnName, 
                                       ref szAlarmID);

                szAlarmFormatData += szAlarmClassID;

                szAlarmFormatData += szAlarmID;
                if (szAlarmAxisnName.Length > 0)
                {
                    szAlarmFormatData += "-" + szAlarmAxisnName;
                } 
                // Every entry ends with a comma. The last one is removed after the loop.
                szAlarmFormatData += "-" + HisAlarmInfoArray[i].Time.ToString("MMddHHmm") + ",";    

                szHisAlarmInfos += szAlarmFormatData;
            }

            // Removes only the final separator. An empty history produces an empty string.
            if (szHisAlarmInfos.Length > 0)
            {
                szHisAlarmInfos = szHisAlarmInfos.Remove(szHisAlarmInfos.Length - 1, 1);
            }
            return szHisAlarmInfos;
        }
        /*======================================================
        <Method> : TranslateAlarmInfo

        <Description> : Translate Alarm Info Code

        <Input> : AlarmContent

        <Output> : szClassID, szAxisName, szAlarmID

        Ref. MMI\BasicCommon\ErrorCode
        =========================================================*/
        void TranslateAlarmInfo(TAlarmInfo AlarmContent, ref string szClassID, ref string szAxisName, ref string szAlarmID)
        {
            // Maps an alarm to a class letter and an object label, and formats its ID. Classes
            // outside the switch and the undefined cases leave the class and label strings as the
            // caller set them.
            int nObjID;

            switch (AlarmContent.ClassID)
            {
                case EAlarmClassID.Normal_HW500: //500
                    szClassID = "A";
                    if (AlarmContent.AlarmID == 15)
                    {
                        // The object ID packs a start and a count as start * 100 + count. For
                        // example, 1203 gives start 12 and end 15, so the label is "(O12~O15) ",
                        // trailing space included.
                        int StartIndex = AlarmContent.ObjectID / 100;
                        int EndIndex = StartIndex + (AlarmContent.ObjectID % 100);
                        szAxisName = "(O" + StartIndex.ToString() + "~O" + EndIndex.ToString() + ") ";
                    }
                    break;
                case EAlarmClassID.Axis_SW:  //-B
                    szClassID = "B";
                    nObjID = AlarmContent.ObjectID;
                    // IDs 1 to 20 map to axis names through GetName with a zero-based index, so ID
                    // 1 asks for index 0. IDs 21 to 40 give "NC1" to "NC20", and IDs 41 to 50 give
                    // "SIMU1" to "SIMU10". IDs of 51 and above leave the label empty.
                    if (nObjID < 21) //Axis Base 0
                    {
                        szAxisName = Machine.Axis.GetName(nObjID - 1, true);
                    }
                    else if (nObjID < 41) //NC Base 20
                    {
                        nObjID -= 20;
                        szAxisName = "NC" + nObjID.ToString();

                    }
                    else if (AlarmContent.ObjectID < 51) //Simu Base 40
                    {
                        nObjID -= 40;
                        szAxisName = "SIMU" + nObjID.ToString();
                    }
                    break;
                case EAlarmClassID.OSV: //-C
                    szClassID = "C";
                    nObjID = AlarmContent.ObjectID;
                    // The raw object ID is used as the label, even when it is zero.
                    szAxisName = nObjID.ToString();
                    break;
                case EAlarmClassID.Normal_SW: //-D
                    szClassID = "D";
                    break;
                case EAlarmClassID.Axis_HW:  //-E
                    szClassID = "E";
                    nObjID = AlarmContent.ObjectID;
                    // Same ranges as the Axis_SW class: axis names, then NC, then SIMU.
                    if (nObjID < 21) //Axis Base 0
                    {
                        szAxisName = Machine.Axis.GetName(nObjID - 1, true);
                    }
                    else if (nObjID < 41) //NC Base 20
                    {
                        nObjID -= 20;
                        szAxisName = "NC" + nObjID.ToString();

                    }
                    else if (AlarmContent.ObjectID<51) //Simu Base 40
                    {
                        nObjID -= 40;
                        szAxisName = "SIMU" + nObjID.ToString();
                    }
                    break;
                case EAlarmClassID.Protect_RT://-F
                    szClassID = "F";
                    // A label is added only for a positive object ID, so zero or negative IDs
                    // produce an entry without an object part.
                    if (AlarmContent.ObjectID > 0) //OpNum﹥0
                    {
                        szAxisName = AlarmContent.ObjectID.ToString();
                    }
                    break;
                case EAlarmClassID.Protect_SW://-G
                    szClassID = "G";
                    nObjID = AlarmContent.ObjectID;
                    szAxisName = nObjID.ToString();
                    break;
                case EAlarmClassID.Interpreter://-H
                    szClassID = "H";
                    nObjID = AlarmContent.ObjectID;
                    szAxisName = nObjID.ToString();
                    break;
                case EAlarmClassID.G01Tracking://-I
                    szClassID = "I";
                    if (AlarmContent.ObjectID > 0)
                    {
                        szAxisName = AlarmContent.ObjectID.ToString();
                    }
                    break;
                case EAlarmClassID.SysClassCritical://-J
                    szClassID = "J";
                    break;
                case EAlarmClassID._16BitHex://-K
                    szClassID = "K";
                    // The object ID is shown in decimal, while the alarm ID of this class is
                    // formatted in hex below.
                    szAxisName = AlarmContent.ObjectID.ToString();
                    break;
                case EAlarmClassID.SysClassFatal://-L
                    szClassID = "L";
                    break;
                case EAlarmClassID.SpindleServo://-M
                    szClassID = "M";
                    nObjID = AlarmContent.ObjectID;
                    // IDs 1 to 100 map to axis names, IDs 101 to 200 give "SPLC1" to "SPLC100",
                    // and IDs 201 to 300 give "ROT1" to "ROT100". IDs of 301 and above leave the
                    // label empty. The classes N, O, P, Q and R below use the same ranges.
                    if (nObjID < 101) //轴
                    {
                        szAxisName = Machine.Axis.GetName(nObjID - 1, true);
                    }
                    else if (nObjID < 201) //主轴 oSPLC_ID_Based : 100
                    {
                        nObjID -= 100;
                        szAxisName = "SPLC" + nObjID.ToString();
                    }
                    else if (nObjID < 301) //回转 oROT_ID_Based : 200
                    {
                        nObjID -= 200;
                        szAxisName = "ROT" + nObjID.ToString();
                    }
                    break;
                case EAlarmClassID.AX_Critical_Motor:// -N
                    szClassID = "N";
                    nObjID = AlarmContent.ObjectID;
                    if (nObjID < 101) //轴
                    {
                        szAxisName = Machine.Axis.GetName(nObjID - 1, true);
                    }
                    else if (nObjID < 201) //主轴 oSPLC_ID_Based : 100
                    {
                        nObjID -= 100;
                        szAxisName = "SPLC" + nObjID.ToString();
                    }
                    else if (nObjID < 301) //回转 oROT_ID_Based : 200
                    {
                        nObjID -= 200;
                        szAxisName = "ROT" + nObjID.ToString();
                    }
                    break;
                case EAlarmClassID.AX_Critical_Driver:
                    // This class has no trailing letter comment, but it gets "O" in sequence and
                    // the same object ranges as M and N.
                    szClassID = "O";
                    nObjID = AlarmContent.ObjectID;
                    if (nObjID < 101) //轴
                    {
                        szAxisName = Machine.Axis.GetName(nObjID - 1, true);
                    }
                    else if (nObjID < 201) //主轴 oSPLC_ID_Based : 100
                    {
                        nObjID -= 100;
                        szAxisName = "SPLC" + nObjID.ToString();
                    }
                    else if (nObjID < 301) //回转 oROT_ID_Based : 200
                    {
                        nObjID -= 200;
                        szAxisName = "ROT" + nObjID.ToString();
                    }
                    break;
                case EAlarmClassID.AX_Fatal_Commu://-P
                    szClassID = "P";
                    nObjID = AlarmContent.ObjectID;
                    if (nObjID < 101) //轴
                    {
                        szAxisName = Machine.Axis.GetName(nObjID - 1, true);
                    }
                    else if (nObjID < 201) //主轴 oSPLC_ID_Based : 100
                    {
                        nObjID -= 100;
                        szAxisName = "SPLC" + nObjID.ToString();
                    }
                    else if (nObjID < 301) //回转 oROT_ID_Based : 200
                    {
                        nObjID -= 200;
                        szAxisName = "ROT" + nObjID.ToString();
                    }
                    break;
                case EAlarmClassID.AX_Fatal_CNC:
                    szClassID = "Q";
                    nObjID = AlarmContent.ObjectID;
                    if (nObjID < 101) //轴
                    {
                        szAxisName = Machine.Axis.GetName(nObjID - 1, true);
                    }
                    else if (nObjID < 201) //主轴 oSPLC_ID_Based : 100
                    {
                        nObjID -= 100;
                        szAxisName = "SPLC" + nObjID.ToString();
                    }
                    else if (nObjID < 301) //回转 oROT_ID_Based : 200
                    {
                        nObjID -= 200;
                        szAxisName = "ROT" + nObjID.ToString();
                    }
                    break;
                case EAlarmClassID.AX_Fatal_Driver:
                    szClassID = "R";
                    nObjID = AlarmContent.ObjectID;
                    if (nObjID < 101) //轴
                    {
                        szAxisName = Machine.Axis.GetName(nObjID - 1, true);
                    }
                    else if (nObjID < 201) //主轴 oSPLC_ID_Based : 100
                    {
                        nObjID -= 100;
                        szAxisName = "SPLC" + nObjID.ToString();
                    }
                    else if (nObjID < 301) //回转 oROT_ID_Based : 200
                    {
                        nObjID -= 200;
                        szAxisName = "ROT" + nObjID.ToString();
                    }
                    break;
                case EAlarmClassID.System://-S
                    szClassID = "S";
                    break;
                case EAlarmClassID.PLC://-T
                    szClassID = "T";
                    break;
                //未定義
                case EAlarmClassID.Axis_Amp:
                    break;
                case EAlarmClassID.Normal_HW:
                    break;
                case EAlarmClassID.EXCEPTION:
                    break;
                case EAlarmClassID.MaxNumClass:
                    break;
            }

            // Hex uses uppercase digits plus an "h" suffix, so AlarmID 255 becomes "FFh". Other
            // classes print 255 as "255".
            szAlarmID = (isAlarmIDDisplayByHexadecimal(AlarmContent.ClassID)) ? string.Format("{0:X}", AlarmContent.AlarmID) + "h" : AlarmContent.AlarmID.ToString();
        }
        /*======================================================
        <Method> : isAlarmIDDisplayByHexadecimal

        <Description> : Check if alarm ID should be displayed in hex format

        <Input> : Alarm Class ID

        <Output> : bool
        =========================================================*/
        bool isAlarmIDDisplayByHexadecimal(EAlarmClassID ClassID)
        {
            // Exactly the classes with letters K, M, N, O, P, Q and R use hex alarm IDs.
            switch (ClassID)
            {
                case EAlarmClassID.SpindleServo:
                case EAlarmClassID.AX_Fatal_Driver:
                case EAlarmClassID.AX_Fatal_CNC:
                case EAlarmClassID.AX_Fatal_Commu:
                case EAlarmClassID.AX_Critical_Motor:
                case EAlarmClassID.AX_Critical_Driver:
                case EAlarmClassID._16BitHex:
                    return true;
                default:
                    return false;
            }
        }
        /*======================================================
        <Method> : ContentFilter

        <Description> : Filter unsupported info

        <Input> : Info content

        <Output> : Info Content
        =========================================================*/
        string ContentFilter(string szContent)
        {
            // Only the exact text "N/A" is blanked. Every other value, including null, is returned
            // unchanged.
            if (szContent == "N/A")
            {
                return "";
            }

            return szContent;
        }
        /*======================================================
        <Method> : GetMachineCode

        <Description> : Get Machine Authentication Code

        <Input> : 

        <Output> : Machine Authentication Code
        =========================================================*/
        string GetMachineCode()
        {   
            // The pass seed must be longer than five characters. Only its first four characters
            // are encrypted, so a six-character seed still yields a code built from its first
            // four.
            if (Cnc.UseTime.PassSeed.Length <= 5)
            {
                return "";
            }

            //Remove LCD MI
            string szSeed = Cnc.UseTime.PassSeed.Substring(0, 4);
            string szCode;

            //3DES encrypt
            byte[] encrypted = TripleDES.EncryptStringToBytes(szSeed, m_3DESKey);

            //Convert the encrypted string
            szCode = BitConverter.ToString(encrypted).Replace("-", "");

            // BitConverter gives pairs such as "AB-CD". Removing the dashes leaves two uppercase
            // hex digits per encrypted byte.
            return szCode;
        }       
        /*======================================================
        <Method> : GetPLCVer

        <Description> : Get PLC Version

        <Input> : 

        <Output> : PLC Version
        =========================================================*/
        string GetPLCVer()
        {
            // Reads a fixed PLC R register and formats it with two decimal places in the current
            // culture, so 2 becomes "2.00".
            return Cnc.PLC.RRegister[1019].ToString("0.00");
        }
        /*======================================================
        <Method> : AdjustJSONContent

        <Description> : Adjust JSON Content

        <Input> : szJSONContent

        <Output> : JSON Content
        =========================================================*/
        string AdjustJSONContent(string szJSONContent)
        {            
            // Non-serial machines carry no servo data, so the empty CNCAx placeholder is removed
            // together with its leading comma.
            if (Machine.isSerialServo == false)
            {
                //Remove ",\"CNCAx\":[]"
                string szSubJSONContent = ",\"CNCAx\":[]";
                int nSubJSONContentLength = szSubJSONContent.Length;
                int nRemoveIndex = 0;
                nRemoveIndex = szJSONContent.IndexOf(szSubJSONContent);
                szJSONContent = szJSONContent.Remove(nRemoveIndex, nSubJSONContentLength);
            }
            else if (m_bLoadServoErr == true)
            {
                szJSONContent = ManualInsertServoInfoToJSON(szJSONContent, "ServoAxLoadErr");
            }

            return szJSONContent;
        }
        /*======================================================
        <Method> : ConvertJSON

        <Description> : Convert C# type to JSON type

        <Input> : Obj

        <Output> : szJson
        =========================================================*/
        string ConvertJSON(object Obj)
        {
            string szJson = "";
            try
            {
                // Serializer exceptions are swallowed, and an empty string comes back in their
                // place.
                szJson = Json.Converter.Serialize(Obj);
            }
            catch
            {
            }

            return szJson;
        }
        /*======================================================
        <Method> : bCALLENOVendorID

        <Description> : Check Servo CALLENO Vendor ID

        <Input> : EVendorID

        <Output> : bool
        =========================================================*/
        bool bCALLENOVendorID(SerialServoEnum.EVendorID EVendorID)
        {
            // Three vendor IDs count as this group. Their drives contribute serial, firmware and
            // encoder fields.
            bool bResult = false;

            switch (EVendorID)
            {
                case SerialServoEnum.EVendorID.SYN1040:
                case SerialServoEnum.EVendorID.SYN2040:
                case SerialServoEnum.EVendorID.SYN9040:
                    bResult = true;
                    break;
            }

            return (bResult);
        }
        /*======================================================
        <Method> : bYASAKAWAVendorID

        <Description> : Check Servo YASAKAWA Vendor ID

        <Input> : EVendorID

        <Output> : bool
        =========================================================*/
        bool bYASAKAWAVendorID(SerialServoEnum.EVendorID EVendorID)
        {
            // Nine vendor IDs count as this group. Their drives contribute drive and motor model
            // fields.
            bool bResult = false;

            switch (EVendorID)
            {
                case SerialServoEnum.EVendorID.Yaskawa:
                case SerialServoEnum.EVendorID.Yaskawa2:
                case SerialServoEnum.EVendorID.YaskawaExG4:
                case SerialServoEnum.EVendorID.YaskawaExAdvanced:
                case SerialServoEnum.EVendorID.YASKAWA_Spindle:
                case SerialServoEnum.EVendorID.YASKAWA_Spindle_2019:
                case SerialServoEnum.EVendorID.YaskawaMp2600ia:
                case SerialServoEnum.EVendorID.YaskawaMp3000ia:
                case SerialServoEnum.EVendorID.YaskawaMp3200asme2_CC_In:
                    bResult = true;
                    break;
            }

            return (bResult);
        }
        /*======================================================
         <Method> : GenerateQRcode

         <Description> : Generate QRcode

         <Input> : szContent, clrForeground, clrBackground

         <Output> : Bitmap
          * ========================================================*/
        Bitmap GenerateQRcode(string szContent, Color clrForeground, Color clrBackground)
        {
            // ZXing is asked for a 50 by 50 pure QR code, meaning the symbol only, without a
            // caption, in the given colours. The result is then doubled by Magnifier.
            int nWidth = 50;
            int nHeight = 50;
            Bitmap bmpFake = new Bitmap(nWidth, nHeight);

            // Empty content returns a blank 50 by 50 bitmap straight away. Unlike every other
            // result, it is not magnified.
            if (szContent.Length <= 0)
            {
                return bmpFake;
            }

            // 实例化生成类
            ZXing.BarcodeWriter Writer = new ZXing.BarcodeWriter();
            Writer.Options.PureBarcode = true;   //指定白边 
            Writer.Options.Width = nWidth;       //设定大小宽             
            Writer.Options.Height = nHeight;     //设定大小高 
            Writer.Format = ZXing.BarcodeFormat.QR_CODE;
            
            //定义Qrcode的颜色和背景色 
            ZXing.Rendering.BitmapRenderer bitmapRenderer = new ZXing.Rendering.BitmapRenderer();
            bitmapRenderer.Foreground = clrForeground;
            bitmapRenderer.Background = clrBackground;
            // The colours take effect only through this renderer, which the writer uses when Write
            // produces the Bitmap.
            Writer.Renderer = bitmapRenderer;
            
            //生成
            try
            {
                // If encoding throws, the blank 50 by 50 bitmap is kept and is then magnified like
                // a real code.
                bmpFake = Writer.Write(szContent);
            }
            catch { }

            // A factor of 2 turns a 50 by 50 result into 100 by 100.
            bmpFake = Magnifier(bmpFake, 2);
            return bmpFake;
        }
        /*======================================================
         <Method> : Magnifier

         <Description> : Magnifier Image

         <Input> : srcbitmap, nMultiple

         <Output> : Bitmap
         * ========================================================*/
        unsafe private Bitmap Magnifier(Bitmap srcbitmap, int nMultiple) //放大处理 
        {
            // A factor of zero or less returns the source bitmap itself, not a copy.
            if (nMultiple <= 0)
            {
                nMultiple = 0;
                return srcbitmap;
            }

            Bitmap bmpBig;
            System.Drawing.Imaging.BitmapData bmpDataOri, bmpDataBig;
            byte* pOri, pBig;
            int ix, iy;
            long ipos;
            Size sz = srcbitmap.Size;

            // The new bitmap is exactly nMultiple times wider and taller, and the source is left
            // as it was.
            bmpBig = new Bitmap(sz.Width * nMultiple, srcbitmap.Size.Height * nMultiple);
            // Both bitmaps are locked as 32 bits per pixel, so every pixel is 4 bytes and each
            // destination row is exactly Width * 4 bytes.
            bmpDataOri = srcbitmap.LockBits(new Rectangle(0, 0, srcbitmap.Width, srcbitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            bmpDataBig = bmpBig.LockBits(new Rectangle(0, 0, bmpBig.Width, bmpBig.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

            pOri = (byte*)bmpDataOri.Scan0.ToPointer();
            pBig = (byte*)bmpDataBig.Scan0.ToPointer();

            // The write pointer simply advances by 4 bytes per pixel across row boundaries. This
            // works because 32-bit rows carry no padding.
            for (iy = 0; iy < bmpDataBig.Height; iy++)
            {
                for (ix = 0; ix < bmpDataBig.Width; ix++)
                {
                    // Nearest-neighbour mapping by integer division, using the source stride for
                    // rows. With factor 2, destination pixel (5,3) copies source pixel (2,1), at
                    // offset 2*4 + 1*stride.
                    ipos = ix / nMultiple * 4 + iy / nMultiple * bmpDataOri.Stride;
                    *pBig = *(pOri + ipos);
                    *(pBig + 1) = *(pOri + ipos + 1);
                    *(pBig + 2) = *(pOri + ipos + 2);
                    *(pBig + 3) = *(pOri + ipos + 3);
                    pBig = pBig + 4;
                }
            }

            // Both locks are released before returning, so the new bitmap can be drawn and the
            // source can be disposed by its owner.
            srcbitmap.UnlockBits(bmpDataOri);
            bmpBig.UnlockBits(bmpDataBig);

            return bmpBig;
        }
        /*======================================================
        <Method> : Define3DESKey

        <Description> : Define 3DES key and IV

        <Input> : nothing

        <Output> : nothing
        =========================================================*/
        void Define3DESKey()
        {
            // Define KEY             
            byte[] byteKEY = System.Text.Encoding.ASCII.GetBytes("REPLACE_WITH_24CHAR_KEY!");
            
            /// Define IV             
            byte[] byteIV = System.Text.Encoding.ASCII.GetBytes("REPL_IV8");

            // The key and IV are set once on construction and used only by GetMachineCode.
            m_3DESKey.byteKEY = byteKEY;
            m_3DESKey.byteIV = byteIV;
        }

        /*======================================================
         <Description> : Private Field
          * ========================================================*/
        EEncodeType m_EEncodeType;
        /// <summary>
        /// Null until the first encode runs GetSystemInfo. After that it is never replaced.
        /// </summary>
        List<string> m_SystemInfoList;
        /// <summary>
        /// Both lists stay null on non-serial machines. After a timed-out or failed refresh they
        /// are empty but not null.
        /// </summary>
        List<SerialServoInfo.DeviceData> m_NormalAxisInfoList ;
        List<SerialServoInfo.DeviceData> m_SpindleAxisInfoList ;

        /// <summary>
        /// Set only when the servo refresh throws. It makes the servo info and the servo insertion
        /// skip from then on.
        /// </summary>
        bool m_bLoadServoErr = false;

        /// <summary>
        /// Filled by Define3DESKey and passed to the 3DES encryption of the pass seed.
        /// </summary>
        TripleDES.TripleDESKey m_3DESKey;
    }
}
