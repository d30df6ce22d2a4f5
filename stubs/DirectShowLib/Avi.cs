// Stand-ins for DirectShow's AVI mux, file writer, AVI file source and DES MediaDet: uncompressed
// AVI files (RIFF 'AVI ', a video stream of DIB frames, rows bottom-up as stored, and a PCM sound
// stream when the mux's second input gets one).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using DirectShowLib.DES;

namespace DirectShowLib
{
    public class FileWriter : StandInFilter, IFileSinkFilter, IFileSinkFilter2
    {
        internal string FileName;

        public FileWriter() : base("Input")
        {
        }

        public int SetFileName(string pszFileName, AMMediaType pmt)
        {
            FileName = pszFileName;
            return 0;
        }

        // The file is always replaced.
        public int SetMode(AMFileSinkFlags dwFlags) => 0;
    }

    /// <summary>
    /// AVI mux: writes the frames reaching input 0, at the stream's frame rate, and the sound
    /// reaching input 1 to the file of the file writer on its output. Samples that start at or
    /// after an input's StopAt time are dropped. Nothing is written while input 0 is unconnected.
    /// </summary>
    public class AviDest : StandInFilter
    {
        private BinaryWriter _file;
        private VideoInfoHeader _video;
        private WaveFormatEx _audio;
        private readonly List<KeyValuePair<string, int>> _chunks = new List<KeyValuePair<string, int>>();

        public AviDest() : base("Input 01", "Input 02", "AVI Out")
        {
        }

        internal override void Receive(Pin pin, Sample s)
        {
            var writer = Out.Peer?.Filter as FileWriter;
            s.GetTime(out long start, out long end);
            if (Pins[0].Peer == null || writer == null || start >= pin.StopTime)
            {
                return;
            }
            lock (this)
            {
                if (_file == null)
                {
                    _video = Pins[0].Type.Video;
                    _audio = Pins[1].Type?.Info as WaveFormatEx;
                    _file = new BinaryWriter(File.Create(writer.FileName));
                    WriteHeader();
                }
                var data = new byte[s.GetActualDataLength()];
                s.GetPointer(out IntPtr p);
                Marshal.Copy(p, data, 0, data.Length);
                string id = pin == Pins[0] ? "00db" : "01wb";
                Chunk(id, data.Length);
                _file.Write(data);
                _file.Write(new byte[data.Length & 1]);
                _chunks.Add(new KeyValuePair<string, int>(id, data.Length));
            }
        }

        internal override void EndOfStream()
        {
            lock (this)
            {
                if (_file == null)
                {
                    return;
                }
                Chunk("idx1", 16 * _chunks.Count);
                int offset = 4;
                foreach (var c in _chunks)
                {
                    Fourcc(c.Key);
                    _file.Write(0x10);
                    _file.Write(offset);
                    _file.Write(c.Value);
                    offset += 8 + c.Value + (c.Value & 1);
                }
                _file.Seek(0, SeekOrigin.Begin);
                WriteHeader();
                _file.Close();
                _file = null;
                _chunks.Clear();
            }
        }

        private void Fourcc(string id) => _file.Write(Encoding.ASCII.GetBytes(id));

        private void Chunk(string id, int size)
        {
            Fourcc(id);
            _file.Write(size);
        }

        private void WriteHeader()
        {
            BitmapInfoHeader h = _video.BmiHeader;
            int frames = 0, movi = 4, max = 0, sound = 0, maxSound = 0, strl = _audio == null ? 0 : 102;
            foreach (var c in _chunks)
            {
                movi += 8 + c.Value + (c.Value & 1);
                if (c.Key == "00db")
                {
                    frames++;
                    max = Math.Max(max, c.Value);
                }
                else
                {
                    sound += c.Value;
                    maxSound = Math.Max(maxSound, c.Value);
                }
            }
            int usec = (int)(_video.AvgTimePerFrame / 10);
            Chunk("RIFF", 4 + 200 + strl + 8 + movi + (_chunks.Count > 0 ? 8 + 16 * _chunks.Count : 0));
            Fourcc("AVI ");
            Chunk("LIST", 192 + strl);
            Fourcc("hdrl");
            Chunk("avih", 56);
            foreach (int n in new[] { usec, max * (usec > 0 ? 1000000 / usec : 0), 0, 0x10, frames, 0, strl == 0 ? 1 : 2, max, h.Width, h.Height, 0, 0, 0, 0 })
            {
                _file.Write(n);
            }
            Chunk("LIST", 116);
            Fourcc("strl");
            Chunk("strh", 56);
            Fourcc("vids");
            Fourcc("DIB ");
            foreach (int n in new[] { 0, 0, 0, (int)_video.AvgTimePerFrame, 10000000, 0, frames, max, -1, 0, 0, (h.Height << 16) | (h.Width & 0xffff) })
            {
                _file.Write(n);
            }
            Chunk("strf", 40);
            foreach (int n in new[] { 40, h.Width, h.Height, 1 | h.BitCount << 16, 0, h.ImageSize, 0, 0, 0, 0 })
            {
                _file.Write(n);
            }
            if (_audio != null)
            {
                Chunk("LIST", 94);
                Fourcc("strl");
                Chunk("strh", 56);
                Fourcc("auds");
                foreach (int n in new[] { 0, 0, 0, 0, _audio.nBlockAlign, _audio.nAvgBytesPerSec, 0, sound / _audio.nBlockAlign, maxSound, -1, _audio.nBlockAlign, 0, 0 })
                {
                    _file.Write(n);
                }
                Chunk("strf", 18);
                _file.Write(_audio.wFormatTag);
                _file.Write(_audio.nChannels);
                _file.Write(_audio.nSamplesPerSec);
                _file.Write(_audio.nAvgBytesPerSec);
                _file.Write(_audio.nBlockAlign);
                _file.Write(_audio.wBitsPerSample);
                _file.Write((short)0);
            }
            Chunk("LIST", movi);
            Fourcc("movi");
        }
    }

