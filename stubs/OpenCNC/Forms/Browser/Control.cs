// Stand-in for the maker's UI base pieces (Calleno.OpenCNC.Forms): the base class of the OC
// controls (a Windows Forms control with a border style), the action event args that browsers and
// fenu bars raise, and OCLabel, a plain label.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calleno.OpenCNC.Forms
{
    public class Control : ScrollableControl
    {
        BorderStyle m_Border = BorderStyle.None;

        public BorderStyle BorderStyle
        {
            get { return m_Border; }
            set { m_Border = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_Border == BorderStyle.FixedSingle)
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.Black, ButtonBorderStyle.Solid);
            else if (m_Border == BorderStyle.Fixed3D)
                ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
        }
    }

    public class ActionEventArgs : EventArgs
    {
        public string Action;

        public ActionEventArgs(string szAction)
        {
            Action = szAction;
        }
    }

    public class OCLabel : Label
    {
    }
}
