/*
 * Shows one picture in a note as a WinForms user control and lets the user turn, resize, crop and
 * align it. Each edit is kept as rotation and scale matrices and a crop rectangle in
 * m_imageTransforms, while the pixels in m_GARVAROImage stay as loaded. An edit pushes a copy of
 * the transforms for undo, changes them, recomputes the shown size with GetTransformedSize, asks
 * the host for a new size in AdjustSize and places the picture with AlignImage. Painting,
 * printing, saving and the clipboard rebuild the picture from the same transforms. LoadImage or
 * Drop must run first, as most members read m_GARVAROImage.
 */
namespace TORRADOR.GARVARO.Lite
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Printing;
    using System.IO;
    using System.Windows.Forms;
    using System.Text;
    using System.Runtime.Serialization;
    using System.Reflection;

    using TORRADOR.GARVARO.Util;
    using TORRADOR.GARVARO.GARVAROUtil;
    using TORRADOR.GARVARO.Win32;

	/// <summary>
	/// Holds at most one picture. Menu items built in InitializeComponent call the public edit
	/// methods, and the mouse handlers drive drag resizing and cropping. The host hears of changes
	/// through OnNoteEvent and OnImageStateChange and answers size and color questions through
	/// m_reqChain.
	/// </summary>
	public class GARVAROPictBox : System.Windows.Forms.UserControl, IUnloadable
    {
#region Fields

        /// <summary>
        /// Its OnDispose is called at the end of Unload.
        /// </summary>
        private GARVARODisposableCounter _DisposableCounter = new GARVARODisposableCounter("GARVAROPictBox");

        // Set the smallest size and indent from corner permitted for a picture
        private const int HORIZONTAL_MARGIN = 12;
        /// <summary>
        /// Both margins, 12 pixels each, are added to the picture's width and height to get the
        /// control size the host is asked for. They are taken off the host's maximum size in
        /// GetMaxSize and AdjustScaling.
        /// </summary>
        private const int VERTICAL_MARGIN = 12;
        /// <summary>
        /// Top offset of the picture in every alignment, and also its left offset when aligned
        /// left.
        /// </summary>
        private const int YLOC = 6;
        private const int ACTIVEBORDER = 15;
        /// <summary>
        /// Static, so shared by every box. MaxWidth and MaxHeight multiply these inch counts by the
        /// screen DPI.
        /// </summary>
        private static int m_maxInchesWidth = 6;
        private static int m_maxInchesHeight = 6;
        /// <summary>
        /// Smallest shown width and height, in pixels, that ScaleDrag lets a drag shrink a picture
        /// to.
        /// </summary>
        private static int MIN_IMAGEWIDTH = 50;
        private static int MIN_IMAGEHEIGHT = 50;
		private System.ComponentModel.Container components = null;
        private System.Windows.Forms.MenuItem separator1;
        private System.Windows.Forms.MenuItem separator2;
		private System.Windows.Forms.MenuItem mnuCutPicture;
		private System.Windows.Forms.MenuItem mnuCopyPicture;
		private System.Windows.Forms.MenuItem mnuPastePicture;
        private System.Windows.Forms.MenuItem mnuPictureProperties;

        private System.Windows.Forms.MenuItem mnuImgScale;
        private System.Windows.Forms.MenuItem mnuCrop;
        private System.Windows.Forms.MenuItem mnuAlignment;
        private System.Windows.Forms.MenuItem mnuAlignLeft;
        private System.Windows.Forms.MenuItem mnuAlignCenter;
        private System.Windows.Forms.MenuItem mnuAlignRight;
        private System.Windows.Forms.MenuItem mnuRotateMenu;
        private System.Windows.Forms.MenuItem mnuNinetyCW;
        private System.Windows.Forms.MenuItem mnuNinetyCCW;
        private System.Windows.Forms.MenuItem mnuOneEighty;
        private System.Windows.Forms.MenuItem mnuUndo;

        /// <summary>
        /// Backing delegate for OnNoteEvent. GARVAROEvent.Fire sends it events such as
        /// ImageLoadBegin, ImageLoadEnd, ChangeImageSize, SetFocus and ImageChanged.
        /// </summary>
        private GARVAROEventHandler noteEventHandler = null;
        private EventHandler imageStateChangeHandler = null;
        /// <summary>
        /// The accessors are marked Synchronized, so adding and removing a handler take a lock on
        /// this instance, one call at a time.
        /// </summary>
        public  event GARVAROEventHandler OnNoteEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
            add { noteEventHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
            remove { noteEventHandler -= value; }
        }
        /// <summary>
        /// Raised with empty EventArgs when HandleBoxPersistState is set, when Dirty becomes true,
        /// and after Copy.
        /// </summary>
        public  event EventHandler OnImageStateChange
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
            add { imageStateChangeHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
            remove { imageStateChangeHandler -= value; }
        }

        /// <summary>
        /// Snapshot of the transforms at the last load or save, which SaveImageDirty compares the
        /// crop and rotation against. Being a struct, it is copied on assignment, and its matrix
        /// properties clone, so later edits cannot change it.
        /// </summary>
        public IMAGE_TRANSFORMS _lastSave = new IMAGE_TRANSFORMS();
        /// <summary>
        /// Hash code of the picture object at the last save. Setting SaveImageDirty to true puts 0
        /// here so that the next read reports a change.
        /// </summary>
        public int _lastSaveHash = 0;

        /// <summary>
        /// state of the picture's handlebox
        /// </summary>
        public enum HANDLEBOX
        {
            OFF = 0,
            SCALING = 1,
            CROPPING = 2
        }
        /// <summary>
        /// Alignment options on page
        /// </summary>
        public enum PicAlignOptions
        {
            Left = 0,
            Center = 1,
            Right = 2
        }
        /// <summary>
        /// Transparency options
        /// </summary>
        public enum PicTransparencyOptions
        {
            /// <summary>
            /// MIN and MAX are bounds for clamping rather than choices of their own. MIN shares 0
            /// with NONE and MAX shares 2 with UPPERLEFT, so ChangeTransparency and the
            /// Transparency setter turn any value cast from outside 0 to 2 into NONE or UPPERLEFT.
            /// </summary>
            MIN = 0,
            NONE = 0,
            WHITE = 1,
            UPPERLEFT = 2,
            MAX = 2 // NOTE: must equal to highest possible value
        }
        /// <summary>
        /// Transform enum based on whether or not to include scale transform
        /// </summary>
        public enum TRANSFORM
        {
            /// <summary>
            /// EXCLUDE_SCALE gives the crop turned but at the image's own pixel size, as SaveImage
            /// uses. INCLUDE_SCALE also applies the scale matrix, giving the size the picture shows
            /// at.
            /// </summary>
            EXCLUDE_SCALE = 0,
            INCLUDE_SCALE = 1
        }

        /// <summary>
        /// A value type: assigning it, pushing it on the undo stack or storing it in _lastSave
        /// copies every field. The two Matrix fields are still shared by such copies. However, the
        /// Rotation and Scale properties clone on both get and set, so no copy's matrix is ever
        /// changed in place, and every saved copy keeps the values it had.
        /// </summary>
        public struct IMAGE_TRANSFORMS
        {
            private System.Drawing.Drawing2D.Matrix mRotation;
            public System.Drawing.Drawing2D.Matrix Rotation
            {
                // The field starts null in a fresh struct, so reading Rotation or Scale before
                // LoadImage has set them throws. A caller that changes the returned clone, as the
                // rotate methods do, must assign it back for the change to count.
                get { return mRotation.Clone(); }
                set { mRotation = value.Clone(); }
            }

            private System.Drawing.Drawing2D.Matrix mScale;
            public System.Drawing.Drawing2D.Matrix Scale
            {
                get { return mScale.Clone(); }
                set { mScale = value.Clone(); }
            }

            /// <summary>
            /// The part of the source image that is shown, in the image's own unturned pixels.
            /// LoadImage sets it to the whole image, and CropDrag keeps it inside the image.
            /// </summary>
            private System.Drawing.Rectangle rCrop;
            public System.Drawing.Rectangle Crop
            {
                get { return rCrop; }
                set { rCrop = value; }
            }

            /// <summary>
            /// Set to the full image in LoadImage and carried through the clipboard with the other
            /// fields.
            /// </summary>
            private System.Drawing.Rectangle rDest;
            public System.Drawing.Rectangle Dest
            {
                get { return rDest; }
                set { rDest = value; }
            }

            public PicAlignOptions mImageAlignment;
            public PicAlignOptions ImageAlignment
            {
                get { return mImageAlignment; }
                set { mImageAlignment = value; }
            }

            private PicTransparencyOptions m_Transparency;
            public PicTransparencyOptions Transparency
            {
                get { return m_Transparency; }
                set { m_Transparency = value; }
            }

            /// <summary>
            /// The color made transparent when Transparency is UPPERLEFT; ChangeTransparency fills
            /// it from the picture's top-left pixel. WHITE ignores it.
            /// </summary>
            private Color m_TransBGColor;
            public Color TransBGColor
            {
                get { return m_TransBGColor; }
                set { m_TransBGColor = value; }
            }

            private string m_ToolTip;
            public string ToolTip
            {
                get { return m_ToolTip; }
                set { m_ToolTip = value; }
            }

            /// <summary>
            /// The address InvokeURL opens, read and written through CommandPath.
            /// </summary>
            private string m_URL;
            public string URL
            {
                get { return m_URL; }
                set { m_URL = value; }
            }

            /// <summary>
            /// Cleared by LoadImage and by Push on the live transforms.
            /// </summary>
            private bool mDirtyBit;
            public bool DirtyBit
            {
                get { return mDirtyBit; }
                set { mDirtyBit = value; }
            }

            /// <summary>
            /// Push stores the image's current PersistScale here and PopOp writes it back, so undo
            /// restores the scale factor along with the matrices.
            /// </summary>
            private float m_PersistScale;
            public float PersistScale
            {
                get { return m_PersistScale; }
                set { m_PersistScale = value; }
            }
        }

        /// <summary>
        /// GARVAROClipboardImage class: custom image class to save rotation,
        /// crop region information and scaling
        /// </summary>
        [Serializable]
        public class GARVAROClipboardImage : ISerializable
        {
            /// <summary>
            /// The untransformed picture. The transforms travel beside it as plain numbers so that
            /// the receiving box can rebuild the same view.
            /// </summary>
            private Image _origImageWithoutTransforms;
            /// <summary>
            /// Six elements in the order of Matrix.Elements and the Matrix constructor: m11, m12,
            /// m21, m22, dx, dy.
            /// </summary>
            private float[] _scaleElements = new float[6];
            private float[] _rotationElements = new float[6];
            private Rectangle _crop;
            private Rectangle _dest;
            private PicAlignOptions _imageAlignment;
            private PicTransparencyOptions _transparency;
            private Color _transBGColor;
            private string _toolTip;
            private string _URL;
            private float _persistScale;

            /// <summary>
            /// Deserialization constructor: it reads back the keys GetObjectData writes, so a key
            /// renamed in one must be renamed in the other. Floats written with AddValue are read
            /// back through GetDouble, and the color through its ARGB integer.
            /// </summary>
            protected GARVAROClipboardImage(SerializationInfo info, StreamingContext context)
            {
                _origImageWithoutTransforms = (Image)info.GetValue("Image", 
                    typeof(System.Drawing.Image));
                // Keys run from Scale0 to Scale5 and from Rotation0 to Rotation5, matching the
                // writing loop.
                for(int i = 0; i<6; i++)
                {
                    string key;

                    key = string.Format("Scale{0:d}", i);
                    _scaleElements[i] = (float)info.GetDouble(key);
                    key = string.Format("Rotation{0:d}", i);
                    _rotationElements[i] = (float)info.GetDouble(key);
                }
                _imageAlignment = (PicAlignOptions)info.GetInt32("Alignment");
                _transparency = (PicTransparencyOptions)info.GetInt32("Transparency");
                _crop = (Rectangle)info.GetValue("Crop", typeof(System.Drawing.Rectangle));
                _dest = (Rectangle)info.GetValue("Dest", typeof(System.Drawing.Rectangle));
                _transBGColor = Color.FromArgb(info.GetInt32("Color"));
                _toolTip = info.GetString("TT");
                _URL = info.GetString("URL");
                _persistScale = (float)info.GetDouble("Scale");
            }

            /// <summary>
            /// Copies the first six entries of each array, so shorter arrays throw. The image is
            /// kept as given, not copied: Cut passes a clone, while Copy passes the box's own
            /// picture.
            /// </summary>
            public GARVAROClipboardImage(Image img, float[] scaleEle, float[] rotEle, 
                PicAlignOptions imgAlign, PicTransparencyOptions trans, Rectangle crop,
                Rectangle dest, Color color, string tooltip, string url, float persistScale)
            {
                _origImageWithoutTransforms = img;
                for(int i = 0; i<6; i++)
                {
                    _scaleElements[i] = scaleEle[i];
                    _rotationElements[i] = rotEle[i];
                }
                _imageAlignment = imgAlign;
                _transparency = trans;
                _crop = crop;
                _dest = dest;
                _transBGColor = color;
                _toolTip = tooltip;
                _URL = url;
                _persistScale = persistScale;
            }

            public void GetObjectData(SerializationInfo info,  StreamingContext context)
            {
                //special case: only send out what you have recieved
                if(info.MemberCount > 0)
                    return;

                // Names this type and the running assembly, so deserializing builds a
                // GARVAROClipboardImage through the protected constructor.
                info.FullTypeName = this.GetType().FullName;
                info.AssemblyName = Assembly.GetExecutingAssembly().FullName;

                // Keys must match those the protected constructor reads: Image, Scale0 to Scale5,
                // Rotation0 to Rotation5, Alignment, Transparency, Crop, Dest, Color, TT, URL and
                // Scale.
                info.AddValue("Image", _origImageWithoutTransforms, 
                        typeof(System.Drawing.Image));
                for(int i = 0; i<6; i++)
                {
                    string key;

                    key = string.Format("Scale{0:d}", i);
                    info.AddValue(key, _scaleElements[i]);
                    key = string.Format("Rotation{0:d}", i);
                    info.AddValue(key, _rotationElements[i]);
                }
                // Enums go out as integers and come back by a cast, so their numeric values must
                // not change.
                info.AddValue("Alignment", (int)_imageAlignment);
                info.AddValue("Transparency", (int)_transparency);
                info.AddValue("Crop", _crop, 
                        typeof(System.Drawing.Rectangle));
                info.AddValue("Dest", _dest, 
                        typeof(System.Drawing.Rectangle));
                // Stored as one ARGB integer. Color.FromArgb on reading gives an unnamed color
                // with the same channels, so a named color does not compare equal after a round
                // trip.
                info.AddValue("Color", _transBGColor.ToArgb());
                info.AddValue("TT", _toolTip);
                info.AddValue("URL", _URL);
                info.AddValue("Scale", _persistScale);
            }

            /// <summary>
            /// print state of objects for debugging purposes
            /// </summary>
            /// <param name="client">string name of caller</param>
            public void Print(string client)
            {
                GARVAROLogger.Error("Called from "+client);

                GARVAROLogger.Error("GARVAROClipboardImage-Image size: "+_origImageWithoutTransforms.Size.ToString());
                GARVAROLogger.Error("GARVAROClipboardImage-PersistScale: "+_persistScale);
                GARVAROLogger.Error("GARVAROClipboardImage-ImageAlignment: "+_imageAlignment);
                GARVAROLogger.Error("GARVAROClipboardImage-Crop: "+_crop.ToString());
                GARVAROLogger.Error("GARVAROClipboardImage-Dest: "+_dest.ToString());
                for(int i = 0; i<6; i++)
                {
                    GARVAROLogger.Error("ScaleElements["+i+"] "+
                                _scaleElements[i]);
                }
                for(int i = 0; i<6; i++)
                {
                    GARVAROLogger.Error("RotationElements["+i+"] "+
                                _rotationElements[i]);
                }

                GARVAROLogger.Error("--------------------------------------------------------------------------");
            }

            public Image Image {set{_origImageWithoutTransforms = value;}
                get{return _origImageWithoutTransforms;}}
            /// <summary>
            /// Builds a new Matrix from the stored elements on every read, so the caller owns it
            /// and may change it freely; Rotation works the same way.
            /// </summary>
            public Matrix Scale {get{return
                new Matrix(_scaleElements[0], _scaleElements[1],
                            _scaleElements[2], _scaleElements[3],
                            _scaleElements[4], _scaleElements[5]);}}
            public Matrix Rotation {get{return
                new Matrix(_rotationElements[0], _rotationElements[1],
                            _rotationElements[2], _rotationElements[3],
                            _rotationElements[4], _rotationElements[5]);}}
            public Rectangle Crop {set{_crop = value;}
                    get{return _crop;}}
            public Rectangle Dest {set{_dest = value;} 
                    get{return _dest;}}
            public PicAlignOptions ImageAlignment 
                        {set{_imageAlignment = value;}
                        get{return _imageAlignment;}}
            public PicTransparencyOptions Transparency 
                        {set{_transparency = value;}
                        get{return _transparency;}}
            public Color TransBGColor {set{_transBGColor = value;}
                        get{return _transBGColor;}}
            public string ToolTip {set{_toolTip = value;} 
                        get{return _toolTip;}}
            public string URL {set{_URL = value;} 
                        get{return _URL;}}
            public float PersistScale {set{_persistScale = value;} 
                        get{return _persistScale;}}
        }

        /// <summary>
        /// Cursor point at mouse down on a handle. Combined_MouseMove measures every drag step from
        /// it.
        /// </summary>
        private Point m_ptStart = new Point(0, 0);
        private Point m_ptStartLoc = new Point(0,0);
        /// <summary>
        /// picture scale state when dragging
        /// </summary>
        private float m_carryScale = -1.0f;
        /// <summary>
        /// scaling image from non-persist storage
        /// </summary>
        private IMAGE_TRANSFORMS m_ImageTrStart;
        /// <summary>
        /// stores all persistant transforms from client
        /// </summary>
        private IMAGE_TRANSFORMS m_imageTransforms;
        /// <summary>
        /// stores transforms when in different handle mode
        /// for save later
        /// </summary>
        private IMAGE_TRANSFORMS m_saveTransforms;
        /// <summary>
        /// The handle grabbed at mouse down, found by CRectTracker.CursorCheck. RB_NONE means no
        /// handle; ScaleDrag and CropDrag read it to choose which sides move.
        /// </summary>
        private RESIZE_BORDER     m_enRBorder;
        /// <summary>
        /// Rectangle around picture
        /// </summary>
        private Rectangle DrawingRect;
        /// <summary>
        /// current state of the picture's handlebox
        /// </summary>
        private HANDLEBOX m_HandleBoxCurrentState = HANDLEBOX.OFF;
        /// <summary>
        /// whether or not the handlebox is on or off
        /// </summary>
        private HANDLEBOX m_HandleBoxPersistState = HANDLEBOX.OFF;
        /// <summary>
        /// The cursor the control had when built, put back whenever the pointer moves while the
        /// handle box is off.
        /// </summary>
        private Cursor m_defaultCursor;
        /// <summary>
        /// Image and scaling state
        /// </summary>
        private GARVAROImage m_GARVAROImage; 

        /// <summary>
        /// stack of state transition in picture
        /// </summary>
        private System.Collections.Stack m_opsStack;
        /// <summary>
        /// is the picture currently exposed
        /// </summary>
        private bool m_bExposed = false;
        /// <summary>
        /// whether or not mouse is down and dragging currently
        /// </summary>
        private bool m_bDragging = false;
        /// <summary>
        /// size of picture
        /// </summary>
        private Size m_rPictureSize;
        /// <summary>
        /// picture base placement location
        /// </summary>
        private Point m_rPictureLoc;    // Points to location of the image
        /// <summary>
        /// context menus that pop up for picture
        /// </summary>
        private System.Windows.Forms.ContextMenu mnuContextMenu;
        /// <summary>
        /// url tool tip for button press directive
        /// </summary>
        private System.Windows.Forms.ToolTip m_ToolTip;
        /// <summary>
        /// use single or double click
        /// </summary>
        private bool m_bUseSingleClick;
        private bool        m_bDirty;
        /// <summary>
        /// Set only by the third constructor. GARVARORequest.Invoke through it may return null,
        /// which MaxWidth, MaxHeight, GetMaxSize and Expose treat as no answer.
        /// </summary>
        private IPSNRequest m_reqChain;

        private void CreateToolTip()
        {
            try
            {
                // The tooltip is built once; later calls change nothing while one exists. The
                // delays are in milliseconds.
                if (m_ToolTip == null)
                {
                    m_ToolTip = new ToolTip();

                    m_ToolTip.AutoPopDelay = 5000;
                    m_ToolTip.InitialDelay = 500;
                    m_ToolTip.ReshowDelay  = 100;
                    m_ToolTip.ShowAlways   = true;
                    m_ToolTip.Active       = true;
                    SetToolTip(m_imageTransforms.ToolTip);
                }
            }
            catch(Exception e)
            {
                GARVAROLogger.Error(e);
            }
        }

        private void SetToolTip(string sTip)
        {
            try
            {
                // Before CreateToolTip has run, or after DestroyToolTip, there is no tooltip and
                // nothing happens.
                if (m_ToolTip != null)
                {
                    m_ToolTip.SetToolTip(this, m_imageTransforms.ToolTip);
                }
            }
            catch(Exception e)
            {
                GARVAROLogger.Error(e);
            }
        }

        private void DestroyToolTip()
        {
            try
            {
                // Called when the box stops being exposed. Setting the field to null lets
                // CreateToolTip build a fresh tooltip later.
                if (m_ToolTip != null)
                {
                    m_ToolTip.Active = false;
                    Safe.Dispose(m_ToolTip);
                    m_ToolTip = null;
                }
            }
            catch(Exception e)
            {
                GARVAROLogger.Error(e);
            }
        }
#endregion

        public GARVAROPictBox()
        {
            // InitializeComponent must come before init, which touches mnuUndo; all three
            // constructors keep this order.
            InitializeComponent();
            init();
        }

        public GARVAROPictBox(Form parent)
        {
            InitializeComponent();
            // Parent is set before init so that the methods calling Parent.CreateGraphics, such as
            // MaxWidth and AdjustScaling, have a window to measure.
            this.Parent = parent;
            init();
        }

        public GARVAROPictBox(IPSNRequest theChain)
        {
            // The only constructor that sets the request chain; with the other two, requests go
            // through a null chain.
            m_reqChain = theChain;
            InitializeComponent();
            init();
        }

        private void init()
        {
            // The cursor at this point becomes the default that Combined_MouseMove restores.
            m_defaultCursor = this.Cursor;
            m_HandleBoxCurrentState = HANDLEBOX.OFF;
            m_HandleBoxPersistState = HANDLEBOX.OFF;
            m_opsStack = new System.Collections.Stack();
            mnuUndo.Enabled = false;
            // Writes into m_imageTransforms, so a new box centers its picture until told
            // otherwise; LoadImage keeps this alignment.
            ImageAlignment = PicAlignOptions.Center;
        }

        //---------------------------------------------------------
        public void Unload()
        {
            // base.Dispose(true) calls the UserControl implementation directly, passing over this
            // class's own Dispose(bool) override, which does nothing.
            if( components != null )
            {
                components.Dispose();
            }
            base.Dispose( true );
            _DisposableCounter.OnDispose();
        }

		private static bool IsImageFile(string sFile)
		{
			bool           bResult = false;
			string         sExtension;

			// The comparison is case-insensitive. The extension from Path.GetExtension is compared
			// against each entry of NoteImage.s_ImageExts, and the first match ends the search.
			sExtension = System.IO.Path.GetExtension(sFile);

			foreach (string sExt in NoteImage.s_ImageExts)
			{
				if (string.Compare(sExt, sExtension, true) == 0)
				{
					bResult = true;
					break;
				}
			}

			return bResult;
		}

        private int MaxWidth()
        {
            // Stays 0 if anything throws, such as a box with no Parent; the error is logged and 0
            // is returned.
            int iResult = 0;
            Graphics g = null;
            
            try
            {
                g = Parent.CreateGraphics();

                float fMaxCalc = m_maxInchesWidth * g.DpiX;

                // The maximum is the smaller of the size the request chain reports and 6 inches at
                // the screen DPI. Example: at 96 dpi that is at most 576 px. If the chain gives no
                // answer, only the 6 inches limit it, as in GetMaxSize.
                iResult = Math.Min(((Size)(GARVARORequest.Invoke(m_reqChain, this, GARVARORequestID.GetMaxSize) ?? new Size(Int32.MaxValue, Int32.MaxValue))).Width, (int)Math.Round(fMaxCalc));
            }
            catch(Exception e)
            {
                GARVAROLogger.Error("GARVAROPictBox:MaxWidth", e);
            }
            finally
            {
                Safe.Dispose(g);
            }
            return iResult;
        }

        private int MaxHeight()
        {
            int iResult = 0;
            Graphics g = null;

            try
            {
                g = Parent.CreateGraphics();

                // Works as MaxWidth does, but with the vertical DPI: at 96 dpi, 6 inches is 576
                // pixels, and the host's reported height wins when it is smaller.
                float fMaxCalc = m_maxInchesHeight * g.DpiY;

                iResult = Math.Min(((Size)(GARVARORequest.Invoke(m_reqChain, this, GARVARORequestID.GetMaxSize) ?? new Size(Int32.MaxValue, Int32.MaxValue))).Height, (int)Math.Round(fMaxCalc));
            }
            catch(Exception e)
            {
                GARVAROLogger.Error("GARVAROPictBox:MaxHeight", e);
            }
            finally
            {
                Safe.Dispose(g);
            }
            return iResult;
        }

        private void AdjustSize(bool bCropping)
        {
            // The wanted control size is the picture plus the margins, so a 300 by 200 picture
            // asks for 312 by 212.
            int nXSizer = m_rPictureSize.Width + HORIZONTAL_MARGIN;
            int nYSizer = m_rPictureSize.Height + VERTICAL_MARGIN;
            bool bSize = false;

            // if image is smaller than permitted size-bound
            // resize control to fit.
            if (Parent != null)
            {
                // Only a size that differs from the parent's in either direction is reported; with
                // no Parent, nothing is ever reported.
                if (nXSizer != Parent.Size.Width)
                    bSize = true;
                if (nYSizer != Parent.Size.Height)
                    bSize = true;
            }

            // While cropping, the height also grows by the picture's top offset, YLOC, so 212
            // becomes 218 in the example.
            if (bCropping)
            {
                nYSizer += m_rPictureLoc.Y;
            }

            if (bSize)
            {
                Rectangle cRect = new Rectangle(0, 0, nXSizer, nYSizer);
                // The host gets a rectangle at 0,0 with the wanted size and does any resizing;
                // this method never sets Size itself.
                GARVAROEvent.Fire(noteEventHandler, this, new GARVAROEventArgs(GARVAROEventID.ChangeImageSize, cRect));
            }
        }

        private void AlignImage()
        {
            // Places the picture from m_rPictureSize, so that size must be current first. Center
            // uses integer halves: a control 400 wide and a picture 301 wide give x = 200 - 150 =
            // 50. Right leaves 4 pixels on the right: 400 - 4 - 301 = 95.
            switch (m_imageTransforms.ImageAlignment)
            {
                case PicAlignOptions.Left:
                    m_rPictureLoc = new Point(YLOC, YLOC);
                    break;
                case PicAlignOptions.Center:
                    int ixLoc = (this.Width / 2) - (m_rPictureSize.Width / 2);
                    m_rPictureLoc = new Point(ixLoc, YLOC);
                    break;
                case PicAlignOptions.Right:
                    int ixLoc2 = (this.Width - 4) - 
                        m_rPictureSize.Width;
                    m_rPictureLoc = new Point(ixLoc2, YLOC);
                    break;
            }
            // The drawing rectangle is one pixel larger on every side. The handle box and its
            // tracker handles are drawn along it, and CursorCheck hit-tests against it.
            DrawingRect = new Rectangle(m_rPictureLoc.X - 1, 
                m_rPictureLoc.Y - 1, 
                m_rPictureSize.Width + 2, 
                m_rPictureSize.Height + 2);
        }

        private void Push(IMAGE_TRANSFORMS it)
        {
            if (m_opsStack == null)
                m_opsStack = new System.Collections.Stack();
            // it is the caller's struct copied, so storing the current PersistScale here changes
            // only the pushed entry. The stack holds boxed copies, and because the matrix
            // properties clone, later edits leave those copies as they were.
            it.PersistScale = m_GARVAROImage.PersistScale;
            m_opsStack.Push(it);
            // Clears the flag on the live transforms, not on the pushed copy.
            m_imageTransforms.DirtyBit = false;
        }

        private Matrix GetTransform()
        {
            // Maps the drag-start crop, in image pixels, to the picture as shown: rotation, then
            // scale, then a shift that puts the smallest transformed corner at 0,0. Example: a
            // crop of 0,0,100,50 turned 90 degrees at scale 1 puts the corners at (0,0), (0,100),
            // (-50,100) and (-50,0), so the shift is +50 in x and 0 in y.
            Matrix mTransform = m_imageTransforms.Rotation;
            mTransform.Multiply(m_imageTransforms.Scale, 
                MatrixOrder.Append);

            Point[] points = new Point[] {
                                             new Point(m_ImageTrStart.Crop.Left,
                                             m_ImageTrStart.Crop.Top),
                                             new Point(m_ImageTrStart.Crop.Right,
                                             m_ImageTrStart.Crop.Top),
                                             new Point(m_ImageTrStart.Crop.Right,
                                             m_ImageTrStart.Crop.Bottom),
                                             new Point(m_ImageTrStart.Crop.Left,
                                             m_ImageTrStart.Crop.Bottom)
                                         };
            mTransform.TransformPoints(points);
            Size sizeRec =
                new Size(System.Math.Abs(points[2].X - points[0].X),
                System.Math.Abs(points[2].Y - points[0].Y));
            float minX =
                System.Math.Min(points[0].X,
                System.Math.Min(points[1].X,
                System.Math.Min(points[2].X, points[3].X)));
            float minY =
                System.Math.Min(points[0].Y,
                System.Math.Min(points[1].Y,
                System.Math.Min(points[2].Y, points[3].Y)));
            mTransform.Translate(-minX, -minY, MatrixOrder.Append);
            return mTransform;
        }

        //---------------------------------------------------------
        private void AdjustScaling()
        {
            Graphics g = null;

            try
            {
                // Leaves PersistScale unchanged when there is no picture.
                if (m_GARVAROImage.Image == null)
                {
                    return;
                }

                // The picture's size in inches, treating any resolution under 72 dpi as 72, times
                // the screen DPI gives its natural screen size. Example: 1000 by 500 pixels at 300
                // dpi is 3.33 by 1.67 inches, which is 320 by 160 pixels at 96 dpi, so
                // PersistScale = 0.32.
                float horzRes = Math.Max(72.0f, m_GARVAROImage.Image.HorizontalResolution);
                float vertRes = Math.Max(72.0f, m_GARVAROImage.Image.VerticalResolution);
                float width   = (float)m_GARVAROImage.Image.Width / horzRes;
                float height  = (float)m_GARVAROImage.Image.Height / vertRes;

                g = Parent.CreateGraphics();

                width  *= g.DpiX;
                height *= g.DpiY;

                m_GARVAROImage.PersistScale = width / (float)m_GARVAROImage.Image.Width;

                float num = height / (float)m_GARVAROImage.Image.Height;
    
                // Taking the smaller of the two ratios keeps the picture's shape when its
                // horizontal and vertical resolutions differ.
                m_GARVAROImage.PersistScale = Math.Min(num, 
                                                   m_GARVAROImage.PersistScale);

                int iMaxWidth  = MaxWidth();
                int iMaxHeight = MaxHeight();

                // If the picture is too wide for the maximum less the margin, the scale shrinks by
                // that ratio and the height shrinks with it, so the height test below sees the new
                // height. Example: 1200 by 600 at 72 dpi shows as 1600 by 800 at scale 1.333. With
                // a 576 maximum the ratio is 564 / 1600, giving scale 0.47 and height 282, which
                // then passes.
                if (width > iMaxWidth - HORIZONTAL_MARGIN)
                {
                    m_GARVAROImage.PersistScale *= (float)(iMaxWidth - HORIZONTAL_MARGIN) / 
                                               width;
                    height *= (float)(iMaxWidth - HORIZONTAL_MARGIN) / width;
                }

                // Can only shrink further: Math.Min keeps the width-based scale when it is already
                // smaller.
                if (height > iMaxHeight - VERTICAL_MARGIN)
                {
                    float othernum = m_GARVAROImage.PersistScale * 
                                     ((float)(iMaxHeight - VERTICAL_MARGIN) / height);
                    m_GARVAROImage.PersistScale = Math.Min(othernum, 
                                                       m_GARVAROImage.PersistScale);
                }
            }
            catch(Exception e)
            {
                GARVAROLogger.Error("GARVAROPictBox:AdjustScaling", e);
            }
            finally
            {
                Safe.Dispose(g);
            }
        }

        //---------------------------------------------------------
        private void AdjustScaling(Size newSize)
        {
            try
            {
                // Recovers the scale now shown and fits it into newSize less the margins, in the
                // same two steps as the DPI-based AdjustScaling.
                if (m_GARVAROImage.Image == null)
                {
                    return;
                }

                // apply trasform to image
                Image bmpTmpImg = Transform(TRANSFORM.INCLUDE_SCALE);
                float width = (float)bmpTmpImg.Width;
                float height = (float)bmpTmpImg.Height;
                
                // calculate translated point locations
                Point[] points = new Point[] {
                    new Point(0, 0),
                    new Point(m_GARVAROImage.Image.Width, 0),
                    new Point(m_GARVAROImage.Image.Width, m_GARVAROImage.Image.Height),
                    new Point(0, m_GARVAROImage.Image.Height)
                };
                // Turning the whole image by the rotation alone gives the unscaled size to divide
                // by. Corner 2 maps to the opposite corner, so for the quarter and half turns the
                // rotate methods apply, its absolute coordinates are the turned width and height:
                // 200 by 100 turned 90 degrees gives (-100, 200), so 100 by 200.
                Matrix mTransform = m_imageTransforms.Rotation;
                mTransform.TransformPoints(points);
                Size sizeRec = new Size(System.Math.Abs(points[2].X), 
                                        System.Math.Abs(points[2].Y));

                // Rendered size divided by this unscaled size gives back the current scale, and
                // the smaller of the two ratios is kept.
                int imageWidth = sizeRec.Width;
                int imageHeight = sizeRec.Height;

                //calculate scaled width/height
                m_GARVAROImage.PersistScale = width / imageWidth;
                float num = height / imageHeight;
    
                m_GARVAROImage.PersistScale = Math.Min(num, 
                                                   m_GARVAROImage.PersistScale);

                int maxWidth = newSize.Width;
                int maxHeight = newSize.Height;

                if (width > maxWidth - HORIZONTAL_MARGIN)
                {
                    m_GARVAROImage.PersistScale *= (float)(maxWidth - HORIZONTAL_MARGIN) / 
                                               width;
                    height *= (float)(maxWidth - HORIZONTAL_MARGIN) / width;
                }

                if (height > maxHeight - VERTICAL_MARGIN)
                {
                    float othernum = m_GARVAROImage.PersistScale * 
                                     ((float)(maxHeight - VERTICAL_MARGIN) / height);
                    m_GARVAROImage.PersistScale = Math.Min(othernum, 
                                                       m_GARVAROImage.PersistScale);
                }
            }
            catch(Exception e)
            {
                GARVAROLogger.Error(e);
            }
        }

        //---------------------------------------------------------
        private void UpdateHandleBox(System.Drawing.Graphics g)
        {
            // Cropping draws a black dotted outline 4 pixels wide; scaling draws a red one 2
            // pixels wide.
            bool bCropping = m_HandleBoxCurrentState == HANDLEBOX.CROPPING;
            using (Pen pen = new Pen (bCropping ? Color.Black : Color.Red, 2.0f))
            {
                pen.DashStyle = DashStyle.Dot;
                pen.Width = bCropping ? (pen.Width*2.0f) : pen.Width;
                // Rebuilt from the current location and size so the outline follows the picture
                // even between AlignImage calls.
                DrawingRect = new Rectangle(m_rPictureLoc.X - 1, 
                                            m_rPictureLoc.Y - 1, 
                                            m_rPictureSize.Width + 2, 
                                            m_rPictureSize.Height + 2);
                g.DrawRectangle(pen, DrawingRect);
                GetTracker().DrawSelectionTrackers(DrawingRect, g);
            }
        }

        //---------------------------------------------------------
        private void UpdateHandleBox()
        {
            // Draws at once on a Graphics of its own, outside any paint event, and disposes it
            // afterwards.
            using (Graphics g = this.CreateGraphics())
            {
                UpdateHandleBox(g);
            }
        }

        private Size GetTransformedSize(TRANSFORM scale)
        {
            // Gives the size of the crop after the rotation, and after the scale when asked,
            // measured between corners 0 and 2 of the turned rectangle. The rotate methods turn by
            // 90, 180 or 270 degrees, for which those corners span the whole shape. Example: a 200
            // by 100 crop turned 90 degrees at scale 0.5 maps (200,100) to (-50,100), giving 50 by
            // 100. Returns 0 by 0 with no picture or on an exception.
            GARVAROLogger.Debug("Transform");

            Size resSize = new Size(0, 0);

            // if no image exists, ignore
            if (Image != null)
            {
                try
                {
                    //apply transforms
                    Matrix mTransform = m_imageTransforms.Rotation;
                    // Append puts the scale after the rotation, the same order DrawImage and
                    // Transform use.
                    if (scale == TRANSFORM.INCLUDE_SCALE)
                    {
                        mTransform.Multiply(m_imageTransforms.Scale, 
                            MatrixOrder.Append);
                    }

                    Size actualSize = new Size(
                                m_imageTransforms.Crop.Width,
                                m_imageTransforms.Crop.Height);
                    Point[] points = new Point[] {
                                        new Point(0, 0),
                                        new Point(actualSize.Width, 0),
                                        new Point(actualSize.Width, actualSize.Height),
                                        new Point(0, actualSize.Height)
                                     };
                    mTransform.TransformPoints(points);
            
                    resSize = new Size(
                                System.Math.Abs(points[2].X - points[0].X), 
                                System.Math.Abs(points[2].Y - points[0].Y));
                }
                catch (Exception e)
                {
                    GARVAROLogger.Error("Transform", e);
                }
            }

            return resSize;
        }

        //---------------------------------------------------------
        public Image Transform(TRANSFORM scale)
        {
            GARVAROLogger.Debug("Transform");

            // Renders the crop as it shows into a new bitmap, which the caller owns and must
            // dispose. Returns null with no picture or when drawing fails.
            Bitmap bmpResImg = null;

            // if no image exists, ignore
            if (m_GARVAROImage.Image != null)
            {
                try
                {
                    //apply transforms
                    Matrix mTransform = m_imageTransforms.Rotation;
                    if (scale == TRANSFORM.INCLUDE_SCALE)
                    {
                        mTransform.Multiply(m_imageTransforms.Scale, 
                            MatrixOrder.Append);
                    }

                    Size actualSize = new Size(
                                m_imageTransforms.Crop.Width,
                                m_imageTransforms.Crop.Height);
                    Point[] points = new Point[] {
                                        new Point(0, 0),
                                        new Point(actualSize.Width, 0),
                                        new Point(actualSize.Width, actualSize.Height),
                                        new Point(0, actualSize.Height)
                                     };
                    mTransform.TransformPoints(points);
            
                    Size sizeRec = new Size(
                                System.Math.Abs(points[2].X - points[0].X), 
                                System.Math.Abs(points[2].Y - points[0].Y));
    
                    // The bitmap has the turned, and possibly scaled, size and keeps the source
                    // picture's DPI.
                    bmpResImg = new Bitmap(sizeRec.Width, sizeRec.Height);
                    bmpResImg.SetResolution(
                        m_GARVAROImage.Image.HorizontalResolution,
                        m_GARVAROImage.Image.VerticalResolution);
                    float x = System.Math.Min(points[0].X, 
                                System.Math.Min(points[1].X, 
                                    System.Math.Min(points[2].X, points[3].X)));
                    float y = System.Math.Min(points[0].Y, 
                                System.Math.Min(points[1].Y, 
                                    System.Math.Min(points[2].Y, points[3].Y)));
                    // Shifting by the smallest corner moves the turned picture, which may lie at
                    // negative coordinates, fully into the bitmap. The source crop is drawn into a
                    // crop-sized destination at 0,0, and the Graphics transform turns and scales
                    // it.
                    mTransform.Translate(-x, -y, MatrixOrder.Append);

                    Graphics gr = Graphics.FromImage(bmpResImg);
                    gr.InterpolationMode = InterpolationMode.High;
                    gr.Transform = mTransform;

                    Rectangle destRec = new Rectangle(0, 0, actualSize.Width, actualSize.Height);
                    gr.DrawImage(m_GARVAROImage.Image, destRec, // destination rectangle
                        m_imageTransforms.Crop, // source rectangle
                        GraphicsUnit.Pixel);
                    gr.Dispose();
                }
                catch (Exception e)
                {
                    GARVAROLogger.Error("Transform", e);
                }
            }

            return bmpResImg;
        }

        //---------------------------------------------------------
        public virtual MenuItem[] GetNoteMenuItems()
        {
            // Wraps the box's own menu items in a Picture Tools item for the host's menu.
            // SetMenuChecks runs first so that checks and enabled states are current, and an item
            // whose text is a single dash shows as a separator.
            MenuItem[] arrReturn = new MenuItem[] { null };
            MenuItem coreMenu = new MenuItem("Picture Tools");
            coreMenu.MenuItems.AddRange(
                new MenuItem[] { 
                                    mnuImgScale, 
                                    mnuCrop,
                                    mnuAlignment,
                                    mnuRotateMenu,
                                    mnuUndo,
                                    new MenuItem("-"),
                                    mnuPictureProperties
                               });
            SetMenuChecks();
            arrReturn[0] = coreMenu;
            return arrReturn;

        }

        //---------------------------------------------------------
        public void ParentResize(Rectangle cRect)
        {
            // The width is taken as given, and a height above the margin is capped at the
            // picture's height plus the margin. Example: a 200-tall picture offered 300 gets 212,
            // offered 100 gets 100, and offers of 12 or less pass unchanged.
            int  iWidth = cRect.Width;
            int  iHeight = cRect.Height;

            if (iHeight > VERTICAL_MARGIN)
            {
                if (iHeight > m_rPictureSize.Height + VERTICAL_MARGIN)
                {
                    iHeight = m_rPictureSize.Height + VERTICAL_MARGIN;
                }
            }

            this.Size = new Size(iWidth, iHeight);
            // AlignImage reads Width, so it must follow the new Size.
            AlignImage();

            this.Invalidate();
        }

        //---------------------------------------------------------
        public void ClearImage()
        {
            try
            {
                // Disposes the picture and drops the undo entries with it. HasImage is then false,
                // so painting draws only the background. Failures, such as having no GARVAROImage,
                // are logged.
                Safe.Dispose(m_GARVAROImage.Image);
                m_GARVAROImage.Image = null;
                m_opsStack.Clear();
                this.Invalidate();
            }
            catch(Exception e)
            {
                GARVAROLogger.Error("GARVAROPictBox:ClearImage() ", e);
            }
        }

        //---------------------------------------------------------
        public void LoadImage(GARVAROImage theGARVAROImage, bool bInit)
        {
            // The holder is stored even when it has no picture; in that case the method returns
            // with the transforms, undo stack and size untouched.
            m_GARVAROImage = theGARVAROImage;

            if( m_GARVAROImage.Image == null )
            {
                return;
            }
            if( m_opsStack != null )
            {
                if( m_opsStack.Count > 0 )
                {
                    m_opsStack.Clear();
                }
            }
            try
            {
                // Only a first load recomputes PersistScale from DPI. A reload keeps the scale
                // already stored in the GARVAROImage.
                if (bInit)
                    AdjustScaling();

                //Line Matrix: [1 0 0]
                //             [0 1 0]
                //             [0 0 1]
                m_imageTransforms.Rotation = new System.Drawing.Drawing2D.Matrix();
                // The scale is uniform, PersistScale both ways, and crop and Dest cover the whole
                // image, so a reload drops any earlier turn or crop.
                m_imageTransforms.Scale = new System.Drawing.Drawing2D.Matrix(
                            m_GARVAROImage.PersistScale, 0, 
                            0, m_GARVAROImage.PersistScale, 0, 0);
                m_imageTransforms.Crop = new Rectangle(0, 0, 
                            m_GARVAROImage.Image.Width, m_GARVAROImage.Image.Height);
                m_imageTransforms.Dest = new Rectangle(0, 0, 
                            m_GARVAROImage.Image.Width, m_GARVAROImage.Image.Height);
                m_imageTransforms.DirtyBit = false;

                // Only a first load clears transparency, its color and the handle box; a reload
                // keeps them.
                if (bInit == true)
                {
                    m_imageTransforms.Transparency = PicTransparencyOptions.MIN;
                    m_imageTransforms.TransBGColor = Color.Empty; 
                    m_HandleBoxCurrentState = HANDLEBOX.OFF;
                }

                // The size must be known before the alignment below places the picture. The switch
                // repeats AlignImage's placement and also sets the menu checks.
                m_rPictureSize = GetTransformedSize(TRANSFORM.INCLUDE_SCALE);

                switch (m_imageTransforms.ImageAlignment)
                {
                    case PicAlignOptions.Left:
                        m_rPictureLoc = new Point(YLOC, YLOC);
                        mnuAlignCenter.Checked = false;
                        mnuAlignRight.Checked = false;
                        mnuAlignLeft.Checked = true;
                        break;
                    case PicAlignOptions.Center:
                        int ixLoc = (Width / 2) - (m_rPictureSize.Width / 2);
                        m_rPictureLoc = new Point(ixLoc, YLOC);
                        mnuAlignRight.Checked = false;
                        mnuAlignLeft.Checked = false;
                        mnuAlignCenter.Checked = true;
                        break;
                    case PicAlignOptions.Right:
                        int ixLoc2 = (Width - 4) - 
                            m_rPictureSize.Width;
                        m_rPictureLoc = new Point(ixLoc2, YLOC);
                        mnuAlignLeft.Checked = false;
                        mnuAlignCenter.Checked = false;
                        mnuAlignRight.Checked = true;
                        break;
                }

                DrawingRect = new Rectangle(m_rPictureLoc.X - 1, m_rPictureLoc.Y - 1, m_rPictureSize.Width + 2, m_rPictureSize.Height + 2);

                // The control takes the picture size plus 2 for the outline plus the margins, so
                // 300 by 200 gives 314 by 214. AdjustSize then asks the host for the picture plus
                // the margins, between the two load events.
                Size = new Size(DrawingRect.Width + HORIZONTAL_MARGIN, DrawingRect.Height + VERTICAL_MARGIN);

                GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.ImageLoadBegin);
                AdjustSize(false);
                GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.ImageLoadEnd);
                Invalidate();
                // Records this load as the last save for SaveImageDirty; the struct is copied.
                _lastSave = m_imageTransforms;
            }
            catch(Exception e)
            {
                GARVAROLogger.Error(e);
            }
        }

        public void DrawImage(System.Drawing.Graphics g)
        {
            try
            {
                // The Graphics' own transform, such as a zoom from the host, becomes the first
                // step of the drawing matrix.
                Matrix mExtContext = g.Transform.Clone();
                Point[] points = new Point[] {
                                        new Point(0, 0),
                                        new Point(this.Width, 0),
                                        new Point(this.Width, this.Height),
                                        new Point(0, this.Height)
                                    };
                mExtContext.TransformPoints(points);
                Size sizeRec = new Size(
                    System.Math.Abs(points[2].X - points[0].X), 
                    System.Math.Abs(points[2].Y - points[0].Y));

                mExtContext.Translate(-mExtContext.OffsetX, 
                    -mExtContext.OffsetY, MatrixOrder.Prepend);

                // Order of the final matrix: context transform, then rotation, then scale, then
                // the translation below.
                Matrix mTransform = m_imageTransforms.Rotation;
                mTransform.Multiply(mExtContext, MatrixOrder.Prepend);
                mTransform.Multiply(m_imageTransforms.Scale, 
                    MatrixOrder.Append);
    
                Size actualSize = new Size(
                            m_imageTransforms.Crop.Width,
                            m_imageTransforms.Crop.Height);
                points = new Point[] {
                                    new Point(0, 0),
                                    new Point(actualSize.Width, 0),
                                    new Point(actualSize.Width, actualSize.Height),
                                    new Point(0, actualSize.Height)
                                 };
                mTransform.TransformPoints(points);
        
                Size sizeRecAct = new Size(
                            System.Math.Abs(points[2].X - points[0].X), 
                            System.Math.Abs(points[2].Y - points[0].Y));
                // As in Transform, the smallest transformed corner is the amount the picture must
                // be shifted to start at its location.
                float x = System.Math.Min(points[0].X, 
                            System.Math.Min(points[1].X, 
                                System.Math.Min(points[2].X, points[3].X)));
                float y = System.Math.Min(points[0].Y, 
                            System.Math.Min(points[1].Y, 
                                System.Math.Min(points[2].Y, points[3].Y)));
                
                g.InterpolationMode = InterpolationMode.High;

                // The target corner is the picture location plus the Graphics' own offset.
                Point[] point = new Point[] {
            new Point((int)g.Transform.OffsetX+m_rPictureLoc.X, (int)g.Transform.OffsetY+
                m_rPictureLoc.Y)
                };

                // After this, the crop's turned and scaled top-left corner lands at the target.
                mTransform.Translate(-x+point[0].X, -y+point[0].Y, MatrixOrder.Append);

                Rectangle destRec = new Rectangle(new Point(0, 0), actualSize);
                Rectangle srcRec = m_imageTransforms.Crop;

                // In the transparent modes, the chosen color is made transparent in a copy and the
                // copy is laid over the control's BackColor, so hidden pixels show the box's
                // background. Each paint makes and disposes these copies, and the stored picture
                // is never changed.
                if (m_imageTransforms.Transparency == PicTransparencyOptions.WHITE ||
                    m_imageTransforms.Transparency == PicTransparencyOptions.UPPERLEFT)
                {
                    g.Transform = mTransform;

                    // Clone gives a copy to make transparent; a picture that is not a Bitmap gives
                    // null and takes the path further down.
                    Bitmap bmpChk = (Image as Bitmap)?.Clone() as Bitmap; 

                    if (bmpChk != null)
                    {
                        if (m_imageTransforms.Transparency == PicTransparencyOptions.WHITE)
                        {
                            bmpChk.MakeTransparent(Color.White);
                        }
                        else
                        {
                            bmpChk.MakeTransparent(m_imageTransforms.TransBGColor);
                        }

                        // Composed at the image's own size, so srcRec still selects the same
                        // pixels from it.
                        using (Bitmap bmpTmp = new Bitmap(Image.Width, Image.Height))
                        {
                            using (Graphics gTemp = Graphics.FromImage(bmpTmp))
                            {
                                using (SolidBrush brshFill = new SolidBrush(this.BackColor))
                                {
                                    gTemp.FillRectangle(brshFill, new Rectangle(0, 0, Image.Width, Image.Height));
                                }
                                gTemp.DrawImage(bmpChk, new Rectangle(
                                                new Point(0, 0),
                                                Image.Size));
                                // Drawn through the drawing matrix set on g above, so the composed
                                // copy turns and scales like the picture.
                                g.DrawImage(bmpTmp, destRec, srcRec, GraphicsUnit.Pixel);
                            }
                        }
                        Safe.Dispose(bmpChk);
 
                        return;
                    }

                    // For a picture that is not a Bitmap, a Bitmap copy is made transparent and
                    // drawn over a BackColor fill of the destination, both through the drawing
                    // matrix.
                    Bitmap bmpNew = new Bitmap(m_GARVAROImage.Image);

                    if (m_imageTransforms.Transparency == PicTransparencyOptions.WHITE)
                    {
                        bmpNew.MakeTransparent(Color.White);
                    }
                    else
                    {
                        bmpNew.MakeTransparent(m_imageTransforms.TransBGColor);
                    }

                    using (SolidBrush brshFill = new SolidBrush(this.BackColor))
                    {
                        g.FillRectangle(brshFill, destRec);
                    }
 
                    g.DrawImage(bmpNew, destRec, srcRec, GraphicsUnit.Pixel);
                    Safe.Dispose(bmpNew);
                }
                else if (Image.IsAlphaPixelFormat(m_GARVAROImage.Image.PixelFormat)
                         || m_GARVAROImage.Image.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed
                         || m_GARVAROImage.Image.PixelFormat == System.Drawing.Imaging.PixelFormat.Format4bppIndexed
                         || m_GARVAROImage.Image.PixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                {
                    // Pictures with alpha or an indexed palette are first drawn over BackColor
                    // into a bitmap the size they show at. That bitmap is then drawn at the
                    // picture's location, with g keeping its own transform.
                    using(Bitmap bmpTmp = new Bitmap(sizeRecAct.Width, sizeRecAct.Height))
                    {
                        using(Graphics gTemp = Graphics.FromImage(bmpTmp))
                        {
                            using (SolidBrush brshFill = new SolidBrush(this.BackColor))
                            {
                                gTemp.FillRectangle(brshFill, 0, 0, bmpTmp.Width, bmpTmp.Height);
                            }
                            gTemp.SetClip(new Rectangle(
                                        new Point(0, 0),
                                        bmpTmp.Size));
                            // Takes the picture location and the Graphics offset back out of the
                            // matrix so the picture lands at 0,0 in the temporary bitmap.
                            mTransform.Translate(-m_rPictureLoc.X -g.Transform.OffsetX, -m_rPictureLoc.Y -g.Transform.OffsetY, MatrixOrder.Append);
                            gTemp.Transform = mTransform;
                            gTemp.DrawImage(m_GARVAROImage.Image, new Rectangle(new Point(0,0), destRec.Size), srcRec, GraphicsUnit.Pixel);
                            Point srcPt = new Point(
                                m_rPictureLoc.X,
                                m_rPictureLoc.Y);
                            // Drawn at sizeRecAct, the temporary bitmap's own size, so no further
                            // scaling happens.
                            g.DrawImage(bmpTmp, new Rectangle(srcPt, sizeRecAct),
                                new Rectangle(
                                new Point(0, 0),
                                bmpTmp.Size),
                                GraphicsUnit.Pixel);
                        }
                    }
                }
                else
                {
                    // All other formats are drawn straight through the full matrix.
                    g.Transform = mTransform;
                    g.DrawImage(Image, destRec, srcRec, GraphicsUnit.Pixel);
                }
            }
            catch(Exception e)
            {
                GARVAROLogger.Error(e);
            }
        }

        //---------------------------------------------------------
        public void ChangeImageAlignment(PicAlignOptions loc)
        {
            // Unlike the alignment menu handlers, this leaves the menu checks to SetMenuChecks and
            // does not set Dirty.
            m_imageTransforms.ImageAlignment = loc;
            AlignImage();
            this.Invalidate();
        }

		protected override void Dispose( bool disposing )
		{
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mnuCutPicture = new System.Windows.Forms.MenuItem();
			this.mnuCopyPicture = new System.Windows.Forms.MenuItem();
			this.mnuPastePicture = new System.Windows.Forms.MenuItem();
			this.separator1 = new System.Windows.Forms.MenuItem();
			this.mnuPictureProperties = new System.Windows.Forms.MenuItem();
			this.separator2 = new System.Windows.Forms.MenuItem();
			this.mnuImgScale = new System.Windows.Forms.MenuItem();
			this.mnuCrop = new System.Windows.Forms.MenuItem();
			this.mnuAlignment = new System.Windows.Forms.MenuItem();
			this.mnuAlignLeft = new System.Windows.Forms.MenuItem();
			this.mnuAlignCenter = new System.Windows.Forms.MenuItem();
			this.mnuAlignRight = new System.Windows.Forms.MenuItem();
			this.mnuRotateMenu = new System.Windows.Forms.MenuItem();
			this.mnuNinetyCW = new System.Windows.Forms.MenuItem();
			this.mnuNinetyCCW = new System.Windows.Forms.MenuItem();
			this.mnuOneEighty = new System.Windows.Forms.MenuItem();
			this.mnuUndo = new System.Windows.Forms.MenuItem();
			// 
			// mnuCutPicture
			// 
			this.mnuCutPicture.Index = -1;
			this.mnuCutPicture.Text = "Cut Picture";
            this.mnuCutPicture.Click += new System.EventHandler(mnuCutPicture_Click);
			// 
			// mnuCopyPicture
			// 
			this.mnuCopyPicture.Index = -1;
			this.mnuCopyPicture.Text = "Copy Picture";
            this.mnuCopyPicture.Click += new System.EventHandler(mnuCopyPicture_Click);
			// 
			// mnuPastePicture
			// 
			this.mnuPastePicture.Index = -1;
			this.mnuPastePicture.Text = "Paste Picture";
            this.mnuPastePicture.Click += new System.EventHandler(mnuPastePicture_Click);
			// 
			// separator1
			// 
			this.separator1.Index = -1;
			this.separator1.Text = "-";
			// 
			// mnuPictureProperties
			// 
			this.mnuPictureProperties.Index = -1;
			this.mnuPictureProperties.Text = "Picture Properties...";
            this.mnuPictureProperties.Click += new System.EventHandler(mnuPictureProperties_Click);
			// 
			// separator2
			// 
			this.separator2.Index = -1;
			this.separator2.Text = "-";
			// 
			// mnuImgScale
			// 
			this.mnuImgScale.Index = -1;
            this.mnuImgScale.Text = "Resize";
            this.mnuImgScale.Click += new System.EventHandler(mnuScale_Click);
			// 
			// mnuCrop
			// 
			this.mnuCrop.Index = -1;
			this.mnuCrop.Text = "Crop";
            this.mnuCrop.Click += new System.EventHandler(mnuCrop_Click);
			// 
			// mnuAlignment
			// 
			this.mnuAlignment.Index = -1;
            this.mnuAlignment.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this.mnuAlignLeft,
                this.mnuAlignCenter,
                this.mnuAlignRight});
            this.mnuAlignment.Text = "Alignment";
			// 
			// mnuAlignLeft
			// 
			this.mnuAlignLeft.Index = 0;
			this.mnuAlignLeft.Text = "Left";
            this.mnuAlignLeft.Click += new System.EventHandler(mnuAlignLeft_Click);
			// 
			// mnuAlignCenter
			// 
			this.mnuAlignCenter.Index = 1;
			this.mnuAlignCenter.Text = "Center";
            this.mnuAlignCenter.Click += new System.EventHandler(mnuAlignCenter_Click);
			// 
			// mnuAlignRight
			// 
			this.mnuAlignRight.Index = 2;
			this.mnuAlignRight.Text = "Right";
            this.mnuAlignRight.Click += new System.EventHandler(mnuAlignRight_Click);
			// 
			// mnuRotateMenu
			// 
			this.mnuRotateMenu.Index = -1;
            this.mnuRotateMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this.mnuNinetyCW,
                this.mnuNinetyCCW,
                this.mnuOneEighty});
            this.mnuRotateMenu.Text = "Rotate";
			// 
			// mnuNinetyCW
			// 
			this.mnuNinetyCW.Index = 0;
            this.mnuNinetyCW.OwnerDraw = true;
			this.mnuNinetyCW.Text = "90° CW";
            this.mnuNinetyCW.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.mnuNinetyCW_DrawItem);
            this.mnuNinetyCW.Click += new System.EventHandler(mnuNinetyCW_Click);
            this.mnuNinetyCW.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.mnuNinetyCW_MeasureItem);
			// 
			// mnuNinetyCCW
			// 
			this.mnuNinetyCCW.Index = 1;
            this.mnuNinetyCCW.OwnerDraw = true;
			this.mnuNinetyCCW.Text = "90° CCW";
			this.mnuNinetyCCW.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.mnuNinetyCCW_DrawItem);
            this.mnuNinetyCCW.Click += new System.EventHandler(mnuNinetyCCW_Click);
            this.mnuNinetyCCW.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.mnuNinetyCCW_MeasureItem);
			// 
			// mnuOneEighty
			// 
			this.mnuOneEighty.Index = 2;
			this.mnuOneEighty.Text = "180°";
            this.mnuOneEighty.Click += new System.EventHandler(mnuOneEighty_Click);
			// 
			// mnuUndo
			// 
			this.mnuUndo.Index = -1;
			this.mnuUndo.Text = "Undo";
            this.mnuUndo.Click += new System.EventHandler(mnuUndo_Click);
			// 
			// GARVAROPictBox
			// 
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(111)));
			this.Location = new System.Drawing.Point(300, 300);
			this.Name = "GARVAROPictBox";
			this.Size = new System.Drawing.Size(104, 66);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.GARVAROPictBox_DragEnter);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.GARVAROPictBox_MouseUp);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.GARVAROPictBox_Paint);
            this.MouseEnter += new System.EventHandler(this.GARVAROPictBox_MouseEnter);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.GARVAROPictBox_DragDrop);
            this.DoubleClick += new System.EventHandler(this.GARVAROPictBox_DoubleClick);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.GARVAROPictBox_MouseMove);
            this.MouseLeave += new System.EventHandler(this.GARVAROPictBox_MouseLeave);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.GARVAROPictBox_MouseDown);

		}
		#endregion

        //---------------------------------------------------------
        private void SetMenuChecks()
        {
            int iNoteType = (int)GARVARORequest.Invoke(m_reqChain, this, GARVARORequestID.GetNoteType);
            bool bNotSupported = true;

            if (m_opsStack.Count < 1 || bNotSupported)
            {
                mnuUndo.Enabled = false;
            }
            else
            {
                mnuUndo.Enabled = true;
            }

		    // enable/disable menu Paste

			IDataObject iData = Clipboard.GetDataObject();
			mnuPastePicture.Enabled = CanDrop(iData) && ! bNotSupported;


            // The persistent handle state picks which of Resize and Crop is checked; at most one
            // of them is.
            if(HandleBoxPersistState == HANDLEBOX.SCALING)
            {
                mnuCrop.Checked = false;
                mnuImgScale.Checked = true;
            }
            else if(HandleBoxPersistState == HANDLEBOX.CROPPING)
            {
                mnuImgScale.Checked = false;
                mnuCrop.Checked = true;
            }
            else
            {
                mnuImgScale.Checked = false;
                mnuCrop.Checked = false;
            }

            // Exactly one alignment item is checked, matching the picture's alignment.
            switch (ImageAlignment)
            {
                case PicAlignOptions.Left:
                    mnuAlignCenter.Checked = false;
                    mnuAlignRight.Checked = false;
                    mnuAlignLeft.Checked = true;
                    break;
                case PicAlignOptions.Center:
                    mnuAlignLeft.Checked = false;
                    mnuAlignRight.Checked = false;
                    mnuAlignCenter.Checked = true;
                    break;
                case PicAlignOptions.Right:
                    mnuAlignLeft.Checked = false;
                    mnuAlignCenter.Checked = false;
                    mnuAlignRight.Checked = true;
                    break;
            }

            // Apply the 'status' drawing variables to the menu items
            mnuAlignCenter.Enabled = ! bNotSupported;
            mnuAlignLeft.Enabled = ! bNotSupported;
            mnuAlignRight.Enabled = ! bNotSupported;
            mnuCrop.Enabled = ! bNotSupported;
            mnuNinetyCW.Enabled = ! bNotSupported;
            mnuOneEighty.Enabled = ! bNotSupported;
            mnuNinetyCCW.Enabled = ! bNotSupported;
            mnuImgScale.Enabled = ! bNotSupported;
            mnuCrop.Enabled = ! bNotSupported;
            mnuAlignment.Enabled = ! bNotSupported;
            mnuRotateMenu.Enabled = ! bNotSupported;
            mnuPictureProperties.Enabled = ! bNotSupported;
            mnuCutPicture.Enabled = ! bNotSupported;
        }

        //---------------------------------------------------------
        private void mnuContextMenu_Popup(object sender, System.EventArgs e)
        {
            // Refreshes checks and enabled states just before the menu shows.
            SetMenuChecks();
        }

        //---------------------------------------------------------
        public void RotateOneEighty()
        {
            // The order matters. The undo entry is pushed before the rotation changes, the size is
            // recomputed before AdjustSize and AlignImage use it, and the host size request sits
            // between ImageLoadBegin and ImageLoadEnd. The calls to WND.SetRedraw bracket the
            // whole change.
            WND.SetRedraw(this.Handle, false);
            Push(m_imageTransforms);

            GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.ImageLoadBegin);

            Matrix mTransform = m_imageTransforms.Rotation;
            // Append applies the half turn after any earlier rotation, so turns add up; the clone
            // from the getter must be assigned back.
            mTransform.Rotate(180, MatrixOrder.Append);
            m_imageTransforms.Rotation = mTransform;

            m_rPictureSize = GetTransformedSize(TRANSFORM.INCLUDE_SCALE);
            AdjustSize(false);
            AlignImage();

            GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.ImageLoadEnd);
            Dirty = true;
            WND.SetRedraw(this.Handle, true);

            Invalidate();
        }

        //---------------------------------------------------------
        private void mnuOneEighty_Click(object sender, System.EventArgs e)
        {
            RotateOneEighty();
        }

        //---------------------------------------------------------
        public void Rotate90CCW()
        {
            WND.SetRedraw(this.Handle, false);
            Push(m_imageTransforms);

            GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.ImageLoadBegin);

            Matrix mTransform = m_imageTransforms.Rotation;
            // Same steps as RotateOneEighty. Appending 270 degrees gives a quarter turn the other
            // way from RotateNinetyCW, so a 300 by 200 picture becomes 200 by 300.
            mTransform.Rotate(270, MatrixOrder.Append);
            m_imageTransforms.Rotation = mTransform;

            m_rPictureSize = GetTransformedSize(TRANSFORM.INCLUDE_SCALE);
            AdjustSize(false);
            AlignImage();

            GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.ImageLoadEnd);
            Dirty = true;
            WND.SetRedraw(this.Handle, true);

            Invalidate();
        }

        //---------------------------------------------------------
        private void mnuNinetyCCW_Click(object sender, System.EventArgs e)
        {
            Rotate90CCW();
        }

        //---------------------------------------------------------
        public void RotateNinetyCW()
        {
            WND.SetRedraw(this.Handle, false);
            Push(m_imageTransforms);

            GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.ImageLoadBegin);

            Matrix mTransform = m_imageTransforms.Rotation;
            // Appends a 90-degree turn; GetTransformedSize then swaps width and height, so 300 by
            // 200 becomes 200 by 300.
            mTransform.Rotate(90, MatrixOrder.Append);
            m_imageTransforms.Rotation = mTransform;

            m_rPictureSize = GetTransformedSize(TRANSFORM.INCLUDE_SCALE);
            AdjustSize(false);
            AlignImage();

            GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.ImageLoadEnd);
            Dirty = true;
            WND.SetRedraw(this.Handle, true);

            Invalidate();
        }

        //---------------------------------------------------------
        private void mnuNinetyCW_Click(object sender, System.EventArgs e)
        {
            RotateNinetyCW();
        }

        //---------------------------------------------------------
        private void mnuCrop_Click(object sender, System.EventArgs e)
        {
            // Toggles cropping. Both branches go through the HandleBoxPersistState setter, which
            // raises OnImageStateChange.
            if (HandleBoxPersistState != HANDLEBOX.CROPPING)
            {
                HandleBoxPersistState = HANDLEBOX.CROPPING;
                Crop_Selected();    
            }
            else
            {
                HandleBoxPersistState = HANDLEBOX.OFF;
            }
        }

        //---------------------------------------------------------
        public void Scale_Selected()
        {
            // Sets the state used for drawing and for mouse handling. Invalidate queues a repaint,
            // and UpdateHandleBox draws the box at once.
            m_HandleBoxCurrentState = HANDLEBOX.SCALING;

            this.Invalidate();
            UpdateHandleBox();
        }

        //---------------------------------------------------------
        public void Crop_Selected()
        {
            // Moving from scaling to cropping copies the transforms into m_saveTransforms; the
            // struct assignment is a full copy.
            if (m_HandleBoxCurrentState == HANDLEBOX.SCALING)
            {
                m_saveTransforms = m_imageTransforms;
            }
            m_HandleBoxCurrentState = HANDLEBOX.CROPPING;
            
            this.Invalidate();
            UpdateHandleBox();
        }

        //---------------------------------------------------------
        public void TurnOffHandles()
        {
            m_HandleBoxCurrentState = HANDLEBOX.OFF;

            this.Invalidate();
            UpdateHandleBox();
        }

        //---------------------------------------------------------
        private void mnuScale_Click(object sender, System.EventArgs e)
        {
            // Same toggle as mnuCrop_Click, for the Resize item.
            if(HandleBoxPersistState != HANDLEBOX.SCALING)
            {
                HandleBoxPersistState = HANDLEBOX.SCALING;
                Scale_Selected();    
            }
            else
            {
                HandleBoxPersistState = HANDLEBOX.OFF;
            }
        }

        //---------------------------------------------------------
        private void Combined_MouseDown(  object sender, 
                                          MouseEventArgs e, 
                                          Point cursorLoc,
                                          Control whoGetsCapture)
        {
            // Only the left button starts anything, and only while a picture is shown.
            if (e.Button != MouseButtons.Left || !HasImage)
            {
                return;
            }

            m_enRBorder = RESIZE_BORDER.RB_NONE;
            // Handles are hit-tested only while the box is on; CursorCheck writes the grabbed
            // border into m_enRBorder.
            if (m_HandleBoxCurrentState != HANDLEBOX.OFF)
            {
                GetTracker().CursorCheck(DrawingRect, cursorLoc, ref m_enRBorder);
            }

            if (m_enRBorder == RESIZE_BORDER.RB_NONE)
            {
                // A click on the picture opens its link: on the button going up when single
                // clicks are chosen, else on the double click.
                m_bUseSingleClick = !LitePrefsReg.DoubleClickURL;
                return;
            }

            // A handle is grabbed. The state before the drag is kept for undo, and the drag is
            // measured from where it starts.
            Push(m_imageTransforms);
            // A copy of the transforms at drag start. GetTransform and CropDrag measure from its
            // crop, and m_carryScale holds the scale ScaleDrag starts from.
            m_ImageTrStart = m_imageTransforms;
            m_ptStart = cursorLoc;
            m_carryScale = m_GARVAROImage.PersistScale;
            m_bDragging = true;
            // Capturing the mouse keeps the moves and the button-up coming to this control when
            // the pointer leaves it.
            whoGetsCapture.Capture = true;
            GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.ImageResizeStart);
        }

        //---------------------------------------------------------
        private void GARVAROPictBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Combined_MouseDown(sender, e, new Point(e.X, e.Y), this);
        }

        //---------------------------------------------------------
        private GARVAROUtil.CRectTracker GetTracker()
        {
            // Creates a new tracker on each call, with its mode taken from the current handle
            // state and its alignment from the transforms.
            GARVAROUtil.CRectTracker recTracker = new GARVAROUtil.CRectTracker(
                m_HandleBoxCurrentState == HANDLEBOX.CROPPING
                ? GARVAROUtil.CRectTracker.TRACKERMODE.CROPPING
                : GARVAROUtil.CRectTracker.TRACKERMODE.SIZING);
            recTracker.ImageAlignment = m_imageTransforms.ImageAlignment;
            return recTracker;
        }

        private Size GetMaxSize()
        {
            Size retVal;
            // The host's maximum less the margins, so 600 by 800 becomes 588 by 788. Without an
            // answer, both sides are Int32.MaxValue, which sets no limit.
            object reqResult = GARVARORequest.Invoke(m_reqChain, this, GARVARORequestID.GetMaxSize);
            if(reqResult != null)
            {
                retVal = (Size)reqResult;
                retVal.Width -= GARVAROPictBox.HORIZONTAL_MARGIN;
                retVal.Height -= GARVAROPictBox.VERTICAL_MARGIN;
            }
            else
            {
                retVal = new Size(Int32.MaxValue, Int32.MaxValue);
            }
            return retVal;
        }

        //---------------------------------------------------------
        private void Combined_MouseUp(  object sender, 
                                        MouseEventArgs e,
                                        Control whoLosesCapture)
        {
            // Ignores button-ups that did not end a handle drag. The undo entry pushed at mouse
            // down stays even if the pointer never moved.
            if (!m_bDragging)
            {
                return;
            }
            m_bDragging = false;
            whoLosesCapture.Capture = false;

            // Each move has already sized and placed the picture.
            GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.ImageResizeStop);
            Dirty = true;
            Invalidate();
        }

        private void GARVAROPictBox_DoubleClick(object sender, System.EventArgs e)
        {
            // Opens the picture's link whatever the single-click setting.
            InvokeURL();
        }


        private void GARVAROPictBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // With single clicks chosen and no drag under way, the button-up opens the link;
            // otherwise it may end a drag. The flag is cleared after every button-up, so it lasts
            // one click.
            if (m_bUseSingleClick == true && m_bDragging == false)
            {
                InvokeURL();
            }
            else
            {
                Combined_MouseUp(sender, e, this);
            }

            m_bUseSingleClick = false;
        }

        //---------------------------------------------------------
        private float GetScaleFactor(Size sz)
        {
            // Finds the scale at which the unturned crop fits sz, after sz is clipped to
            // GetMaxSize. The larger of the two factors is used when the other side stays inside
            // the maximum; otherwise the factor that meets the maximum is used. Example: crop 200
            // by 100, sz 300 by 120, maximum 588 by 130: the factors are 1.5 and 1.2, but 1.5
            // would make the height 150, over 130, so the result is 130 / 100 = 1.3.
            float fRetVal = 1.0f;

            Size maxSize = GetMaxSize();
            sz.Width = Math.Min(maxSize.Width, sz.Width);
            sz.Height = Math.Min(maxSize.Height, sz.Height);

            float WidthFactor = (float)sz.Width / (float)m_imageTransforms.Crop.Width;
            float HeightFactor = (float)sz.Height / (float)m_imageTransforms.Crop.Height;

            if(WidthFactor >= HeightFactor)
            {
                float scaledHeight = WidthFactor * m_imageTransforms.Crop.Height;
                
                if(scaledHeight <= maxSize.Height)
                {
                    fRetVal = WidthFactor;
                }
                else
                {
                    fRetVal = (float)maxSize.Height/(float)m_imageTransforms.Crop.Height;
                }
            }
            else if(HeightFactor > WidthFactor)
            {
                float scaledWidth = HeightFactor * m_imageTransforms.Crop.Width;
                
                if(scaledWidth <= maxSize.Width)
                {
                    fRetVal = HeightFactor;
                }
                else
                {
                    fRetVal = (float)maxSize.Width/(float)m_imageTransforms.Crop.Width;
                }
            }
            return fRetVal;
        }

        //---------------------------------------------------------
        private void GARVAROPictBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Combined_MouseMove(sender, e, new Point(e.X, e.Y), this);
        }

        //---------------------------------------------------------
        private void Combined_MouseMove(  object sender, 
                                          MouseEventArgs e, 
                                          Point cursorLoc,
                                          Control caller)
        {
            if (!m_bDragging)
            {
                // Over a handle the pointer shows the way it sizes.
                RESIZE_BORDER enBorder = RESIZE_BORDER.RB_NONE;
                caller.Cursor = (m_HandleBoxCurrentState != HANDLEBOX.OFF)
                    ? GetTracker().CursorCheck(DrawingRect, cursorLoc, ref enBorder)
                    : m_defaultCursor;
                return;
            }

            // Offsets are measured from the drag start, not the last move, so each move recomputes
            // from the starting state and rounding does not pile up.
            int dx = cursorLoc.X - m_ptStart.X;
            int dy = cursorLoc.Y - m_ptStart.Y;
            if (m_HandleBoxCurrentState == HANDLEBOX.SCALING)
            {
                ScaleDrag(dx, dy);
            }
            else
            {
                CropDrag(dx, dy);
            }
            // Cropping passes true so that AdjustSize adds the top offset.
            AdjustSize(m_HandleBoxCurrentState == HANDLEBOX.CROPPING);
            AlignImage();
            Invalidate();
        }

        //---------------------------------------------------------
        private void ScaleDrag(int dx, int dy)
        {
            // The picture as shown when the drag started: the crop, turned, at the starting scale.
            Size szTurned = GetTransformedSize(TRANSFORM.EXCLUDE_SCALE);
            float fWidth = szTurned.Width * m_carryScale;
            float fHeight = szTurned.Height * m_carryScale;

            // Handles on the left grow the picture when dragged left. An edge handle sizes by its
            // own way; a corner by the way it grows more. The picture keeps its shape.
            if (m_enRBorder == RESIZE_BORDER.RB_LEFT || m_enRBorder == RESIZE_BORDER.RB_BOTTOMLEFT)
            {
                dx = -dx;
            }
            float fRatio;
            if (m_enRBorder == RESIZE_BORDER.RB_LEFT || m_enRBorder == RESIZE_BORDER.RB_RIGHT)
            {
                fRatio = (fWidth + dx) / fWidth;
            }
            else if (m_enRBorder == RESIZE_BORDER.RB_BOTTOM)
            {
                fRatio = (fHeight + dy) / fHeight;
            }
            else
            {
                fRatio = Math.Max((fWidth + dx) / fWidth, (fHeight + dy) / fHeight);
            }

            // Shrinking stops where the picture would be narrower or lower than the smallest size
            // permitted; a picture already smaller keeps its size.
            float fMinRatio = Math.Min(1.0f, Math.Max(MIN_IMAGEWIDTH / fWidth, MIN_IMAGEHEIGHT / fHeight));
            fRatio = Math.Max(fRatio, fMinRatio);

            // GetScaleFactor keeps the picture within the maximum size. It measures against the
            // crop, which a quarter turn shows the other way round.
            Size szNew = new Size((int)Math.Round(fWidth * fRatio), (int)Math.Round(fHeight * fRatio));
            if (szTurned.Width != m_imageTransforms.Crop.Width)
            {
                szNew = new Size(szNew.Height, szNew.Width);
            }
            // Example: a 600 by 400 crop shown at 0.5 is 300 by 200. Dragging the right handle 60
            // pixels gives a ratio of 360 / 300 = 1.2, above the floor of min(1, max(50/300,
            // 50/200)) = 0.25. That gives 360 by 240, and with no host limit GetScaleFactor
            // returns a scale of 0.6.
            float fScale = GetScaleFactor(szNew);
            m_GARVAROImage.PersistScale = fScale;
            // The new scale goes to both the holder and the matrix, which Push copies and PopOp
            // restores together.
            m_imageTransforms.Scale = new Matrix(fScale, 0, 0, fScale, 0, 0);
            m_rPictureSize = GetTransformedSize(TRANSFORM.INCLUDE_SCALE);
        }

        //---------------------------------------------------------
        private void CropDrag(int dx, int dy)
        {
            // The picture as shown when the drag started, with the grabbed sides moved by the
            // pointer; it keeps at least one pixel each way.
            Matrix mTransform = GetTransform();
            Rectangle rShown = Span(mTransform, new Point[] { m_ImageTrStart.Crop.Location,
                new Point(m_ImageTrStart.Crop.Right, m_ImageTrStart.Crop.Bottom) });
            int iLeft = rShown.Left, iTop = rShown.Top, iRight = rShown.Right, iBottom = rShown.Bottom;
            switch (m_enRBorder)
            {
                case RESIZE_BORDER.RB_LEFT:
                case RESIZE_BORDER.RB_TOPLEFT:
                case RESIZE_BORDER.RB_BOTTOMLEFT:
                    iLeft = Math.Min(iLeft + dx, iRight - 1);
                    break;
                case RESIZE_BORDER.RB_RIGHT:
                case RESIZE_BORDER.RB_TOPRIGHT:
                case RESIZE_BORDER.RB_BOTTOMRIGHT:
                    iRight = Math.Max(iRight + dx, iLeft + 1);
                    break;
            }
            switch (m_enRBorder)
            {
                case RESIZE_BORDER.RB_TOP:
                case RESIZE_BORDER.RB_TOPLEFT:
                case RESIZE_BORDER.RB_TOPRIGHT:
                    iTop = Math.Min(iTop + dy, iBottom - 1);
                    break;
                case RESIZE_BORDER.RB_BOTTOM:
                case RESIZE_BORDER.RB_BOTTOMLEFT:
                case RESIZE_BORDER.RB_BOTTOMRIGHT:
                    iBottom = Math.Max(iBottom + dy, iTop + 1);
                    break;
            }

            // Back into the picture's own pixels, where the crop may grow again up to the picture.
            mTransform.Invert();
            // Example: crop 0,0,200,100 at scale 0.5, unturned, shows as 0,0,100,50. Dragging the
            // right handle 20 pixels left gives 0,0,80,50, which maps back to a crop of
            // 0,0,160,100.
            Rectangle rCrop = Span(mTransform, new Point[] { new Point(iLeft, iTop), new Point(iRight, iBottom) });
            // Intersecting keeps the crop inside the image, and an empty result leaves the crop as
            // it was.
            rCrop.Intersect(new Rectangle(0, 0, Image.Width, Image.Height));
            if (rCrop.Width > 0 && rCrop.Height > 0)
            {
                m_imageTransforms.Crop = rCrop;
                m_rPictureSize = GetTransformedSize(TRANSFORM.INCLUDE_SCALE);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            SolidBrush backBrush = null;
            try
            {
                // With no picture, the default background is painted.
                if (!HasImage)
                {
                    base.OnPaintBackground(pevent);
                    return;
                }
                GraphicsState state = pevent.Graphics.Save();
                Rectangle pictRect = new Rectangle(m_rPictureLoc, m_rPictureSize);
                pictRect.Inflate(-1,-1);
                // Xor with the picture's rectangle, shrunk by one pixel, leaves the picture's
                // inside unpainted, since DrawImage covers it; Restore removes the clip again.
                pevent.Graphics.SetClip(pictRect, CombineMode.Xor);
                pevent.Graphics.FillRectangle(backBrush = new SolidBrush(this.BackColor), pevent.ClipRectangle);
                pevent.Graphics.Restore(state);
                // With handles on, the outline is drawn here too, over the fresh background.
                if (m_HandleBoxCurrentState != HANDLEBOX.OFF)
                {
                    UpdateHandleBox(pevent.Graphics);
                }
            }
            catch(Exception e)
            {
                GARVAROLogger.Error(e);
            }
            finally
            {
                Safe.Dispose(backBrush);
                backBrush = null;
            }
        }

        //---------------------------------------------------------
        private void GARVAROPictBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // The picture is drawn first and the handle box over it.
            if (HasImage)
            {
                DrawImage(e.Graphics);
            }

            if (m_HandleBoxCurrentState != HANDLEBOX.OFF)
            {
                UpdateHandleBox();
            }
        }

        //---------------------------------------------------------
        private void mnuAlignRight_Click(object sender, System.EventArgs e) {
            mnuAlignLeft.Checked = false;
            mnuAlignCenter.Checked = false;
            mnuAlignRight.Checked = true;

            // Alignment changes push no undo entry, but they set Dirty so that the host learns of
            // them.
            m_imageTransforms.ImageAlignment = PicAlignOptions.Right;
            AlignImage();
            Dirty = true;
            this.Invalidate();
        }

        //---------------------------------------------------------
        private void mnuAlignCenter_Click(object sender, System.EventArgs e) {
            mnuAlignLeft.Checked = false;
            mnuAlignRight.Checked = false;
            mnuAlignCenter.Checked = true;

            m_imageTransforms.ImageAlignment = PicAlignOptions.Center;
            AlignImage();
            Dirty = true;
            this.Invalidate();
        }

        //---------------------------------------------------------
        private void mnuAlignLeft_Click(object sender, System.EventArgs e) {
            mnuAlignCenter.Checked = false;
            mnuAlignRight.Checked = false;
            mnuAlignLeft.Checked = true;

            m_imageTransforms.ImageAlignment = PicAlignOptions.Left;
            AlignImage();
            Dirty = true;
            this.Invalidate();
        }

        //---------------------------------------------------------
        public float PrintGetScaleToFit(PrintPageEventArgs e)
        {
            // Gives the factor that shrinks the printed picture to fit the page margins. It is
            // never above 1, so small pictures print at their own size. Example, in hundredths of
            // an inch: a 900 by 500 picture within 650 by 900 margins gives factors of 0.72 and
            // 1.8, so the result is 0.72.
            float fRes = 1.0f;
            if (HasImage)
            {
                Matrix mExtContext = e.Graphics.Transform.Clone();

                Matrix mTransform = m_imageTransforms.Rotation;
                // The printer Graphics' own transform comes first, then rotation and scale, as on
                // screen.
                mTransform.Multiply(mExtContext, MatrixOrder.Prepend);
                mTransform.Multiply(m_imageTransforms.Scale, 
                    MatrixOrder.Append);
                Size actualSize = new Size(
                            m_imageTransforms.Crop.Width,
                            m_imageTransforms.Crop.Height);
                Point[] points = new Point[] {
                                    new Point(0, 0),
                                    new Point(actualSize.Width, 0),
                                    new Point(actualSize.Width, actualSize.Height),
                                    new Point(0, actualSize.Height)
                                 };
                mTransform.TransformPoints(points);
                Size sizeRecAct = new Size(
                            System.Math.Abs(points[2].X - points[0].X), 
                            System.Math.Abs(points[2].Y - points[0].Y));
                // Converted so it can be compared with MarginBounds, which PrintPageEventArgs
                // gives in hundredths of an inch.
                Size sizeRecHundths = new Size(DevConvert.PixelsToHundrethsX(sizeRecAct.Width),
                                                DevConvert.PixelsToHundrethsY(sizeRecAct.Height));

                float fWdthFactor = (float)e.MarginBounds.Width / (float)sizeRecHundths.Width;
                float fHghtFactor = (float)e.MarginBounds.Height / (float)sizeRecHundths.Height;

                if (fWdthFactor < 1.0f || fHghtFactor < 1.0f)
                    fRes = Math.Min(fWdthFactor, fHghtFactor);
            }
            return fRes;
        }

        //---------------------------------------------------------
        public Size PrintGetRequiredSize(PrintPageEventArgs e)
        {
            // Uses the same matrix as PrintGetScaleToFit with its factor appended, so the 900 by
            // 500 example prints as about 648 by 360 hundredths. Returns 0 by 0 with no picture.
            if (HasImage)
            {
                Matrix mExtContext = e.Graphics.Transform.Clone();

                Matrix mTransform = m_imageTransforms.Rotation;
                mTransform.Multiply(mExtContext, MatrixOrder.Prepend);
                mTransform.Multiply(m_imageTransforms.Scale, 
                    MatrixOrder.Append);
                float fscale = PrintGetScaleToFit(e);
                mTransform.Scale(fscale, fscale, MatrixOrder.Append);

                Size actualSize = new Size(
                            m_imageTransforms.Crop.Width,
                            m_imageTransforms.Crop.Height);
                Point[] points = new Point[] {
                                    new Point(0, 0),
                                    new Point(actualSize.Width, 0),
                                    new Point(actualSize.Width, actualSize.Height),
                                    new Point(0, actualSize.Height)
                                 };
                mTransform.TransformPoints(points);
                Size sizeRecAct = new Size(
                            System.Math.Abs(points[2].X - points[0].X), 
                            System.Math.Abs(points[2].Y - points[0].Y));
                Size sizeRecHundths = new Size(DevConvert.PixelsToHundrethsX(sizeRecAct.Width),
                                                DevConvert.PixelsToHundrethsY(sizeRecAct.Height));

                return sizeRecHundths;
            }
            else
                return new Size(0,0);
        }

        /// <summary>
        /// The rectangle between two opposite corners once the transform has moved them.
        /// </summary>
        private static Rectangle Span(Matrix mTransform, Point[] corners)
        {
            // TransformPoints changes the array in place, so the caller's points are overwritten.
            mTransform.TransformPoints(corners);
            return Rectangle.FromLTRB(
                Math.Min(corners[0].X, corners[1].X), Math.Min(corners[0].Y, corners[1].Y),
                Math.Max(corners[0].X, corners[1].X), Math.Max(corners[0].Y, corners[1].Y));
        }

        //---------------------------------------------------------
        public void PrintImage(PrintPageEventArgs e, bool bToPrinter)
        {
            if (!HasImage)
            {
                return;
            }
            // The size PrintGetRequiredSize gives, in the page's hundredths of an inch, at the
            // top left of the margins.
            Size sz = PrintGetRequiredSize(e);
            // The bitmap from Transform is drawn stretched into sz, and the using block disposes
            // it afterwards.
            using (Image img = Transform(TRANSFORM.INCLUDE_SCALE))
            {
                e.Graphics.InterpolationMode = InterpolationMode.High;
                e.Graphics.DrawImage(img, new Rectangle(e.MarginBounds.Location, sz));
            }
        }

        public bool Expose
        {
            get
            {
                return m_bExposed;
            }
            set 
            {
                // On first exposure, the undo stack is emptied. Every set asks the host for a
                // background color and repaints if one comes back, and hiding the box destroys its
                // tooltip.
                if( value == true && m_bExposed == false ) 
                {
                    // first thing... clear ops
                    m_opsStack.Clear();
                }

                m_bExposed = value;

                // Check for back color change

                object objResult = GARVARORequest.Invoke(m_reqChain, this, 
                                                         GARVARORequestID.GetBackgroundColor);

                if (objResult != null)
                {
                    BackColor = (Color)objResult;
                    this.Invalidate();
                }

                if (m_bExposed == false)
                {
                    DestroyToolTip();
                }
            }
        }

        /// <summary>
        /// sets a new state to the handle box
        /// </summary>
        public HANDLEBOX HandleBoxPersistState
        {
            get {return m_HandleBoxPersistState;}
            set 
            {
                // The event is raised on every set, even when the state does not change.
                m_HandleBoxPersistState = value;
                if (imageStateChangeHandler != null)
                {
                    imageStateChangeHandler(this, new System.EventArgs());
                }
            }
        }


        public void ChangeTooltip(string value)
        {
   			m_imageTransforms.ToolTip = value;

            SetToolTip(m_imageTransforms.ToolTip);
        }

        public void ChangeTransparency(PicTransparencyOptions value, 
                                       bool bForce)
        {
            // The value is clamped into MIN to MAX first. Nothing happens when it is unchanged
            // unless bForce is set, which lets a caller make UPPERLEFT sample the corner pixel
            // again.
            if (value < PicTransparencyOptions.MIN)
            {
                value = PicTransparencyOptions.MIN;
            }
            if (value > PicTransparencyOptions.MAX)
            {
                value = PicTransparencyOptions.MAX;
            }

            if (m_imageTransforms.Transparency != value || bForce)
            {
                try
                {
                    m_imageTransforms.Transparency = value;

                    if (m_imageTransforms.Transparency == 
                        PicTransparencyOptions.UPPERLEFT)
                    {
                        // UPPERLEFT hides the color of pixel 0,0 of the picture. A picture that is
                        // not a Bitmap, or no picture at all, falls back to MIN, which is NONE.
                        Bitmap bmp = (m_GARVAROImage.Image as Bitmap);
                        if (bmp != null)
                        {
                            m_imageTransforms.TransBGColor = bmp.GetPixel(0, 0);
                        }
                        else
                        {
                            m_imageTransforms.Transparency = 
                                PicTransparencyOptions.MIN;
                        
                        }
                    }

                    Dirty = true;
                    this.Invalidate();
                }
            
                catch(Exception e)
                {
                    GARVAROLogger.Error(e);
                }
            }
        }

        public PicTransparencyOptions Transparency
        {
            get 
            {
                return m_imageTransforms.Transparency;
            }
            set
            {
                // Clamps like ChangeTransparency but does not repaint, set Dirty or read the
                // corner pixel, so a caller choosing UPPERLEFT here must set TransBGColor as well.
                if (value < PicTransparencyOptions.MIN)
                {
                    value = PicTransparencyOptions.MIN;
                }
                if (value > PicTransparencyOptions.MAX)
                {
                    value = PicTransparencyOptions.MAX;
                }

                if (m_imageTransforms.Transparency != value)
                {
                    m_imageTransforms.Transparency = value;
                }
            }
        }

        public string ToolTip
        {
            get 
            {
                return m_imageTransforms.ToolTip;
            }
            set
            {
                // Goes through ChangeTooltip so that a shown tooltip updates.
                ChangeTooltip(value);
            }
        }

        public string CommandPath
        {
            get 
            {
                // The link InvokeURL opens; only the schemes IsExecutableURL lists are ever
                // started.
                return m_imageTransforms.URL;
            }
            set
            {
               m_imageTransforms.URL = value;
            }
        }

        public Color TransBGColor
        {
            get 
            {
                return m_imageTransforms.TransBGColor;
            }
            set
            {
                m_imageTransforms.TransBGColor = value;
            }
        }

        public PicAlignOptions ImageAlignment
        {
            get 
            {
                return m_imageTransforms.ImageAlignment;
            }
            set 
            {
                m_imageTransforms.ImageAlignment = value;
            }
        }

        public Image SaveImage
        {
            get
            {
                // Returns a new bitmap on every read, turned and cropped at the image's own pixel
                // scale; the caller disposes it.
                return Transform(TRANSFORM.EXCLUDE_SCALE);
            }
        }

        public bool SaveImageDirty
        {
            get
            {
                // Compares the crop, the rotation and the picture object's hash code with the last
                // save, then records the present state. A second read therefore returns false
                // until something changes. Scale, alignment and transparency are not compared.
                bool bRet = 
                    !m_imageTransforms.Crop.Equals(_lastSave.Crop) ||
                    !m_imageTransforms.Rotation.Equals(_lastSave.Rotation) ||
                    !(Image.GetHashCode() == _lastSaveHash);
                _lastSave = m_imageTransforms;
                _lastSaveHash = Image.GetHashCode();
                return bRet;
            }
            set
            {
                // True clears the saved hash so that the next read reports a change; false records
                // the present state as saved.
                if (value)
                {
                    _lastSaveHash = 0;
                }
                else
                {
                    if (HasImage)
                    {
                        _lastSaveHash = Image.GetHashCode();
                        _lastSave = m_imageTransforms;
                    }
                }
            }
        }

        public Image Image
        {
            get
            {
                // Throws when m_GARVAROImage is null, that is, before LoadImage or Drop has run;
                // HasImage checks this first.
                return m_GARVAROImage.Image;
            }
        }

        public bool HasImage
        {
            get
            {
                // A picture that is 1 pixel wide or high counts as no picture.
                return (m_GARVAROImage != null && 
                        m_GARVAROImage.Image != null &&
                        m_GARVAROImage.Image.Width > 1 &&
                        m_GARVAROImage.Image.Height > 1);
            }
        }

        public bool Dirty
        {
            get 
            { 
                return m_bDirty;
            }
            set
            {
                // Only setting it to true tells the host: SetFocus goes out and OnImageStateChange
                // is raised. Setting it to false is silent.
                m_bDirty = value;

                if (m_bDirty == true)
                {
                    GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.SetFocus);
                    if (imageStateChangeHandler != null)
                    {
                        imageStateChangeHandler(this, new System.EventArgs());
                    }
                }
            }
        }

        private void GARVAROPictBox_MouseLeave(object sender, System.EventArgs e)
        {
        }

        private void GARVAROPictBox_MouseEnter(object sender, System.EventArgs e)
        {
        }

        //---------------------------------------------------------
        public void Cut()
        {
            try
            {
                DataFormats.Format clipFormat = 
                    DataFormats.GetFormat("GARVAROClipboardImage");

                // The clipboard keeps a copy of its own, as ClearImage disposes the box's picture.
                GARVAROClipboardImage dragImage = 
                    new GARVAROClipboardImage((Image)m_GARVAROImage.Image.Clone(),
                    m_imageTransforms.Scale.Elements,
                    m_imageTransforms.Rotation.Elements,
                    m_imageTransforms.ImageAlignment,
                    m_imageTransforms.Transparency, 
                    m_imageTransforms.Crop, 
                    m_imageTransforms.Dest,
                    m_imageTransforms.TransBGColor,
                    m_imageTransforms.ToolTip, 
                    m_imageTransforms.URL,
                    m_GARVAROImage.PersistScale);

                // The clipboard gets two formats: this custom object, which keeps the transforms
                // for another box, and a plain bitmap rendered as shown, for other programs.
                // Passing true to SetDataObject asks for the data to stay on the clipboard after
                // the program exits.
                DataObject iData = new DataObject(clipFormat.Name, dragImage);

                iData.SetData(Transform(TRANSFORM.INCLUDE_SCALE));
                Clipboard.SetDataObject(iData, true);
                // The picture is cleared only after the data is set; Dirty is set even if a step
                // threw.
                ClearImage();
                GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.Image2Clip);
            }
            catch(Exception e)
            {
                GARVAROLogger.Error(e);
            }
            Dirty = true;
        }

        //---------------------------------------------------------
        public void Copy()
        {
            try
            {
                DataFormats.Format clipFormat = 
                    DataFormats.GetFormat("GARVAROClipboardImage");

                // Puts the same data on the clipboard as Cut, but the picture is passed uncloned
                // and the box keeps it. The host gets SetFocus and a state change instead of
                // Dirty.
                GARVAROClipboardImage dragImage = 
                    new GARVAROClipboardImage(m_GARVAROImage.Image,
                    m_imageTransforms.Scale.Elements,
                    m_imageTransforms.Rotation.Elements,
                    m_imageTransforms.ImageAlignment,
                    m_imageTransforms.Transparency, 
                    m_imageTransforms.Crop, 
                    m_imageTransforms.Dest,
                    m_imageTransforms.TransBGColor,
                    m_imageTransforms.ToolTip,
                    m_imageTransforms.URL,
                    m_GARVAROImage.PersistScale);

                DataObject iData = new DataObject(clipFormat.Name, dragImage);

                iData.SetData(Transform(TRANSFORM.INCLUDE_SCALE));

                Clipboard.SetDataObject(iData, true);

                GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.SetFocus);

                if (imageStateChangeHandler != null)
                {
                    imageStateChangeHandler(this, new System.EventArgs());
                }
            }
            catch(Exception e)
            {
                GARVAROLogger.Error(e);
            }
        }

        //---------------------------------------------------------
        public void Paste()
        {
            IDataObject iData = Clipboard.GetDataObject();
            // Pasting works the same as dropping the clipboard's data.
            Drop(iData);
        }

        //---------------------------------------------------------
        public bool CanDrop(IDataObject iData)
        {
            return true;
        }

        //---------------------------------------------------------
        public bool Drop(IDataObject iData)
        {
            bool bResult = false;
            try
            {
                if (iData == null)
                {
                    return false;
                }

                // Sources are tried in order: this program's own format, then a plain bitmap, then
                // the first dropped file whose extension is an image type. Each source is cloned
                // or loaded fresh.
                Image img = null;
                GARVAROClipboardImage clipImage = 
                    iData.GetData(DataFormats.GetFormat("GARVAROClipboardImage").Name) as GARVAROClipboardImage;
                if (clipImage != null)
                {
                    // The box keeps a picture of its own: the clipboard may hand back the
                    // very picture another box shows.
                    img = (Image)clipImage.Image.Clone();
                }
                // The bitmap format is cloned too, so the box owns its picture.
                if (img == null && iData.GetDataPresent(DataFormats.Bitmap))
                {
                    img = (Image)((Image)iData.GetData(DataFormats.Bitmap)).Clone();
                }
                if (img == null && iData.GetDataPresent(DataFormats.FileDrop))
                {
                    // Only the first matching file is loaded; the rest are ignored.
                    foreach (string sFile in (string[])iData.GetData(DataFormats.FileDrop))
                    {
                        if (IsImageFile(sFile))
                        {
                            img = NoteImage.LocalizeImage(Image.FromFile(sFile));
                            break;
                        }
                    }
                }
                if (img == null)
                {
                    return false;
                }

                // A box that has never loaded a picture gets a new holder here.
                if (m_GARVAROImage == null)
                {
                    m_GARVAROImage = new GARVAROImage();
                }
                m_GARVAROImage.Image = img;
                // A first load computes the DPI scale and resets transparency and handles. For the
                // custom format, the clipboard's transforms then replace these.
                LoadImage(m_GARVAROImage, true);

                if (clipImage != null)
                {
                    // Undo goes back to the picture as it came, before its own transforms.
                    Push(m_imageTransforms);
                    m_imageTransforms.Scale = clipImage.Scale;
                    m_imageTransforms.Rotation = clipImage.Rotation;
                    m_imageTransforms.Crop = clipImage.Crop;
                    m_imageTransforms.Dest = clipImage.Dest;
                    m_imageTransforms.ImageAlignment = clipImage.ImageAlignment;
                    m_imageTransforms.Transparency = clipImage.Transparency;
                    m_imageTransforms.TransBGColor = clipImage.TransBGColor;
                    m_imageTransforms.ToolTip = clipImage.ToolTip;
                    m_imageTransforms.URL = clipImage.URL;
                    m_GARVAROImage.PersistScale = clipImage.PersistScale;
                    // ShowTransforms recomputes the size and place from the restored transforms.
                    ShowTransforms();
                }

                GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.ImageChanged);
                Dirty = true;
                Invalidate();
                // True only when a picture was loaded; failures are logged and return false.
                bResult = true;
            }
            catch (Exception e)
            {
                GARVAROLogger.Error("GARVAROPictBox:Drop", e);
            }
            return bResult;
        }
        private void mnuPastePicture_Click(object sender, EventArgs e){Paste();}
        private void mnuCopyPicture_Click(object sender, EventArgs e){Copy();}
        private void mnuPictureProperties_Click(object sender, EventArgs e)
        {
            // The host shows the properties; this box only raises the event.
            GARVAROEvent.Fire(noteEventHandler, this, new GARVAROEventArgs(GARVAROEventID.ImageProperties));    
        }
        private void mnuCutPicture_Click(object sender, EventArgs e) {Cut();}

        private void mnuNinetyCW_DrawItem(object sender, DrawItemEventArgs e)
        {
            DrawMenuItem((MenuItem)sender, e);
        }

        private void mnuNinetyCCW_DrawItem(object sender, DrawItemEventArgs e)
        {
            DrawMenuItem((MenuItem)sender, e);
        }

        private void mnuNinetyCW_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            MeasureMenuItem((MenuItem)sender, e);
        }

        private void mnuNinetyCCW_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            MeasureMenuItem((MenuItem)sender, e);
        }

        //---------------------------------------------------------
        private void MeasureMenuItem(MenuItem item, MeasureItemEventArgs e)
        {
            // Room for the check mark, then the text in the menu font.
            SizeF szText = e.Graphics.MeasureString(item.Text, SystemInformation.MenuFont);
            e.ItemWidth = SystemInformation.MenuCheckSize.Width + (int)Math.Ceiling(szText.Width);
            e.ItemHeight = Math.Max(SystemInformation.MenuHeight, (int)Math.Ceiling(szText.Height));
        }

        //---------------------------------------------------------
        private void DrawMenuItem(MenuItem item, DrawItemEventArgs e)
        {
            // DrawBackground paints the highlight for a selected item. Disabled items use the
            // system gray text color, and the text is offset by the check-mark width and centered
            // vertically.
            e.DrawBackground();
            Color textColor = item.Enabled ? e.ForeColor : SystemColors.GrayText;
            using (SolidBrush brush = new SolidBrush(textColor))
            using (StringFormat format = new StringFormat())
            {
                format.LineAlignment = StringAlignment.Center;
                RectangleF rText = new RectangleF(
                    e.Bounds.Left + SystemInformation.MenuCheckSize.Width, e.Bounds.Top,
                    e.Bounds.Width - SystemInformation.MenuCheckSize.Width, e.Bounds.Height);
                e.Graphics.DrawString(item.Text, SystemInformation.MenuFont, brush, rText, format);
            }
        }

        //---------------------------------------------------------
        private void mnuUndo_Click(object sender, System.EventArgs e)
        {
            UndoOp();
        }

        //---------------------------------------------------------
        public void UndoOp()
        {
            // Each call steps back one pushed state.
            PopOp();
        }

        //---------------------------------------------------------
        public bool HasOps()
        {
            // Tells a caller whether UndoOp would change anything.
            if (m_opsStack == null || m_opsStack.Count < 1)
            {
                return false;
            }
            else
            {
                return true;
            }
		}

        //---------------------------------------------------------
        public void PopOp()
        {
            // An empty stack makes this a no-op. Otherwise the popped entry replaces the
            // transforms whole, its PersistScale goes back to the holder, and ShowTransforms
            // resizes and places the picture; after a 90-degree turn, for example, undo brings
            // back the unturned size.
            if (m_opsStack == null || m_opsStack.Count < 1)
            {
                return;
            }
            m_imageTransforms = (IMAGE_TRANSFORMS)m_opsStack.Pop();
            m_GARVAROImage.PersistScale = m_imageTransforms.PersistScale;
            ShowTransforms();
        }

        //---------------------------------------------------------
        private void ShowTransforms()
        {
            // The size comes first, since AlignImage places the picture from it; the host size
            // request then follows between the load events.
            m_rPictureSize = GetTransformedSize(TRANSFORM.INCLUDE_SCALE);
            SetToolTip(m_imageTransforms.ToolTip);
    
            AlignImage();

            GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.ImageLoadBegin);
            AdjustSize(false);
            GARVAROEvent.Fire(noteEventHandler, this, GARVAROEventID.ImageLoadEnd);
            Invalidate();
        }

        //---------------------------------------------------------
        private bool IsExecutableURL(string sCommand)
        {
            bool bResult = false;
            // A case-insensitive prefix test against five schemes; anything else, such as a file
            // path, is never started. A command shorter than a scheme cannot match that scheme.
            string[] aProtocol = new string[] 
                {"HTTP://", "HTTPS://", "FTP://", "MAILTO:", "GOPHER://"};
            foreach (string sProto in aProtocol)
            {
                if (sCommand.Length >= sProto.Length)
                {
                    if (sCommand.Substring(0, sProto.Length).ToLower() 
                                == sProto.ToLower())
                    {
                        bResult = true;
                        break;
                    }
                }
            }

            return bResult;
        }

        //---------------------------------------------------------
        private void InvokeURL()
        {
            string sCommand = Safe.Str(CommandPath);
            // Does nothing when the link does not start with a listed scheme, and a failure to
            // start it is only logged.
            if (IsExecutableURL(sCommand))
            {
                try
                {
                    // The system opens the address with its handler, such as the web browser.
                    System.Diagnostics.Process.Start(sCommand);
                }
                catch (Exception e)
                {
                    GARVAROLogger.Error("GARVAROPictBox:InvokeURL", e);
                }
            }
        }

        //---------------------------------------------------------
        private void GARVAROPictBox_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // CanDrop decides the effect, and DragDrop only drops when the effect is Copy.
            IDataObject iData = e.Data;

            if (CanDrop(iData) == true)
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        //---------------------------------------------------------
        private void GARVAROPictBox_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            IDataObject iData = e.Data;

            // Only a drag that DragEnter accepted with Copy is dropped.
            if (e.Effect == DragDropEffects.Copy)
            {
                Drop(iData);
            }
        }

    }
}
