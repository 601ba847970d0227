// Stand-in for the controller's event-trigger recording (Cnc.Listener_*) of axis motion: when a listener catches axis
// positions (catch 26, argument = axis ID) and NC blocks are executed (Cnc.ExecuteBlocks), the blocks' motion
// (G90/G91, G00-G03 with I/J/K, G17-G19, F, G04, macro calls G65/M98 P.., rigid tapping G84 Z R F S) is followed in
// simulated time and what the drives would report is recorded: each axis follows its command through a first-order
// position loop (gain = drive parameter 102, 1/s) and shows the backlash left over (drive attribute backlash, um, less
// parameter 321 + axis, 0.001 mm) after each reversal (catch 26, um); in tapping the spindle follows its ramp
// (parameter 1631, ms) with the tapping gain (parameter 1641, 1/s) and the synchronisation error of Z against the
// spindle is caught (catch 15, um); spindle commands (M03/M04 S, M05, M19) ramp the speed by 1000 rpm per parameter
// 1631 ms (catch 29 rpm, catch 30 the at-speed bits; events 14/13 with 64 when spindle 1 reaches its speed / starts
// to slow down, one-shot catch 27); the orientation M19 stops the spindle and turns it at 60 rpm to its zero angle. Captures start and end on the events the listener names (macro enter/exec/exit 1/3/2 with
// the macro number, tapping start/end 46/47 with the axis group - 1, spindle command start/end 44/45 with spindle - 1). The controller is busy (CYCLE_START)
// while the run lasts, then READY again.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Rec = Calleno.OpenCNC.EventTriggerStruct.DataRecord;

namespace Calleno.OpenCNC
{
    internal static class EventRecorder
    {
        class Catch { public Cnc.CEvt Evt; public uint ID; public ushort Arg; public bool On; }
        const uint AXIS_POSITION = 26, TAP_SYNC_ERROR = 15, SPEED_SETPOINT = 29, SPEED_ARRIVED = 30;
        const ushort MACRO_ENTER = 1, MACRO_EXIT = 2, MACRO_EXEC = 3, SPD_DEC = 13, SPD_ARRIVED = 14, SPD_START = 44, SPD_END = 45, TAP_START = 46, TAP_END = 47;
        static readonly Dictionary<int, List<Catch>> m_Catches = new Dictionary<int, List<Catch>>();
        static readonly Dictionary<int, List<Rec>> m_Records = new Dictionary<int, List<Rec>>();
        static System.Windows.Forms.Timer m_tmrEnd;

        internal static void Register(int nID, Cnc.CEvt evt, uint nCatchID, ushort nCatchArg)
        {
            lock (m_Catches)
            {
                if (!m_Catches.ContainsKey(nID)) { m_Catches[nID] = new List<Catch>(); m_Records[nID] = new List<Rec>(); }
                m_Catches[nID].Add(new Catch { Evt = evt, ID = nCatchID, Arg = nCatchArg });
            }
        }

        internal static void Remove(int nID) { lock (m_Catches) { m_Catches.Remove(nID); m_Records.Remove(nID); } }

        /// <summary>Hands over the records caught since the last call; returns their count.</summary>
        internal static int Dump(int nID, ref List<Rec> records)
        {
            lock (m_Catches)
            {
                List<Rec> l;
                if (!m_Records.TryGetValue(nID, out l)) return 0;
                records = new List<Rec>(l);
                l.Clear();
                return records.Count;
            }
        }

        static void Add(int nID, Catch c, ulong t, long v)
        {
            m_Records[nID].Add(new Rec { tType = new EventTriggerStruct.RecordType { EventID = c.Evt.nEvtID, DataType = c.ID, DataArg = c.Arg }, tNode = new EventTriggerStruct.DataNode { nTimeStamp = t, nData = v } });
        }

