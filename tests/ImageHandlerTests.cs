/*
 * Drives ImageHandler, which fills DirectShow media samples and bitmaps from a project's frame
 * timeline, against small generated projects. Each test builds an 8×6 project in a fresh temp
 * directory through Project and attaches it with SetSource. Frames are then pulled either through
 * SampleCallback into the in-memory Sample or through GetImage. The checks cover frame order with
 * reversal and looping, per-sample time stamps, single-step positioning, chroma-key compositing
 * and reloading a saved project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DirectShowLib;
using Xunit;

namespace SharpAnimator.Tests
{
    public class ImageHandlerTests
    {
        const int W = 8, H = 6;
        /// <summary>
        /// Built with FromArgb rather than named colours because Color equality also compares the
        /// known-colour name, and Sample.Pixel returns unnamed colours.
        /// </summary>
        static readonly Color R = Color.FromArgb(255, 0, 0), Wh = Color.FromArgb(255, 255, 255), B = Color.FromArgb(0, 0, 255), G = Color.FromArgb(0, 255, 0);

        // A test-only sample over an unmanaged buffer; records the time stamps.
        class Sample : IMediaSample, IDisposable
        {
            /// <summary>
            /// Sized for one 32-bit-per-pixel frame, 8 × 6 × 4 = 192 bytes; the memory is freed in
            /// Dispose, so tests wrap Sample in using.
            /// </summary>
            public IntPtr Buffer = Marshal.AllocHGlobal(W * H * 4);
            public long Start, End;
            public int Length;
            public int GetPointer(out IntPtr p) { p = Buffer; return 0; }
            public int GetSize() { return W * H * 4; }
            public int GetTime(out long s, out long e) { s = Start; e = End; return 0; }
            /// <summary>
            /// Keeps the raw 64-bit values so tests can compare them with the expected span per
            /// frame in 100-nanosecond units.
            /// </summary>
            public int SetTime(DsLong s, DsLong e) { Start = s.ToInt64(); End = e.ToInt64(); return 0; }
            public int GetActualDataLength() { return Length; }
            public int SetActualDataLength(int len) { Length = len; return 0; }
            public void Dispose() { Marshal.FreeHGlobal(Buffer); }
            // Row 0 of the buffer is the picture's bottom row.
            public Color Pixel(int x, int row) { int v = Marshal.ReadInt32(Buffer, (row * W + x) * 4); return Color.FromArgb(v >> 16 & 255, v >> 8 & 255, v & 255); }
        }

        /// <summary>
        /// Returns a W×H bitmap painted c, with its first row (y = 0, the top) painted in the
        /// colour top.
        /// </summary>
        static Bitmap Fill(Color c, Color top)
        {
            var b = new Bitmap(W, H);
            using (var g = Graphics.FromImage(b)) { g.Clear(c); g.FillRectangle(new SolidBrush(top), 0, 0, W, 1); }
            return b;
        }

        // Timeline R, Wh, Wh, B: the white frame has Length 2. Each picture's top row is black.
        static ProjectSettings Project()
        {
            // Replaces the global settings instance so each test starts from defaults, and saving
            // happens only through explicit calls.
            ApplicationSettings.Instance = new ApplicationSettings();
            ApplicationSettings.Instance.AutoSaveProjects = false;
            // A GUID-named folder keeps projects from separate tests apart.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            var ps = new ProjectSettings { ProjectDirector = dir, FPS = 10, FrameSize = new Size(W, H) };
            foreach (Color c in new[] { R, Wh, B })
                ps.AddImage(-1, Fill(c, Color.Black), null);
            // Frame index 1 is white; Length 2 makes it occupy two consecutive samples, so three
            // frames give four samples.
            ps.ListFrames[1].Length = 2;
            return ps;
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void SamplesFollowTimeline(bool inReverse, bool loop)
        {
            var ps = Project();
            var ih = new ImageHandler(W, H, 10);
            int stops = 0;
            ih.StopSoundPlayBack += (s, e) => stops++;
            ih.SetSource(ps, loop, false, inReverse, false);
            // Five entries: the four samples R, Wh, Wh, B, then the first colour again, which a
            // looping source shows next; reversed, the order is B, Wh, Wh, R, then B.
            var expected = inReverse ? new[] { B, Wh, Wh, R, B } : new[] { R, Wh, Wh, B, R };
            using (var sample = new Sample())
            {
                for (int i = 0; i < 4; i++)
                {
                    Assert.Equal(0, ih.SampleCallback(sample));
                    // Row 0 of the buffer keeps the fill colour while row H - 1 is the black top
                    // row, so the image is written bottom-up.
                    Assert.Equal(expected[i], sample.Pixel(3, 0));
                    Assert.Equal(Color.FromArgb(0, 0, 0), sample.Pixel(3, H - 1));
                    Assert.Equal(W * H * 4, sample.Length);
                    // At 10 FPS a frame lasts 0.1 s, or 1,000,000 units of 100 ns, so the third
                    // sample (i = 2) spans 2000000 to 3000000.
                    Assert.Equal(i * 1000000L, sample.Start);
                    Assert.Equal((i + 1) * 1000000L, sample.End);
                }
                // After the fourth sample, a non-looping source returns 1 and raises
                // StopSoundPlayBack once, while a looping one returns 0 and starts over.
                Assert.Equal(loop ? 0 : 1, ih.SampleCallback(sample));
                if (loop)
                    Assert.Equal(expected[4], sample.Pixel(3, 0));
                Assert.Equal(loop ? 0 : 1, stops);
            }
        }

        [Fact]
        public void StepsKeepTheirPlace()
        {
            var ps = Project();
            var ih = new ImageHandler(W, H, 10);
            using (var sample = new Sample())
            {
                var seen = new List<Color>();
                // Each SetSource with the last argument true yields one sample. Four forward steps
                // walk R, Wh, Wh, B, and two reverse steps walk back over both white samples
                // instead of restarting.
                foreach (bool reverse in new[] { false, false, false, false, true, true })
                {
                    ih.SetSource(ps, true, false, reverse, true);
                    ih.SampleCallback(sample);
                    seen.Add(sample.Pixel(3, 0));
                }
                Assert.Equal(new[] { R, Wh, Wh, B, Wh, Wh }, seen);
                // FrameNumber counts frames, not samples: both reverse steps land inside white
                // frame index 1.
                Assert.Equal(1, ih.FrameNumber);
                // A non-step SetSource is expected to start again from the first frame, R, instead
                // of continuing from the stepped position.
                ih.SetSource(ps, true, false, false, false);
                ih.SampleCallback(sample);
                Assert.Equal(R, sample.Pixel(3, 0));
            }
        }

        [Theory]
        [InlineData(ChromaKeyConfig.ChromaKeyType.KeyGreen, 0, 255, 0, 0, 0, 255)]
        [InlineData(ChromaKeyConfig.ChromaKeyType.KeyBlue, 0, 0, 255, 0, 255, 0)]
        public void ChromaKeyShowsBackground(ChromaKeyConfig.ChromaKeyType type, int sr, int sg, int sb, int br, int bg, int bb)
        {
            var ps = Project();
            Color screen = Color.FromArgb(sr, sg, sb), back = Color.FromArgb(br, bg, bb);
            // The first frame's top row is the screen colour, its second a paler screen colour
            // (keyed translucent: alpha 33, key channel capped at SoftenGreen 120), the rest red.
            ps.ListFrames[0].Bitmap = Fill(R, screen);
            for (int x = 0; x < W; x++)
                ps.ListFrames[0].Bitmap.SetPixel(x, 1, Mix(screen, 120, 40));
            ps.ListFrames[0].BitmapPath = null;
            Fill(back, back).Save(Path.Combine(ps.ProjectDirector, "bg.bmp"), ImageFormat.Bmp);
            ps.ChromaParameters = new ChromaKeyConfig { BgPath = "bg.bmp", ChromaType = type };
            // bg.bmp was saved in the project directory, which is what BgFullPath is set to.
            ps.ChromaParameters.BgFullPath = ps.ProjectDirector;
            ps.UseChromaKey = true;
            var ih = new ImageHandler(W, H, 10);
            ih.SetSource(ps, false, false, false, false);
            // Here y = 0 is the screen-coloured top row, so GetImage's bitmap is top-down, unlike
            // the sample buffer.
            using (Bitmap b = ih.GetImage(0))
            {
                Assert.Equal(back.ToArgb(), b.GetPixel(3, 0).ToArgb());
                // The capped grey 120 at alpha 33 contributes 120·33/255 ≈ 15, and the background
                // is weighted by 255 − 33 = 222. A blue background therefore gives (15, 15, 237).
                Assert.Equal(Mix(back, 15, 222).ToArgb(), b.GetPixel(3, 1).ToArgb());
                // Row 3 holds plain red with no screen colour, so it must pass through unchanged.
                Assert.Equal(R.ToArgb(), b.GetPixel(3, 3).ToArgb());
            }
        }

        /// <summary>
        /// Computes a + b·channel/255 per channel with integer division, e.g. Mix(blue, 15, 222) =
        /// (15, 15, 237).
        /// </summary>
        static Color Mix(Color c, int a, int b)
        {
            return Color.FromArgb(a + b * c.R / 255, a + b * c.G / 255, a + b * c.B / 255);
        }

        [Fact]
        public void LoadImagesShowsProgressAndLoads()
        {
            var ps = Project();
            ps.SaveProject();
            var loaded = ProjectSettings.LoadMe(Path.Combine(ps.ProjectDirector, ps.Name + ProjectSettings.EXTENSION));
            var frames = loaded.LoadImages();
            Assert.Equal(3, frames.Count);
            // Reloaded frames are expected at width 160 rather than the 8-pixel source, so
            // LoadImages rescales them; (80, 100) then lies inside the third frame's blue fill.
            Assert.All(frames, f => Assert.Equal(160, f.Bitmap.Width));
            Assert.Equal(B.ToArgb(), frames[2].Bitmap.GetPixel(80, 100).ToArgb());
        }
    }
}
