// Stand-ins for DirectShowLib's device enumeration and helpers, and for the devices themselves:
// a pass-through compressor, a camera giving a computed test card and a microphone giving a tone.
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public class DsDevice
    {
        private DsDevice(string name, Func<object> make)
        {
            Name = name;
            Mon = new Moniker(make);
        }

        public string Name { get; }

        public IMoniker Mon { get; }

        /// <summary>
        /// Each known category gives one fixed device and any other category gives an empty array,
        /// whereas DirectShowLib enumerates the devices installed on the system.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            if (category == FilterCategory.VideoCompressorCategory)
            {
                return new[] { new DsDevice("Stand-in Pass-through Compressor", () => new PassThrough()) };
            }
            if (category == FilterCategory.VideoInputDevice)
            {
                return new[] { new DsDevice("Stand-in Test Card Camera", () => new TestCard()) };
            }
            if (category == FilterCategory.AudioInputDevice)
            {
                return new[] { new DsDevice("Stand-in Tone Microphone", () => new Tone()) };
            }
            return new DsDevice[0];
        }

        private class Moniker : IMoniker
        {
            private readonly Func<object> _make;

            internal Moniker(Func<object> make)
            {
                _make = make;
            }

            /// <summary>
            /// The bind context and the requested interface id are ignored, and each call makes a
            /// new object; a real moniker returns the object for the interface asked.
            /// </summary>
            public void BindToObject(object pbc, object pmkToLeft, ref Guid riidResult, out object ppvResult)
            {
                ppvResult = _make();
            }
        }
    }

    /// <summary>Colour bars with a white bar moving across, at the size asked by SetFormat, 25 fps.</summary>
    internal class TestCard : Source
    {
        private static readonly int[] Bars = { 0xffffff, 0xffff00, 0x00ffff, 0x00ff00, 0xff00ff, 0xff0000, 0x0000ff, 0x000000 };
        private int _frame;

        internal TestCard()
        {
            Format = Fmt.Rgb(640, 480, 32, 400000);
        }

        internal override void Begin() => _frame = 0;

        internal override unsafe Sample Next()
        {
            BitmapInfoHeader h = Format.Video.BmiHeader;
            if (Format.Video.AvgTimePerFrame == 0)
            {
                Format.Video.AvgTimePerFrame = 400000;
            }
            Sample s = NewSample(h.Width * h.Height * 4);
            s.GetPointer(out IntPtr p);
            int* px = (int*)p;
            int moving = _frame * 4 % h.Width;
            for (int y = 0; y < h.Height; y++)
            {
                for (int x = 0; x < h.Width; x++)
                {
                    px[y * h.Width + x] = unchecked((int)0xff000000) | (Math.Abs(x - moving) < 4 ? 0xffffff : Bars[x * 8 / h.Width]);
                }
            }
            long t = Format.Video.AvgTimePerFrame;
            s.SetTime(new DsLong(_frame * t), new DsLong(++_frame * t));
            return s;
        }
    }

    /// <summary>A 440 Hz tone, 44100 Hz 16-bit mono PCM, in chunks of 100 ms.</summary>
    internal class Tone : Source
    {
        private long _done;

        internal Tone()
        {
            Format = new Fmt { Major = MediaType.Audio, Sub = MediaSubType.PCM, Kind = FormatType.WaveEx, Info = new WaveFormatEx { wFormatTag = 1, nChannels = 1, nSamplesPerSec = 44100, nAvgBytesPerSec = 88200, nBlockAlign = 2, wBitsPerSample = 16 } };
        }

        internal override void Begin() => _done = 0;

        internal override unsafe Sample Next()
        {
            Sample s = NewSample(8820);
            s.GetPointer(out IntPtr p);
            for (int i = 0; i < 4410; i++)
            {
                ((short*)p)[i] = (short)(8000 * Math.Sin(2 * Math.PI * 440 * (_done + i) / 44100));
            }
            s.SetTime(new DsLong(_done * 10000000 / 44100), new DsLong((_done += 4410) * 10000000 / 44100));
            return s;
        }
    }

    public static class DsFindPin
    {
        public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex) => Find(vSource, ((StandInFilter)Com.Impl(vSource)).Pins.Where(p => p.Dir == vDir).Skip(iIndex).FirstOrDefault());

        public static IPin ByName(IBaseFilter vSource, string vPinName) => Find(vSource, ((StandInFilter)Com.Impl(vSource)).Pins.FirstOrDefault(p => p.Name == vPinName));

        // A filter that reached the program as an RCW gives its pins as RCWs too (the program
        // releases them); other pins are the stand-in's own objects, so a pin compares equal to itself.
        private static IPin Find(IBaseFilter filter, Pin pin) => pin == null || !Marshal.IsComObject(filter) ? pin : (IPin)Com.Rcw(pin);
    }

    public static class DsError
    {
        /// <summary>
        /// Here the exception comes straight from Marshal.ThrowExceptionForHR, whereas
        /// DirectShowLib first looks up DirectShow's error text for the exception's message.
        /// </summary>
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }

    public static class DsUtils
    {
        /// <summary>
        /// Here only the format block is freed and a null type throws, whereas DirectShowLib's
        /// version ignores null and also releases unkPtr.
        /// </summary>
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
                mediaType.formatPtr = IntPtr.Zero;
                mediaType.formatSize = 0;
            }
        }
    }
}
