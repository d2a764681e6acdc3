/*
 * Hosts a picture box inside a note control and routes its menu, file dialog, drag-and-drop and
 * paint calls to that box, keeping a GARVAROImage in step with what the box shows. Image changes
 * come in through the Image setter, SetImagePath or the add/replace menu item; each stores the
 * image in the shared GARVAROImage, reloads it into the box and reports upward. Events from the
 * box pass through OnNoteEventHandler, which clamps resize requests and marks the note dirty
 * before re-raising them on OnNoteEvent. Host queries such as background colour, maximum size and
 * exposure go to the owning NoteImage through GARVARORequest.Invoke.
 */
namespace TORRADOR.GARVARO.Lite
{
	#region Using Directives
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing;
	using System.IO;

	using TORRADOR.GARVARO.Util;
	using TORRADOR.GARVARO.Win32;
	#endregion

	/// <summary>
	/// Summary description for NoteImageUI.
	/// </summary>
	internal class NoteImageUI : System.Windows.Forms.UserControl, TORRADOR.GARVARO.Win32.IDropTarget
	{
		#region Variables
		private MenuItem mnuAddReplaceImage;
		private System.ComponentModel.Container components;
		private GARVAROPictBox m_garvaroPictBox;
		private string m_sImagePath;
		private bool m_bDirty;
		private bool m_bExposed;
		/// <summary>
		/// Set only while OnNoteEventHandler handles a ChangeImageSize event, so OnResize does not
		/// push the size back into the picture box in the middle of that exchange.
		/// </summary>
		private bool m_bIgnoreResize;
		private GARVAROImage m_GARVAROImage;
		private NoteImage m_Control;
		/// <summary>
		/// Static, so the folder of the last chosen picture is shared by every instance and used
		/// when an instance has no image path of its own.
		/// </summary>
		private static string m_sPictureStartDir = "";
		#endregion

		#region Events

		public event GARVAROEventHandler OnNoteEvent;

		#endregion

		#region Methods
		/// <summary>
		/// When the picture box supplies menu items, the add/replace item is inserted at the top of
		/// the first item's submenu; otherwise it is returned alone as a one-item menu.
		/// </summary>
		public MenuItem[] GetNoteMenuItems()
		{
			MenuItem[] mnu = null;
			MenuItem[] mnuPictItems = null;
			if (this.m_garvaroPictBox != null)
				mnuPictItems = this.m_garvaroPictBox.GetNoteMenuItems();

			if (mnuPictItems == null)
			{
				mnu = new MenuItem[] { mnuAddReplaceImage };
			}
			else
			{ 
				mnuPictItems[0].MenuItems.Add(0, mnuAddReplaceImage);
				mnu = mnuPictItems;
			}

			return mnu;
		}

		public void AddReplaceImage()
		{
			OpenFileDialog fd = new OpenFileDialog();
			if (fd == null){
				fd = new OpenFileDialog();
			}
			// Starts in the folder of the current image if there is one, else in the folder last
			// picked by any instance.
			if (this.ImagePath.Length > 0) {
				fd.InitialDirectory = Path.GetDirectoryName(this.ImagePath);
			} else { 
				fd.InitialDirectory = NoteImageUI.m_sPictureStartDir;
			}
			fd.Filter = 
				"Image files|" + NoteImage.GetImageFileExtensions() + 
				"|All files|*.*";
			fd.FilterIndex = 1;
			fd.RestoreDirectory = true;
			// The host is told a modal dialog is attached before ShowDialog and detached
			// afterwards, whether the user chose a file or cancelled.
			GARVARORequest.Invoke(m_Control, this, new GARVARORequestArgs(GARVARORequestID.AttachModalDialog, true));

			if (fd.ShowDialog(this.Parent) == DialogResult.OK 
				&& fd.CheckPathExists)
			{
				string sFilename = fd.FileName;
				if (QueryImageChange(this)) {
					// Passing false skips the query; the resize event that follows lets listeners
					// adapt to the new picture's size.
					SetImagePath(sFilename, false);
					NoteImageUI.m_sPictureStartDir = Path.GetDirectoryName(sFilename);
					GARVAROEvent.Fire(OnNoteEvent, this, GARVAROEventID.NoteImageResize);
				}
			}
			GARVARORequest.Invoke(m_Control, this, new GARVARORequestArgs(GARVARORequestID.AttachModalDialog, false));
			fd.Dispose();
		}
		#endregion

