/*
 * Holds one chroma-key setup: which background to composite (a named video subproject or a single
 * still image) and the thresholds that become a byte lookup table for alpha. Backgrounds are
 * loaded on first request and cached; changing either background name drops both caches so the
 * next request reloads. For a still image, BgFullPath must be set before GetImage, because only
 * the file name is kept in the serialized settings. AlphaMap is likewise built lazily and rebuilt
 * after either threshold changes.
 */
using System.Xml.Serialization;
using System.Drawing;

namespace SharpAnimator
{
    public class ChromaKeyConfig
    {
        public enum ChromaKeyType { KeyGreen, KeyBlue, KeyCustom};

        private ChromaKeyType chromaType = ChromaKeyType.KeyGreen;
        
        /// <summary>
        /// The threshold (where it checks for greenness) of the background. default = 530. 
        /// </summary>
        private int iAlphaFunction_Lowbound = 530;
        /// <summary>
        /// Where the green subtraction stops. default = 600. 
        /// </summary>
        private int iAlphaFunction_Upperbound = 600;
        /// <summary>
        /// The residual color when the background is translucent
        /// </summary>
        private byte bSoftenGreen = 120;
        /// <summary>
        /// Store the chroma background float path. Because we need some other values to build the background later, instead of problem absolute path this field
        /// store the file name only.
        /// </summary>
        private string _bgPath;
        private string _bgFullPath;
        private string _bgVideoName;

        /// <summary>
        /// Contains its file name only
        /// </summary>
        public string BgVideoName
        {
            get { return _bgVideoName; }
            set {
                if (_bgVideoName != value)
                {
                    _image = null;
                    _chromaSubProjectSettings = null;
                    
                }
                _bgVideoName = value; 
            }
        }

        /// <summary>
        /// It's not serialized. File name only is serialized. so our project directory can be saved and restored later.
        /// </summary>
        [XmlIgnore]
        public string BgFullPath
        {
            set { _bgFullPath = value; }
        }

        private Bitmap _image;
        private ProjectSettings _chromaSubProjectSettings;

        /// <summary>
        /// A video name takes precedence over BgPath. The subproject is loaded from the owner's
        /// project directory under a folder named ChromaKeyBackground_ plus the name, and frames
        /// wrap with modulo: with 10 frames, index 23 gives frame 3. Returns null when neither name
        /// is set.
        /// </summary>
        public Bitmap GetImage(ProjectSettings owner, int index)
        {
            if (!string.IsNullOrEmpty(_bgVideoName))
            {
                if (_chromaSubProjectSettings == null)
                {
                    _chromaSubProjectSettings = ProjectSettings.LoadMe(owner.ProjectDirector + System.IO.Path.DirectorySeparatorChar + "ChromaKeyBackground_" + _bgVideoName + System.IO.Path.DirectorySeparatorChar + _bgVideoName + ".axl");
                    _chromaSubProjectSettings.LoadImages();
                }
                return _chromaSubProjectSettings.GetImage(index % _chromaSubProjectSettings.FullFrameCount);
            }
            else if (!string.IsNullOrEmpty(_bgPath))
            {
                if (_image == null)
                {
                    _image = new Bitmap(_bgFullPath + System.IO.Path.DirectorySeparatorChar + _bgPath);
                }
                return _image;
            }
            return null;
        }

        public string BgPath
        {
            get { return _bgPath; }
            set {
                if (_bgPath != value)
                {
                    _image = null;
                    _chromaSubProjectSettings = null;
                }
                _bgPath = value; 
            }
        }

        private byte[] alpha_map;
        /// <summary>
        /// Table of 1021 entries: 255 below the low bound, 0 from the upper bound upward, and a
        /// linear ramp between. With bounds 530 and 600, entry 530 is 255 - 1*255/70 = 252 and
        /// entry 599 reaches 0. Entry 1020 is never written and stays 0.
        /// </summary>
        public byte[] AlphaMap
        {
            get
            {
                if (alpha_map == null)
                {
                    alpha_map = new byte[1021];
                    // Raising the upper bound here keeps the ramp divisor positive; when the
                    // bounds are equal the ramp loop does not run, so it never divides by zero.
                    if (iAlphaFunction_Upperbound < iAlphaFunction_Lowbound)
                        iAlphaFunction_Upperbound = iAlphaFunction_Lowbound;

                    for (int i = 0; i < iAlphaFunction_Lowbound; i++)
                        alpha_map[i] = 0xff;
                    for (int i = iAlphaFunction_Upperbound; i < 1020; i++)
                        alpha_map[i] = 0;
                    for (int i = iAlphaFunction_Lowbound; i < iAlphaFunction_Upperbound; i++)
                        alpha_map[i] = (byte)(255 - (i - iAlphaFunction_Lowbound + 1) * 255 / (iAlphaFunction_Upperbound - iAlphaFunction_Lowbound));
                }
                return alpha_map;
            }
        }

        public ChromaKeyType ChromaType
        {
            get
            {
                return chromaType;
            }
            set
            {
                chromaType = value;
            }
        } 

        public int AlphaFunction_Lowbound
        {
            get
            {
                return iAlphaFunction_Lowbound;
            }
            // Clamped to 0..1020 so that every bound is a valid table index; clearing alpha_map
            // makes the next AlphaMap read rebuild the table.
            set
            {
                if (value < 0)
                {
                    iAlphaFunction_Lowbound = 0;
                }
                else if (value > 1020)
                {
                    iAlphaFunction_Lowbound = 1020;
                }
                else
                {
                    iAlphaFunction_Lowbound = value;
                }
                alpha_map = null;
            }
        }

        public int AlphaFunction_Upperbound
        {
            get
            {
                return iAlphaFunction_Upperbound;
            }
            set
            {
                if (value < 0)
                {
                    iAlphaFunction_Upperbound = 0;
                }
                else if (value > 1020)
                {
                    iAlphaFunction_Upperbound = 1020;
                }
                else
                {
                    iAlphaFunction_Upperbound = value;
                }
                alpha_map = null;
            }
        }
        
        public byte SoftenGreen
        {
            get
            {
                return bSoftenGreen;
            }
            set
            {
                bSoftenGreen = value;
            }
        }

        /// <summary>
        /// The copy goes through the setters, so the thresholds are clamped again; cached images,
        /// the subproject and the alpha table are not copied and load on demand.
        /// </summary>
        internal ChromaKeyConfig Clone()
        {
            return new ChromaKeyConfig { BgFullPath = _bgFullPath, BgPath = _bgPath, BgVideoName = _bgVideoName,
                ChromaType = chromaType, AlphaFunction_Lowbound = iAlphaFunction_Lowbound,
                AlphaFunction_Upperbound = iAlphaFunction_Upperbound, SoftenGreen = bSoftenGreen };
        }

        /// <summary>
        /// Only the still-image cache is dropped; a loaded video subproject stays cached.
        /// </summary>
        internal void ClearImage()
        {
            _image = null;
        }
    }
}
