using System;
using System.Windows.Forms;

namespace SharpAnimator
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            log4net.Config.XmlConfigurator.Configure();
            Application.EnableVisualStyles();
            Application.Run(new Form1());
            ApplicationSettings.Instance.SaveMe();
        }
    }
}