        /// <summary>Runs the blocks when a listener records axis positions; otherwise nothing is recorded.</summary>
        internal static void Run(string szBlocks)
        {
            lock (m_Catches)
            {
                if (!m_Catches.Values.Any(l => l.Any(c => c.ID == AXIS_POSITION || c.ID == TAP_SYNC_ERROR || c.ID == SPEED_SETPOINT))) return;
                Cnc.State[Cnc.CncState.StatusNo] = (int)Cnc.ECncStatus.CYCLE_START;
                new Motion().Run(szBlocks);
                // The end comes on the caller's (UI) thread, as the controller's status events do.
                if (m_tmrEnd != null) m_tmrEnd.Dispose();
                m_tmrEnd = new System.Windows.Forms.Timer { Interval = 300 };
                m_tmrEnd.Tick += (o, e) => { m_tmrEnd.Enabled = false; Cnc.State[Cnc.CncState.StatusNo] = (int)Cnc.ECncStatus.READY; };
                m_tmrEnd.Enabled = true;
            }
        }

        /// <summary>Commanded and reported positions (mm) of axes X, Y, Z along the program.</summary>
        class Motion
        {
            const double DT = 0.002;      // s per loop step; a sample every 5 steps
            readonly double[] m_Cmd = new double[3], m_Act = new double[3], m_Kp = new double[3], m_Backlash = new double[3];
            readonly int[] m_Dir = new int[3];
            ulong m_nTick;
            int m_nStep;
            double m_dSpdCmd, m_dSpdAct, m_dTapBase = double.NaN, m_dPitch;   // spindle revolutions, tapping start Z and pitch
            double m_dRpm, m_dAngle, m_dRpmTarget;                                // spindle speed command, angle (rev), commanded speed

            public Motion()
            {
                for (int a = 0; a < 3; a++)
                {
                    Drive d = ServoDrives.Find(DriveFamily.Serial, a + 1);
                    object kp;
                    m_Kp[a] = d != null && d.Values.TryGetValue(102, out kp) ? Math.Max(1, Convert.ToDouble(kp)) : 30;
                    double b = d == null ? 0 : d.Backlash;
                    m_Backlash[a] = Math.Max(0, b - Cnc.Param[321 + a]) / 1000.0;
                }
            }

