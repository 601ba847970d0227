// Stand-in for the maker's SerialParamConverter assembly: renumbers saved drive parameters between drive generations.
// The renumbering table comes from CncSettings.xml: <Servo><Convert from="1" to="2" old="10" new="12"/></Servo>.
using System.Collections.Generic;
using System.Linq;
using Calleno.OpenCNC;

namespace SerialParamConverter
{
    public class RestoreDataFormat
    {
        public byte nPermission;
        public int nVendorID, nAxisID, nParamNo;
        public long nValue;
    }

    public enum EConvertStatus { Success = 0, ESuccess = Success, ENotSupport }

    public class ParamConverter
    {
        /// <summary>Same generation: nothing to do. Otherwise each record is renumbered by the table; no table: ENotSupport.</summary>
        public EConvertStatus ConvertSerialParam(int nOldGeneration, int nNewGeneration, List<RestoreDataFormat> dataList)
        {
            if (nOldGeneration == nNewGeneration) return EConvertStatus.Success;
            var map = ServoDrives.Root.Elements("Convert")
                .Where(e => ServoSettings.I(e, "from") == nOldGeneration && ServoSettings.I(e, "to") == nNewGeneration)
                .ToDictionary(e => ServoSettings.I(e, "old"), e => ServoSettings.I(e, "new"));
            if (map.Count == 0) return EConvertStatus.ENotSupport;
            foreach (var d in dataList)
            {
                int n;
                if (map.TryGetValue(d.nParamNo, out n)) d.nParamNo = n;
            }
            return EConvertStatus.Success;
        }
    }
}
