using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace SharpAnimator
{
    /// <summary>
    /// Painting with the left button copies the background picture's pixels into the picture
    /// under a round brush, so rigs and staging are painted out. The picture is shown at 1:1, so
    /// mouse and picture coordinates agree. OK overwrites the picture's file.
    /// </summary>
    public partial class EditPictureForm : Form
    {
        private const int BrushRadius = 10;
        private readonly string _picturePath;
        private readonly Bitmap _picture;
        private readonly Bitmap _background;

        public EditPictureForm(string picturePath, string backgroundPath)
        {
            InitializeComponent();
            _picturePath = picturePath;
            // Copies, so the files are not held open and OK can overwrite the picture.
            using (Bitmap bm = new Bitmap(picturePath))
            {
                _picture = new Bitmap(bm);
            }
            using (Bitmap bm = new Bitmap(backgroundPath))
            {
                _background = new Bitmap(bm);
            }
            pictureBox1.Image = _picture;
        }

        private void pictureBox1_MousePaint(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            using (Graphics gr = Graphics.FromImage(_picture))
            using (TextureBrush brush = new TextureBrush(_background))
            {
                gr.FillEllipse(brush, e.X - BrushRadius, e.Y - BrushRadius, 2 * BrushRadius, 2 * BrushRadius);
            }
            pictureBox1.Invalidate();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            _picture.Save(_picturePath, ImageFormat.Bmp);
            DialogResult = DialogResult.OK;
        }
    }
}
