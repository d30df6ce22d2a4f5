// Stand-ins for DirectShow's filters that the program uses: smart tee, video renderers (drawing
// into the owner window), sound and null renderers (dropping samples: nothing is heard), sample
// grabber, the push source behind SourceFilter.dll, and the WAV file source.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DirectShowLib
{
    public class SmartTee : StandInFilter
    {
        public SmartTee() : base("Input", "Capture", "Preview")
        {
        }

        /// <summary>
        /// Both pins get the same sample, with its time stamps, every time, whereas DirectShow's
        /// Smart Tee takes the time stamps off preview samples and may drop them.
        /// </summary>
        internal override void Receive(Pin pin, Sample s)
        {
            Pins[1].Deliver(s);
            Pins[2].Deliver(s);
        }
    }

    /// <summary>Draws each frame into the graph's owner window at the set position.</summary>
    public class VideoMixingRenderer9 : StandInFilter
    {
        private Bitmap _pending;

        public VideoMixingRenderer9() : base("Input0")
        {
        }

        internal override unsafe void Receive(Pin pin, Sample s)
        {
            BitmapInfoHeader h = pin.Type.Video.BmiHeader;
            Graph g = Graph;
            // A missing owner control or a hidden window drops the frame, and frames are drawn
            // straight onto the owner, whereas DirectShow's renderer draws in its own window under
            // the owner.
            Control c = g == null || !g.Visible ? null : Control.FromHandle(g.Owner);
            if (c == null)
            {
                return;
            }
            var b = new Bitmap(h.Width, h.Height, h.BitCount == 24 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppRgb);
            BitmapData d = b.LockBits(new Rectangle(0, 0, h.Width, h.Height), ImageLockMode.WriteOnly, b.PixelFormat);
            int stride = h.Width * h.BitCount / 8 + 3 & ~3;
            s.GetPointer(out IntPtr p);
            for (int y = 0; y < h.Height; y++)
            {
                Buffer.MemoryCopy((byte*)p + (h.Height - 1 - y) * stride, (byte*)d.Scan0 + y * d.Stride, d.Stride, stride);
            }
            b.UnlockBits(d);
            lock (this)
            {
                bool posted = _pending != null;
                _pending?.Dispose();
                _pending = b;
                if (!posted)
                {
                    c.BeginInvoke((MethodInvoker)(() => Draw(c, g.Position)));
                }
            }
        }

        private void Draw(Control c, Rectangle r)
        {
            Bitmap b;
            lock (this)
            {
                b = _pending;
                _pending = null;
            }
            using (Graphics gr = c.CreateGraphics())
            {
                gr.DrawImage(b, r);
            }
            b.Dispose();
        }
    }

    public class VideoMixingRenderer : VideoMixingRenderer9
    {
    }

    [Guid("79376820-07D0-11cf-A24D-0020AFD79767")]
    public class DSoundRender : StandInFilter
    {
        public DSoundRender() : base("Input")
        {
        }

        internal override void Receive(Pin pin, Sample s)
        {
        }
    }

    [Guid("C1F400A4-3F08-11d3-9F0B-006008039E37")]
    public class NullRenderer : DSoundRender
    {
    }

    public class SampleGrabber : StandInFilter, ISampleGrabber
    {
        private bool _buffer;
        private byte[] _last;
        private ISampleGrabberCB _callback;
        private Guid _subType;

        public SampleGrabber() : base("Input", "Output")
        {
        }

        public int SetBufferSamples(bool BufferThem)
        {
            _buffer = BufferThem;
            return 0;
        }

        // The grabber passes on what its source gives, but for RGB32 asked of a 24-bit source,
        // which it converts as DirectShow's colour converter would.
        public int SetMediaType(AMMediaType pType)
        {
            // Major type and format are neither kept nor checked, so no connection is refused,
            // whereas DirectShow's grabber accepts only a matching type.
            _subType = pType.subType;
            return 0;
        }

        private bool Converts => _subType == MediaSubType.RGB32 && Pins[0].Type?.Sub == MediaSubType.RGB24;

        internal override Fmt OutType
        {
            get
            {
                Fmt f = Pins[0].Type;
                return Converts ? Fmt.Rgb(f.Video.BmiHeader.Width, f.Video.BmiHeader.Height, 32, f.Video.AvgTimePerFrame) : f;
            }
        }

        public int GetConnectedMediaType(AMMediaType pType)
        {
            Fmt f = OutType;
            if (f == null)
            {
                return HR.NotConnected;
            }
            f.To(pType);
            return 0;
        }

        public int GetCurrentBuffer(ref int pBufferSize, IntPtr pBuffer)
        {
            lock (this)
            {
                if (_last == null)
                {
                    return HR.WrongState;
                }
                if (pBuffer != IntPtr.Zero)
                {
                    Marshal.Copy(_last, 0, pBuffer, Math.Min(pBufferSize, _last.Length));
                }
                pBufferSize = _last.Length;
            }
            return 0;
        }

        /// <summary>
        /// WhichMethodToCallback is ignored and SampleCB is always called, whereas DirectShow calls
        /// BufferCB when it is 1.
        /// </summary>
        public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback)
        {
            _callback = pCallback;
            return 0;
        }

        internal override void Receive(Pin pin, Sample s)
        {
            if (Converts)
            {
                s = ToRgb32(pin.Type.Video.BmiHeader, s);
            }
            if (_buffer)
            {
                var copy = new byte[s.GetActualDataLength()];
                s.GetPointer(out IntPtr p);
                Marshal.Copy(p, copy, 0, copy.Length);
                lock (this)
                {
                    _last = copy;
                }
            }
            if (_callback != null)
            {
                s.GetTime(out long start, out long end);
                _callback.SampleCB(start / 1e7, (IMediaSample)Com.Rcw(s));
            }
            base.Receive(pin, s);
        }

        /// <summary>Opaque 32-bit pixels of a 24-bit frame; rows stay bottom-up.</summary>
        private unsafe Sample ToRgb32(BitmapInfoHeader h, Sample s)
        {
            Sample c = NewSample(h.Width * 4 * h.Height);
            s.GetPointer(out IntPtr from);
            c.GetPointer(out IntPtr to);
            for (int y = 0; y < h.Height; y++)
            {
                byte* f = (byte*)from + y * (h.Width * 3 + 3 & ~3);
                for (int x = 0; x < h.Width; x++, f += 3)
                {
                    ((int*)to)[y * h.Width + x] = unchecked((int)0xff000000) | f[2] << 16 | f[1] << 8 | f[0];
                }
            }
            s.GetTime(out long start, out long end);
            c.SetTime(new DsLong(start), new DsLong(end));
            return c;
        }
    }

    /// <summary>SourceFilter.dll's push source: the callback fills each sample; non-zero ends the stream.</summary>
    internal class PushSource : Source
    {
        internal IGenericSampleCB Callback;

        internal override Sample Next()
        {
            Sample s = NewSample(Format.SampleSize);
            return Callback.SampleCallback(s) == 0 ? s : null;
        }
    }

    /// <summary>A PCM WAV file's source: its data in timed samples of at most 0.05 s.</summary>
    internal class SoundSource : Source
    {
        private WaveFormatEx _format;
        private byte[] _data = new byte[0];
        private int _next;

        internal SoundSource(string path)
        {
            AviFile.Walk(path, (id, size, r) =>
            {
                if (id == "fmt ")
                {
                    _format = new WaveFormatEx { wFormatTag = r.ReadInt16(), nChannels = r.ReadInt16(), nSamplesPerSec = r.ReadInt32(), nAvgBytesPerSec = r.ReadInt32(), nBlockAlign = r.ReadInt16(), wBitsPerSample = r.ReadInt16() };
                }
                else if (id == "data")
                {
                    _data = r.ReadBytes(size);
                }
            });
            Format = new Fmt { Major = MediaType.Audio, Sub = MediaSubType.PCM, Kind = FormatType.WaveEx, Info = _format };
        }

        internal override void Begin() => _next = 0;

        internal override Sample Next()
        {
            int size = Math.Min(_format.nAvgBytesPerSec / 20 / _format.nBlockAlign * _format.nBlockAlign, _data.Length - _next);
            if (size <= 0)
            {
                return null;
            }
            Sample s = NewSample(size);
            s.GetPointer(out IntPtr p);
            Marshal.Copy(_data, _next, p, size);
            s.SetTime(new DsLong(_next * 10000000L / _format.nAvgBytesPerSec), new DsLong((_next += size) * 10000000L / _format.nAvgBytesPerSec));
            return s;
        }
    }

    /// <summary>The compressor device's filter: passes frames on unchanged.</summary>
    internal class PassThrough : StandInFilter
    {
        internal PassThrough() : base("Input", "Output")
        {
        }
    }
}
