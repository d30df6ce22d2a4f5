/*
 * Keeps a DirectShow video window sized to the client area of a given PictureBox, resizing it when
 * the form loads and whenever its size changes. The F8 key is routed to the owning form's DoSnap.
 */
using System;
using System.Windows.Forms;
using DirectShowLib;
using System.Drawing;

namespace SharpAnimator
{
    /// <summary>
    /// Summary description for FloatingPreviewForm.
    /// </summary>
    public partial class FloatingPreviewForm : Form
    {
        public FloatingPreviewForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

        }

        /// <summary>
        /// Sizes the video at once; a 320x240 client rectangle gives position 0,0, width 320,
        /// height 240, because its origin is zero.
        /// </summary>
        public FloatingPreviewForm(IVideoWindow ivw, PictureBox pb) : this()
        {
            _ivw = ivw;
            _pb = pb;
            Rectangle r = _pb.ClientRectangle;

            _ivw.SetWindowPosition(0, 0, r.Right, r.Bottom);
        }

        private void FloatingPreviewForm_SizeChanged(object sender, EventArgs e)
        {
            // Under Mono the form is scaled to its font inside InitializeComponent, before the
            // constructor has set _pb.
            if (_pb == null)
                return;
            Rectangle r = _pb.ClientRectangle;

            _ivw.SetWindowPosition(0, 0, r.Right, r.Bottom);
        }

        private void FloatingPreviewForm_Load(object sender, EventArgs e)
        {
            Rectangle r = _pb.ClientRectangle;

            _ivw.SetWindowPosition(0, 0, r.Right, r.Bottom);
        }


        IVideoWindow _ivw;
        PictureBox _pb;

        /// <summary>
        /// F8 is intercepted before focused controls see it; the owner must be a Form1, and true
        /// marks the key handled.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.F8)
            {
                ((Form1)this.Owner).DoSnap();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
