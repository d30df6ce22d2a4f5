using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DirectShowLib;
using log4net;

namespace SharpAnimator
{
    /// <summary>
    /// The main window: the camera preview, the film strip of the open project and the menus that
    /// join the project, player, importers and recorder.
    /// </summary>
    public partial class Form1 : Form
    {
        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ProjectSettings _project;
        private PlayerRenderer _player;
        private IFilterGraph2 _camGraph;
        private ISampleGrabber _grabber;

        public Form1()
        {
            InitializeComponent();
            // Starts with no project, which disables the project menus and sets the bare title.
            SetProject(null);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            StartCamera();
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            StopCamera();
            // Also disposes the player.
            SetProject(null);
        }

        #region Project

        private void SetProject(ProjectSettings project)
        {
            // The player is built for one project's frame size and rate, so it is dropped whenever
            // the project changes.
            if (_player != null)
            {
                _player.Dispose();
                _player = null;
            }
            _project = project;
            filmStripControl1.Project = project;
            // Every menu whose handlers use _project is disabled while it is null, so those
            // handlers may assume a project is open.
            editToolStripMenuItem.Enabled = projectToolStripMenuItem.Enabled = playToolStripMenuItem.Enabled = saveToolStripMenuItem.Enabled =
                importPicturesToolStripMenuItem.Enabled = importAviToolStripMenuItem.Enabled = renderAviToolStripMenuItem.Enabled =
                createGifToolStripMenuItem.Enabled = snapToolStripMenuItem.Enabled = toolStrip1.Enabled = project != null;
            Text = project == null ? "SharpAnimator" : "SharpAnimator - " + project.Name;
        }

        /// <summary>
        /// Creates the project in its own folder under the default folder. An empty name is
        /// turned away.
        /// </summary>
        internal bool NewProject(ProjectSettings project)
        {
            // A name of only spaces counts as empty.
            if (string.IsNullOrEmpty(project.Name) || project.Name.Trim().Length == 0)
            {
                MessageBox.Show("The project needs a name.");
                return false;
            }
            string dir = ApplicationSettings.Instance.DefDir + Path.DirectorySeparatorChar + project.Name;
            Directory.CreateDirectory(dir);
            project.ProjectDirector = dir;
            project.ChromaParameters = new ChromaKeyConfig();
            project.ChromaParameters.BgFullPath = dir;
            project.SaveProject();
            // The recent list holds the project file's path: the folder, then the name again plus
            // EXTENSION.
            ApplicationSettings.Instance.AddMRU(dir + Path.DirectorySeparatorChar + project.Name + ProjectSettings.EXTENSION);
            SetProject(project);
            return true;
        }

