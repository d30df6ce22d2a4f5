/*
 * Reads every frame of an AVI file into a list of bitmaps through a DirectShow graph whose sample
 * grabber hands each decoded frame to SampleCB. RunWithProgress measures the stream to estimate
 * the frame count and shows a modal LoaderProgress dialog that is given GetBitmapsFromAVI. That
 * method renders the file and runs the graph with no reference clock, then blocks until the event
 * thread started in Start sees the graph end. SampleCB turns each frame into a Bitmap, appends it
 * to _bitmaps and reports it through the worker, and CompletedLoadEvent fires once the wait ends.
 */
#region Using
using System;
using System.Collections.Generic;
using DirectShowLib;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using DirectShowLib.DES;
using log4net;
using System.Reflection;
#endregion

namespace SharpAnimator
{
    public class AviReader : ISampleGrabberCB
    {
        /// <summary>
        /// Kernel32 block copy used by SampleCB to copy a frame out of the graph's sample buffer.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] Int32 Length);

        /// <summary>
        /// HRESULT compared with GetEvent's result in EventWait; that result ends the inner read
        /// loop without throwing.
        /// </summary>
        private const int E_Abort = unchecked((int)0x80004004);

        /// <summary>
        /// Raised from GetBitmapsFromAVI after EventWait has seen the graph end.
        /// </summary>
        public event EventHandler CompletedLoadEvent;

        /// <summary>
        /// Worker handed in through the DoWork argument; SampleCB reports every frame through it,
        /// so it must be set before the graph runs.
        /// </summary>
        private BackgroundWorker _bg;
        private int m_videoWidth;
        private int m_videoHeight;
        /// <summary>
        /// Bytes per pixel row, width times bytes per pixel with no row padding, used when wrapping
        /// a raw frame in a Bitmap.
        /// </summary>
        private int m_stride;
        private int m_bitc;


        /// <summary>
        /// Frames received so far and the progress value SampleCB reports; changed under lockit.
        /// </summary>
        private int frameCount;
        private int stepCount;
        private IFilterGraph2 m_FilterGraph;
        /// <summary>
        /// Set by EventWait when the graph ends; GetBitmapsFromAVI waits on it before raising
        /// CompletedLoadEvent.
        /// </summary>
        private AutoResetEvent _waitForme = new AutoResetEvent(false);
        private object lockit = new object();

        /// <summary>
        /// Decoded frames in arrival order, filled by SampleCB.
        /// </summary>
        public List<Bitmap> _bitmaps = new List<Bitmap>();
        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// All loading happens inside the constructor, which returns only after the modal progress
        /// dialog closes.
        /// </summary>
        public AviReader(String fileName, EventHandler completedLoadHandler)
        {
            CompletedLoadEvent += completedLoadHandler;
            RunWithProgress(fileName);
        }

        public void RunWithProgress(String fileName)
        {
            try
            {
                double frameRate, streamLength;
                IMediaDet mediadet = (IMediaDet)new MediaDet();
                mediadet.put_Filename(fileName);
                mediadet.get_StreamLength(out streamLength);
                mediadet.get_FrameRate(out frameRate);
                mediadet = null;
            
                // The dialog's frame estimate is stream seconds times frames per second,
                // truncated; a 10.0 s stream at 25 fps gives 250.
                using (var loaderProgress = new LoaderProgress((int)(streamLength * frameRate), GetBitmapsFromAVI, fileName))
                {
                    loaderProgress.Text = "Loading AVI";
                    loaderProgress.ShowDialog();
                }
            }
            catch (Exception e) // if the avi reading code fails there could also be a problem with the video driver etc
            {
                // Failures raised here are logged and shown to the user instead of being thrown,
                // so the caller gets no exception and _bitmaps may be empty or partial.
                logger.Error("failed to read AVI", e);
                MessageBox.Show("There was a problem reading the AVI file\r\n\r\n" + e.Message);
            }
        }