		#region Constructor/Destructor
		public  NoteImageUI()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// The default constructor leaves m_Control and m_GARVAROImage null, so this overload is
		/// the one that can load images.
		/// </summary>
		public NoteImageUI(NoteImage theControl, GARVAROPictBox theBox, GARVAROImage theImage)
		{
			// This call is required by the Windows.Forms Designer.
			m_Control = theControl;
			m_garvaroPictBox = theBox;
			m_GARVAROImage = theImage;
			// Designer setup runs after the injected fields are stored, so InitializeComponent
			// sees a non-null m_garvaroPictBox and keeps the supplied box instead of creating a
			// default one.
			this.InitializeComponent();
			m_sImagePath = "";
			m_garvaroPictBox.Parent = this;

			//Connect our Picture Event handling to our own
			m_garvaroPictBox.OnNoteEvent += new GARVAROEventHandler(OnNoteEventHandler);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			//Disconnect our Picture Event handling from our own
			m_garvaroPictBox.OnNoteEvent -= new GARVAROEventHandler(OnNoteEventHandler);
			if( disposing )
			{
				if ( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			if (m_garvaroPictBox == null)
			{
				// 
				// m_garvaroPictBox
				// 
				this.m_garvaroPictBox = new GARVAROPictBox(m_Control);
				this.m_garvaroPictBox.AllowDrop = false;
				this.m_garvaroPictBox.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(111)));
				this.m_garvaroPictBox.CommandPath = null;
				this.m_garvaroPictBox.Dirty = false;
				this.m_garvaroPictBox.Expose = false;
				this.m_garvaroPictBox.ImageAlignment = GARVAROPictBox.PicAlignOptions.Center;
				this.m_garvaroPictBox.Location = new System.Drawing.Point(0, 0);
				this.m_garvaroPictBox.Name = "m_garvaroPictBox";
				this.m_garvaroPictBox.Size = new System.Drawing.Size(32, 24);
				this.m_garvaroPictBox.TabIndex = 0;
				this.m_garvaroPictBox.ToolTip = null;
				this.m_garvaroPictBox.TransBGColor = System.Drawing.Color.Empty;
				this.m_garvaroPictBox.Transparency = GARVAROPictBox.PicTransparencyOptions.MIN;
			}
			// 
			// NoteImage
			// 
			this.AllowDrop = false;
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(111)));
			this.Name = "NoteImage";
			this.Size = new System.Drawing.Size(96, 96);
			this.Load += new System.EventHandler(this.NoteImage_Load);
			this.ResumeLayout(false);

