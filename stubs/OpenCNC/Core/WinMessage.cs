// Stand-in for the maker's window-message helpers (Calleno.OpenCNC.WinMessage, WndProcHooker): message numbers and structures,
// the cursor position of the last message, a hit test answered by the control itself, and a per-message hook on a control's
// window procedure (a NativeWindow on the control's handle).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Calleno.OpenCNC
{
    public static class WinMessage
    {
        public const int WM_NOTIFY = 0x004E;
        public const int NM_CLICK = -2;
        public const int NM_DBLCLK = -3;
        public const int TVM_HITTEST = 0x1111;

        [StructLayout(LayoutKind.Sequential)]
        public class NMHDR
        {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public int code;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT { public int X, Y; }

        [StructLayout(LayoutKind.Sequential)]
        public struct TVHITTESTINFO
        {
            public POINT pt;
            public uint flags;
            public IntPtr hItem;
        }

        /// <summary>The screen position of the cursor packed as a message's lParam (x low word, y high word).</summary>
        public static uint GetMessagePos()
        {
            Point p = Control.MousePosition;
            return (uint)((p.Y & 0xFFFF) << 16 | (p.X & 0xFFFF));
        }

        public static Point LParamToPoint(int lParam) { return new Point((short)(lParam & 0xFFFF), (short)(lParam >> 16)); }

        /// <summary>TVM_HITTEST: fills hItem with the handle of the tree node under pt (zero when none or not a tree view).</summary>
        public static int SendMessage(IntPtr hWnd, int msg, int wParam, ref TVHITTESTINFO info)
        {
            TreeView tv = Control.FromHandle(hWnd) as TreeView;
            if (msg != TVM_HITTEST || tv == null) return 0;
            TreeNode n = tv.GetNodeAt(info.pt.X, info.pt.Y);
            info.hItem = n == null ? IntPtr.Zero : n.Handle;
            return (int)info.hItem;
        }
    }

    public static class WndProcHooker
    {
        public delegate int WndProcCallback(IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled);

        class Hook : NativeWindow
        {
            public readonly Dictionary<uint, WndProcCallback> Callbacks = new Dictionary<uint, WndProcCallback>();
            protected override void WndProc(ref Message m)
            {
                WndProcCallback cb;
                if (Callbacks.TryGetValue((uint)m.Msg, out cb))
                {
                    bool handled = false;
                    int r = cb(m.HWnd, (uint)m.Msg, (uint)m.WParam.ToInt64(), (int)m.LParam.ToInt64(), ref handled);
                    if (handled) { m.Result = (IntPtr)r; return; }
                }
                base.WndProc(ref m);
            }
        }

        static readonly Dictionary<Control, Hook> m_Hooks = new Dictionary<Control, Hook>();

        /// <summary>Sends msg of ctrl's window to callback first; the window handles it too unless the callback sets handled.</summary>
        public static void HookWndProc(Control ctrl, WndProcCallback callback, uint msg)
        {
            Hook h;
            if (!m_Hooks.TryGetValue(ctrl, out h))
            {
                h = new Hook();
                h.AssignHandle(ctrl.Handle);
                m_Hooks[ctrl] = h;
                ctrl.HandleDestroyed += (s, e) => UnhookAll(ctrl);
            }
            h.Callbacks[msg] = callback;
        }

        public static void UnhookWndProc(Control ctrl, uint msg)
        {
            Hook h;
            if (!m_Hooks.TryGetValue(ctrl, out h)) return;
            h.Callbacks.Remove(msg);
            if (h.Callbacks.Count == 0) UnhookAll(ctrl);
        }

        static void UnhookAll(Control ctrl)
        {
            Hook h;
            if (!m_Hooks.TryGetValue(ctrl, out h)) return;
            h.ReleaseHandle();
            m_Hooks.Remove(ctrl);
        }
    }
}
