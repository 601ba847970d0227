/*
 * A ListView whose Click and DoubleClick events carry mouse coordinates. The list view reports
 * clicks to its parent window as WM_NOTIFY messages, so the control hooks the parent's window
 * procedure for that message and rehooks it each time the parent changes. The hook handler ignores
 * notifications from other controls. For NM_CLICK and NM_DBLCLK it converts the cursor position at
 * notification time to client coordinates, runs a hit test and raises the matching event with the
 * left button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using System.Runtime.InteropServices;

namespace Calleno.MMICommon.Component
{
    class OCListView : System.Windows.Forms.ListView
    {
        public delegate void ClickEventHandler(object sender, MouseEventArgs e);
        /// <summary>
        /// Because these events hide rather than override the base events, code that holds the
        /// control as a ListView or Control subscribes to the base events and never receives these.
        /// </summary>
        public new event ClickEventHandler Click;

        public delegate void DoubleClickEventHandler(object sender, MouseEventArgs e);
        public new event DoubleClickEventHandler DoubleClick;

        /// <summary>
        /// Remembers the parent that currently has the hook, so that hook can be removed when the
        /// control is moved to another parent or removed from it.
        /// </summary>
        private Control m_prevParent = null;

        public OCListView()
        {

        }

        /// <summary>
        /// The old parent is unhooked before the new one is hooked, so at most one parent forwards
        /// notifications here; a null new parent leaves no hook in place.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            if (m_prevParent != null)
                WndProcHooker.UnhookWndProc(m_prevParent, (uint)WinMessage.WM_NOTIFY);

            m_prevParent = this.Parent;
            if (this.Parent != null)
            {
                WndProcHooker.HookWndProc(this.Parent, new WndProcHooker.WndProcCallback(HandlerOfWM_Notify), (uint)WinMessage.WM_NOTIFY);
            }
            base.OnParentChanged(e);
        }

        protected void OnListViewMouseClick(MouseEventArgs e)
        {
            if (Click != null)
            {
                Click(this, e);
            }
        }

        protected void OnListViewDoubleClick(MouseEventArgs e)
        {
            if (DoubleClick != null)
            {
                DoubleClick(this, e);
            }
        }

        /// <summary>
        /// Returns 0 in every case and sets handled only for the two click codes, so other
        /// notifications leave handled as it was.
        /// </summary>
        private int HandlerOfWM_Notify(IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled)
        {
            WinMessage.NMHDR Msgr = new WinMessage.NMHDR();
            // Copies the notification header out of the message's lParam so its code can be
            // switched on below.
            Marshal.PtrToStructure(((IntPtr)lParam), Msgr);

            // Only notifications sent by this list are handled here.
            if (Marshal.ReadIntPtr((IntPtr)lParam) != this.Handle)
                return 0;

            switch (Msgr.code)
            {
                case WinMessage.NM_DBLCLK:
                    {
                        //------------ 依ListView requirements ---------------
                        //-- 取得cursor Position 但是是screen coordinate
                        Point coords = WinMessage.LParamToPoint((int)WinMessage.GetMessagePos());

                        //---依然是提供螢幕的pixel位置必須轉為control坐標---
                        coords = PointToClient(coords);

                        // The hit-test structure takes client coordinates, which is why the
                        // position is converted with PointToClient first.
                        WinMessage.TVHITTESTINFO hitTestInfo = new WinMessage.TVHITTESTINFO();
                        hitTestInfo.pt.X = coords.X;
                        hitTestInfo.pt.Y = coords.Y;

                        WinMessage.SendMessage(base.Handle, WinMessage.TVM_HITTEST, 0, ref hitTestInfo);

                        RaiseDoubleClickEvent(hitTestInfo.hItem, MouseButtons.Left, coords);

                        // Marks the notification as consumed by this hook.
                        handled = true;
                    }
                    break;


                case WinMessage.NM_CLICK:
                    {
                        //------------ 依ListView requirements ---------------
                        //-- 取得cursor Position 但是是screen coordinate
                        Point coords = WinMessage.LParamToPoint((int)WinMessage.GetMessagePos());

                        //---依然是提供螢幕的pixel位置必須轉為control坐標---
                        coords = PointToClient(coords);

                        WinMessage.TVHITTESTINFO hitTestInfo = new WinMessage.TVHITTESTINFO();
                        hitTestInfo.pt.X = coords.X;
                        hitTestInfo.pt.Y = coords.Y;

                        WinMessage.SendMessage(base.Handle, WinMessage.TVM_HITTEST, 0, ref hitTestInfo);

                        RaiseMouseClickEvent(hitTestInfo.hItem, MouseButtons.Left, coords);

                        handled = true;
                    }
                    break;
            }
            return 0;
        }

        private void RaiseMouseClickEvent(IntPtr hNode, MouseButtons button, Point coords)
        {
            // Both callers pass MouseButtons.Left, and the click count is 1 even when this is
            // called for a double click.
            MouseEventArgs e = new MouseEventArgs(button, 1, coords.X, coords.Y, 0);
            OnListViewMouseClick(e);
        }

        private void RaiseDoubleClickEvent(IntPtr hNode, MouseButtons button, Point coords)
        {
            MouseEventArgs e = new MouseEventArgs(button, 1, coords.X, coords.Y, 0);
            OnListViewDoubleClick(e);
        }
    }
}