    /// <summary>The parts of an uncompressed AVI file the readers need.</summary>
    internal class AviFile
    {
        internal int MicroSecPerFrame, Frames;
        internal Fmt Format;
        internal readonly List<long> Offsets = new List<long>();
        internal readonly List<int> Sizes = new List<int>();

        internal AviFile(string path)
        {
            Walk(path, (id, size, r) =>
            {
                if (id == "avih")
                {
                    MicroSecPerFrame = r.ReadInt32();
                    r.ReadBytes(12);
                    Frames = r.ReadInt32();
                }
                else if (id == "strf" && Format == null)
                {
                    r.ReadBytes(4);
                    int width = r.ReadInt32(), height = r.ReadInt32();
                    r.ReadInt16();
                    Format = Fmt.Rgb(width, height, r.ReadInt16(), MicroSecPerFrame * 10L);
                }
                else if (id == "00db" || id == "00dc")
                {
                    Offsets.Add(r.BaseStream.Position);
                    Sizes.Add(size);
                }
            });
        }

        /// <summary>Calls each with the id, size and reader of every chunk of a RIFF file, lists' chunks too.</summary>
        internal static void Walk(string path, Action<string, int, BinaryReader> each)
        {
            using (var r = new BinaryReader(File.OpenRead(path)))
            {
                while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
                {
                    string id = Encoding.ASCII.GetString(r.ReadBytes(4));
                    int size = r.ReadInt32();
                    long start = r.BaseStream.Position;
                    if (id == "RIFF" || id == "LIST")
                    {
                        r.ReadInt32();
                        continue;
                    }
                    each(id, size, r);
                    r.BaseStream.Position = start + size + (size & 1);
                }
            }
        }
    }

    /// <summary>The source RenderFile makes for an AVI file: its frames, as stored, at the file's rate.</summary>
    internal class AviSource : Source
    {
        private readonly AviFile _avi;
        private readonly string _path;
        private int _next;

        internal AviSource(string path)
        {
            _path = path;
            _avi = new AviFile(path);
            Format = _avi.Format;
        }

        internal override void Begin() => _next = 0;

        internal override Sample Next()
        {
            if (_next == _avi.Offsets.Count)
            {
                return null;
            }
            byte[] data;
            using (var f = File.OpenRead(_path))
            {
                f.Position = _avi.Offsets[_next];
                data = new BinaryReader(f).ReadBytes(_avi.Sizes[_next]);
            }
            Sample s = NewSample(data.Length);
            s.GetPointer(out IntPtr p);
            Marshal.Copy(data, 0, p, data.Length);
            long t = Format.Video.AvgTimePerFrame;
            s.SetTime(new DsLong(_next * t), new DsLong(++_next * t));
            return s;
        }
    }
}

namespace DirectShowLib.DES
{
    public class MediaDet : IMediaDet
    {
        private AviFile _avi;

        public int put_Filename(string newVal)
        {
            _avi = new AviFile(newVal);
            return 0;
        }

        public int get_StreamLength(out double pVal)
        {
            pVal = _avi.Frames * (double)_avi.MicroSecPerFrame / 1e6;
            return 0;
        }

        public int get_FrameRate(out double pVal)
        {
            pVal = 1e6 / _avi.MicroSecPerFrame;
            return 0;
        }
    }
}
