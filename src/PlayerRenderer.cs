/*
 * Drives a DirectShow graph that shows an animation's frames, which ImageHandler supplies through
 * a native push source, in a window owned by a form control. It can also write those frames, with
 * an optional sound track, to an AVI file. The constructor builds the lasting part of the graph
 * once: the source feeds a smart tee, whose preview pin goes to a video renderer and whose capture
 * pin goes through an optional compressor into an AVI mux and a file writer. Each Start or Step
 * goes through Init, which rewires the capture and sound branches for preview or render and starts
 * a background thread that waits for the graph's end event and raises Completed. Stop halts a
 * running graph, while Dispose and the finalizer also release it once that thread has ended.
 */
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
    /// <summary>
    /// Implements IGenericSampleCB through SampleCallback below, but the bitmap callback that
    /// ConfigurePusher sets on the source pin is the ImageHandler, not this class.
    /// </summary>
    internal class PlayerRenderer : IDisposable, IGenericSampleCB
    {
        /// <summary>
        /// Video compressor device chosen by name, first from the application settings in the
        /// constructor and later in SetupCompression; null means the capture pin feeds the AVI mux
        /// directly.
        /// </summary>
        DsDevice _compressor;

        /// <summary>
        /// Carries the code that ended a run: Complete, UserAbort or ErrorAbort from EventWait, or
        /// 0 when the ImageHandler stops sound playback.
        /// </summary>
        public class CompletedArgs : EventArgs
        {
            public EventCode Result;

            internal CompletedArgs(EventCode ec)
            {
                Result = ec;
            }
        }

        /// <summary>
        /// Produces the frames the source pin pushes and holds frame size and rate; CloseInterfaces
        /// disposes it and sets it to null, so the members that forward to it only work before
        /// that.
        /// </summary>
        private ImageHandler m_ImageHandler = null;
        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The graph itself; its IVideoWindow, IMediaEvent, IMediaEventSink, IVideoFrameStep and
        /// IMediaFilter interfaces are obtained by casting it where each is needed.
        /// </summary>
        private IFilterGraph2 m_FilterGraph = null;
        private IMediaControl m_mediaCtrl = null;
        private ProjectSettings _projectSettings = null;
        /// <summary>
        /// File writer named "fw"; Init sets its output path on each run and SetupCompression
        /// connects the mux output to it.
        /// </summary>
        private FileWriter fw;

        /// <summary>
        /// Start and Step set this before calling Init, so Init's capture-pin branch sees the same
        /// value as its render argument.
        /// </summary>
        private bool _render;
        /// <summary>
        /// Capture pin of the "iSmartTee" filter, the head of the branch that leads to the
        /// compressor or mux.
        /// </summary>
        private IPin _renderPin;

        /// <summary>
        /// Used by SetupGraph to load SourceFilter.dll and find its CreateOne export; the handle
        /// and address are logged for diagnosis.
        /// </summary>
        [DllImport("kernel32", CallingConvention = CallingConvention.Winapi)]
        public static extern IntPtr LoadLibrary(string libraryName);

        [DllImport("kernel32", CallingConvention = CallingConvention.Winapi)]
        public static extern int GetLastError();

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        /// <summary>
        /// Signature of the CreateOne export: takes no arguments and returns an IUnknown pointer to
        /// a new filter.
        /// </summary>
        private delegate IntPtr CreateOne();
        private delegate IntPtr CreateTFilter(IGenericSampleCB callback);

        #region Properties

        /// <summary>
        /// Sound file source added by Init for the current project, or null when no sound source is
        /// in the graph.
        /// </summary>
        private IBaseFilter soundFileSource = null;
        /// <summary>
        /// AVI mux: input 0 takes video from the compressor or tee, input 1 takes sound from
        /// "iSmartTee2", and its output goes to the file writer.
        /// </summary>
        private AviDest _aviDest;

        /// <summary>
        /// EventWait raises this on its background thread, not on the UI thread; the ImageHandler's
        /// StopSoundPlayBack also raises it.
        /// </summary>
        public event EventHandler Completed;

        /// <summary>
        /// Suppresses finalization first, so only this path runs CloseInterfaces for a disposed
        /// object. The constructor also calls it when setup fails, which is why CloseInterfaces
        /// checks every field for null.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            CloseInterfaces();
        }

        /// <summary>
        /// Runs only when Dispose was never called; it still waits for the event thread and
        /// releases the graph.
        /// </summary>
        ~PlayerRenderer()
        {
            CloseInterfaces();
        }

        /// <summary>
        /// Overwritten by Init before any use.
        /// </summary>
        private string _projectDirectory = @"e:\";

        #endregion

        #region Handlers

        /// <summary>
        /// Order matters: the ImageHandler must exist before SetupGraph, because ConfigurePusher
        /// has it set the pin's media type and makes it the bitmap callback. Any failure disposes
        /// the partly built object and rethrows the original exception.
        /// </summary>
        public PlayerRenderer(int width, int height, Control hWin, int fps)
        {
            try
            {
                m_ImageHandler = new ImageHandler(width, height, fps);

                m_ImageHandler.StopSoundPlayBack += new EventHandler(m_ImageHandler_StopSoundPlayBack);

                // Selects the compressor so _compressor is set before SetupGraph; SetupCompression
                // repeats the same lookup by name, and no match leaves it null.
                DsDevice[] compressors = DsDevice.GetDevicesOfCat(FilterCategory.VideoCompressorCategory);

                foreach (DsDevice device in compressors)
                {
                    if (device.Name == ApplicationSettings.Instance.CompressionName)
                    {
                        _compressor = device;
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

        /// <summary>
        /// Reports completion with result 0 only for projects that have a sound file;
        /// _projectSettings is set by Init, so this depends on a Start or Step having run first.
        /// </summary>
        void m_ImageHandler_StopSoundPlayBack(object sender, EventArgs e)
        {
            if (Completed != null && !string.IsNullOrEmpty(_projectSettings.SoundName))
            {
                CompletedArgs ca = new CompletedArgs(0);
                Completed(this, ca);
            }
        }
        #endregion

        #region API

        /// <summary>
        /// Advances the preview by one frame: Init rewires the graph for preview without recording,
        /// the ImageHandler is prepared for a single step in the chosen direction, and
        /// IVideoFrameStep asks the graph for one frame.
        /// </summary>
        internal void Step(string projectDirectory, ProjectSettings project, bool inReverse)
        {
            _render = false;

            Init(projectDirectory, project, false);

            m_ImageHandler.SetSource(_projectSettings, true, false, inReverse, true);

            IVideoFrameStep videoFrameStep = m_FilterGraph as IVideoFrameStep;

            logger.Debug("Stepping frame is " + m_ImageHandler.FrameNumber);

            try
            {
                // The finally block posts StepComplete even when stepping fails; EventWait turns
                // it into Complete, which stops the graph, ends the event thread and raises
                // Completed.
                int hr = videoFrameStep.Step(1, null);
                DsError.ThrowExceptionForHR(hr);
            }
            finally
            {
                ((IMediaEventSink)m_FilterGraph).Notify(EventCode.StepComplete, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Rewires the graph for this run, passes the loop, render and direction flags to the
        /// ImageHandler, then runs the graph. The run ends in EventWait once the graph signals
        /// Complete or an abort.
        /// </summary>
        public void Start(ProjectSettings settings, bool render, bool loop, bool fullScreen, bool inReverse)
        {
            _render = render;
            
            // Start takes the project directory from the settings, while Step gets it from its
            // caller.
            Init(settings.ProjectDirector, settings, render);

            m_ImageHandler.SetSource(_projectSettings, loop, render, inReverse, false);

            IVideoWindow pVideoWindow = m_FilterGraph as IVideoWindow;

            // Full screen is applied on every Start; Stop switches it off again.
            pVideoWindow.put_FullScreenMode(fullScreen ? OABool.True : OABool.False);
            
            int hr = m_mediaCtrl.Run();
            DsError.ThrowExceptionForHR(hr);
            

            // Logs the current filter wiring for diagnosis after the graph is running.
            MapGraph mg = new MapGraph(m_FilterGraph);
            mg.DumpGraph("Start Call on Render");
        }


        /// <summary>
        /// Prepares the stopped graph for one run. It sets the output file name, connects the video
        /// capture branch for a render or cuts it for a preview, rebuilds the sound branch, and
        /// starts a new event thread. It relies on SetupGraph's filters named "sRenderer" and
        /// "Compressor" and on the fields _renderPin, _aviDest and fw.
        /// </summary>
        private void Init(string projectDirectory, ProjectSettings settings, bool render)
        {
            // While an event thread from an earlier call still exists, Init first stops the graph
            // and waits for that thread to end. The field is read once, because the thread clears
            // it when it ends.
            Thread eventThread = _eventThread;
            if (eventThread != null)
            {
                Stop();
                // The abort surfaces inside EventWait's catch, which may raise Completed with
                // ErrorAbort; the runtime re-raises the abort after that catch, so EventWait never
                // clears the field and it is cleared here instead.
                eventThread.Abort();
                eventThread.Join();
                _eventThread = null;
            }

            _projectSettings = settings;
            _projectDirectory = projectDirectory;

            int hr;
            IFileSinkFilter fileFilter = (IFileSinkFilter)fw;

            // A preview points the writer at a separate file so it never overwrites the rendered
            // one: for directory e:\proj and name Clip, a render writes e:\proj\Clip.avi and a
            // preview e:\proj\ClipDummy.avi.
            if (render)
            {
                hr = fileFilter.SetFileName(_projectDirectory + System.IO.Path.DirectorySeparatorChar + _projectSettings.Name + ".avi", null);
            }
            else
            {
                hr = fileFilter.SetFileName(_projectDirectory + System.IO.Path.DirectorySeparatorChar + _projectSettings.Name + "Dummy.avi", null);
            }

            IFileSinkFilter2 ifsk;
            ifsk = fw as IFileSinkFilter2;

            // Overwrite mode makes the writer replace an existing file of that name; it is set
            // only when the writer exposes IFileSinkFilter2.
            if (ifsk != null)
            {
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

                    // Both ends are freed before reconnecting, since DirectShow refuses to connect
                    // a pin that is still connected.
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

                        // From here on, the pin the capture pin is joined to is the compressor's
                        // input rather than mux input 0.
                        renderPinConnectedTo = DsFindPin.ByDirection(compressor, PinDirection.Input, 0);
                        hr = renderPinConnectedTo.Disconnect();
                    }

                    hr = m_FilterGraph.Connect(_renderPin, renderPinConnectedTo);
                    DsError.ThrowExceptionForHR(hr);
                }
            }
            else
            {
                // A preview cuts the video branch at the two ends it knows: the capture pin from
                // whatever it feeds, and mux input 0 from its source. A compressor between them
                // stays in the graph unconnected until the next render run.
                IPin avidestPinIn = DsFindPin.ByDirection((IBaseFilter)_aviDest, PinDirection.Input, 0);
                
                hr = _renderPin.Disconnect();
                hr = avidestPinIn.Disconnect();
            }

            // With a sound file the branch is: sound source into "iSmartTee2", whose preview pin
            // feeds "sRenderer" and whose capture pin feeds mux input 1.
            if (!string.IsNullOrEmpty(_projectSettings.SoundName))
            {
                IBaseFilter soundTee;
                IPin soundTeePreview = null;

                IBaseFilter myRenderer = null;

                // The second smart tee is added only once, on the first run with a sound. Later
                // runs find it by name, and then soundTeePreview stays null unless the audio
                // renderer is swapped below.
                if (soundFileSource == null)
                {
                    soundTee = (IBaseFilter)new SmartTee();

                    hr = m_FilterGraph.AddFilter(soundTee, "iSmartTee2");
                    soundTeePreview = DsFindPin.ByName(soundTee, "Preview");
                }
                else
                {
                    hr = m_FilterGraph.FindFilterByName("iSmartTee2", out soundTee);
                }

                IPin soundTeeCapture = DsFindPin.ByName(soundTee, "Capture");
                IPin soundSink = DsFindPin.ByDirection(soundTee, PinDirection.Input, 0);

                // A sound source from an earlier run is removed and released, so each Init loads
                // the current project's sound file afresh.
                if (soundFileSource != null)
                {
                    IPin outPin = DsFindPin.ByDirection(soundFileSource, PinDirection.Output, 0);

                    m_FilterGraph.RemoveFilter(soundFileSource);
                    hr = m_FilterGraph.Disconnect(outPin);
                    hr = m_FilterGraph.Disconnect(soundSink);
                    Marshal.FinalReleaseComObject(soundFileSource);

                    soundFileSource = null;
                }

                // The path is projectDirectory, a separator, then SoundName; for e:\proj and
                // beat.wav it is e:\proj\beat.wav.
                hr = m_FilterGraph.AddSourceFilter(projectDirectory + System.IO.Path.DirectorySeparatorChar + _projectSettings.SoundName, "SoundSample", out soundFileSource);

                IPin soundSource = DsFindPin.ByDirection(soundFileSource, PinDirection.Output, 0);
                
                hr = m_FilterGraph.Connect(soundSource, soundSink);

                m_FilterGraph.FindFilterByName("sRenderer", out myRenderer);

                IPin rendererPinIn;

                
                Guid classId;
                IPin pinOnRender;
                IMediaFilter mediaFilter;

                // While rendering, a DirectSound renderer is swapped for a NullRenderer so the
                // sound is consumed without being played, and the graph's clock is removed so
                // samples are not paced in real time.
                if (render)
                {

                    myRenderer.GetClassID(out classId);
                    if (classId == typeof(DSoundRender).GUID)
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

                        soundTeePreview = DsFindPin.ByName(soundTee, "Preview");
                    }

                    mediaFilter = m_FilterGraph as IMediaFilter;

                    if (mediaFilter != null)
                    {
                        hr = mediaFilter.SetSyncSource(null);
                    }
                }
                else
                {
                    // A preview puts the DirectSound renderer back when a render run left a
                    // NullRenderer there, so the sound is heard again.
                    myRenderer.GetClassID(out classId);
                    if (classId == typeof(NullRenderer).GUID)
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

                        soundTeePreview = DsFindPin.ByName(soundTee, "Preview");
                    }
                }
                rendererPinIn = DsFindPin.ByDirection(myRenderer, PinDirection.Input, 0);

                // soundTeePreview is set only when the tee was just added or the renderer was just
                // swapped, since only then is a renderer input unconnected; otherwise the existing
                // preview connection is kept.
                if (soundTeePreview != null)
                {
                    hr = m_FilterGraph.Connect(soundTeePreview, rendererPinIn);
                }

                IPin avidestPinSound;
                avidestPinSound = DsFindPin.ByDirection((IBaseFilter)_aviDest, PinDirection.Input, 1);

                IAMStreamControl streamControl;
                streamControl = avidestPinSound as IAMStreamControl;
                
                // Cuts the sound on mux input 1 at the video's length, in 100 ns units: 10,000,000
                // × FullFrameCount / FPS. For 250 frames at 25 fps that is 100,000,000, or 10
                // seconds; multiplying before dividing keeps the long division from dropping
                // fractions of a second.
                hr = streamControl.StopAt((DsLong)(10000000L * settings.FullFrameCount / m_ImageHandler.FPS), true, 0);

                // The sound capture pin is joined to the mux on preview runs as well as on
                // renders.
                hr = m_FilterGraph.Connect(soundTeeCapture, avidestPinSound);

            }      
            else
            {


                // Without a sound file, a sound source left by an earlier run is taken out and the
                // tee's input freed; the tee and the audio renderer stay in the graph.
                if (soundFileSource != null)
                {
                    IPin soundTeePinIn;
                    IBaseFilter smartTee;

                    hr = m_FilterGraph.FindFilterByName("iSmartTee2", out smartTee);
                    soundTeePinIn = DsFindPin.ByDirection(smartTee, PinDirection.Input, 0);
                    IPin soundOut = DsFindPin.ByDirection(soundFileSource, PinDirection.Output, 0);

                    hr = m_FilterGraph.RemoveFilter(soundFileSource);
                    hr = m_FilterGraph.Disconnect(soundOut);
                    hr = m_FilterGraph.Disconnect(soundTeePinIn);
                    Marshal.FinalReleaseComObject(soundFileSource);

                    soundFileSource = null;
                }
            }


            // One event thread per run; IsBackground keeps it from holding the process open, and
            // its name carries project, mode and start time for debugging.
            _eventThread = new Thread(new ThreadStart(EventWait));
            _eventThread.IsBackground = true;
            _eventThread.Name = "Media Event Thread " + settings.Name + " : " + (render ?" Render " : "") + " at " + 
                DateTime.Now.ToShortTimeString();
            _eventThread.Start();
        }

        /// <summary>
        /// Thread running EventWait, or null; EventWait clears it when it returns normally, and
        /// Init and CloseInterfaces read it once into a local.
        /// </summary>
        Thread _eventThread = null;

        /// <summary>
        /// Acts only while the graph is running. Posting UserAbort first gives EventWait its final
        /// event, so that thread ends and raises Completed with UserAbort; then the graph stops and
        /// full screen is left. A graph in any other state is left as it is.
        /// </summary>
        public void Stop()
        {
            int hr;
            FilterState fs;
            hr = m_mediaCtrl.GetState(0, out fs);

            if (fs == FilterState.Running)
            {
                hr = ((IMediaEventSink)m_FilterGraph).Notify(EventCode.UserAbort, IntPtr.Zero, IntPtr.Zero);
                DsError.ThrowExceptionForHR(hr);

                hr = m_mediaCtrl.Stop();
                DsError.ThrowExceptionForHR(hr);

                IVideoWindow pVideoWindow = m_FilterGraph as IVideoWindow;

                pVideoWindow.put_FullScreenMode(OABool.False);
            }
        }

        /// <summary>
        /// Replaces any filter named "Compressor" with a new one bound from _compressor's moniker,
        /// so the graph holds at most one; callers must have checked that _compressor is not null.
        /// </summary>
        private IBaseFilter SetupCompressor()
        {

            IBaseFilter myCurrentCompressor;

            m_FilterGraph.FindFilterByName("Compressor", out myCurrentCompressor);
            if (myCurrentCompressor != null)
            {
                m_FilterGraph.RemoveFilter(myCurrentCompressor);
            }

            Object boundObject;

            IBaseFilter myCompressor;

            Guid iid = typeof(IBaseFilter).GUID;
            _compressor.Mon.BindToObject(null, null, ref iid, out boundObject);
            myCompressor = boundObject as IBaseFilter;


            m_FilterGraph.AddFilter(myCompressor, "Compressor");

            return myCompressor;
        }

        /// <summary>
        /// Builds the filters that last for the whole object: the native source, a video renderer,
        /// the DirectSound renderer "sRenderer", the smart tee "iSmartTee", the AVI mux and the
        /// file writer. Only source to tee and tee preview to video renderer are wired here;
        /// SetupCompression wires the capture branch and Init wires sound.
        /// </summary>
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

                IntPtr handle = LoadLibrary("SourceFilter.dll");

                if (handle == IntPtr.Zero)
                {
                    logger.Debug("Handle of SourceFilter.dll failed " + GetLastError().ToString());
                }

                logger.Debug("Handle of SourceFilter.dll is " + handle);

                IntPtr pointer = GetProcAddress(handle, "CreateOne");
                logger.Debug("Handle of CreateOne is " + pointer);

                CreateOne delCreateOne = (CreateOne)Marshal.GetDelegateForFunctionPointer(pointer, typeof(CreateOne));
                // The exported function returns an IUnknown pointer; the runtime wrapper made from
                // it is used as the source filter and released in the inner finally once the graph
                // has added it.
                IntPtr iUnknown = delCreateOne();

                IBaseFilter sourceFilter = (IBaseFilter)Marshal.GetObjectForIUnknown(iUnknown);

                try
                {
                    IPin pin = DsFindPin.ByDirection(sourceFilter, PinDirection.Output, 0);
                    try
                    {
                        // The pin is configured before the filter joins the graph, so its media
                        // type is set when Connect negotiates with the tee.
                        ConfigurePusher((IGenericSampleConfig)pin);
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(pin);
                    }

                    // Now add the interface to the graph
                    hr = m_FilterGraph.AddFilter(sourceFilter, "SourceFilter");
                    Marshal.ThrowExceptionForHR(hr);

                    // The output pin is looked up again because the wrapper fetched earlier was
                    // released after configuration.
                    pin = DsFindPin.ByDirection(sourceFilter, PinDirection.Output, 0);

                    //This my second attempt at Alternate Renderer
                    IBaseFilter vmr;
                    try
                    {
                        // Falls back to the older Video Mixing Renderer when VMR-9 cannot be
                        // created.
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
                    filterTee = (IBaseFilter)new SmartTee();
                    hr = m_FilterGraph.AddFilter(filterTee, "iSmartTee");
                    DsError.ThrowExceptionForHR(hr);

                    IPin pinTee;
                    pinTee = DsFindPin.ByDirection(filterTee, PinDirection.Input, 0);

                    IPin pinTeePreview;
                    pinTeePreview = DsFindPin.ByName(filterTee, "Preview");

                    // Kept in a field because Init and SetupCompression reconnect this pin on
                    // later runs.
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


                    // Preview pin to video renderer is the one video path that stays connected
                    // during preview runs.
                    hr = m_FilterGraph.Connect(pinTeePreview, pinIn);

                    DsError.ThrowExceptionForHR(hr);

                    // Wires the capture branch with the compressor named in the application
                    // settings.
                    SetupCompression(ApplicationSettings.Instance.CompressionName);
                }
                finally
                {
                    // The graph holds its own reference to the filter after AddFilter, so
                    // releasing this wrapper leaves the filter in the graph.
                    Marshal.ReleaseComObject(sourceFilter);
                }


                // Have the interface write information to the form

                IVideoWindow pVideoWindow = m_FilterGraph as IVideoWindow;


                // The window is parented to hWin here, and from then on its size follows hWin
                // through SizeChanged.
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


        /// <summary>
        /// The ImageHandler both sets the pin's media type and becomes the callback that fills each
        /// sample, so it must be built before this call.
        /// </summary>
        private void ConfigurePusher(IGenericSampleConfig ips)
        {
            m_ImageHandler.SetMediaType(ips);

            // Me to hook our code into the pin
            int hr = ips.SetBitmapCB(m_ImageHandler);
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// When put_Owner fails, everything else is skipped: the window is not shown, sized, given
        /// a message drain or tied to resizes. The message drain forwards the video window's mouse
        /// and keyboard messages to hWin.
        /// </summary>
        private void ConfigureVideoWindow(IVideoWindow videoWindow, Control hWin)
        {
            // Set the video window's owner & style
            int hr = videoWindow.put_Owner(hWin.Handle);
            if (hr >= 0)
            {
                hr = videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipSiblings | WindowStyle.ClipChildren);
                DsError.ThrowExceptionForHR(hr);

                hr = videoWindow.put_Visible(OABool.True);
                DsError.ThrowExceptionForHR(hr);

                SetWindowSize(videoWindow, hWin);

                videoWindow.put_MessageDrain(hWin.Handle);

                // Monitor the windows size so we can adjust to
                // changes
                hWin.SizeChanged += new EventHandler(hWin_SizeChanged);
            }
        }

        
        /// <summary>
        /// Insets the window 10 pixels on each side: a 640×480 client area gives a window at (10,
        /// 10) sized 620×460. A client area 20 pixels or smaller in a dimension leaves a zero or
        /// negative size.
        /// </summary>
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

        /// <summary>
        /// Once CloseInterfaces has released the graph, the next resize unsubscribes this handler
        /// instead of touching the window; a new delegate for the same method and target removes
        /// the existing subscription.
        /// </summary>
        private void hWin_SizeChanged(object sender, EventArgs e)
        {
            if (m_FilterGraph == null)
            {
                System.Windows.Forms.Control control = sender as System.Windows.Forms.Control;
                if (control != null)
                {
                    control.SizeChanged -= new System.EventHandler(this.hWin_SizeChanged);
                }
                return;
            }
            // Grab the video window
            IVideoWindow videoWindow = m_FilterGraph as IVideoWindow;

            

            SetWindowSize(videoWindow, (Control)sender);
        }

        /// <summary>
        /// Shutdown order: stop the graph, dispose the frame source, detach the window from the
        /// form, end the event thread, then release the graph. lock(this) serializes concurrent
        /// calls, and each step checks for null, so a second call or a half-built object is
        /// handled.
        /// </summary>
        void CloseInterfaces()
        {
            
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
                    // Owner and message drain are cleared before hiding so the window no longer
                    // refers to the form's handle.
                    pVideoWindow.put_MessageDrain(IntPtr.Zero);
                    pVideoWindow.put_Owner(IntPtr.Zero);
                    pVideoWindow.put_AutoShow(OABool.False);
                    pVideoWindow.put_Visible(OABool.False);
                }

                if (m_FilterGraph != null)
                {
                    ((IMediaEventSink)m_FilterGraph).Notify(EventCode.UserAbort, IntPtr.Zero, IntPtr.Zero);
                    // Yields so the event thread can pick up the abort before Join waits on it.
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

            // Forces a collection so the COM wrappers dropped above are finalized promptly.
            GC.Collect();
        }
        /// <summary>
        /// Runs on the event thread for one run. It polls the graph's event queue with a 100 ms
        /// timeout, drains every waiting event, and loops until Complete, UserAbort or ErrorAbort
        /// arrives; it then stops the graph and raises Completed with that code.
        /// </summary>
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
                            // Step posts StepComplete; re-posting it as Complete makes a later
                            // pass end the loop as for a finished run.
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

                    // A failed wait with this one code is not thrown and the outer loop waits
                    // again; any other failure ends the loop through the catch.
                    if (hr != unchecked((int)0x80004004))
                    {
                        DsError.ThrowExceptionForHR(hr);
                    }
                } while (finalEc == 0);

                // Completed is raised on this background thread, after the graph has been stopped.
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
            // Not reached after an abort from Init, which the runtime re-raises at the end of the
            // catch.
            _eventThread = null;
        }

        /// <summary>
        /// Forwards to the ImageHandler, passing p through unchanged.
        /// </summary>
        internal Bitmap GetImage(int p)
        {
            return m_ImageHandler.GetImage(p);
        }


        #endregion

        #region IGenericSampleCB Members

        /// <summary>
        /// Returns 0 for every sample and leaves the sample as it is.
        /// </summary>
        public int SampleCallback(IMediaSample pSample)
        {
            long lb, le;
            pSample.GetTime(out lb, out le);
            
            return 0;
        }

        #endregion

        #region Properties


        /// <summary>
        /// Frame width and height are read from the ImageHandler on each call.
        /// </summary>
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


        /// <summary>
        /// Reads and writes the ImageHandler's rate; Init uses it to compute the sound stop time.
        /// </summary>
        public long FPS { get { return m_ImageHandler.FPS; } set { m_ImageHandler.FPS = value; } }

        /// <summary>
        /// Rewires only on a real change. With no compressor and the no-compression value nothing
        /// happens; with compressor A and value A nothing happens; with A and value B, or none and
        /// a compressor name, SetupCompression runs.
        /// </summary>
        public string Compression
        {
            set
            {
                if (((_compressor == null  && value != ApplicationSettings.NOCOMPRESSION) ||
                    (_compressor != null && _compressor.Name != value)))
                {
                    SetupCompression(value);
                }
            }
        }

        /// <summary>
        /// Looks up the named compressor, tears down the old chain from the tee's capture pin to
        /// the writer, and wires capture pin, optional compressor, mux input 0, then mux to writer.
        /// A name with no match leaves _compressor null and wires the chain without one. Errors are
        /// logged and rethrown.
        /// </summary>
        private void SetupCompression(string name)
        {

            try
            {
                // Define the category
                Guid category = FilterCategory.VideoCompressorCategory;

                // List all the filters in this category
                DsDevice[] compressors = DsDevice.GetDevicesOfCat(category);

                _compressor = null;
                foreach (DsDevice device in compressors)
                {
                    if (device.Name == name)
                    {
                        _compressor = device;
                        break;
                    }
                }

                IPin compressorPinOut = null;
                IPin compressorPinIn = null;
                IPin fileWriterPinIn = DsFindPin.ByDirection((IBaseFilter)fw, PinDirection.Input, 0);

                // The walk follows the existing chain pin by pin, so it runs while the old
                // compressor is still connected and before SetupCompressor replaces it.
                DisconnectAllFromTo(_renderPin, fileWriterPinIn);

                IBaseFilter compressor;
                
                if (_compressor != null)
                {
                    compressor = SetupCompressor();

                    compressorPinOut = DsFindPin.ByDirection(compressor, PinDirection.Output, 0);
                    compressorPinIn = DsFindPin.ByDirection(compressor, PinDirection.Input, 0);
                }

                IPin avidestPinIn;
                avidestPinIn = DsFindPin.ByDirection((IBaseFilter)_aviDest, PinDirection.Input, 0);

                IPin avidestPinOut;
                avidestPinOut = DsFindPin.ByDirection((IBaseFilter)this._aviDest, PinDirection.Output, 0);

                int hr;
                
                if (_compressor != null)
                {
                    hr = this.m_FilterGraph.Connect(_renderPin, compressorPinIn);
                    DsError.ThrowExceptionForHR(hr);

                    hr = this.m_FilterGraph.Connect(compressorPinOut, avidestPinIn);
                    DsError.ThrowExceptionForHR(hr);

                    hr = this.m_FilterGraph.Connect(avidestPinOut, fileWriterPinIn);
                    DsError.ThrowExceptionForHR(hr);
                }
                else
                {
                    hr = this.m_FilterGraph.Connect(_renderPin, avidestPinIn);
                    DsError.ThrowExceptionForHR(hr);

                    hr = this.m_FilterGraph.Connect(avidestPinOut, fileWriterPinIn);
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
        /// Walks downstream from a pin, cutting each link until it reaches the target pin. For
        /// capture pin to compressor, compressor to mux input 0, and mux to writer: the first link
        /// is cut, the compressor's output 0 is followed, the link to the mux is cut, the mux's
        /// output 0 is followed, and the link to the writer input is cut, where the walk stops.
        /// </summary>
        private void DisconnectAllFromTo(IPin from, IPin to)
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

                // Continues from output 0 of the next filter; other output pins of a filter on the
                // path are not followed, which leaves mux input 1 untouched.
                currentPin = DsFindPin.ByDirection(pi.filter, PinDirection.Output, 0);
                this.DisconnectAllFromTo(currentPin, to);
            }
            else
            {
                // When the starting pin had no peer, only the target pin is freed if it is still
                // connected.
                to.ConnectedTo(out currentPin);

                if (currentPin != null)
                {
                    to.Disconnect();
                }
            }
        }

        #endregion


        /// <summary>
        /// Forwards to the ImageHandler with the caller's cookie and settings.
        /// </summary>
        internal void CreateGif(KeyValuePair<object, BackgroundWorker> cookie, ProjectSettings settings)
        {
            m_ImageHandler.CreateGif(cookie, settings);
        }
    }

}