            public void Run(string szBlocks)
            {
                bool bAbs = true; int nPlane = 17, nMove = 0; double dFeed = 1000;
                foreach (string line in szBlocks.Split('\n'))
                {
                    var w = Regex.Matches(line.ToUpperInvariant(), @"([A-Z])\s*([-+]?[0-9]*\.?[0-9]*)").Cast<Match>()
                        .Select(m => new { L = m.Groups[1].Value[0], V = double.TryParse(m.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0 }).ToList();
                    double? Get(char c) { var x = w.FirstOrDefault(i => i.L == c); return x == null ? (double?)null : x.V; }
                    int nMacro = -1; double dDwell = 0;
                    foreach (var g in w.Where(i => i.L == 'G' || i.L == 'M'))
                    {
                        int n = (int)Math.Round(g.V);
                        if (g.L == 'G' && n >= 0 && n <= 3) nMove = n;
                        else if (g.L == 'G' && (n == 90 || n == 91)) bAbs = n == 90;
                        else if (g.L == 'G' && n >= 17 && n <= 19) nPlane = n;
                        else if (g.L == 'G' && n == 4) dDwell = Get('X') ?? Get('P') ?? 0;
                        else if ((g.L == 'G' && n == 65) || (g.L == 'M' && n == 98)) nMacro = (int)(Get('P') ?? -1);
                    }
                    if (Get('F').HasValue) dFeed = Get('F').Value;
                    if (nMacro >= 0) { Event(MACRO_ENTER, nMacro); Event(MACRO_EXEC, nMacro); Event(MACRO_EXIT, nMacro); continue; }
                    var spd = w.FirstOrDefault(i => i.L == 'M' && new[] { 3, 4, 5, 19 }.Contains((int)Math.Round(i.V)));
                    if (spd != null) { Spindle(spd.V < 4.5 ? Get('S') ?? m_dRpm : 0, Math.Round(spd.V) == 19); continue; }
                    if (w.Any(i => i.L == 'G' && Math.Round(i.V) == 84)) { Tap(Get('Z') ?? m_Cmd[2], Get('R') ?? m_Cmd[2], Get('F') ?? 1, Get('S') ?? 1000); continue; }
                    if (dDwell > 0) { Follow(dDwell); continue; }
                    double[] end = (double[])m_Cmd.Clone();
                    string axes = "XYZ";
                    bool bMove = false;
                    for (int a = 0; a < 3; a++) { double? v = Get(axes[a]); if (v.HasValue) { end[a] = bAbs ? v.Value : m_Cmd[a] + v.Value; bMove = true; } }
                    if (nMove >= 2 && (Get('I').HasValue || Get('J').HasValue || Get('K').HasValue)) Arc(end, nPlane, nMove == 2, dFeed, Get('I') ?? 0, Get('J') ?? 0, Get('K') ?? 0);
                    else if (bMove) Line(end, nMove == 0 ? 10000 : dFeed);
                }
            }

            void Line(double[] end, double dFeed)
            {
                double[] from = (double[])m_Cmd.Clone();
                double len = Math.Sqrt(Enumerable.Range(0, 3).Sum(a => (end[a] - from[a]) * (end[a] - from[a])));
                int n = Math.Max(1, (int)Math.Ceiling(len / (dFeed / 60.0) / DT));
                for (int i = 1; i <= n; i++) { for (int a = 0; a < 3; a++) m_Cmd[a] = from[a] + (end[a] - from[a]) * i / n; Step(); }
            }

            /// <summary>An arc about start + (I, J, K) in the plane; ending where it starts it is a full circle.</summary>
            void Arc(double[] end, int nPlane, bool bCW, double dFeed, double i, double j, double k)
            {
                int a1 = nPlane == 17 ? 0 : nPlane == 18 ? 2 : 1, a2 = nPlane == 17 ? 1 : nPlane == 18 ? 0 : 2;
                double[] off = { i, j, k };
                double c1 = m_Cmd[a1] + off[a1], c2 = m_Cmd[a2] + off[a2];
                double r = Math.Sqrt(off[a1] * off[a1] + off[a2] * off[a2]);
                if (r <= 0) return;
                double t0 = Math.Atan2(m_Cmd[a2] - c2, m_Cmd[a1] - c1), t1 = Math.Atan2(end[a2] - c2, end[a1] - c1);
                double sweep = bCW ? t0 - t1 : t1 - t0;
                while (sweep <= 1e-9) sweep += 2 * Math.PI;
                int n = Math.Max(1, (int)Math.Ceiling(r * sweep / (dFeed / 60.0) / DT));
                for (int s = 1; s <= n; s++)
                {
                    double t = t0 + (bCW ? -1 : 1) * sweep * s / n;
                    m_Cmd[a1] = c1 + r * Math.Cos(t); m_Cmd[a2] = c2 + r * Math.Sin(t);
                    Step();
                }
            }

            /// <summary>Rigid tapping at the present X/Y from R down to Z and back: the spindle ramps up and down in the acc./dec. time.</summary>
            void Tap(double dZ, double dR, double dPitch, double dRpm)
            {
                Line(new[] { m_Cmd[0], m_Cmd[1], dR }, 10000);
                double vmax = dRpm / 60, acc = vmax / Math.Max(0.001, Cnc.Param[1631] / 1000.0), kp = Math.Max(1, Cnc.Param[1641]);
                m_dPitch = dPitch; m_dTapBase = dR; m_dSpdCmd = m_dSpdAct = 0;
                Event(TAP_START, 0);
                foreach (double target in new[] { (dR - dZ) / dPitch, 0.0 })
                {
                    double v = 0;
                    for (int i = 0; i < 1000000; i++)
                    {
                        double rest = Math.Abs(target - m_dSpdCmd);
                        if (rest < 1e-9) break;
                        v = rest <= v * v / (2 * acc) ? Math.Max(acc * DT, v - acc * DT) : Math.Min(vmax, v + acc * DT);
                        m_dSpdCmd += Math.Sign(target - m_dSpdCmd) * Math.Min(rest, v * DT);
                        m_dSpdAct += (m_dSpdCmd - m_dSpdAct) * (1 - Math.Exp(-kp * DT));
                        m_Cmd[2] = dR - m_dSpdCmd * dPitch;
                        Step();
                    }
                }
                Event(TAP_END, 0);
                m_dTapBase = double.NaN;
            }

            /// <summary>A spindle command: the speed ramps to the new one at 1000 rpm per parameter 1631 ms; an orientation then turns to angle 0.</summary>
            void Spindle(double dRpm, bool bOrient)
            {
                double acc = 1000 / Math.Max(0.001, Cnc.Param[1631] / 1000.0);
                Event(SPD_START, 0);
                if (Math.Abs(dRpm) < Math.Abs(m_dRpm)) Event(SPD_DEC, 64);
                m_dRpmTarget = dRpm;
                while (Math.Abs(dRpm - m_dRpm) > 1e-6) { m_dRpm += Math.Sign(dRpm - m_dRpm) * Math.Min(Math.Abs(dRpm - m_dRpm), acc * DT); Step(); }
                Step();
                if (dRpm != 0) Event(SPD_ARRIVED, 64);
                if (!bOrient) { Event(SPD_END, 0); return; }
                m_dRpm = 60;
                double stop = Math.Ceiling(m_dAngle);
                while (m_dAngle < stop) Step();
                m_dRpm = 0; m_dAngle = 0;
                Step();
                Event(SPD_END, 0);
            }

            void Follow(double dSeconds) { for (int i = 0; i < (int)(dSeconds / DT); i++) Step(); }

            void Step()
            {
                m_nTick += (ulong)(DT * 1e6);
                m_dAngle += m_dRpm / 60 * DT;
                for (int a = 0; a < 3; a++)
                {
                    double d = (m_Cmd[a] - m_Act[a]) * (1 - Math.Exp(-m_Kp[a] * DT));
                    if (Math.Abs(d) > 1e-9) m_Dir[a] = Math.Sign(d);
                    m_Act[a] += d;
                }
                if (++m_nStep % 5 != 0) return;
                foreach (var l in m_Catches)
                    foreach (Catch c in l.Value.Where(c => c.On))
                        if (c.ID == AXIS_POSITION && c.Arg >= 1 && c.Arg <= 3)
                            Add(l.Key, c, m_nTick, (long)Math.Round((m_Act[c.Arg - 1] - m_Dir[c.Arg - 1] * m_Backlash[c.Arg - 1] / 2) * 1000));
                        else if (c.ID == SPEED_SETPOINT)
                            Add(l.Key, c, m_nTick, (long)Math.Round(m_dRpm));
                        else if (c.ID == SPEED_ARRIVED)
                            Add(l.Key, c, m_nTick, m_dRpmTarget != 0 && Math.Abs(m_dRpm - m_dRpmTarget) < 1e-6 ? 1L << c.Arg : 0);
                        else if (c.ID == TAP_SYNC_ERROR && !double.IsNaN(m_dTapBase))
                            Add(l.Key, c, m_nTick, (long)Math.Round(((m_dTapBase - m_Act[2]) - m_dSpdAct * m_dPitch) * 1000));
            }

            /// <summary>An event: catches it ends stop, catches it starts begin, one-shot catches on it record the program state (1).</summary>
            void Event(ushort nEvent, int nMacro)
            {
                foreach (var l in m_Catches)
                    foreach (Catch c in l.Value)
                    {
                        if (c.Evt.nEndID == nEvent && c.Evt.nEndArg == nMacro) c.On = false;
                        if (c.Evt.nStartID == nEvent && c.Evt.nStartArg == nMacro) c.On = true;
                        if (c.Evt.nStartID == 0 && c.Evt.nEvtID == nEvent && c.Evt.nEvtArg == nMacro) Add(l.Key, c, m_nTick, 1);
                    }
            }
        }
    }
}
