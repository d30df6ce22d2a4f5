using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using log4net;

namespace SharpAnimator
{
    /// <summary>
    /// A modal dialog that runs work on a background worker once it is shown and closes when the
    /// work ends. The work gets the pair (argument, worker) as e.Argument; each reported value
    /// moves the bar, and a Bitmap passed as user state is shown.
    /// </summary>
    public partial class LoaderProgress : Form
    {
        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private object _argument;

        public LoaderProgress(int count, DoWorkEventHandler work, object argument)
        {
            InitializeComponent();
            progressBar.Maximum = count;
            _argument = argument;
            backgroundWorker.DoWork += work;
        }

        private void LoaderProgress_Shown(object sender, EventArgs e)
        {
            backgroundWorker.RunWorkerAsync(new KeyValuePair<object, BackgroundWorker>(_argument, backgroundWorker));
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, e.ProgressPercentage));
            pictureBox.Image = e.UserState as Bitmap;
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                logger.Error("Work failed in " + Text, e.Error);
            Close();
        }
    }
}
