// Stand-in for the maker's Vacant (Calleno.OpenCNC): the value of an unset variable or empty field.
namespace Calleno.OpenCNC
{
    public sealed class Vacant
    {
        public override string ToString() { return ""; }
    }
}
