/*
 * A control that draws through an offscreen bitmap. gxOff is protected so subclasses can draw into
 * m_bmpOff, and OnPaint adds the chosen border into that bitmap before copying all of it to the
 * screen in one DrawImage call. ChangeLayout owns the bitmap and must have run before the first
 * paint, because OnPaint uses gxOff and m_bmpOff without creating them. The background is erased
 * only once, so every later repaint relies on the bitmap covering the whole control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calleno.MMICommon.OBControl
{
    class OBGraphBase : System.Windows.Forms.Control
    {
        /// <summary>
        /// Setting the style repaints at once, so the new border shows without waiting for another
        /// invalidation.
        /// </summary>
        public BorderStyle BorderStyle
        {
            get { return this.m_BorderStyle; }
            set { this.m_BorderStyle = value; this.Refresh(); }
        }

        /// <summary>
        /// Graphics bound to m_bmpOff; ChangeLayout replaces both together whenever the size
        /// changes.
        /// </summary>
        protected Graphics          gxOff;
        private Bitmap              m_bmpOff;

        /// <summary>
        /// OnPaint overwrites this pen's color on every paint, so a color set here is not kept from
        /// one paint to the next.
        /// </summary>
        protected Pen               m_SelPen   = new Pen(Color.Blue);

        protected SolidBrush        m_ForeBrush = new SolidBrush(Color.Black);
        protected SolidBrush        m_SelForeBrush = new SolidBrush(Color.White);
        protected SolidBrush        m_SelBackBrush  = new SolidBrush(Color.Blue);

        protected SolidBrush        m_BackBrush = new SolidBrush(Color.White);

        /// <summary>
        /// Cleared after the first background erase; from then on OnPaintBackground does nothing.
        /// </summary>
        protected bool               m_bDrawBackgnd = true;

        /// <summary>
        /// Size the bitmap was last built for, compared in ChangeLayout to detect a resize.
        /// </summary>
        private int             m_nWidth;
        private int             m_nHeight;
        private BorderStyle     m_BorderStyle;

        /// <summary>
        /// Records the size at construction. m_bmpOff is still null, so the first ChangeLayout
        /// builds the bitmap even when the size has not changed.
        /// </summary>
        public OBGraphBase()
        {
            this.m_nWidth = this.Width;
            this.m_nHeight = this.Height;
        }

        public override void Refresh()
        {
            this.Invalidate();
            base.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void OnParentChanged(EventArgs e)
        {         
            this.Refresh();
            base.OnParentChanged(e);
        }

        /// <summary>
        /// Because only the first call erases, each later paint shows the bitmap with no background
        /// fill in between, and a resize does not bring the erase back.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (this.m_bDrawBackgnd)
            {
                base.OnPaintBackground(e);
                this.m_bDrawBackgnd = false;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.m_SelPen != null)
                this.m_SelPen.Color = this.ForeColor;

            // The same rectangle serves as source and destination, so the bitmap is copied one to
            // one from the top-left corner.
            Rectangle rectDestination = new Rectangle(0, 0, Width, Height);
           
            // The border goes into the bitmap itself, not onto e.Graphics, so it stays in m_bmpOff
            // until something draws over it. Width - 1 and Height - 1 keep the one-pixel outline
            // inside the control.
            if ( this.m_BorderStyle  == BorderStyle.FixedSingle)
            {
                this.m_SelPen.Color = Color.Black;
                this.gxOff.DrawRectangle(this.m_SelPen, rectDestination.X,  rectDestination.Y,  rectDestination.Width - 1,  rectDestination.Height - 1);
                this.m_SelPen.Color = this.ForeColor;
            }
            // Three outlines: white at the edge, then black with the full Width and Height so its
            // right and bottom lines fall one pixel outside the bitmap, then gray one pixel
            // inside.
            if (this.m_BorderStyle  == BorderStyle.Fixed3D)
            {
                this.m_SelPen.Color = Color.White;
                this.gxOff.DrawRectangle(this.m_SelPen, rectDestination.X, rectDestination.Y, rectDestination.Width - 1, rectDestination.Height - 1);
                this.m_SelPen.Color = Color.Black;
                this.gxOff.DrawRectangle(this.m_SelPen, rectDestination);
                this.m_SelPen.Color = Color.Gray;
                this.gxOff.DrawRectangle(this.m_SelPen, rectDestination.X + 1, rectDestination.Y + 1, rectDestination.Width - 3, rectDestination.Height - 3);
                this.m_SelPen.Color = this.BackColor;
            }

            e.Graphics.DrawImage(this.m_bmpOff, rectDestination,  rectDestination,GraphicsUnit.Pixel);
            base.OnPaint(e); 
           
        }

        /// <summary>
        /// Returns early only when the size is unchanged and a bitmap already exists. Otherwise the
        /// old bitmap is disposed and a new one of the current size is created with a fresh gxOff,
        /// holding none of the earlier drawing.
        /// </summary>
        protected virtual void ChangeLayout()
        {
            if (this.m_nWidth == this.Width && this.m_nHeight == this.Height)
            {
                if (this.m_bmpOff != null)
                    return;
            }
            else
            {
                this.m_nWidth = this.Width;
                this.m_nHeight = this.Height;
            }
            if (this.m_bmpOff != null)
            {
                this.m_bmpOff.Dispose();
                this.m_bmpOff = null;
            }
            this.m_bmpOff = new Bitmap(this.Width, this.Height);
            this.gxOff = Graphics.FromImage(this.m_bmpOff);
        }
    }
    
}