        internal void OpenProject(string path)
        {
            if (!File.Exists(path))
            {
                ApplicationSettings.Instance.RemoveMRU(path);
                MessageBox.Show("Can't find " + path);
                return;
            }
            ProjectSettings project = ProjectSettings.LoadMe(path);
            project.LoadImages();
            ApplicationSettings.Instance.MoveMRU(path);
            ApplicationSettings.Instance.AddMRU(path);
            SetProject(project);
        }

        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ProjectSettings project = new ProjectSettings();
            // The dialog reopens with the same object until NewProject accepts the name or the
            // user leaves without OK, so earlier edits are kept.
            while (ShowProperties("New Project", project) && !NewProject(project))
            {
            }
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog { Filter = "Projects (*.axl)|*.axl", InitialDirectory = ApplicationSettings.Instance.DefDir })
            {
                if (ofd.ShowDialog(this) == DialogResult.OK)
                    OpenProject(ofd.FileName);
            }
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _project.SaveProject();
        }

        private void fileToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            recentToolStripMenuItem.DropDownItems.Clear();
            string[] mrus = ApplicationSettings.Instance.MRUs;
            // Listed from the last MRUs entry to the first.
            for (int i = mrus.Length - 1; i >= 0; i--)
            {
                // The handler opens whatever the item's Text is, so the text must stay the full
                // path.
                recentToolStripMenuItem.DropDownItems.Add(mrus[i], null, delegate(object s, EventArgs a) { OpenProject(((ToolStripItem)s).Text); });
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shows o in a property grid; true when the user pressed OK.
        /// </summary>
        private bool ShowProperties(string title, object o)
        {
            using (Form f = new Form { Text = title, Size = new Size(420, 520), StartPosition = FormStartPosition.CenterParent })
            {
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                f.Controls.Add(new PropertyGrid { SelectedObject = o, Dock = DockStyle.Fill });
                f.Controls.Add(ok);
                f.AcceptButton = ok;
                // PropertyGrid edits o in place, so the result only tells whether OK was pressed;
                // edits stay either way.
                return f.ShowDialog(this) == DialogResult.OK;
            }
        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Saved regardless of the dialog result, because the grid has already changed the
            // settings.
            ShowProperties("Settings", ApplicationSettings.Instance);
            ApplicationSettings.Instance.SaveMe();
            // Restarted so a changed camera name or size takes effect.
            StopCamera();
            StartCamera();
        }

        private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowProperties("Project Properties", _project);
            _project.SaveProject();
            // Refreshed because the name may have been edited.
            Text = "SharpAnimator - " + _project.Name;
        }

        private void chromaSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowProperties("Chroma Key", _project.ChromaParameters);
            _project.SaveProject();
        }

        /// <summary>
        /// The picture is copied into the project folder, which is where the chroma key looks for
        /// it by name.
        /// </summary>
        internal void SetChromaBackgroundPicture(string path)
        {
            FileInfo fi = new FileInfo(path);
            string target = _project.ProjectDirector + Path.DirectorySeparatorChar + fi.Name;
            // Skips the copy when the picture already sits in the project folder.
            if (fi.FullName != new FileInfo(target).FullName)
                fi.CopyTo(target, true);
            _project.ChromaParameters.ClearImage();
            _project.ChromaParameters.BgPath = fi.Name;
            _project.SaveProject();
        }

        /// <summary>
        /// The video's frames become the sub-project ChromaKeyBackground_name/name.axl in the
        /// project folder, which the chroma key loads by the video's name.
        /// </summary>
        internal void SetChromaBackgroundVideo(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            ProjectSettings background = new ProjectSettings { Name = name, FPS = _project.FPS, FrameSize = _project.FrameSize };
            // The sub-project's folder is ChromaKeyBackground_ plus the video's name.
            background.ProjectDirector = _project.ProjectDirector + Path.DirectorySeparatorChar + "ChromaKeyBackground_" + name;
            Directory.CreateDirectory(background.ProjectDirector);
            foreach (Bitmap b in new AviReader(path, null)._bitmaps)
            {
                // -1 appends, keeping the video's frame order.
                background.AddImage(-1, b, null);
            }
            background.SaveProject();
            _project.ChromaParameters.BgVideoName = name;
            _project.SaveProject();
        }

        private void chromaPictureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog { Filter = "Pictures (*.bmp;*.jpg;*.png)|*.bmp;*.jpg;*.png" })
            {
                if (ofd.ShowDialog(this) == DialogResult.OK)
                    SetChromaBackgroundPicture(ofd.FileName);
            }
        }

        private void chromaVideoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog { Filter = "Video (*.avi)|*.avi" })
            {
                if (ofd.ShowDialog(this) == DialogResult.OK)
                    SetChromaBackgroundVideo(ofd.FileName);
            }
        }

        #endregion

        #region Import and edit

        /// <summary>
        /// Pictures outside the project folder are copied into it. A picture the project already
        /// holds is turned away. The others go one after another from the selected frame, or to
        /// the end when none is selected.
        /// </summary>
        internal void ImportPictures(string[] paths)
        {
            int currentSel = filmStripControl1.CurrentSel;
            foreach (string path in paths)
            {
                FileInfo fi = new FileInfo(path);
                if (_project.Exists(fi))
                {
                    MessageBox.Show(fi.Name + " is already in the project.");
                    continue;
                }
                FileInfo target = new FileInfo(_project.ProjectDirector + Path.DirectorySeparatorChar + fi.Name);
                if (fi.FullName != target.FullName)
                    fi.CopyTo(target.FullName, true);
                Bitmap b;
                // The bitmap is copied and the one read from the file is disposed, so GDI+ does
                // not keep the file locked.
                using (Bitmap bmIn = new Bitmap(target.FullName))
                {
                    b = new Bitmap(bmIn);
                }
                // With a selection, each picture goes after the previous one: selection 3 and
                // three pictures give 3, 4, 5. A turned-away picture does not move the position.
                // -1 appends them all.
                _project.AddImage(currentSel == -1 ? currentSel : currentSel++, b, target);
            }
        }

        internal void ImportAvi(string path)
        {
            foreach (Bitmap b in new AviReader(path, null)._bitmaps)
            {
                _project.AddImage(-1, b, null);
            }
        }

        private void importPicturesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog { Filter = "Bitmaps (*.bmp)|*.bmp", Multiselect = true })
            {
                if (ofd.ShowDialog(this) == DialogResult.OK)
                    ImportPictures(ofd.FileNames);
            }
        }

        private void importAviToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog { Filter = "Video (*.avi)|*.avi" })
            {
                if (ofd.ShowDialog(this) == DialogResult.OK)
                    ImportAvi(ofd.FileName);
            }
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _project.Copy(filmStripControl1.Selections);
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _project.Paste(filmStripControl1.CurrentSel);
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _project.Remove(filmStripControl1.Selections);
        }

        private void reverseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _project.Flip(filmStripControl1.Selections);
        }

        private void cleanUpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _project.ClearBitMaps();
        }

        #endregion

        #region Camera

        /// <summary>
        /// Shows the camera named in the settings, or the first one, at the settings' size.
        /// </summary>
        private void StartCamera()
        {
            DsDevice[] cams = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            if (cams.Length == 0)
            {
                logger.Info("No camera found");
                return;
            }
            // Falls back to the first camera when none has the configured name.
            DsDevice cam = Array.Find(cams, delegate(DsDevice d) { return d.Name == ApplicationSettings.Instance.CameraName; }) ?? cams[0];

            _camGraph = (IFilterGraph2)new FilterGraph();
            object o;
            Guid iid = typeof(IBaseFilter).GUID;
            cam.Mon.BindToObject(null, null, ref iid, out o);
            IBaseFilter camFilter = (IBaseFilter)o;
            DsError.ThrowExceptionForHR(_camGraph.AddFilter(camFilter, "Camera"));

            IPin camOut = DsFindPin.ByDirection(camFilter, PinDirection.Output, 0);
            AMMediaType mt = VideoType();
            VideoInfoHeader vih = new VideoInfoHeader();
            // 40 is the size of a BITMAPINFOHEADER.
            vih.BmiHeader.Size = 40;
            vih.BmiHeader.Width = ApplicationSettings.Instance.CamSize.Width;
            vih.BmiHeader.Height = ApplicationSettings.Instance.CamSize.Height;
            vih.BmiHeader.Planes = 1;
            // 32 bits matches the RGB32 subtype; DoSnap reads rows as Width * 4 bytes.
            vih.BmiHeader.BitCount = 32;
            mt.formatSize = Marshal.SizeOf(vih);
            mt.formatPtr = Marshal.AllocCoTaskMem(mt.formatSize);
            Marshal.StructureToPtr(vih, mt.formatPtr, false);
            DsError.ThrowExceptionForHR(((IAMStreamConfig)camOut).SetFormat(mt));
            // Frees formatPtr as well, so the block allocated above is not freed again.
            DsUtils.FreeAMMediaType(mt);

            _grabber = (ISampleGrabber)new SampleGrabber();
            // The grabber accepts only RGB32, so the buffer DoSnap reads has that layout.
            DsError.ThrowExceptionForHR(_grabber.SetMediaType(VideoType()));
            // Without buffered samples GetCurrentBuffer in DoSnap has nothing to return.
            DsError.ThrowExceptionForHR(_grabber.SetBufferSamples(true));
            DsError.ThrowExceptionForHR(_camGraph.AddFilter((IBaseFilter)_grabber, "Grabber"));
            IBaseFilter vmr = (IBaseFilter)new VideoMixingRenderer9();
            DsError.ThrowExceptionForHR(_camGraph.AddFilter(vmr, "Renderer"));
            DsError.ThrowExceptionForHR(_camGraph.Connect(camOut, DsFindPin.ByDirection((IBaseFilter)_grabber, PinDirection.Input, 0)));
            // The grabber sits between the camera and the renderer, so the preview and the snap
            // see the same frames.
            DsError.ThrowExceptionForHR(_camGraph.Connect(DsFindPin.ByDirection((IBaseFilter)_grabber, PinDirection.Output, 0), DsFindPin.ByDirection(vmr, PinDirection.Input, 0)));

            IVideoWindow vw = (IVideoWindow)_camGraph;
            // The video window is a child of cameraPictureBox; its size is kept in step in
            // cameraPictureBox_SizeChanged.
            vw.put_Owner(cameraPictureBox.Handle);
            vw.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren);
            vw.SetWindowPosition(0, 0, cameraPictureBox.ClientSize.Width, cameraPictureBox.ClientSize.Height);
            vw.put_Visible(OABool.True);
            DsError.ThrowExceptionForHR(((IMediaControl)_camGraph).Run());
        }

        private static AMMediaType VideoType()
        {
            AMMediaType mt = new AMMediaType();
            mt.majorType = MediaType.Video;
            mt.subType = MediaSubType.RGB32;
            mt.formatType = FormatType.VideoInfo;
            return mt;
        }

        private void StopCamera()
        {
            if (_camGraph != null)
            {
                ((IMediaControl)_camGraph).Stop();
                Marshal.ReleaseComObject(_camGraph);
                _camGraph = null;
                // Clearing the grabber makes DoSnap return early once the camera is stopped.
                _grabber = null;
            }
        }

        private void cameraPictureBox_SizeChanged(object sender, EventArgs e)
        {
            if (_camGraph != null)
                ((IVideoWindow)_camGraph).SetWindowPosition(0, 0, cameraPictureBox.ClientSize.Width, cameraPictureBox.ClientSize.Height);
        }

        /// <summary>
        /// The camera's current frame goes into the project before the film strip's selection, or
        /// at the end when nothing is selected.
        /// </summary>
        public void DoSnap()
        {
            // Does nothing with no camera running or no project open.
            if (_grabber == null || _project == null)
                return;
            AMMediaType mt = new AMMediaType();
            DsError.ThrowExceptionForHR(_grabber.GetConnectedMediaType(mt));
            VideoInfoHeader vih = (VideoInfoHeader)Marshal.PtrToStructure(mt.formatPtr, typeof(VideoInfoHeader));
            DsUtils.FreeAMMediaType(mt);

            int size = 0;
            // The first call, with no buffer, only fills in the size needed.
            DsError.ThrowExceptionForHR(_grabber.GetCurrentBuffer(ref size, IntPtr.Zero));
            IntPtr buffer = Marshal.AllocCoTaskMem(size);
            try
            {
                DsError.ThrowExceptionForHR(_grabber.GetCurrentBuffer(ref size, buffer));
                // This bitmap uses the buffer without copying it, so the copy below must be made
                // before the buffer is freed in finally.
                using (Bitmap frame = new Bitmap(vih.BmiHeader.Width, vih.BmiHeader.Height, vih.BmiHeader.Width * 4, System.Drawing.Imaging.PixelFormat.Format32bppRgb, buffer))
                {
                    // The buffer's rows are stored bottom-up.
                    Bitmap b = new Bitmap(frame);
                    b.RotateFlip(RotateFlipType.RotateNoneFlipY);
                    _project.AddImage(filmStripControl1.CurrentSel, b, null);
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
        }

        private void snapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DoSnap();
        }

        /// <summary>
        /// The camera picture moves into a floating window of its own, owned by this one, and back
        /// when that window closes.
        /// </summary>
        private void floatingPreviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_camGraph == null)
                return;
            FloatingPreviewForm fp = new FloatingPreviewForm((IVideoWindow)_camGraph, cameraPictureBox);
            fp.Controls.Add(cameraPictureBox);
            // On close the picture goes back into the rounded frame.
            fp.FormClosed += delegate { roundPictureBox1.Controls.Add(cameraPictureBox); };
            fp.Show(this);
        }

        #endregion

        #region Play

        /// <summary>
        /// A player is made for the project's frame size and rate, and again when they change.
        /// </summary>
        private PlayerRenderer Player
        {
            get
            {
                // A change of any of width, height or rate, e.g. 640x480 at 12 fps to 640x480 at
                // 15 fps, disposes the player and builds a new one.
                if (_player != null && (_player.FrameWidth != _project.FrameWidth || _player.FrameHeight != _project.FrameHeight || _player.FPS != _project.FPS))
                {
                    _player.Dispose();
                    _player = null;
                }
                if (_player == null)
                {
                    _player = new PlayerRenderer(_project.FrameWidth, _project.FrameHeight, playPanel, _project.FPS);
                    _player.Completed += new EventHandler(_player_Completed);
                }
                return _player;
            }
        }

        void _player_Completed(object sender, EventArgs e)
        {
            // Completed comes on the player's event thread.
            BeginInvoke(new MethodInvoker(delegate { toolStripStatusLabel1.Text = "Stopped: " + ((PlayerRenderer.CompletedArgs)e).Result; }));
        }

        public void PlayIt()
        {
            Player.Start(_project, false, loopToolStripMenuItem.Checked, fullScreenToolStripMenuItem.Checked, reverseToolStripMenuItem1.Checked);
            toolStripStatusLabel1.Text = "Playing";
        }

        internal void RenderAvi()
        {
            // Set before Start so the render uses the configured compressor.
            Player.Compression = ApplicationSettings.Instance.CompressionName;
            // true renders to a file; loop, full screen and reverse are off for renders.
            Player.Start(_project, true, false, false, false);
            toolStripStatusLabel1.Text = "Rendering " + _project.ProjectDirector + Path.DirectorySeparatorChar + _project.Name + ".avi";
        }

        internal void CreateGif(string path)
        {
            // Taken once so the worker uses this player, not one that Player might build later.
            PlayerRenderer player = Player;
            using (LoaderProgress lp = new LoaderProgress(_project.FullFrameCount, delegate(object s, DoWorkEventArgs e) { player.CreateGif((KeyValuePair<object, BackgroundWorker>)e.Argument, _project); }, path))
            {
                lp.Text = "Creating GIF";
                lp.ShowDialog(this);
            }
        }

        private void playToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            PlayIt();
        }

        private void stopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Uses the field, not Player, so Stop never builds a player just to stop it.
            if (_player != null)
                _player.Stop();
        }

        private void stepForwardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Player.Step(_project.ProjectDirector, _project, false);
        }

        private void stepBackToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Player.Step(_project.ProjectDirector, _project, true);
        }

        private void renderAviToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RenderAvi();
        }

        private void createGifToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog sfd = new SaveFileDialog { Filter = "GIF (*.gif)|*.gif", FileName = _project.Name + ".gif" })
            {
                if (sfd.ShowDialog(this) == DialogResult.OK)
                    CreateGif(sfd.FileName);
            }
        }

        private void recordSoundToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SoundRecorderForm srf = new SoundRecorderForm();
            srf.CaptureDirectory = _project.ProjectDirector;
            srf.ProjectSettings = _project;
            srf.Show(this);
        }

        #endregion
    }
}
