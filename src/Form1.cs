// SKELETON: replaced by issue 4
using System;
using System.Windows.Forms;

namespace SharpAnimator
{
    public partial class Form1 : Form
    {
        public Form1() { }
        public void DoSnap() { }
        public void PlayIt() { }
    }
}
