// Stand-in for the maker's OCParam (Calleno.OpenCNC): numbers of the axis variables read through Cnc.AxisVar.
namespace Calleno.OpenCNC
{
    public static class OCParam
    {
        public static class SVRAxis
        {
            public const int NameResID = 0, VendorID = 1;   // as EAxisVarNo: name handle, vendor ID
        }
    }
}
