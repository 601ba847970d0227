// Stand-in for the maker's controller API (Calleno.OpenCNC.Cnc.PLC): the PLC's R registers, I/O/C/S/A bits,
// timers and counters, kept in memory. Sizes come from <PLC R=".." I=".." O=".." C=".." S=".." A=".." T=".." Cnt=".."/>,
// initial values from <R No=".." Value=".."/> and <Bit Kind="I|O|C|S|A" No=".." Value="0|255"/>. No ladder runs here.
using System.IO;
using System.Linq;
namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public static class PLC
        {
            public enum SBitType { USER_M888 = 888 }

            public static readonly CncIntBank RRegister = new CncIntBank("R", CncStore.Int("PLC", "R"));
            public static readonly CncBitBank IBit = new CncBitBank("I", CncStore.Int("PLC", "I"));
            public static readonly CncBitBank OBit = new CncBitBank("O", CncStore.Int("PLC", "O"));
            public static readonly CncBitBank CBit = new CncBitBank("C", CncStore.Int("PLC", "C"));
            public static readonly CncBitBank SBit = new CncBitBank("S", CncStore.Int("PLC", "S"));
            public static readonly CncBitBank ABit = new CncBitBank("A", CncStore.Int("PLC", "A")) { Changed = Alarm.ABitChanged };
            public static readonly CncTable<TPlcTimer> Timer = new CncTable<TPlcTimer>(CncStore.Int("PLC", "T"), () => new TPlcTimer(), t => t);
            public static readonly CncTable<TPlcCounter> Counter = new CncTable<TPlcCounter>(CncStore.Int("PLC", "Cnt"), () => new TPlcCounter(), c => c);
            public static bool bForceIOEnable;

            /// <summary>The ladder file the controller holds (System\Ladder\cnc.lad); a controller without one gets
            /// the lines of &lt;LadderRow&gt; in CncSettings.xml (';' separates the cells, format: OCLadder.cs).</summary>
            internal static string LadderFile
            {
                get
                {
                    string f = Path.Combine(LookupCncDirs("System"), "Ladder", "cnc.lad");
                    string[] rows = CncStore.Items("LadderRow").Select(e => e.Value.Replace(';', '\t')).ToArray();
                    if (!File.Exists(f) && rows.Length > 0) { Directory.CreateDirectory(Path.GetDirectoryName(f)); File.WriteAllLines(f, rows); }
                    return f;
                }
            }

            /// <summary>Reloading the ladder needs a PLC engine, which this stand-in does not have: it answers "not supported".</summary>
            public static TReloadStatus Reload() { return new TReloadStatus(); }

            public static void ReleaseHoldBits()
            {
                foreach (CncBitBank b in new[] { IBit, OBit, CBit, SBit, ABit }) b.ReleaseAll();
            }
        }
    }
}