			this.mnuAddReplaceImage = new MenuItem();
			this.mnuAddReplaceImage.Index = 0;
			this.mnuAddReplaceImage.Text = "Add or Replace Picture...";
			this.mnuAddReplaceImage.Click += new System.EventHandler(mnuAddReplaceImage_Click);
		}
		#endregion


		#region Overrides
		#region Constructors

		private void NoteImage_Load(object sender, System.EventArgs e)
		{
			// The image is loaded here rather than in the constructor because the host's GARVAROImage
			// is only read once the control is loaded.
			m_garvaroPictBox.LoadImage(m_Control.GARVAROImage, false);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			m_garvaroPictBox.Visible = true;
		}
		#endregion Constructors

		#region Properties
		public GARVAROPictBox GARVAROPictureBox
		{
			get
			{
				return m_garvaroPictBox;
			}
		}

		public bool CanCutCopy
		{
			get
			{
				return (this.HasImage);
			}
		}

		public bool CanPaste(IDataObject iData)
		{
			return (this.CanDrop(iData));
		}

		public string ImagePath { 
			get
			{
				return Safe.Str(m_sImagePath);
			}
		}

		public string ToolTip { 
			get
			{
				return Safe.Str(m_garvaroPictBox.ToolTip);
			}
			set
			{
				if (value == null){
					value = "";
				}
				
				// ChangeTooltip is used when the new text is non-empty or when it clears an
				// existing tooltip; only the empty-to-empty case assigns the property directly.
				// Every call marks the note dirty, even when nothing changed.
				if (value.Length > 0 || (Safe.Str(m_garvaroPictBox.ToolTip).Length > 0 && value.Length == 0)){
					m_garvaroPictBox.ChangeTooltip(value);
				}else{
					m_garvaroPictBox.ToolTip = value;
				}
				this.Dirty = true;
				return;
			}
		}

		public GARVAROPictBox.PicAlignOptions Align{ 
			get
			{
				return m_garvaroPictBox.ImageAlignment;
			}
			set
			{
				// Out-of-range values are clamped to Left or Right, and only a real change updates
				// the box, fires NoteContentsChanged and marks the note dirty.
				if (value < GARVAROPictBox.PicAlignOptions.Left){ value = GARVAROPictBox.PicAlignOptions.Left; }
				if (value > GARVAROPictBox.PicAlignOptions.Right){ value = GARVAROPictBox.PicAlignOptions.Right; }
				
				if (m_garvaroPictBox.ImageAlignment != value)
				{
					m_garvaroPictBox.ChangeImageAlignment(value);
					GARVAROEvent.Fire(OnNoteEvent, this, GARVAROEventID.NoteContentsChanged);
					this.Dirty = true;
					this.Invalidate();
				}
			}
		}

		protected override System.Drawing.Size DefaultSize
		{
			get
			{
				// With an image the control's default size follows the picture box, so a new
				// control takes the picture's size.
				if (!HasImage)
					return base.DefaultSize;
				return m_garvaroPictBox.Size; 
			}
		}

		public System.Drawing.Image PersistImage
		{
			get
			{
				if (m_garvaroPictBox.HasImage)
					return m_garvaroPictBox.SaveImage;
				return null;
			}
		}

		public bool PersistImageDirty
		{
			get
			{
				// False whenever there is no image, even if the box still reports unsaved image
				// data.
				return (m_garvaroPictBox.HasImage && m_garvaroPictBox.SaveImageDirty);
			}
		}

		public GARVAROPictBox.HANDLEBOX HandleBoxPersistState
		{
			get{ return m_garvaroPictBox.HandleBoxPersistState; }
			set{ m_garvaroPictBox.HandleBoxPersistState = value; }
		}

		public Image Image
		{
			set
			{
				try{
					// Assigning to GARVAROImage.Image disposes the previous image first, so a caller
					// must not keep using the old Image after replacing it.
					this.m_GARVAROImage.Image = value;
					if (value == null)
					{
						this.m_garvaroPictBox.ClearImage();
					}
					else
					{
						this.m_garvaroPictBox.LoadImage(m_GARVAROImage, true);
					}
					// The control resizes to the box only when the box reports an image after
					// loading.
					if (HasImage){
						this.Size = this.m_garvaroPictBox.Size;
					}
					this.Invalidate();
					GARVAROEvent.Fire(OnNoteEvent, this, GARVAROEventID.NoteContentsChanged);
					GARVARORequest.Invoke(m_Control, this, GARVARORequestID.NoteContentChanged);
				} catch (Exception ex) {
					GARVAROLogger.Error(ex);
				}
			}
		}

		public bool HasImage
		{
			get
			{
				if (m_garvaroPictBox == null)
					return false;
				return m_garvaroPictBox.HasImage;
			}
		}

		public bool Dirty
		{
			get
			{
				// True when either this control or the picture box is dirty, so setting false here
				// does not clear the box's flag. Setting true also notifies the host that the note
				// content changed.
				return (m_bDirty || m_garvaroPictBox.Dirty);
			}
			set
			{
				m_bDirty = value;
				if (m_bDirty){
					GARVARORequest.Invoke(m_Control, this, new GARVARORequestArgs(GARVARORequestID.NoteContentChanged));
				}
				return;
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
				// The host's background colour, if it supplies one, is applied to both this
				// control and the box before the exposed state changes.
				object objColor = GARVARORequest.Invoke(m_Control, this, new GARVARORequestArgs(GARVARORequestID.GetBackgroundColor));
				if (objColor!= null)
				{
					this.BackColor = (Color)objColor;
					this.m_garvaroPictBox.BackColor = (Color)objColor;
				}
				m_bExposed = value;
				this.m_garvaroPictBox.Expose = value;
			}
		}
		#endregion Properties
		#region Image Operations

		public void RotateImage180()
		{
			if (HasImage)
			{
				//Flip the metaPicture on the picturebox adorner
				this.m_garvaroPictBox.RotateOneEighty();
			}
		}

		public void RotateImage90Clockwise()
		{
			if (HasImage)
			{
				//Flip the metaPicture on the picturebox adorner
				m_garvaroPictBox.RotateNinetyCW();
			}
		}

		public void RotateImage90CounterClockwise()
		{
			if (HasImage)
			{
				//Flip the metaPicture on the picturebox adorner
				this.m_garvaroPictBox.Rotate90CCW();
			}
		}

		public void SelectScale()
		{
			if (HasImage)
			{
				m_garvaroPictBox.Scale_Selected();
			}
		}

		public void SelectCrop()
		{
			if (HasImage)
			{
				this.m_garvaroPictBox.Crop_Selected();
			}
		}

		public void UndoImageOp()
		{
			if (HasImage)
			{
				m_garvaroPictBox.UndoOp();
			}
		}

		public bool HasImageOps()
		{
			return (HasImage && m_garvaroPictBox.HasOps());
		}

		#endregion Image Operations

		#region Persisted Values
		/// <summary>
		/// Returns true once the change is accepted and processed, and false if loading throws.
		/// QueryImageChange always returns true, so bQuery has no effect on the outcome.
		/// </summary>
		public bool SetImagePath(string sPath, bool bQuery)
		{
			bool bResult = false;
			try{
				if ( ! bQuery || QueryImageChange() ) 
				{
					this.m_sImagePath = sPath;

					if (ImagePath != null && ImagePath.Length > 0){
						Image tmpImage = Image.FromFile(ImagePath);
						if (tmpImage != null)
						{
							// The localized image is stored directly rather than through the Image
							// property, so no content-changed event or resize happens here; the
							// box is only marked dirty.
							m_GARVAROImage.Image = NoteImage.LocalizeImage(tmpImage);
							m_garvaroPictBox.LoadImage(m_GARVAROImage, true);
							m_garvaroPictBox.Dirty = true;
						}
						else
						{
							Image = null;
						}
					} else {
						// An empty path clears the image through the Image property, which also
						// clears the box and notifies the host.
						Image = null;
					}
					bResult = true;
				}
			} catch (Exception ex){
				GARVAROLogger.Error(ex);
				// A file that cannot be read clears the image, and false is returned.
				Image = null;
			}
			return bResult;
		}
		#endregion Persisted Values

		public void ChangeTransparency(int value)
		{
			m_garvaroPictBox.ChangeTransparency((GARVAROPictBox.PicTransparencyOptions)value, true);
		}

		protected override void WndProc(ref Message m)
		{
			try{
				// On WM_DESTROY the picture box is hidden and detached from this window first, so
				// its window is not destroyed along with this one's. The base procedure still runs
				// afterwards even if detaching throws.
				if (m.Msg == WMMessages.WM_DESTROY){
					WND.ShowWindow(m_garvaroPictBox.Handle, (int)ShowWindowCommand.SW_HIDE);
					WND.SetParent(m_garvaroPictBox.Handle, IntPtr.Zero);
				}
			}catch(Exception ex){
				GARVAROLogger.Error(ex);
			}
			Safe.CallWndProc(new Safe.SafeWndProc(base.WndProc), ref m);
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			this.m_garvaroPictBox.BackColor = this.BackColor;
			base.OnBackColorChanged (e);
		}
		
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			int iDelta = e.Delta;
			// The base handler is not called; a negative delta is forwarded to the host as a
			// wheel-down request and zero or positive as wheel-up.
			if (iDelta < 0)
				GARVARORequest.Invoke(m_Control, this, new GARVARORequestArgs(GARVARORequestID.MouseWheelDown, iDelta));
			else
				GARVARORequest.Invoke(m_Control, this, new GARVARORequestArgs(GARVARORequestID.MouseWheelUp, iDelta));
		}

		public void Draw(PaintEventArgs e)
		{	  
			if (this.HasImage)
			{
				// Saving and restoring the Graphics state keeps any transform or clip the box
				// applies from affecting later drawing on the same Graphics.
				System.Drawing.Drawing2D.GraphicsState gs = e.Graphics.Save();
				m_garvaroPictBox.DrawImage(e.Graphics);
				e.Graphics.Restore(gs);
			}
		}

		private void mnuAddReplaceImage_Click(object sender, System.EventArgs e)
		{
			this.AddReplaceImage();
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			base.OnPaintBackground (pevent);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
		}

		/// <summary>
		/// Empty body without a base call, so MouseDown handlers attached to this control are not
		/// raised.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);

			this.SetCursor();
		}
		#endregion

		#region Events Processing
		private void OnNoteEventHandler(object sender, GARVAROEventArgs args)
		{
			if (args != null)
			{
			
				if (args.ID == GARVAROEventID.ChangeImageSize)
				{
					// Clamps the requested size to the host's maximum, e.g. a 800x600 request with
					// a 640x480 limit becomes 640x480 at origin (0,0).
					Size maxSize = (Size)GARVARORequest.Invoke(m_Control, this, GARVARORequestID.GetMaxSize);

					Rectangle reqRect = (Rectangle)args.Data;
					reqRect.Width = Math.Min(maxSize.Width, reqRect.Width);
					reqRect.Height = Math.Min(maxSize.Height, reqRect.Height);
					m_bIgnoreResize = true;
					this.Invalidate();
					Rectangle newRect = new Rectangle(0, 0, reqRect.Width, reqRect.Height);
					// A resize event goes upward only when the clamped rectangle differs from the
					// current bounds; the box is then fitted to this control's resulting size.
					if (!newRect.Equals(this.Bounds))
					{
						GARVAROLogger.Debug("NoteImage Request Resize: " + newRect.ToString() + "Current: " + this.Bounds.ToString());
						GARVAROEvent.Fire(OnNoteEvent, this, new GARVAROEventArgs(GARVAROEventID.ChangeImageSize, newRect));
						this.m_garvaroPictBox.Bounds = new Rectangle(0, 0, this.Width, this.Height);
					}
					
					m_bIgnoreResize = false;
					// Returns here, so the box's original ChangeImageSize event is not forwarded;
					// only the clamped one may be.
					return;
				}
				else if (args.ID == GARVAROEventID.NoteContentsChanged)
				{
					this.Dirty = true;
				}
			}
			// Every other event, including NoteContentsChanged after the dirty flag is set, is
			// re-raised with the box as sender.
			GARVAROEvent.Fire(OnNoteEvent, sender, args);
		}

		protected override void OnResize(EventArgs e)
		{
			if (!m_bIgnoreResize)
			{
				base.OnResize (e);
				GARVAROLogger.Debug("NoteImage OnResize: " + this.Bounds.ToString());
				m_garvaroPictBox.ParentResize(new Rectangle(0, 0, this.Width, this.Height));
			}
		}
		#endregion Overrides

		#region Helpers

		private void SetCursor()
		{
			try{
				// A null reply from the host makes the unboxing throw, which falls into the catch
				// and leaves the arrow cursor.
				bool bExposed =  (bool)GARVARORequest.Invoke(m_Control, this, GARVARORequestID.Exposed);

				// The hand cursor appears only when the control has a non-empty command path and
				// the host reports it as exposed.
				if ((m_Control.CommandPath.Length > 0) && (bExposed != false))
				{
					this.Cursor = Cursors.Hand;
				}
				else
				{
					this.Cursor = Cursors.Arrow;
				}
			} catch (Exception ex){
				GARVAROLogger.Error(ex);
				this.Cursor = Cursors.Arrow;
			}
		}

		private bool QueryImageChange()
		{
			return QueryImageChange(this.TopLevelControl);
		}

		public bool QueryImageChange(Control frmParent)
		{
			// We don't need a query anymore
			return true;
		}

		private bool QueryImageClear()
		{
			return QueryImageClear(this.TopLevelControl);
		}

		public bool QueryImageClear(Control frmParent)
		{
			// We don't need a query anymore
			return true;
		}

		#endregion Helpers

		#region Drag and Drop
		
		#region IDropTarget Interface
		public bool Drop(IDataObject iData)
		{
			return this.m_garvaroPictBox.Drop(iData);
		}

		public bool CanDrop(IDataObject iData)
		{
			return this.m_garvaroPictBox.CanDrop(iData);
		}
		#endregion IDropTarget Interface

		#region IDropSource Interface
		public bool QueryAcceptContent(DragEventArgs e)
		{
			return false;
		}

		public void DragEnter(DragEventArgs e)
		{
			// The effect is set to Copy only when the box accepts the data; otherwise the effect
			// passed in is left unchanged.
			if (this.m_garvaroPictBox.CanDrop(e.Data))
			{
				e.Effect = System.Windows.Forms.DragDropEffects.Copy;
			}
		}
		
		public void DragOver(DragEventArgs e)
		{
		}

		public void DragLeave(System.EventArgs e)
		{
		}

		public void DragDrop(DragEventArgs e)
		{
			if (this.Drop(e.Data))
			{
				e.Effect = System.Windows.Forms.DragDropEffects.Copy;
			}
		}

		public void GiveFeedback(GiveFeedbackEventArgs e){}

		#endregion IDropSource Interface
		#endregion Drag and Drop
	}
}
