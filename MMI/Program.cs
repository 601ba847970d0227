/*
 * Entry point: hands the command-line arguments to Startup.Run on an STA thread.
 */
using System;

namespace MMI
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Calleno.MMICommon.Startup.Startup.Run(args);
        }
    }
}
