using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SharpAnimator
{
    /// <summary>
    /// A scrolling bar graph of the latest sound levels, one 2-pixel bar per sample, newest on the
    /// right. Levels run from 0 to 32768, the full height.
    /// </summary>
    public partial class SoundRecorderUserControl : UserControl
    {
        private readonly Queue<int> _levels = new Queue<int>();

        public SoundRecorderUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Key is the sample's index, Value its level.
        /// </summary>
        public KeyValuePair<int, int> Sample
        {
            set
            {
                _levels.Enqueue(value.Value);
                while (_levels.Count > Width / 2)
                {
                    _levels.Dequeue();
                }
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int x = Width - 2 * _levels.Count;
            foreach (int level in _levels)
            {
                int height = level * Height / 32768;
                e.Graphics.FillRectangle(Brushes.LimeGreen, x, Height - height, 2, height);
                x += 2;
            }
        }
    }
}
