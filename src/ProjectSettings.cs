/*
 * Holds an animation project: its name, frame rate, frame size, sound and an ordered list of
 * frames, each with a name, a length in playback slots and a bitmap. The project is stored with
 * XmlSerializer as Name plus ".axl" in the project directory, and each frame's picture is the file
 * Name.bmp in that same directory. LoadMe reads the XML and records the directory, then LoadImages
 * reads every frame file into a 160x120 thumbnail and drops frames whose file is missing. Adding,
 * removing, moving, pasting and flipping frames raise DataChangedEvent, and several of them save
 * the project when auto-save is on.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using log4net;

namespace SharpAnimator
{
    public class ProjectSettings
    {
        private string _name = "Animation Project";
        private int _fps = 10;
        private int _frameWidth = 640;
        private int _frameHeight = 480;
        private List<FrameProperties> _frames = new List<FrameProperties>();

        public const String EXTENSION =".axl";
        public event DataChanged DataChangedEvent;
        private ChromaKeyConfig _parameters;
        private bool _useChromaKey;
        private String _loadedFrom;
        private String _soundName;
        /// <summary>
        /// The progress dialog that runs LoaderThread during LoadImages; it is null outside that
        /// call.
        /// </summary>
        private LoaderProgress lp;

        public delegate void DataChanged(object sender, EventArgs args);
        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One frame: Length counts how many playback slots it fills, Bitmap is usually a 160x120
        /// thumbnail, and BitmapPath points to the full picture on disk.
        /// </summary>
        public class FrameProperties : IDisposable
        {
            string _bitmapPath;
            string _name;
            Bitmap _bitmap;
            int _length = 1;

            public FrameProperties()
            {
            }
            public FrameProperties(String name, Bitmap bm)
            {
                _bitmap = bm;
                _name = name;
            }

            public override string ToString()
            {
                // Gives the multi-line text shown in a frame panel's tooltip.
                return _name + "\r\nPath : " + _bitmapPath + "\r\nlength : " + _length;
            }
            [XmlIgnore]
            public Bitmap Bitmap
            {
                get { return _bitmap; }
                set { _bitmap = value; }
            }

            [XmlIgnore]
            public string BitmapPath
            {
                get { return _bitmapPath; }
                set { _bitmapPath = value; }
            }


            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public int Length
            {
                get { return _length; }
                set { _length = value; }
            }

            public void Dispose()
            {
                // Releases only the in-memory bitmap; the file at BitmapPath is left alone.
                if (_bitmap != null)
                    _bitmap.Dispose();
            }

            internal Bitmap CloneImage()
            {
                // With no file path, the in-memory bitmap itself is returned rather than a copy.
                if (String.IsNullOrEmpty(BitmapPath))
                    return Bitmap;

                using (Bitmap bmIn = new Bitmap(BitmapPath))
                {
                    // Copying into a new Bitmap lets the file-backed one be disposed, so the file
                    // is not held open by GDI+ afterwards.
                    return new Bitmap(bmIn);
                }
            }

            internal void RefreshFromFile()
            {
                logger.Debug("Loading bitmap from " + BitmapPath);
                try
                {
                    using (Bitmap bmIn = new Bitmap(BitmapPath))
                    {
                        // Bitmap is replaced by a fresh 160x120 thumbnail scaled from the file
                        // with high-quality settings; if the file cannot be read, the old Bitmap
                        // stays.
                        Bitmap = new Bitmap(160, 120);
                        using (Graphics gr = Graphics.FromImage(Bitmap))
                        {
                            gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                            gr.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                            gr.DrawImage(bmIn, 0, 0, Bitmap.Width, Bitmap.Height);
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Error("Failed to load bitmap " + BitmapPath, e);
                    if(!File.Exists(BitmapPath))
                        logger.Error("Can't find file" + BitmapPath, e);
                }
            }

            internal Bitmap SimpleClone()
            {
                if (String.IsNullOrEmpty(BitmapPath))
                    return Bitmap;
                // Unlike CloneImage, this bitmap stays tied to its file until it is disposed.
                return new Bitmap(BitmapPath);
            }
        }

        public bool UseChromaKey
        {
            get { return _useChromaKey; }
            set { _useChromaKey = value; }
        }

        public ChromaKeyConfig ChromaParameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        public int FrameWidth
        {
            get { return _frameWidth; }
            set { _frameWidth = value; }
        }
        public int FrameHeight
        {
            get { return _frameHeight; }
            set { _frameHeight = value; }
        }

        public string SoundName
        {
            get { return _soundName; }
            set { _soundName = value; }
        }

        public int FPS
        {
            get { return _fps; }
            set { _fps = value;}
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int FrameCount
        {
            get { return _frames.Count; }
        }

        [XmlIgnore]
        public List<FrameProperties> ListFrames
        {
            get { return _frames;}
        }

        [XmlArray]
        public FrameProperties[] Frames
        {
            get { return _frames.ToArray(); }
            // Setting appends to the list instead of replacing it; the getter hands out a new
            // array, so changes to that array do not reach the list.
            set { _frames.AddRange(value); }
        }

        /// <summary>
        /// Maps a playback slot to a frame by walking the frames and subtracting each Length. With
        /// lengths 2 and 3, slots 0 and 1 give frame 0, slots 2 to 4 give frame 1, and slot 5 or
        /// any negative slot gives null. The result is a new bitmap the caller must dispose.
        /// </summary>
        internal Bitmap GetImage(int p)
        {
            for( int i = 0; i < _frames.Count; i ++)
            {
                FrameProperties fp = _frames[i];
                if (p >= 0 && p < fp.Length)
                {
                    return fp.SimpleClone();
                }
                p -= fp.Length;

            }
            return null;
        }

        internal int AddImage(int currentSel, Bitmap b, FileInfo fi)
        {
            String imageName;
            int counter;
            // A new picture gets the name "Frame N", N starting at the frame count and rising
            // while a file of that name exists: with 3 frames and "Frame 3.bmp" present, the name
            // is "Frame 4".
            if (fi == null)
            {
                imageName = "Frame " + _frames.Count;
                counter = _frames.Count;
                while (File.Exists(_loadedFrom + Path.DirectorySeparatorChar + imageName + ".bmp"))
                {
                    imageName = "Frame " + (++counter);
                }
            }
            else
            {
                // An existing file keeps its own name with the ".bmp" part cut off, so its name
                // must contain ".bmp".
                imageName = fi.Name.Substring(0, fi.Name.IndexOf(".bmp"));
            }

            FrameProperties fp = new FrameProperties(imageName, b);
            // A selection inserts the frame at that index and pushes the selected frame down; -1
            // appends it.
            if (currentSel != -1)
                _frames.Insert(currentSel, fp);
            else
                _frames.Add(fp);

            // Only new pictures are written out; a frame from an existing file uses that file as
            // it is.
            if(fi == null)
                fp.Bitmap.Save(_loadedFrom + Path.DirectorySeparatorChar + fp.Name + ".bmp");

            fp.BitmapPath = _loadedFrom + Path.DirectorySeparatorChar + fp.Name + ".bmp";

            if (ApplicationSettings.Instance.AutoSaveProjects) SaveProject();

            NotifyOfDataChanged();

            return _frames.IndexOf(fp);
        }

        internal void Remove(List<int> sels)
        {
            // Frames are gathered before any removal so that each index in sels still refers to
            // its original position.
            List<FrameProperties> remove = new List<FrameProperties>();
            foreach (int i in sels)
            {
                remove.Add(_frames[i]);
            }

            foreach (FrameProperties fp in remove)
            {
                _frames.Remove(fp);
            }

            SaveProjectIfNeeded();

            NotifyOfDataChanged();

        }

        internal void PersistImages()
        {
            foreach (FrameProperties fp in _frames)
            {
                // Bitmap may hold only the thumbnail LoadImages made, so the full picture is read
                // from the frame's file.
                fp.CloneImage().Save(_loadedFrom + Path.DirectorySeparatorChar + fp.Name + ".bmp");
            }
        }

        public List<FrameProperties> LoadImages()
        {
            if(_parameters != null)
                _parameters.BgFullPath = _loadedFrom;

            // With frames present, the loading runs under a modal progress dialog given the frame
            // count, LoaderThread and the directory; otherwise LoaderThread is called directly
            // with no worker and no progress.
            if (_frames.Count > 0)
            {
                using (lp = new LoaderProgress(_frames.Count, LoaderThread, _loadedFrom))
                {
                    lp.ShowDialog();
                }
                lp = null;
            }
            else
            {
                lp = null;

                LoaderThread(this, new DoWorkEventArgs(new KeyValuePair<object, BackgroundWorker>(_loadedFrom, null)));
            }
            return _frames;
        }

        void LoaderThread(object sender, DoWorkEventArgs e)
        {
            // The argument pairs the project directory with the worker used for progress, which is
            // null when there is none.
            KeyValuePair<object, BackgroundWorker> args = (KeyValuePair<object, BackgroundWorker>)e.Argument;

            List<FrameProperties> badImages = new List<FrameProperties>();

            int counter = 0;
            foreach (FrameProperties fp in _frames)
            {
                String imagePath = args.Key + Path.DirectorySeparatorChar.ToString() + fp.Name + ".bmp";
                logger.Debug("Loading bitmap from " + imagePath);
                try
                {

                    using (Bitmap bmIn = new Bitmap(imagePath))
                    {
                        fp.Bitmap = new Bitmap(160, 120);
                        using (Graphics gr = Graphics.FromImage(fp.Bitmap))
                        {
                            gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                            gr.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                            gr.DrawImage(bmIn, 0, 0, fp.Bitmap.Width, fp.Bitmap.Height);
                        }
                    }
                    // BitmapPath is set only on a successful load, from the directory and the
                    // frame's Name, since the path is not stored in the project XML.
                    fp.BitmapPath = imagePath;
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to load bitmap " + imagePath, ex);
                    // A frame that fails to load but whose file exists keeps its place; only
                    // frames whose file is gone are dropped.
                    if (!File.Exists(imagePath))
                    {
                        logger.Error("Can't find file so will remove frame from project " + imagePath, ex);
                        badImages.Add(fp);
                    }
                }

                // Progress is reported for each frame, including failed ones, so the count goes up
                // by one per frame.
                if (args.Value != null)
                    args.Value.ReportProgress(counter++, fp.Bitmap);
            }

            // Bad frames are removed after the loop because removing from _frames during the
            // foreach would end it with an exception.
            foreach (FrameProperties fp in badImages)
            {
                _frames.Remove(fp);
            }
        }

        /// <summary>
        /// Deletes every .bmp in the project directory whose name does not match a frame's Name
        /// plus ".bmp" exactly; a file that cannot be deleted is logged and the rest are still
        /// processed.
        /// </summary>
        internal void ClearBitMaps()
        {
            DirectoryInfo di = new DirectoryInfo(_loadedFrom);
            FileInfo[] files = di.GetFiles("*.bmp");
            foreach(FileInfo fi in files)
            {
                bool found = false;
                foreach (FrameProperties fp in _frames)
                {
                    if (fp.Name + ".bmp" == fi.Name)
                    {
                        found = true;
                        break;
                    }
                }
                try
                {
                    if (!found)
                        fi.Delete();
                }
                catch (Exception e)
                {
                    logger.Error("Problem cleaning up " + fi, e);
                }
            }
        }

        private void SaveProjectIfNeeded()
        {
            if (ApplicationSettings.Instance.AutoSaveProjects) SaveProject();
        }

        /// <summary>
        /// newIndex is the target index after removal: moving 0 to 2 in A,B,C,D gives B,C,A,D.
        /// </summary>
        internal void MoveImage(int currentSel, int newIndex)
        {
              FrameProperties fp = ListFrames[currentSel];
              ListFrames.RemoveAt(currentSel);
              ListFrames.Insert(newIndex, fp);

              NotifyOfDataChanged();

              SaveProjectIfNeeded();
        }

        /// <summary>
        /// Matches by file name only, comparing the frame's Name plus ".bmp" with the file's name.
        /// </summary>
        internal bool Exists(FileInfo fi)
        {
            foreach (FrameProperties fp in _frames)
            {
                if (fp.Name + ".bmp" == fi.Name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// FileMode.Create overwrites any earlier project file of the same name. Only public
        /// read-write properties are written, so Frames carries the list while ListFrames,
        /// BitmapPath and Bitmap are left out.
        /// </summary>
        internal void SaveProject()
        {
            XmlSerializer xs = new XmlSerializer(typeof(ProjectSettings));

            using (Stream s = new FileStream(_loadedFrom + Path.DirectorySeparatorChar + Name + EXTENSION, FileMode.Create))
            {
                xs.Serialize(s, this);
            }
        }

        internal static ProjectSettings LoadMe(string path)
        {
            XmlSerializer xs = new XmlSerializer(typeof(ProjectSettings));

            using (Stream s = new FileStream(path, FileMode.Open))
            {
               ProjectSettings ps = xs.Deserialize(s) as ProjectSettings;
               // The DirectoryInfo is built on the file path itself, so its Parent is the folder
               // holding the project file.
               DirectoryInfo di = new  DirectoryInfo(path);
               ps._loadedFrom = di.Parent.FullName;
               return ps;
            }
        }
        private void NotifyOfDataChanged()
        {
            if (DataChangedEvent != null) DataChangedEvent(this, EventArgs.Empty);
        }

        internal void Dispose()
        {
            foreach (FrameProperties fp in _frames)
            {
                fp.Dispose();
            }
        }

        /// <summary>
        /// Sum of all frame lengths, which is the number of slots GetImage accepts: lengths 2 and 3
        /// give 5.
        /// </summary>
        public int FullFrameCount
        {
            get
            {
                int count = 0;
                foreach (FrameProperties fp in _frames)
                {
                    count += fp.Length;
                }
                return count;
            }
        }

        public Size FrameSize
        {
            get {

                return new Size(_frameWidth, _frameHeight);
            }
            set
            {
                _frameHeight = value.Height;
                _frameWidth = value.Width;
            }
        }

        /// <summary>
        /// Full-size copies are put on the clipboard under a private format that Paste reads back.
        /// </summary>
        internal void Copy(List<int> selections)
        {
            List<Bitmap> copies = new List<Bitmap>();
            foreach (int i in selections)
            {
                copies.Add(ListFrames[i].CloneImage());
            }
            Clipboard.SetData("SharpAnimator.FrameProperties", copies);
        }

        internal List<int> Paste(int currentSel)
        {
            List<int> res = new List<int>();

            List<Bitmap> frames = Clipboard.GetData("SharpAnimator.FrameProperties") as List<Bitmap>;
            if (frames != null)
            {
                // With a selection, frames go in at the selection and each following index:
                // pasting two at selection 2 gives frames 2 and 3; with -1 each one is appended.
                foreach (Bitmap b in frames)
                {
                    res.Add(AddImage(currentSel == -1 ? currentSel : currentSel++, b, null));
                }
            }
            else if (Clipboard.ContainsImage())
            {
                Image i = Clipboard.GetImage();
                // A plain clipboard image is scaled to the project's frame size before it is
                // added.
                Bitmap b = new Bitmap(i, new Size(_frameWidth, _frameHeight));
                i.Dispose();
                res.Add(AddImage(currentSel == -1 ? currentSel : currentSel++, b, null));
            }
            // AddImage has already raised the event for each pasted frame; this raises it once
            // more, even when nothing was pasted.
            NotifyOfDataChanged();
            return res;
        }

        internal void Flip(List<int> selections)
        {
            if (selections.Count < 2)
                return;

            // The block starts at the smaller of the first and last selection and spans as many
            // frames as are selected, so it treats the selection as one contiguous run: selections
            // 4, 3, 2 reverse frames 2 to 4.
            int start = selections[0] > selections[selections.Count - 1] ? selections[selections.Count - 1] : selections[0];

            _frames.Reverse(start, selections.Count);
            
            NotifyOfDataChanged();
        }

        public override string ToString()
        {
            return _name + "\r\nFPS : " + FPS + "\r\nWxH : " + FrameWidth + "x" + FrameHeight + "\r\nsound : " + _soundName + "\r\nFrames : "  + FrameCount;
        }

        /// <summary>
        /// The folder holding the project file and its frame bitmaps, set by LoadMe.
        /// </summary>
        public string ProjectDirector
        {
            get { return _loadedFrom; }
            set { _loadedFrom = value; }
        }
    }
}
