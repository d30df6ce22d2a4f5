// SKELETON: replaced by issue 5
using System;
using System.Windows.Forms;

namespace SharpAnimator
{
    public partial class EditPictureForm : Form
    {
        public EditPictureForm(string picturePath, string backgroundPath) { throw new NotImplementedException(); }
    }
}
