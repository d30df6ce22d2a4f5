using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using System.Threading;
using System.Drawing;
using System.Runtime.InteropServices;

using log4net;
using DirectShowLib;

namespace SharpAnimator
{
    internal class PlayerRenderer : IDisposable, IGenericSampleCB
    {
        DsDevice _compressor;

        public class CompletedArgs : EventArgs
        {
            public EventCode Result;

            internal CompletedArgs(EventCode ec)
            {
                Result = ec;
            }
        }

        private ImageHandler m_ImageHandler = null;
        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IFilterGraph2 m_FilterGraph = null;
        private IMediaControl m_mediaCtrl = null;
        private ProjectSettings _projectSettings = null;
        private FileWriter fw;

        private bool _render;
        private IPin _renderPin;

        [DllImport("kernel32", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr LoadLibrary(string librayName);

        [DllImport("kernel32", CallingConvention = CallingConvention.Winapi)]
        public static extern int GetLastError();

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        private delegate IntPtr CreateOne();
        private delegate IntPtr CreateTFilter(IGenericSampleCB callback);

        #region Properties

        private IBaseFilter soundFileSource = null;
        private AviDest _aviDest;

        public event EventHandler Completed;

        public void Dispose()
        {
            // The finalizer is suppressed because CloseInterfaces is about to run here.
            GC.SuppressFinalize(this);
            CloseInterfaces();
        }

        ~PlayerRenderer()
        {
            CloseInterfaces();
        }

        private string _projectDirectory = @"e:\";

        #endregion

        #region Handlers

        public PlayerRenderer(int width, int height, Control hWin, int fps)
        {
            try
            {
                m_ImageHandler = new ImageHandler(width, height, fps);

                m_ImageHandler.StopSoundPlayBack += new EventHandler(m_ImageHandler_StopSoundPlayBack);

                // A name with no matching device leaves _compressor null, which means no
                // compression.
                DsDevice[] ActiveFilters = DsDevice.GetDevicesOfCat(FilterCategory.VideoCompressorCategory);

                foreach (DsDevice temp in ActiveFilters)
                {
                    if (temp.Name == ApplicationSettings.Instance.CompressionName)
                    {
                        _compressor = temp;
                        break;
                    }
                }

                SetupGraph(hWin);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        void m_ImageHandler_StopSoundPlayBack(object sender, EventArgs e)
        {
            // _projectSettings is set only by Init, so this relies on Start or Step having run
            // first. The code is 0 and is raised only when the project has a sound.
            if (Completed != null && !string.IsNullOrEmpty(_projectSettings.SoundName))
            {
                CompletedArgs ca = new CompletedArgs(0);
                Completed(this, ca);
            }
        }
        #endregion

        #region API

        internal void Step(string projectDirectory, ProjectSettings project, bool inReverse)
        {
            // Init wires the video pins from the _render field and names the file from its render
            // parameter, so the field must be set before Init is called.
            _render = false;

            Init(projectDirectory, project, false);

            m_ImageHandler.SetSource(_projectSettings, true, false, inReverse, true);

            IVideoFrameStep videoFrameStep = m_FilterGraph as IVideoFrameStep;

            logger.Debug("Stepping frame is " + m_ImageHandler.FrameNumber);

            try
            {
                int hr = videoFrameStep.Step(1, null);
                DsError.ThrowExceptionForHR(hr);
            }
            finally
            {
                ((IMediaEventSink)m_FilterGraph).Notify(EventCode.StepComplete, IntPtr.Zero, IntPtr.Zero);
            }
        }

        public void Start(ProjectSettings settings, bool render, bool loop, bool fullScreen, bool inReverse)
        {
            _render = render;
            
            Init(settings.ProjectDirector, settings, render);

            m_ImageHandler.SetSource(_projectSettings, loop, render, inReverse, false);

            IVideoWindow pVideoWindow = m_FilterGraph as IVideoWindow;

            // Full screen must be chosen before Run, and Stop always turns it off.
            pVideoWindow.put_FullScreenMode(fullScreen ? OABool.True : OABool.False);
            
            int hr = m_mediaCtrl.Run();
            DsError.ThrowExceptionForHR(hr);
            

            // Writes the built graph to the log for diagnosis.
            MapGraph mg = new MapGraph(m_FilterGraph);
            mg.DumpGraph("Start Call on Render");
        }


        private void Init(string projectDirectory, ProjectSettings settings, bool render)
        {
            // While an event thread from an earlier call still exists, Init first stops the graph
            // and waits for that thread to end. The field is read once, because the thread clears
            // it when it ends.
            Thread eventThread = _eventThread;
            if (eventThread != null)
            {
                Stop();
                eventThread.Abort();
                eventThread.Join();
                _eventThread = null;
            }

            _projectSettings = settings;
            _projectDirectory = projectDirectory;

            int hr;
            IFileSinkFilter fileFilter = (IFileSinkFilter)fw;

            if (render)
            {
                hr = fileFilter.SetFileName(_projectDirectory + System.IO.Path.DirectorySeparatorChar + _projectSettings.Name + ".avi", null);
            }
            else
            {
                // Preview still needs a target for the file writer. A separate Dummy name keeps it
                // from overwriting the rendered AVI.
                hr = fileFilter.SetFileName(_projectDirectory + System.IO.Path.DirectorySeparatorChar + _projectSettings.Name + "Dummy.avi", null);
            }

            IFileSinkFilter2 ifsk;
            ifsk = fw as IFileSinkFilter2;

            if (ifsk != null)
            {
                // Overwrite mode makes repeated renders replace the file instead of failing or
                // appending.
                hr = ifsk.SetMode(AMFileSinkFlags.OverWrite);
            }

            IPin renderPinConnectedTo = null;
            IPin pinOnSmart = null;
            

            if (_render)
            {
                // If a preview run left the capture pin unconnected, it is connected to mux input 0
                // again, through the compressor when there is one. A pin that is still connected is
                // left as it is.
                hr = _renderPin.ConnectedTo(out renderPinConnectedTo);

                if (renderPinConnectedTo == null)
                {
                    renderPinConnectedTo = DsFindPin.ByDirection((IBaseFilter)_aviDest, PinDirection.Input, 0);

                    hr = _renderPin.Disconnect();
                    hr = renderPinConnectedTo.Disconnect();

                    // A compressor that SetupCompression put in the graph goes back between them.
                    if (_compressor != null)
                    {
                        IBaseFilter compressor;
                        m_FilterGraph.FindFilterByName("Compressor", out compressor);
                        IPin compressorOut = DsFindPin.ByDirection(compressor, PinDirection.Output, 0);
                        hr = compressorOut.Disconnect();
                        hr = m_FilterGraph.Connect(compressorOut, renderPinConnectedTo);
                        DsError.ThrowExceptionForHR(hr);

                        renderPinConnectedTo = DsFindPin.ByDirection(compressor, PinDirection.Input, 0);
                        hr = renderPinConnectedTo.Disconnect();
                    }

                    hr = m_FilterGraph.Connect(_renderPin, renderPinConnectedTo);
                    DsError.ThrowExceptionForHR(hr);
                }
            }
            else
            {
                // In preview the capture branch is cut from the mux, so frames go only to the
                // video renderer.
                IPin aviPin2 = DsFindPin.ByDirection((IBaseFilter)_aviDest, PinDirection.Input, 0);
                
                hr = _renderPin.Disconnect();
                hr = aviPin2.Disconnect();
            }

            if (!string.IsNullOrEmpty(_projectSettings.SoundName))
            {
                IBaseFilter filter2;
                IPin cPin = null;

                IBaseFilter myRenderer = null;

                // The second smart tee is added only once, on the first run with a sound. Later
                // runs find it by name, and then cPin stays null unless the audio renderer is
                // swapped below.
                if (soundFileSource == null)
                {
                    filter2 = (IBaseFilter)new SmartTee();

                    hr = m_FilterGraph.AddFilter(filter2, "iSmartTee2");
                    cPin = DsFindPin.ByName(filter2 as IBaseFilter, "Preview");
                }
                else
                {
                    hr = m_FilterGraph.FindFilterByName("iSmartTee2", out filter2);
                }

                IPin commonSink = DsFindPin.ByName(filter2, "Capture");
                IPin soundSink = DsFindPin.ByDirection(filter2, PinDirection.Input, 0);

                // The previous sound source is removed and fully released so that a changed
                // SoundName takes effect. FinalReleaseComObject drops every wrapper reference at
                // once.
                if (soundFileSource != null)
                {
                    IPin outPin = DsFindPin.ByDirection(soundFileSource, PinDirection.Output, 0);

                    m_FilterGraph.RemoveFilter(soundFileSource);
                    hr = m_FilterGraph.Disconnect(outPin);
                    hr = m_FilterGraph.Disconnect(soundSink);
                    Marshal.FinalReleaseComObject(soundFileSource);

                    soundFileSource = null;
                }

                // Picks a source filter for the sound file from its type. The file is looked up in
                // the projectDirectory argument.
                hr = m_FilterGraph.AddSourceFilter(projectDirectory + System.IO.Path.DirectorySeparatorChar + _projectSettings.SoundName, "SoundSample", out soundFileSource);

                IPin soundSource = DsFindPin.ByDirection(soundFileSource, PinDirection.Output, 0);
                
                // Connect may insert intermediate filters, such as a decoder, between the file
                // source and the tee.
                hr = m_FilterGraph.Connect(soundSource, soundSink);

                m_FilterGraph.FindFilterByName("sRenderer", out myRenderer);

                IPin ioPin;

                
                Guid clsID2;
                IPin pinOnRender;
                IMediaFilter x;

                if (render)
                {

                    myRenderer.GetClassID(out clsID2);
                    // When rendering, a sRenderer with this class ID is replaced by a
                    // NullRenderer, so the audio is carried to the file without being played.
                    if (clsID2 == new Guid("79376820-07D0-11cf-A24D-0020AFD79767"))
                    {
                        pinOnRender = DsFindPin.ByDirection(myRenderer, PinDirection.Input, 0);
                        if (pinOnRender != null)
                        {
                            pinOnRender.ConnectedTo(out pinOnSmart);
                            pinOnRender.Disconnect();
                            if (pinOnSmart != null)
                            {
                                pinOnSmart.Disconnect();
                            }
                        }
                        m_FilterGraph.RemoveFilter(myRenderer);

                        myRenderer = new NullRenderer() as IBaseFilter;
                        hr = m_FilterGraph.AddFilter(myRenderer, "sRenderer");
                        DsError.ThrowExceptionForHR(hr);

                        cPin = DsFindPin.ByName(filter2, "Preview");
                    }

                    // With no reference clock, samples pass as fast as the filters allow instead
                    // of at playback speed.
                    x = m_FilterGraph as IMediaFilter;

                    if (x != null)
                    {
                        hr = x.SetSyncSource(null);
                    }
                }
                else
                {
                    myRenderer.GetClassID(out clsID2);
                    // For preview, a sRenderer with this class ID is replaced by a DSoundRender,
                    // so the sound is heard again after a render.
                    if (clsID2 == new Guid("C1F400A4-3F08-11d3-9F0B-006008039E37"))
                    {
                        pinOnRender = DsFindPin.ByDirection(myRenderer, PinDirection.Input, 0);
                        if (pinOnRender != null)
                        {
                            pinOnRender.ConnectedTo(out pinOnSmart);
                            pinOnRender.Disconnect();
                            if (pinOnSmart != null)
                            {
                                pinOnSmart.Disconnect();
                            }
                        }
                        m_FilterGraph.RemoveFilter(myRenderer);

                        myRenderer = new DSoundRender() as IBaseFilter;
                        hr = m_FilterGraph.AddFilter(myRenderer, "sRenderer");
                        DsError.ThrowExceptionForHR(hr);

                        cPin = DsFindPin.ByName(filter2, "Preview");
                    }
                }
                ioPin = DsFindPin.ByDirection(myRenderer, PinDirection.Input, 0);

                if (cPin != null)
                {
                    hr = m_FilterGraph.Connect(cPin, ioPin);
                }

                IPin avidestPin3;
                // Mux input 1 takes the audio from the second tee's Capture pin. Input 0 is
                // reserved for video.
                avidestPin3 = DsFindPin.ByDirection((IBaseFilter)_aviDest, PinDirection.Input, 1);

                IAMStreamControl asc;
                asc = avidestPin3 as IAMStreamControl;
                
                // Stream-control times are in 100 ns units, so the sound input of the mux is
                // stopped at the video's length. For example, 250 frames at 25 fps gives 10000000
                // * 250 / 25 = 100000000, which is 10 s. The multiplication comes first so whole
                // seconds are not truncated, and the long literal keeps the product from
                // overflowing int.
                hr = asc.StopAt((DsLong)(10000000L * settings.FullFrameCount / m_ImageHandler.FPS), true, 0);

                hr = m_FilterGraph.Connect(commonSink, avidestPin3);

            }      
            else
            {


                if (soundFileSource != null)
                {
                    IPin pinC;
                    IBaseFilter smartTee;

                    hr = m_FilterGraph.FindFilterByName("iSmartTee2", out smartTee);
                    pinC = DsFindPin.ByDirection(smartTee, PinDirection.Input, 0);
                    IPin pin4 = DsFindPin.ByDirection(soundFileSource, PinDirection.Output, 0);

                    hr = m_FilterGraph.RemoveFilter(soundFileSource);
                    hr = m_FilterGraph.Disconnect(pin4);
                    hr = m_FilterGraph.Disconnect(pinC);
                    Marshal.FinalReleaseComObject(soundFileSource);

                    soundFileSource = null;
                }
            }


            _eventThread = new Thread(new ThreadStart(EventWait));
            // A background thread does not keep the process alive at exit.
            _eventThread.IsBackground = true;
            // The project name, render flag and time identify this thread in logs.
            _eventThread.Name = "Media Event Thread " + settings.Name + " : " + (render ?" Render " : "") + " at " + 
                DateTime.Now.ToShortTimeString();
            _eventThread.Start();
        }

        Thread _eventThread = null;

        public void Stop()
        {
            int hr;
            FilterState fs;
            hr = m_mediaCtrl.GetState(0, out fs);

            // Only a running graph is stopped, so a graph paused by stepping is left as it is.
            // UserAbort is posted first so the event loop ends with that code.
            if (fs == FilterState.Running)
            {
                hr = ((IMediaEventSink)m_FilterGraph).Notify(EventCode.UserAbort, IntPtr.Zero, IntPtr.Zero);
                DsError.ThrowExceptionForHR(hr);

                hr = m_mediaCtrl.Stop();
                DsError.ThrowExceptionForHR(hr);

                IVideoWindow pVideoWindow = m_FilterGraph as IVideoWindow;

                // Full screen is always left on stop, so the video returns to the control.
                pVideoWindow.put_FullScreenMode(OABool.False);
            }
        }

        private IBaseFilter SetupCompressor()
        {

            IBaseFilter myCurrentCompressor;

            // Removing any earlier filter named Compressor keeps at most one compressor in the
            // graph.
            m_FilterGraph.FindFilterByName("Compressor", out myCurrentCompressor);
            if (myCurrentCompressor != null)
            {
                m_FilterGraph.RemoveFilter(myCurrentCompressor);
            }

            Object ooo;

            IBaseFilter myCompressor;

            Guid lll = new Guid("56a86895-0ad4-11ce-b03a-0020af0ba770");
            _compressor.Mon.BindToObject(null, null, ref lll, out ooo);
            myCompressor = ooo as IBaseFilter;


            m_FilterGraph.AddFilter(myCompressor, "Compressor");

            return myCompressor;
        }

        private void SetupGraph(Control hWin)
        {

            m_FilterGraph = new FilterGraph() as IFilterGraph2;

            int hr;

            // Get the interface for DirectShow's ICaptureGraphBuilder2
            ICaptureGraphBuilder2 captureGraphBuilder = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;

            try
            {
                hr = captureGraphBuilder.SetFiltergraph(m_FilterGraph);
                DsError.ThrowExceptionForHR(hr);

                // SourceFilter.dll exports CreateOne, which returns the IUnknown of the push
                // source filter. A load failure is only logged here.
                IntPtr handle = LoadLibrary("SourceFilter.dll");

                if (handle == IntPtr.Zero)
                {
                    logger.Debug("Handle of SourceFilter.dll failed " + GetLastError().ToString());
                }

                logger.Debug("Handle of SourceFilter.dll is " + handle);

                IntPtr pointer = GetProcAddress(handle, "CreateOne");
                logger.Debug("Handle of CreateOne is " + pointer);

                CreateOne delCreateOne = (CreateOne)Marshal.GetDelegateForFunctionPointer(pointer, typeof(CreateOne));
                IntPtr iUnknown = delCreateOne();

                object pierceA;
                pierceA = Marshal.GetObjectForIUnknown(iUnknown);

                IBaseFilter cFilter = (IBaseFilter)pierceA;

                try
                {
                    IPin pin = DsFindPin.ByDirection(cFilter, PinDirection.Output, 0);
                    try
                    {
                        // The media type and the sample callback are set on the output pin before
                        // the filter is added and connected, because connecting negotiates that
                        // media type.
                        ConfigurePusher((IGenericSampleConfig)pin);
                    }
                    finally
                    {
                        // This releases only this wrapper for the pin. The pin is looked up again
                        // after AddFilter.
                        Marshal.ReleaseComObject(pin);
                    }

                    // Now add the interface to the graph
                    hr = m_FilterGraph.AddFilter(cFilter, "SourceFilter");
                    Marshal.ThrowExceptionForHR(hr);

                    pin = DsFindPin.ByDirection(cFilter, PinDirection.Output, 0);

                    //This my second attempt at Alternate Renderer
                    IBaseFilter vmr;
                    try
                    {
                        // If VMR-9 cannot be created, the older VMR-7 is used.
                        vmr = new VideoMixingRenderer9() as IBaseFilter;
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        logger.Info("Problem creating VideoMixingRenderer9. So now going to try older version");
                        vmr = new VideoMixingRenderer() as IBaseFilter;
                    }


                    hr = m_FilterGraph.AddFilter(vmr, "Renderer");

                    DsError.ThrowExceptionForHR(hr);

                    IPin pinIn = DsFindPin.ByDirection(vmr, PinDirection.Input, 0);
                    IPin pinOut = DsFindPin.ByDirection(vmr, PinDirection.Output, 0);

                    //To get audio, add the Audio Renderer as a filter to us;

                    IBaseFilter aRenderer;

                    aRenderer = new DSoundRender() as IBaseFilter;
                    hr = m_FilterGraph.AddFilter(aRenderer, "sRenderer");
                    DsError.ThrowExceptionForHR(hr);

                    IPin pinAIn = DsFindPin.ByDirection(aRenderer, PinDirection.Input, 0);



                    //Pin to link sourceFilter to renderer and now to avidest
                    IBaseFilter filterTee;
                    // The tee splits the source: Capture feeds the mux and file writer through
                    // _renderPin, and Preview feeds the video renderer.
                    filterTee = (IBaseFilter)new SmartTee();
                    hr = m_FilterGraph.AddFilter(filterTee, "iSmartTee");
                    DsError.ThrowExceptionForHR(hr);

                    IPin pinTee;
                    pinTee = DsFindPin.ByDirection(filterTee, PinDirection.Input, 0);

                    IPin pinTeePreview;
                    pinTeePreview = DsFindPin.ByName(filterTee, "Preview");

                    _renderPin = DsFindPin.ByName(filterTee, "Capture");

                    hr = m_FilterGraph.Connect(pin, pinTee);
                    DsError.ThrowExceptionForHR(hr);


                    _aviDest = new AviDest();
                    hr = m_FilterGraph.AddFilter((IBaseFilter)_aviDest, "avidest");
                    DsError.ThrowExceptionForHR(hr);

                    IPin avidestPinOut;
                    avidestPinOut = DsFindPin.ByDirection((IBaseFilter)_aviDest, PinDirection.Output, 0);

                    IPin avidestPinIn;
                    avidestPinIn = DsFindPin.ByDirection((IBaseFilter)_aviDest, PinDirection.Input, 0);


                    fw = new FileWriter();
                    hr = m_FilterGraph.AddFilter((IBaseFilter)fw, "fw");
                    DsError.ThrowExceptionForHR(hr);


                    hr = m_FilterGraph.Connect(pinTeePreview, pinIn);

                    DsError.ThrowExceptionForHR(hr);

                    // Wires capture, then the optional compressor, the mux and the file writer, in
                    // that order.
                    SetupCompression(ApplicationSettings.Instance.CompressionName);
                }
                finally
                {
                    // The graph holds its own reference after AddFilter, so this wrapper can be
                    // released.
                    Marshal.ReleaseComObject(cFilter);
                }


                // Have the interface write information to the form

                IVideoWindow pVideoWindow = m_FilterGraph as IVideoWindow;


                ConfigureVideoWindow(pVideoWindow, hWin);

                m_mediaCtrl = m_FilterGraph as IMediaControl;
            }
            finally
            {
                // Make sure this COM object still gets released
                Marshal.ReleaseComObject(captureGraphBuilder);
            }

            MapGraph mg = new MapGraph(m_FilterGraph);
            mg.DumpGraph("Setup Graph call on renderer");

        }


        private void ConfigurePusher(IGenericSampleConfig ips)
        {
            m_ImageHandler.SetMediaType(ips);

            // Me to hook our code into the pin
            int hr = ips.SetBitmapCB(m_ImageHandler);
            DsError.ThrowExceptionForHR(hr);
        }

        private void ConfigureVideoWindow(IVideoWindow videoWindow, Control hWin)
        {
            // Set the video window's owner & style
            int hr = videoWindow.put_Owner(hWin.Handle);
            if (hr >= 0)
            {
                // The child style makes the video draw inside the control instead of in a separate
                // window.
                hr = videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipSiblings | WindowStyle.ClipChildren);
                DsError.ThrowExceptionForHR(hr);

                hr = videoWindow.put_Visible(OABool.True);
                DsError.ThrowExceptionForHR(hr);

                SetWindowSize(videoWindow, hWin);

                // Mouse and keyboard messages from the video window are forwarded to the control.
                videoWindow.put_MessageDrain(hWin.Handle);

                // Monitor the windows size so we can adjust to
                // changes
                hWin.SizeChanged += new EventHandler(hWin_SizeChanged);
            }
        }

        
        private void SetWindowSize(IVideoWindow videoWindow, Control hWin)
        {
            Rectangle desktopControlRect = hWin.ClientRectangle;

            // Shrink the rectangle to make it easier on the eyes
            desktopControlRect.Inflate(-10, -10);

            int hr = videoWindow.SetWindowPosition(
                desktopControlRect.Left,
                desktopControlRect.Top,
                desktopControlRect.Width,
                desktopControlRect.Height);
            DsError.ThrowExceptionForHR(hr);
        }

        private void hWin_SizeChanged(object sender, EventArgs e)
        {
            // After CloseInterfaces the graph is null. The handler then unhooks itself, because an
            // equal delegate removes the subscription.
            if (m_FilterGraph == null)
            {
                System.Windows.Forms.Control foo = sender as System.Windows.Forms.Control;
                if (foo != null)
                {
                    foo.SizeChanged -= new System.EventHandler(this.hWin_SizeChanged);
                }
                return;
            }
            // Grab the video window
            IVideoWindow videoWindow = m_FilterGraph as IVideoWindow;

            

            SetWindowSize(videoWindow, (Control)sender);
        }

        void CloseInterfaces()
        {
            
            // CloseInterfaces runs from both Dispose and the finalizer. Each step checks for null
            // and clears its field, so a second run skips work already done.
            lock (this)
            {
                IVideoWindow pVideoWindow = m_FilterGraph as IVideoWindow;


                if (m_mediaCtrl != null)
                {
                    m_mediaCtrl.Stop();
                    m_mediaCtrl = null;
                }

                if (m_ImageHandler != null)
                {
                    m_ImageHandler.Dispose();
                    m_ImageHandler = null;
                }

                // Destroy the video window
                if (pVideoWindow != null)
                {
                    pVideoWindow.put_MessageDrain(IntPtr.Zero);
                    pVideoWindow.put_Owner(IntPtr.Zero);
                    pVideoWindow.put_AutoShow(OABool.False);
                    pVideoWindow.put_Visible(OABool.False);
                }

                if (m_FilterGraph != null)
                {
                    ((IMediaEventSink)m_FilterGraph).Notify(EventCode.UserAbort, IntPtr.Zero, IntPtr.Zero);
                    Thread.Sleep(0);
                    // The event thread ends on that UserAbort before the graph it reads is released.
                    Thread eventThread = _eventThread;
                    if (eventThread != null)
                    {
                        eventThread.Join();
                    }

                    Marshal.ReleaseComObject(m_FilterGraph);
                    m_FilterGraph = null;
                }

                
            }

            GC.Collect();
        }
        private void EventWait()
        {
            int hr = 0;
            IntPtr p1, p2;

            try
            {
                EventCode ev;

                // Remember final state
                EventCode finalEc = 0;

                IMediaEvent mediaEvent = (IMediaEvent)m_FilterGraph;

                // Each pass drains all queued events and then waits again. It repeats until
                // Complete, UserAbort or ErrorAbort is seen.
                do
                {
                    hr = mediaEvent.GetEvent(out ev, out p1, out p2, 100);

                    while (hr >= 0)
                    {
                        switch (ev)
                        {
                            case EventCode.Complete:
                            case EventCode.UserAbort:
                            case EventCode.ErrorAbort:
                                finalEc = ev;
                                hr = mediaEvent.FreeEventParams(ev, p1, p2);
                                DsError.ThrowExceptionForHR(hr);
                                if (m_mediaCtrl != null)
                                {
                                    m_mediaCtrl.Stop();
                                }
                                break;
                            // The step is reported as Complete so the next pass of the loop
                            // records a terminal code and raises Completed.
                            case EventCode.StepComplete:
                                ((IMediaEventSink)m_FilterGraph).Notify(EventCode.Complete, IntPtr.Zero, IntPtr.Zero);
                                break;
                            default:
                                hr = mediaEvent.FreeEventParams(ev, p1, p2);
                                DsError.ThrowExceptionForHR(hr);
                                break;
                        }
                        hr = mediaEvent.GetEvent(out ev, out p1, out p2, 100);
                    }

                    // GetEvent returns this code when the 100 ms wait ends with no event. Any
                    // other failure ends the loop through the exception handler.
                    if (hr != unchecked((int)0x80004004))
                    {
                        DsError.ThrowExceptionForHR(hr);
                    }
                } while (finalEc == 0);

                // Completed is raised on this background thread, so handlers that touch controls
                // must marshal to the UI thread.
                if (Completed != null)
                {
                    CompletedArgs ep = new CompletedArgs(finalEc);
                    Completed(this, ep);
                }
            }
            catch (Exception e)
            {
                logger.Error("error in main event loop", e);
                try
                {
                    if (m_mediaCtrl != null)
                    {
                        m_mediaCtrl.Stop();
                    }
                    if (Completed != null)
                    {
                        CompletedArgs ep = new CompletedArgs(EventCode.ErrorAbort);
                        Completed(this, ep);
                    }
                }
                catch { }
            }
            // Clearing the field lets the next Init build the graph instead of only stopping it.
            _eventThread = null;
        }

        internal Bitmap GetImage(int p)
        {
            return m_ImageHandler.GetImage(p);
        }


        #endregion

        #region IGenericSampleCB Members

        public int SampleCallback(IMediaSample pSample)
        {
            long lb, le;
            pSample.GetTime(out lb, out le);
            
            // Returns 0 for every sample.
            return 0;
        }

        #endregion

        #region Properties


        public int FrameWidth
        {
            get
            {
                return this.m_ImageHandler.Width;
            }

        }

        public int FrameHeight
        {
            get
            {
                return this.m_ImageHandler.Height;
            }
        }


        public long FPS { get { return m_ImageHandler.FPS; } set { m_ImageHandler.FPS = value; } }

        public string Compression
        {
            set
            {
                // Rebuilds only when the choice changes. "None" with no compressor counts as
                // unchanged. A name that matches no device clears the compressor.
                if (((_compressor == null  && value != "None") ||
                    (_compressor != null && _compressor.Name != value)))
                {
                    SetupCompression(value);
                }
            }
        }

        private void SetupCompression(string name)
        {

            try
            {
                // Define the category
                Guid category = FilterCategory.VideoCompressorCategory;

                // List all the filters in this category
                DsDevice[] ActiveFilters = DsDevice.GetDevicesOfCat(category);

                _compressor = null;
                foreach (DsDevice temp in ActiveFilters)
                {
                    if (temp.Name == name)
                    {
                        _compressor = temp;
                        break;
                    }
                }

                IPin oldOutPin = null;
                IPin oldInPin = null;
                IPin intoAvidest = DsFindPin.ByDirection((IBaseFilter)fw, PinDirection.Input, 0);

                // Removes the existing chain from the tee's Capture pin up to the file writer,
                // including any compressor and the mux, before rewiring it.
                DisconectAllFromTo(_renderPin, intoAvidest);

                IBaseFilter nComp;
                
                // With no matching device, the capture pin connects straight to the mux and the
                // video is written uncompressed.
                if (_compressor != null)
                {
                    nComp = SetupCompressor();

                    oldOutPin = DsFindPin.ByDirection(nComp, PinDirection.Output, 0);
                    oldInPin = DsFindPin.ByDirection(nComp, PinDirection.Input, 0);
                }

                IPin avidestPinIn;
                avidestPinIn = DsFindPin.ByDirection((IBaseFilter)_aviDest, PinDirection.Input, 0);

                IPin avidestPinOut;
                avidestPinOut = DsFindPin.ByDirection((IBaseFilter)this._aviDest, PinDirection.Output, 0);

                int hr;
                
                if (_compressor != null)
                {
                    hr = this.m_FilterGraph.Connect(_renderPin, oldInPin);
                    DsError.ThrowExceptionForHR(hr);

                    IPin pin1;
                    IPin pin2;
                    pin1 = oldOutPin;
                    pin2 = avidestPinIn;

                    hr = this.m_FilterGraph.Connect(pin1, pin2);
                    DsError.ThrowExceptionForHR(hr);

                    hr = this.m_FilterGraph.Connect(avidestPinOut, intoAvidest);
                    DsError.ThrowExceptionForHR(hr);
                }
                else
                {
                    hr = this.m_FilterGraph.Connect(_renderPin, avidestPinIn);
                    DsError.ThrowExceptionForHR(hr);

                    hr = this.m_FilterGraph.Connect(avidestPinOut, intoAvidest);
                    DsError.ThrowExceptionForHR(hr);
                }
               
            }

            catch (Exception e)
            {
                logger.Error("Problem setting up compression", e);
                throw;
            }
        }


        /// <summary>
        /// Follows the first output pin of each downstream filter, disconnecting each link, until
        /// it reaches to. If the chain ends before that, only to is disconnected.
        /// </summary>
        private void DisconectAllFromTo(IPin from, IPin to)
        {
            //detach the preconnected from objects
            IPin currentPin;
            from.ConnectedTo(out currentPin);
            from.Disconnect();

            if (currentPin != null)
            {
                currentPin.Disconnect();
                if (currentPin == to)
                {
                    to.ConnectedTo(out currentPin);

                    if (currentPin != null)
                    {
                        to.Disconnect();
                    }
                    return;
                }

                PinInfo pi;
                currentPin.QueryPinInfo(out pi);

                currentPin = DsFindPin.ByDirection(pi.filter, PinDirection.Output, 0);
                this.DisconectAllFromTo(currentPin, to);
            }
            else
            {
                to.ConnectedTo(out currentPin);

                if (currentPin != null)
                {
                    to.Disconnect();
                }
            }
        }

        #endregion


        internal void CreateGif(KeyValuePair<object, BackgroundWorker> cookie, ProjectSettings settings)
        {
            m_ImageHandler.CreateGif(cookie, settings);
        }
    }

}
