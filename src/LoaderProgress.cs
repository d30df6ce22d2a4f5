// SKELETON: replaced by issue 6
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SharpAnimator
{
    public partial class LoaderProgress : Form
    {
        public LoaderProgress(int count, DoWorkEventHandler work, object argument) { throw new NotImplementedException(); }
    }
}
