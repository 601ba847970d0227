using System.Windows;
using Calleno.MMICommon;
using Calleno.MMICommon.ActionSpace;
using static Calleno.MMICommon.ScreenBase;

namespace Calleno.Plugins
{
    /// <summary>
    /// PluginAPI
    /// </summary>
    public sealed class PluginAPI
    {
        /// <summary>
        /// Lets plugins reach the background screen through Sys.BackgndBrowser, so Sys.Init must
        /// have run first.
        /// </summary>
        public class Backgnd
        {
            /// <summary>
            /// Title of Background
            /// </summary>
            public static string Title { set { Sys.BackgndBrowser.PutMainTitle(value); } }
            /// <summary>
            /// Input Line of Background
            /// </summary>
            public static string InputLine { get { return Sys.BackgndBrowser.ReadInputLine(); } }
            /// <summary>
            /// Hint of Background
            /// </summary>
            public static string Hint { set { HintEventArgs e = new HintEventArgs(value); Sys.BackgndBrowser.PutHint(null, e); } }
        }
    }
}