        private void GetBitmapsFromAVI(object sender, DoWorkEventArgs e)
        {
            // The argument must hold the file name as Key and the worker as Value; any other type
            // makes this cast throw.
            KeyValuePair<object, BackgroundWorker> args = (KeyValuePair<object, BackgroundWorker>)e.Argument;
            _bg = args.Value;
            // LoadAvi returns as soon as the graph is running, while frames are still arriving.
            LoadAvi(args);
            _waitForme.WaitOne(); // dont progress until we're   sure that the video has been ran;
            if (CompletedLoadEvent != null) CompletedLoadEvent(this, EventArgs.Empty);
        }

        private void LoadAvi(KeyValuePair<object, BackgroundWorker> cookie)
        {
            string fileName = cookie.Key as string;
            // Kept in a field because Start and EventWait query the same graph for other
            // interfaces.
            m_FilterGraph = new FilterGraph() as IFilterGraph2;

            ISampleGrabber sampGrabber = new SampleGrabber() as ISampleGrabber;
            // The grabber's media type and callback are set before RenderFile so the render
            // connects the decoder to it with RGB32 output.
            ConfigureSampleGrabber(sampGrabber);
            m_FilterGraph.AddFilter(sampGrabber as IBaseFilter, "SampleGrabber");

            DsError.ThrowExceptionForHR(m_FilterGraph.RenderFile(fileName, null));
            // Only after RenderFile is the grabber connected, so only then can the real frame size
            // be read.
            SaveSizeInfo(sampGrabber);
            Start();
        }

        private void ConfigureSampleGrabber(ISampleGrabber sampGrabber)
        {
            int hr;
            // Only major type, subtype and format type are set, so any frame size is accepted.
            AMMediaType media = new AMMediaType();
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB32;
            media.formatType = FormatType.VideoInfo;
            hr = sampGrabber.SetMediaType(media);
            DsError.ThrowExceptionForHR(hr);

            DsUtils.FreeAMMediaType(media);
            media = null;

            // Configure the samplegrabber callback
            hr = sampGrabber.SetCallback(this, 0);
            DsError.ThrowExceptionForHR(hr);
        }
        private void SaveSizeInfo(ISampleGrabber sampGrabber)
        {
            int hr;
            // Get the media type from the SampleGrabber
            AMMediaType media = new AMMediaType();
            hr = sampGrabber.GetConnectedMediaType(media);
            DsError.ThrowExceptionForHR(hr);
            // A format other than VIDEOINFOHEADER, or none at all, cannot be read into the size
            // fields, so loading stops here.
            if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
            {
                throw new NotSupportedException("Unknown Grabber Media Format");
            }

            // Grab the size info
            VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
            m_videoWidth = videoInfoHeader.BmiHeader.Width;
            m_videoHeight = videoInfoHeader.BmiHeader.Height;
            m_bitc = videoInfoHeader.BmiHeader.BitCount;
            // For example a 640 pixel wide, 32-bit frame gives 640 × 4 = 2560 bytes per row.
            m_stride = m_videoWidth * (videoInfoHeader.BmiHeader.BitCount / 8);

            DsUtils.FreeAMMediaType(media);
            media = null;
        }

        public void Start()
        {
            int hr;
            // Keeps the renderer's video window from appearing while frames are decoded.
            IVideoWindow videoWin = m_FilterGraph as IVideoWindow;
            videoWin.put_AutoShow(DirectShowLib.OABool.False);
            // Turn off the reference clock.  This will make the graph run as fast as possible.
            IMediaFilter mediaFilt = m_FilterGraph as IMediaFilter;
            hr = mediaFilt.SetSyncSource(null);

            // Started before Run; as a background thread it does not keep the process alive.
            var t = new System.Threading.Thread(EventWait) { Name = "AviReader DS Thread", IsBackground = true };
            t.Start();

            // Run the graph to tell the SampleGrabber to process the data
            IMediaControl mediaCtrl = m_FilterGraph as IMediaControl;
            // Run returns without waiting; frames then arrive through SampleCB on the graph's
            // streaming thread.
            hr = mediaCtrl.Run();
        }

