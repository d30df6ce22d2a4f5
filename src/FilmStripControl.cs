// SKELETON: replaced by issue 5
using System;
using System.Windows.Forms;

namespace SharpAnimator
{
    public partial class FilmStripControl : UserControl
    {
        public int CurrentSel { get { return -1; } }
        public System.Collections.Generic.List<int> Selections = new System.Collections.Generic.List<int>();
        public ProjectSettings Project { get; set; }
    }
}
