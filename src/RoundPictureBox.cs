/*
 * Paints the panel as a rounded-rectangle outline stroked with a radial gradient between
 * InnerColour and OuterColour. Changing either colour, or resizing, invalidates the control, and
 * each OnPaint rebuilds the path and brush from the current size with a fixed 5-pixel corner
 * radius.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing;

namespace SharpAnimator
{
    public class RoundPictureBox : Panel
    {
        #region Paint

        Color _innerColour = Color.Red;
        public Color InnerColour
        {
            get { return _innerColour; }
            set
            {
                _innerColour = value;
                Invalidate();
            }
        }

        Color _outerColour = Color.White;
        public Color OuterColour
        {
            get { return _outerColour; }
            set
            {
                _outerColour = value;
                Invalidate();
            }
        }

        public RoundPictureBox()
        {
            BorderStyle = BorderStyle.None;
            // Transparent colours plus SupportsTransparentBackColor let the parent show through
            // everywhere the outline does not cover.
            ForeColor = BackColor = Color.Transparent;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            DrawRoundedRectangle(pe.Graphics, 5);
        }

        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            Invalidate();
        }

        public void DrawRoundedRectangle(Graphics graphics, int CornerRadius)
        {
            int x = 0;
            int y = 0;
            using (GraphicsPath gp = new GraphicsPath())
            {
                // The path runs along the control's own bounds from origin 0,0, so half of the
                // 30-pixel pen stroke falls outside the client area and is clipped.
                gp.AddLine(x + CornerRadius, y, x + Width - (CornerRadius * 2), y);
                gp.AddArc(x + Width - (CornerRadius * 2), y, CornerRadius * 2, CornerRadius * 2, 270, 90);

                gp.AddLine(x + Width, y + CornerRadius, x + Width, y + Height - (CornerRadius * 2));
                gp.AddArc(x + Width - (CornerRadius * 2), y + Height - (CornerRadius * 2), CornerRadius * 2, CornerRadius * 2, 0, 90);

                gp.AddLine(x + Width - (CornerRadius * 2), y + Height, x + CornerRadius, y + Height);
                gp.AddArc(x, y + Height - (CornerRadius * 2), CornerRadius * 2, CornerRadius * 2, 90, 90);

                gp.AddLine(x, y + Height - (CornerRadius * 2), x, y + CornerRadius);
                gp.AddArc(x, y, CornerRadius * 2, CornerRadius * 2, 180, 90);
                gp.CloseFigure();
                PathGradientBrush br = new PathGradientBrush(gp);
                br.CenterColor = InnerColour;
                // One surround colour applies to every boundary point of the path.
                br.SurroundColors = new Color[] { OuterColour };
                Blend blend = new Blend();
                // Positions run from the path boundary (0) to its centre (1), and factors mix from
                // OuterColour (0) to InnerColour (1). This makes OuterColour at the edge, full
                // InnerColour 5% of the way in, an even mix at 10%, and OuterColour again at the
                // centre.
                blend.Positions = new float[] { 0.00f, 0.05f, 0.1f, 1.00f };
                blend.Factors = new float[] { 0f, 1f, 0.5f, 0f };
                br.Blend = blend;
                using (Pen pen = new Pen(br, 30))
                {
                    graphics.DrawPath(pen, gp);
                }
                // The brush is disposed only after the pen that uses it has finished drawing.
                br.Dispose();
            }
        }
        #endregion

    }
}
