// Stand-in for DirectShow's filter graph manager, filters, pins and media samples: a small push
// model run by this assembly's own threads, with only what the program calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace DirectShowLib
{
    internal static class HR
    {
        internal const int Abort = unchecked((int)0x80004004);
        internal const int AlreadyConnected = unchecked((int)0x80040204);
        internal const int NotFound = unchecked((int)0x80040216);
        internal const int NotConnected = unchecked((int)0x80040209);
        internal const int WrongState = unchecked((int)0x80040227);
        internal const int TimeNotSet = unchecked((int)0x80040249);
    }

    /// <summary>A media type: major and sub type, format type and the format block (VideoInfoHeader or WaveFormatEx).</summary>
    internal class Fmt
    {
        internal Guid Major, Sub, Kind;
        internal object Info;

        internal VideoInfoHeader Video => Info as VideoInfoHeader;

        internal static Fmt From(AMMediaType mt, Type info) => new Fmt { Major = mt.majorType, Sub = mt.subType, Kind = mt.formatType, Info = Marshal.PtrToStructure(mt.formatPtr, info) };

        internal static Fmt Rgb(int width, int height, int bits, long timePerFrame)
        {
            var v = new VideoInfoHeader { AvgTimePerFrame = timePerFrame };
            v.BmiHeader.Size = 40;
            v.BmiHeader.Width = width;
            v.BmiHeader.Height = height;
            v.BmiHeader.Planes = 1;
            v.BmiHeader.BitCount = (short)bits;
            v.BmiHeader.ImageSize = (width * bits / 8 + 3 & ~3) * height;
            return new Fmt { Major = MediaType.Video, Sub = bits == 24 ? MediaSubType.RGB24 : MediaSubType.RGB32, Kind = FormatType.VideoInfo, Info = v };
        }

        internal int SampleSize => Video.BmiHeader.ImageSize > 0 ? Video.BmiHeader.ImageSize : Video.BmiHeader.Width * Video.BmiHeader.BitCount / 8 * Math.Abs(Video.BmiHeader.Height);

        internal void To(AMMediaType mt)
        {
            mt.majorType = Major;
            mt.subType = Sub;
            mt.formatType = Kind;
            mt.formatSize = Marshal.SizeOf(Info);
            mt.formatPtr = Marshal.AllocCoTaskMem(mt.formatSize);
            Marshal.StructureToPtr(Info, mt.formatPtr, false);
        }
    }

    internal class Sample : IMediaSample
    {
        private readonly IntPtr _buffer;
        private readonly int _size;
        private int _length;
        private long _start = -1, _end;

        internal Sample(IntPtr buffer, int size)
        {
            _buffer = buffer;
            _size = _length = size;
        }

        public int GetPointer(out IntPtr ppBuffer)
        {
            ppBuffer = _buffer;
            return 0;
        }

        public int GetSize() => _size;

        public int GetTime(out long pTimeStart, out long pTimeEnd)
        {
            pTimeStart = _start;
            pTimeEnd = _end;
            return _start < 0 ? HR.TimeNotSet : 0;
        }

        public int SetTime(DsLong pTimeStart, DsLong pTimeEnd)
        {
            _start = pTimeStart == null ? -1 : pTimeStart.ToInt64();
            _end = pTimeEnd == null ? _start : pTimeEnd.ToInt64();
            return 0;
        }

        public int GetActualDataLength() => _length;

        public int SetActualDataLength(int len)
        {
            _length = len;
            return 0;
        }
    }

    internal class Pin : IPin, IAMStreamConfig, IAMStreamControl, IGenericSampleConfig, IStandIn
    {
        internal readonly StandInFilter Filter;
        internal readonly PinDirection Dir;
        internal readonly string Name;
        internal Pin Peer;
        internal long StopTime = long.MaxValue;

        internal Pin(StandInFilter filter, PinDirection dir, string name)
        {
            Filter = filter;
            Dir = dir;
            Name = name;
        }

        /// <summary>The media type on this pin: an input has its peer's, an output its filter's.</summary>
        internal Fmt Type => Dir == PinDirection.Input ? Peer?.Type : Filter.OutType;

        internal void Deliver(Sample s) => Peer?.Filter.Receive(Peer, s);

        public int ConnectedTo(out IPin ppPin)
        {
            ppPin = Peer;
            return Peer == null ? HR.NotConnected : 0;
        }

        // Both ends forget the link, as the program's disconnect code expects.
        public int Disconnect()
        {
            if (Peer != null)
            {
                Peer.Peer = null;
            }
            Peer = null;
            return 0;
        }

        public int QueryPinInfo(out PinInfo pInfo)
        {
            pInfo = new PinInfo { filter = Filter, dir = Dir, name = Name };
            return 0;
        }

        public int SetFormat(AMMediaType pmt) => SetPinMediaType(pmt);

        /// <summary>
        /// Any media type is accepted, and its format block is read as a VideoInfoHeader whatever
        /// formatType says; a filter that is not a source throws InvalidCastException, whereas
        /// DirectShow checks the type and returns an error code.
        /// </summary>
        public int SetPinMediaType(AMMediaType amt)
        {
            ((Source)Filter).Format = Fmt.From(amt, typeof(VideoInfoHeader));
            return 0;
        }

        public int SetBitmapCB(object pfn)
        {
            ((PushSource)Filter).Callback = (IGenericSampleCB)Com.Rcw(pfn);
            return 0;
        }

        // The mux drops the samples reaching this pin that start at or after the stop time.
        public int StopAt(DsLong ptStop, bool bSendExtra, int dwCookie)
        {
            // bSendExtra and dwCookie are ignored, so no stream-control-stopped event carries the
            // cookie, and a null ptStop throws here, whereas DirectShow takes it as stop now.
            StopTime = ptStop.ToInt64();
            return 0;
        }
    }

    /// <summary>Base of the stand-in filters.</summary>
    public abstract class StandInFilter : IBaseFilter, IStandIn
    {
        internal readonly List<Pin> Pins = new List<Pin>();
        internal Graph Graph;
        private IntPtr _buffer;
        private int _size;

        internal StandInFilter(params string[] pins)
        {
            foreach (string p in pins)
            {
                Pins.Add(new Pin(this, p.StartsWith("In") ? PinDirection.Input : PinDirection.Output, p));
            }
        }

        public int GetClassID(out Guid pClassID)
        {
            pClassID = GetType().GUID;
            return 0;
        }

        public int QueryFilterInfo(out FilterInfo pInfo)
        {
            pInfo = new FilterInfo { achName = Graph?.NameOf(this), pGraph = Graph };
            return 0;
        }

        internal Pin Out => Pins.FirstOrDefault(p => p.Dir == PinDirection.Output);

        internal virtual Fmt OutType => Pins.FirstOrDefault(p => p.Dir == PinDirection.Input)?.Type;

        /// <summary>A sample arriving at input pin; passes it on by default.</summary>
        internal virtual void Receive(Pin pin, Sample s) => Out?.Deliver(s);

        internal virtual void EndOfStream()
        {
        }

        /// <summary>A sample over this filter's own buffer, which the next call reuses.</summary>
        internal Sample NewSample(int size)
        {
            if (size != _size)
            {
                Marshal.FreeHGlobal(_buffer);
                _buffer = Marshal.AllocHGlobal(_size = size);
            }
            return new Sample(_buffer, size);
        }
    }

    /// <summary>A filter with one output pin that makes samples on the graph's streaming thread.</summary>
    internal abstract class Source : StandInFilter
    {
        internal Fmt Format;

        internal Source() : base("Output")
        {
        }

        internal override Fmt OutType => Format;

        internal virtual void Begin()
        {
        }

        /// <summary>The next sample, or null at the end of the stream.</summary>
        internal abstract Sample Next();
    }

    /// <summary>The graph's filters as they were when the list was asked for.</summary>
    internal class FilterList : IEnumFilters
    {
        private readonly StandInFilter[] _filters;
        private int _next;

        internal FilterList(StandInFilter[] filters)
        {
            _filters = filters;
        }

        public int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched)
        {
            int n = 0;
            for (; n < cFilters && _next < _filters.Length; n++)
            {
                ppFilter[n] = _filters[_next++];
            }
            if (pcFetched != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcFetched, n);
            }
            return n == cFilters ? 0 : 1;
        }
    }

    internal class Graph : IFilterGraph2, IMediaControl, IMediaEvent, IMediaEventSink, IMediaFilter, IVideoFrameStep, IVideoWindow
    {
        private readonly Dictionary<string, StandInFilter> _filters = new Dictionary<string, StandInFilter>();
        private readonly BlockingCollection<Tuple<EventCode, IntPtr, IntPtr>> _events = new BlockingCollection<Tuple<EventCode, IntPtr, IntPtr>>();
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private readonly List<Thread> _threads = new List<Thread>();
        private bool _clocked = true, _running;
        private int _live;
        internal IntPtr Owner;
        internal Rectangle Position;
        internal bool Visible;

        private StandInFilter[] Filters
        {
            get
            {
                lock (_filters)
                {
                    return _filters.Values.ToArray();
                }
            }
        }

        internal string NameOf(StandInFilter f)
        {
            lock (_filters)
            {
                return _filters.FirstOrDefault(p => p.Value == f).Key;
            }
        }

        public int EnumFilters(out IEnumFilters ppEnum)
        {
            ppEnum = new FilterList(Filters);
            return 0;
        }

        /// <summary>
        /// A name already in the graph, or a null name, throws from Dictionary.Add, whereas
        /// DirectShow makes up a unique name.
        /// </summary>
        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            var f = (StandInFilter)Com.Impl(pFilter);
            lock (_filters)
            {
                _filters.Add(pName, f);
            }
            f.Graph = this;
            return 0;
        }

        public int RemoveFilter(IBaseFilter pFilter)
        {
            var f = (StandInFilter)Com.Impl(pFilter);
            lock (_filters)
            {
                _filters.Remove(_filters.First(p => p.Value == f).Key);
            }
            f.Pins.ForEach(p => p.Disconnect());
            f.Graph = null;
            return 0;
        }

        public int FindFilterByName(string pName, out IBaseFilter ppFilter)
        {
            StandInFilter f;
            lock (_filters)
            {
                _filters.TryGetValue(pName, out f);
            }
            ppFilter = f;
            return f == null ? HR.NotFound : 0;
        }

        /// <summary>
        /// Pins are linked with no media type check and no intermediate filter, whereas
        /// DirectShow's Connect negotiates a type and can insert filters.
        /// </summary>
        public int Connect(IPin ppinOut, IPin ppinIn)
        {
            var o = (Pin)Com.Impl(ppinOut);
            var i = (Pin)Com.Impl(ppinIn);
            if (o.Peer != null || i.Peer != null)
            {
                return HR.AlreadyConnected;
            }
            o.Peer = i;
            i.Peer = o;
            return 0;
        }

        public int Disconnect(IPin ppin) => ((Pin)Com.Impl(ppin)).Disconnect();

        /// <summary>An AVI file: its source, through a sample grabber in the graph, to a renderer.</summary>
        public int RenderFile(string lpcwstrFile, string lpcwstrPlayList)
        {
            // Any file is read as AVI, and only one video path is built, with no audio renderer.
            var source = new AviSource(lpcwstrFile);
            var renderer = new VideoMixingRenderer9();
            AddFilter(source, lpcwstrFile);
            AddFilter(renderer, "Video Renderer");
            Pin into = renderer.Pins[0];
            var grabber = Filters.OfType<SampleGrabber>().FirstOrDefault(g => g.Pins[0].Peer == null);
            if (grabber != null)
            {
                Connect(grabber.Out, into);
                into = grabber.Pins[0];
            }
            return Connect(source.Out, into);
        }

        /// <summary>
        /// The file is always read as a WAV file, whatever its type.
        /// </summary>
        public int AddSourceFilter(string lpcwstrFileName, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            var source = new SoundSource(lpcwstrFileName);
            AddFilter(source, lpcwstrFilterName);
            ppFilter = (IBaseFilter)Com.Rcw(source);
            return 0;
        }

        /// <summary>
        /// Each source gets its own background thread, there is no paused state and no filter gets
        /// a state change call, whereas DirectShow runs every filter.
        /// </summary>
        public int Run()
        {
            lock (_threads)
            {
                if (_running)
                {
                    return 0;
                }
                _running = true;
                _stop.Reset();
                _threads.Clear();
                var sources = Filters.OfType<Source>().ToArray();
                _live = sources.Length;
                foreach (Source s in sources)
                {
                    var t = new Thread(() => Stream(s)) { IsBackground = true, Name = "Stand-in streaming" };
                    _threads.Add(t);
                    t.Start();
                }
            }
            return 0;
        }

        private void Stream(Source source)
        {
            try
            {
                source.Begin();
                var clock = Stopwatch.StartNew();
                Sample s;
                while (!_stop.WaitOne(0) && (s = source.Next()) != null)
                {
                    if (_clocked && s.GetTime(out long start, out long end) == 0 && _stop.WaitOne((int)Math.Max(0, start / 10000 - clock.ElapsedMilliseconds)))
                    {
                        break;
                    }
                    source.Out.Deliver(s);
                }
                // Here EC_COMPLETE goes out when the last source runs dry, not when each renderer
                // reports end of stream as in DirectShow, and it is not sent at all after Stop.
                if (Interlocked.Decrement(ref _live) == 0 && !_stop.WaitOne(0))
                {
                    EndOfStream();
                    Notify(EventCode.Complete, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch (Exception)
            {
                Notify(EventCode.ErrorAbort, IntPtr.Zero, IntPtr.Zero);
            }
        }

        private void EndOfStream()
        {
            foreach (StandInFilter f in Filters)
            {
                f.EndOfStream();
            }
        }

        public int Stop()
        {
            lock (_threads)
            {
                _running = false;
                _stop.Set();
                foreach (Thread t in _threads.Where(t => t != Thread.CurrentThread))
                {
                    t.Join();
                }
            }
            EndOfStream();
            return 0;
        }

        /// <summary>
        /// msTimeout is ignored, and Paused is never reported.
        /// </summary>
        public int GetState(int msTimeout, out FilterState pfs)
        {
            pfs = _running ? FilterState.Running : FilterState.Stopped;
            return 0;
        }

        public int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout)
        {
            bool got = _events.TryTake(out var e, msTimeout);
            lEventCode = got ? e.Item1 : 0;
            lParam1 = got ? e.Item2 : IntPtr.Zero;
            lParam2 = got ? e.Item3 : IntPtr.Zero;
            return got ? 0 : HR.Abort;
        }

        public int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2) => 0;

        public int Notify(EventCode evCode, IntPtr EventParam1, IntPtr EventParam2)
        {
            _events.Add(Tuple.Create(evCode, EventParam1, EventParam2));
            return 0;
        }

        public int SetSyncSource(IReferenceClock pClock)
        {
            _clocked = pClock != null;
            return 0;
        }

        /// <summary>Sends one sample from each source through the graph, on the calling thread.</summary>
        public int Step(int dwFrames, object pStepObject)
        {
            // dwFrames is ignored, and Begin restarts the test card, tone and WAV sources, so each
            // step gives their first sample again, whereas DirectShow steps forward from the
            // current frame and needs the graph paused.
            foreach (Source source in Filters.OfType<Source>())
            {
                source.Begin();
                Sample s = source.Next();
                if (s != null)
                {
                    source.Out.Deliver(s);
                }
            }
            return Notify(EventCode.StepComplete, IntPtr.Zero, IntPtr.Zero);
        }

        public int put_Owner(IntPtr Owner)
        {
            this.Owner = Owner;
            return 0;
        }

        /// <summary>
        /// This put_ method and the other put_ methods that only return 0 change nothing, whereas
        /// DirectShow applies the style, drain, auto-show or full-screen setting.
        /// </summary>
        public int put_WindowStyle(WindowStyle WindowStyle) => 0;

        public int put_Visible(OABool Visible)
        {
            this.Visible = Visible != OABool.False;
            return 0;
        }

        public int SetWindowPosition(int Left, int Top, int Width, int Height)
        {
            Position = new Rectangle(Left, Top, Width, Height);
            return 0;
        }

        public int put_MessageDrain(IntPtr Drain) => 0;

        public int put_AutoShow(OABool AutoShow) => 0;

        public int put_FullScreenMode(OABool FullScreenMode) => 0;
    }
}