        /// <summary>
        /// Polls the graph's events in 100 ms waits until Complete, ErrorAbort or UserAbort
        /// arrives, freeing each event's parameters, then sets _waitForme to release
        /// GetBitmapsFromAVI.
        /// </summary>
        private void EventWait()
        {
            int hr;
            IntPtr p1, p2;
            EventCode evCode;
            EventCode exitCode = 0;

            IMediaEvent mediaEvt = (IMediaEvent)m_FilterGraph;

            do
            {
                hr = mediaEvt.GetEvent(out evCode, out p1, out p2, 100);
                // Drains every queued event before the outer loop checks for an exit code.
                while (hr >= 0)
                {
                    switch (evCode)
                    {

                        case EventCode.StepComplete:
                            lock (lockit)
                            {
                                stepCount++;
                            }
                            hr = mediaEvt.FreeEventParams(evCode, p1, p2);
                            DsError.ThrowExceptionForHR(hr);
                            break;

                        case EventCode.Complete:
                        case EventCode.ErrorAbort:
                        case EventCode.UserAbort:
                            // Any of these three ends the outer loop, so the wait is released
                            // whether the graph finished or aborted.
                            exitCode = evCode;
                            hr = mediaEvt.FreeEventParams(evCode, p1, p2);
                            DsError.ThrowExceptionForHR(hr);
                            break;

                        default:
                            hr = mediaEvt.FreeEventParams(evCode, p1, p2);
                            DsError.ThrowExceptionForHR(hr);
                            break;
                    }
                    hr = mediaEvt.GetEvent(out evCode, out p1, out p2, 100);
                }
                // E_Abort, which GetEvent returns when its 100 ms wait passes with no event, is
                // not thrown, so polling goes on.
                if (hr != E_Abort)  // can't figure out why I get an abort
                {
                    DsError.ThrowExceptionForHR(hr);
                }

            } while (exitCode == 0);
            _waitForme.Set();
        }

        /// <summary>
        /// Called by the grabber once per frame, chosen by callback mode 0 in
        /// ConfigureSampleGrabber, on the streaming thread rather than the UI thread.
        /// </summary>
        public int SampleCB(double SampleTime, IMediaSample pSample)
        {
            lock (lockit)
            {
                frameCount++;
            }
            long d1, d2;
            int hr = pSample.GetTime(out d1, out d2);

            IntPtr pBuffer;
            hr = pSample.GetPointer(out pBuffer);
            // The copy takes the sample's full size, which the Bitmap below reads as m_videoHeight
            // rows of m_stride bytes.
            IntPtr newBuffer = Marshal.AllocCoTaskMem(pSample.GetSize());
            // The sample buffer belongs to the graph. The frame is read from this copy into a
            // Bitmap that holds its own pixels, so the copy is freed at once.
            CopyMemory(newBuffer, pBuffer, pSample.GetSize());

            Bitmap b;
            // A 24-bit frame gets a 24bpp format and every other bit count is read as 32bpp.
            using (Bitmap frame = new Bitmap(m_videoWidth, m_videoHeight, m_stride, m_bitc == 24 ? System.Drawing.Imaging.PixelFormat.Format24bppRgb : System.Drawing.Imaging.PixelFormat.Format32bppRgb, newBuffer))
            {
                // Rotate180FlipX equals a vertical flip, which turns the bottom-up rows of an RGB
                // frame upright.
                frame.RotateFlip(RotateFlipType.Rotate180FlipX); // no idea why this is need - if you call frame.save you get the wrong way up image
                // The new Bitmap holds its own copy of the pixels, so it stays valid after
                // newBuffer is freed.
                b = new Bitmap(frame);
            }
            Marshal.FreeCoTaskMem(newBuffer);
            // Each frame goes both to _bitmaps and to the progress report as its user state.
            _bitmaps.Add(b);

            Marshal.ReleaseComObject(pSample);
            _bg.ReportProgress(frameCount, b);  // this goes through to the on changed event of the background worker

            return 0;
        }

        /// <summary>
        /// Not called for frames because SetCallback selected SampleCB; it simply returns 0.
        /// </summary>
        public int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            return 0;
        }
    }
}
