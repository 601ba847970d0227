/*
 * Plain data classes for serial servo parameters: SerialParamSchema holds one parameter's number,
 * size, count, texts and display format, with an optional list of SubParam entries, each
 * describing a bit range inside it. Constructors set numbers to zero, strings to empty and formats
 * to EDF_INT.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;

using Calleno.OpenCNC;
using static Calleno.OpenCNC.SerialServoEnum;

namespace Calleno.MMICommon.SerialParamDef
{
    public class SerialParamSchema
    {
        public int nParamNo;
        public int nSize;
        public int nCount;

        public string szPermission;
        public string szXMLDescription;
        public string szDescription;
        public string szRange;
        public string szParamDisplay;

        public EParamDef ParamDef;
        public EDisplayFormat RangeFormat;

        /// <summary>
        /// Starts null in both the initializer and the constructor, so callers must create the list
        /// before adding sub-parameters.
        /// </summary>
        public List<SubParam> SubParams = null;

        public SerialParamSchema()
        {
            this.nParamNo = 0;
            this.nSize = 0;
            this.nCount = 0;

            this.szPermission = "";
            this.szXMLDescription = "";
            this.szDescription = "";
            this.szRange = "";
            this.szParamDisplay = "";

            this.RangeFormat = EDisplayFormat.EDF_INT;
            this.SubParams = null;
        }
    }

    public class SubParam
    {
        public int nNo;
        public int nTotalBits;
        public int nBitStart;
        public int nBitEnd;

        public string szDescription;
        public string szRange;
        public EDisplayFormat Format;

        /// <summary>
        /// nNo is not set here and keeps the default 0.
        /// </summary>
        public SubParam()
        {
            this.nTotalBits = 0;
            this.nBitStart = 0;
            this.nBitEnd = 0;

            this.szDescription = "";
            this.szRange = "";

            this.Format = EDisplayFormat.EDF_INT;
        }
    }
}
