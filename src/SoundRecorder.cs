// SKELETON: replaced by issue 7
using System;
using System.Windows.Forms;

namespace SharpAnimator
{
    internal class SoundRecorder : IDisposable
    {
        public SoundRecorder(string deviceName, string filePath, Form owner) { throw new NotImplementedException(); }
        public void Start() { }
        public void Dispose() { }
    }
}
