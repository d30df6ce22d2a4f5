// SKELETON: replaced by issue 7
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SharpAnimator
{
    public partial class SoundRecorderUserControl : UserControl
    {
        public KeyValuePair<int, int> Sample { set { } }
    }
}
