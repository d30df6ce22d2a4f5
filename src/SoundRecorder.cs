using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DirectShowLib;
using log4net;

namespace SharpAnimator
{
    /// <summary>
    /// Records an audio capture device into a WAV file through a sample grabber. Each chunk of PCM
    /// is appended to the file, and its peak level is posted to the owner as WM_GRAPHNOTIFY with
    /// the level (0 to 32768) in WParam and the chunk's index in LParam.
    /// </summary>
    internal class SoundRecorder : ISampleGrabberCB, IDisposable
    {
        private const int WM_GRAPHNOTIFY = 0x0401;

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IntPtr _hWnd;
        private readonly IFilterGraph2 _graph;
        private readonly BinaryWriter _writer;
        private readonly WaveFormatEx _format;
        private int _chunks;

        /// <summary>
        /// Builds microphone, grabber and null renderer. A device name that is empty or not found
        /// takes the first device.
        /// </summary>
        public SoundRecorder(string deviceName, string filePath, Form owner)
        {
            _hWnd = owner.Handle;
            DsDevice[] devices = DsDevice.GetDevicesOfCat(FilterCategory.AudioInputDevice);
            DsDevice dev = Array.Find(devices, d => d.Name == deviceName) ?? devices[0];
            logger.Info("Recording from " + dev.Name + " to " + filePath);

            _graph = (IFilterGraph2)new FilterGraph();
            Guid iid = typeof(IBaseFilter).GUID;
            object o;
            dev.Mon.BindToObject(null, null, ref iid, out o);
            IBaseFilter mic = (IBaseFilter)o;
            DsError.ThrowExceptionForHR(_graph.AddFilter(mic, "Microphone"));

            ISampleGrabber grabber = (ISampleGrabber)new SampleGrabber();
            AMMediaType mt = new AMMediaType();
            mt.majorType = MediaType.Audio;
            mt.subType = MediaSubType.PCM;
            mt.formatType = FormatType.WaveEx;
            DsError.ThrowExceptionForHR(grabber.SetMediaType(mt));
            DsError.ThrowExceptionForHR(grabber.SetCallback(this, 0));
            DsError.ThrowExceptionForHR(_graph.AddFilter((IBaseFilter)grabber, "Grabber"));
            IBaseFilter nr = (IBaseFilter)new NullRenderer();
            DsError.ThrowExceptionForHR(_graph.AddFilter(nr, "Null"));
            DsError.ThrowExceptionForHR(_graph.Connect(DsFindPin.ByDirection(mic, PinDirection.Output, 0), DsFindPin.ByDirection((IBaseFilter)grabber, PinDirection.Input, 0)));
            DsError.ThrowExceptionForHR(_graph.Connect(DsFindPin.ByDirection((IBaseFilter)grabber, PinDirection.Output, 0), DsFindPin.ByDirection(nr, PinDirection.Input, 0)));

            DsError.ThrowExceptionForHR(grabber.GetConnectedMediaType(mt));
            _format = (WaveFormatEx)Marshal.PtrToStructure(mt.formatPtr, typeof(WaveFormatEx));
            DsUtils.FreeAMMediaType(mt);

            _writer = new BinaryWriter(File.Create(filePath));
            WriteHeader(0);
        }

        public void Start()
        {
            DsError.ThrowExceptionForHR(((IMediaControl)_graph).Run());
        }

        /// <summary>
        /// Stops the graph, which ends the callbacks, then puts the data's length in the header and
        /// closes the file.
        /// </summary>
        public void Dispose()
        {
            ((IMediaControl)_graph).Stop();
            WriteHeader((int)_writer.BaseStream.Length - 44);
            _writer.Close();
            Marshal.ReleaseComObject(_graph);
        }

        /// <summary>
        /// The 44-byte RIFF header of a PCM WAV file holding dataLength bytes of samples.
        /// </summary>
        private void WriteHeader(int dataLength)
        {
            _writer.Seek(0, SeekOrigin.Begin);
            _writer.Write(new[] { 'R', 'I', 'F', 'F' });
            _writer.Write(36 + dataLength);
            _writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            _writer.Write(16);
            _writer.Write((short)1);
            _writer.Write(_format.nChannels);
            _writer.Write(_format.nSamplesPerSec);
            _writer.Write(_format.nSamplesPerSec * _format.nBlockAlign);
            _writer.Write(_format.nBlockAlign);
            _writer.Write(_format.wBitsPerSample);
            _writer.Write(new[] { 'd', 'a', 't', 'a' });
            _writer.Write(dataLength);
        }

        /// <summary>
        /// Runs on the graph's streaming thread for each chunk. 8-bit samples are unsigned around
        /// 128, 16-bit ones signed little-endian.
        /// </summary>
        public int SampleCB(double SampleTime, IMediaSample pSample)
        {
            IntPtr p;
            pSample.GetPointer(out p);
            byte[] data = new byte[pSample.GetActualDataLength()];
            Marshal.Copy(p, data, 0, data.Length);
            Marshal.ReleaseComObject(pSample);
            int peak = 0;
            for (int i = 0; i < data.Length; i += _format.wBitsPerSample / 8)
            {
                int level = _format.wBitsPerSample == 8 ? (data[i] - 128) << 8 : BitConverter.ToInt16(data, i);
                peak = Math.Max(peak, Math.Abs(level));
            }
            _writer.Write(data);
            PostMessage(_hWnd, WM_GRAPHNOTIFY, (IntPtr)peak, (IntPtr)_chunks++);
            return 0;
        }

        /// <summary>
        /// Never called, since SetCallback chose SampleCB.
        /// </summary>
        public int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            return 0;
        }
    }
}
