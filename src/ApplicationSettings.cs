/*
 * Keeps per-user preferences in one shared instance, built once when the type is initialized from
 * an XML file under the local application data folder. Loading uses XmlSerializer with DTD
 * processing prohibited and no XML resolver. A missing file, or any exception while loading,
 * yields a fresh object with the field defaults. SaveMe writes every public read-write property
 * back to the same path, and the MRU methods keep the recent-paths list free of duplicates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Drawing;
using System.Reflection;
using log4net;

namespace SharpAnimator {
    public class ApplicationSettings {
        public const string NOCOMPRESSION = "None";
        private string _updateURL = "http://updates.example/SharpAnimatorInfo.xml";
        private string _cameraName;
        private string _soundName = String.Empty;
        private string _compressionName = NOCOMPRESSION;
        private string _editor;
        private Size _camSize = new Size(640, 480);
        private bool _logGraphs = false;
        /// <summary>
        /// Default project folder, a subfolder of the user's Personal folder; it is replaced by
        /// whatever DefDir value the settings file holds.
        /// </summary>
        private string _defDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "SharpAnimationProjects";
        private bool _autoSaveProjects;
        /// <summary>
        /// Backing list for MRUs. AddMRU and MoveMRU append at the end, so the newest or most
        /// recently moved path is last.
        /// </summary>
        private List<string> _mrus = new List<string>();

        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static initializers run in textual order, so logger is already set when LoadMe runs and
        /// may need to log.
        /// </summary>
        public static ApplicationSettings Instance = LoadMe();

        public bool AutoSaveProjects {
            get { return _autoSaveProjects; }
            set { _autoSaveProjects = value; }
        }

        public string DefDir {
            get { return _defDir; }
            set { _defDir = value; }
        }

        public bool LogGraphs {
            get { return _logGraphs; }
            set { _logGraphs = value; }
        }

        public string CameraName {
            get { return _cameraName; }
            set { _cameraName = value; }
        }

        public string SoundName {
            get { return _soundName; }
            set { _soundName = value; }
        }

        public string CompressionName {
            get { return _compressionName; }
            set { _compressionName = value; }
        }

        [XmlArray]
        public string[] MRUs {
            get {
                return _mrus.ToArray();
            }
            // Appends to the existing list rather than replacing it. On deserialization the list
            // starts empty, so it ends up holding exactly the file's entries, duplicates included.
            set {
                _mrus.AddRange(value);
            }
        }

        private static ApplicationSettings LoadMe() {
            try {
                string fileName = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "SharpAnimation" + Path.DirectorySeparatorChar + "ApplicationSettings.xml";
                // Without a file, control falls through to the default object below.
                if (File.Exists(fileName)) {
                    using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
                        XmlReaderSettings readerSettings = new XmlReaderSettings();
                        readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                        readerSettings.XmlResolver = null;
                        using (XmlReader reader = XmlReader.Create(fs, readerSettings)) {
                            XmlSerializer xs = new XmlSerializer(typeof(ApplicationSettings));
                            return xs.Deserialize(reader) as ApplicationSettings;
                        }
                    }
                }
            }
            catch (Exception e) {
                logger.Error("Problem loading settings", e);
            }

            return new ApplicationSettings();
        }

        public void SaveMe() {
            try {
                FileInfo fileInfo = new FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "SharpAnimation" + Path.DirectorySeparatorChar + "ApplicationSettings.xml");
                // Creates the missing folder chain; this is a no-op if it already exists.
                fileInfo.Directory.Create();

                // FileMode.Create truncates an existing file, so each save replaces the previous
                // one.
                using (FileStream fs = new FileStream(fileInfo.FullName, FileMode.Create, FileAccess.Write)) {
                    XmlSerializer xs = new XmlSerializer(typeof(ApplicationSettings));
                    xs.Serialize(fs, this);
                }
            }
            catch (Exception e) {
                logger.Error("Problem loading settings", e);
            }
        }

        /// <summary>
        /// Only paths already in the list are moved. Removing and re-adding puts the path last,
        /// e.g. [a, b, c] with MoveMRU(a) becomes [b, c, a].
        /// </summary>
        internal void MoveMRU(string path) {
            if (_mrus.Contains(path)) {
                _mrus.Remove(path);
                AddMRU(path);
            }
        }

        /// <summary>
        /// Paths already present are ignored, so the list has no duplicates.
        /// </summary>
        internal void AddMRU(string path) {
            if (!_mrus.Contains(path)) {
                _mrus.Add(path);
            }
        }

        /// <summary>
        /// Unknown paths are ignored.
        /// </summary>
        internal void RemoveMRU(string path) {
            if (_mrus.Contains(path))
                _mrus.Remove(path);
        }

        public string Editor {
            get { return _editor; }
            set { _editor = value; }
        }

        public Size CamSize {
            get { return _camSize; }
            set { _camSize = value; }
        }

        /// <summary>
        /// Serialized like the other properties, so a value stored in the file overrides the field
        /// default.
        /// </summary>
        public string UpdateURL {
            get { return _updateURL; }
            set { _updateURL = value; }
        }
    }
}
