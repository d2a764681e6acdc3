namespace TORRADOR.GARVARO.Lite
{
	using TORRADOR.GARVARO.Util;
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Xml;
	using System.Data;
	using System.Data.OleDb;
	using System.Drawing.Printing;

	using DWORD	= System.UInt32;
	using STMID = System.UInt32;
	
	/// <summary>
	/// Contains NoteImageUI, so that it can be displayed on a form when being viewed or edited.
	/// Handles loading and saving.
	/// No knowledge of where the picture came from; e.g. whether a 3d model or a 2d file.
	/// .32 2001-04-21
	/// </summary>
	internal class NoteImage : IPSNRequest, IUnloadable
	{
		public static string[] s_ImageExts = 
			new string[] {".bmp", ".jpg", ".jpeg", ".gif", ".png", ".wmf", ".emf"};

		
		/// <summary>
		/// Get a list of files loadable by an image file.
		/// Format is *.ext1;*.ext2;...
		/// .37		2001-08-01
		/// </summary>
		/// <returns>string with file extensions.</returns>
		public static string GetImageFileExtensions()
		{
			// Builds a filter such as "*.bmp;*.jpg;*.jpeg", with no separator before the first
			// entry.
			string sList = "";
			foreach (string ext in s_ImageExts)
			{
				if (sList.Length > 0)
					sList += ";";
				sList += "*" + ext;
			}
			return sList;
		}
		/// <summary>
		/// Convert an image to a local file type.
		/// Example: 3d model loaded from the database becomes a .png file.
		/// .32		2001-04-21
		/// </summary>
		/// <param name="img"></param>
		/// <returns></returns>
		public static Image LocalizeImage(Image img)
		{
			Image imgLocal = null;
			try
			{
				// The temp stream is not closed because an Image from FromStream needs its stream
				// for the Image's whole lifetime.
				TempFileStream stmT = new TempFileStream();
				ImageFormat fmt = img.RawFormat;
				// Metafiles are re-encoded as PNG, so the result is always a raster image.
				if (fmt.Guid == ImageFormat.Wmf.Guid  ||
					fmt.Guid == ImageFormat.Emf.Guid)
					fmt = ImageFormat.Png;
				img.Save(stmT, fmt);
				// The input image is disposed, so callers must use only the returned image. On
				// failure null is returned and the input may already be disposed.
				img.Dispose();
				imgLocal = Image.FromStream(stmT);

			}
			catch (Exception e)
			{
				imgLocal = null;
				GARVAROLogger.Error(e);
			}
			return imgLocal;
		}

		public static Image LoadImage(DWORD dwType, Stream stm)
		{
			System.Drawing.Image img = null;
			try
			{
				int nLength = (int)stm.Length;
				// The type codes are four ASCII characters read as a little-endian UInt32, so a
				// type read from a stream matches only when it was written the same way. The DIB
				// branch handles a headerless bitmap; every other type goes straight to
				// Image.FromStream.
				DWORD dwDIB = BOBID.DWImageID(BOBID.BOB_DIB);
				// It has a BMP header, write it out, and read the rest in as a normal image.
				if (dwType == dwDIB)
				{
					// skip over the wrapper header.
					stm.Seek(14, SeekOrigin.Begin);
					// Create a temp stream, and write the BMP file header to it.
					byte[] szHdr = new byte[50];
					// The rebuilt file size is the payload length plus the 14-byte file header
					// that is prepended; e.g. a payload of 1000 bytes gives 1014.
					byte[] lfileSize = BitConverter.GetBytes(nLength + 14);
					byte[] bmpFileFirst = 
						new byte[] { 0x42, 0x4D, 0x2E, 0x3A, 1, 0, 0, 0, 0, 0, 0x36, 0x04, 0x00, 0x00 };
					// Lay down the fixed file-header template first, then overwrite its size field
					// at offset 2 and its pixel-offset field at offset 10. The template must be
					// copied before those fields or it would undo them.
					System.Array.Copy(bmpFileFirst, 0, szHdr, 0, bmpFileFirst.Length);
					System.Array.Copy(lfileSize, 0, szHdr, 2, lfileSize.Length);
					// read the bitmap header.
					byte[] szbmpHdr = new byte[36];
					if (stm.Read(szbmpHdr, 0, 36) == 36)
					{
						// Bit count is at offset 14 and colors-used at offset 32 of the standard
						// bitmap info header, so the pixel offset can be worked out from them.
						short sBPP = BitConverter.ToInt16(szbmpHdr, 14);
						int dwNumColors = BitConverter.ToInt32(szbmpHdr, 32);
						byte[] outOffBits;
						// Pixel offset is the 54 bytes of headers plus the palette at 4 bytes per
						// color. For 8 bpp with 256 colors that is 54 + 1024 = 1078, and a color
						// count of 0 means a full 256-entry palette, also 1078. For 4 bpp it is 54
						// + 16 * 4 = 118. Other depths are given no palette, so 54.
						if (sBPP == 8)
						{
							if (dwNumColors != 0)
								outOffBits = BitConverter.GetBytes(54 + dwNumColors * 4);
							else
								outOffBits = BitConverter.GetBytes(54 + 1024);
						}
						else if (sBPP == 4)
						{
							dwNumColors = 16;
							outOffBits = BitConverter.GetBytes(54 + dwNumColors * 4);
						}
						else
							outOffBits = BitConverter.GetBytes(54);
				
						System.Array.Copy(outOffBits, 0, szHdr, 10, 4);
						System.Array.Copy(szbmpHdr, 0, szHdr, 14, 36);
						try
						{
							// The temp stream is rewound before decoding because Image.FromStream
							// reads from the current position. It is not closed, because the Image
							// needs its stream for the Image's whole lifetime.
							TempFileStream stmT = new TempFileStream();
							{
								stmT.Write(szHdr, 0, szHdr.Length);
								byte[] szData = new byte[256];
								int r = stm.Read(szData, 0, 256);
								while (r > 0)
								{
									stmT.Write(szData, 0, r);
									r = stm.Read(szData, 0, 256);
								}

								stmT.Seek(0, SeekOrigin.Begin);
								img = Image.FromStream(stmT);
							}
						}
						catch (Exception e) // error loading the DIB.
						{
							GARVAROLogger.Error(e);
							// If the rebuilt header cannot be decoded, fall back to reading the
							// whole stream from its start as an ordinary image file.
							try
							{
								stm.Seek(0, System.IO.SeekOrigin.Begin);
								img = Image.FromStream(stm);
							}
							catch (Exception e2)
							{
								GARVAROLogger.Error(e2);
							}
						}
					}
				}
				else
				{
					try
					{
						// An empty stream yields null without an attempt to decode or a logged
						// error.
						if (nLength == 0)
							return null;
						stm.Seek(0, System.IO.SeekOrigin.Begin);
						img = Image.FromStream(stm);
					}
					catch (Exception e2)
					{
						GARVAROLogger.Error(e2);
					}
				}
			}
			catch (Exception e)
			{
				GARVAROLogger.Error(e);
				img = null;
			}
			return img;
		}



		public static Image LoadImage(uint dwType, CPBinaryStream bstream)
		{
			Image img = null;
			try
			{
				DWORD dwLength = 0;
				if ( bstream.Read(out dwLength) )
				{
					DWORD dwDIB = BOBID.DWImageID(BOBID.BOB_DIB);
					// It has a BMP header, write it out, and read the rest in as a normal image.
					if (dwType == dwDIB)
					{
						// Create a temp stream, and write the BMP file header to it.
						byte[] szHdr = new byte[50];
						// Same header rebuild as the Stream overload. Here the length comes from
						// the leading UInt32 of the binary stream rather than the stream's own
						// length.
						byte[] lfileSize = BitConverter.GetBytes(dwLength + 14);
						byte[] bmpFileFirst = 
							new byte[] { 0x42, 0x4D, 0x2E, 0x3A, 1, 0, 0, 0, 0, 0, 0x36, 0x04, 0x00, 0x00 };
						System.Array.Copy(bmpFileFirst, 0, szHdr, 0, bmpFileFirst.Length);
						System.Array.Copy(lfileSize, 0, szHdr, 2, lfileSize.Length);
						// read the bitmap header.
						byte[] szbmpHdr = null;
						if (bstream.Read(out szbmpHdr, 36))
						{
							short sBPP = BitConverter.ToInt16(szbmpHdr, 14);
							int dwNumColors = BitConverter.ToInt32(szbmpHdr, 32);
							byte[] outOffBits;
							
							if (sBPP == 8)
							{
								if (dwNumColors != 0)
									outOffBits = BitConverter.GetBytes(54 + dwNumColors * 4);
								else
									outOffBits = BitConverter.GetBytes(54 + 1024);
							}
							else if (sBPP == 4)
							{
								dwNumColors = 16;
								outOffBits = BitConverter.GetBytes(54 + dwNumColors * 4);
							}
							else
								outOffBits = BitConverter.GetBytes(54);
				
							System.Array.Copy(outOffBits, 0, szHdr, 10, 4);
							System.Array.Copy(szbmpHdr, 0, szHdr, 14, 36);
							try
							{
								TempFileStream stmT = new TempFileStream();
								stmT.Write(szHdr, 0, szHdr.Length);
								// The 36 info-header bytes were already consumed, so only the
								// remaining dwLength - 36 bytes are copied after the header. For
								// example, a length of 1100 copies 1064 bytes.
								bstream.Read(stmT, dwLength - 36, false);
								stmT.Seek(0, System.IO.SeekOrigin.Begin);
								img = Image.FromStream(stmT);
							}
							catch (Exception e) // error loading the DIB.
							{
								GARVAROLogger.Error(e);
								try
								{
									TempFileStream stmT = new TempFileStream();
									bstream.Read(stmT, dwLength, false);
									stmT.Seek(0, System.IO.SeekOrigin.Begin);
									img = Image.FromStream(stmT);
								}
								catch (Exception e2)
								{
									GARVAROLogger.Error(e2);
								}
							}
						}
					}
					else
					{
						try
						{
							// A stored length of 0 means no picture was saved; null is returned
							// and nothing more is read from the stream.
							if (dwLength == 0)
								return null;
							TempFileStream stmT = new TempFileStream();
							bstream.Read(stmT, dwLength, false);
							stmT.Seek(0, System.IO.SeekOrigin.Begin);
							img = Image.FromStream(stmT);
						}
						catch (Exception e2)
						{
							GARVAROLogger.Error(e2);
						}
					}
				}
			}
			catch (Exception e)
			{
				GARVAROLogger.Error(e);
				img = null;
			}
			return img;
		}

		public static Image LoadImage(DWORD dwType, byte[] buf, DWORD dwLength)
		{
			Image img = null;
			try
			{
				DWORD dwDIB = BOBID.DWImageID(BOBID.BOB_DIB);
				// It has a BMP header, write it out, and read the rest in as a normal image.
				if (dwType == dwDIB)
				{
					// Create a temp stream, and write the BMP file header to it.
					byte[] szHdr = new byte[(int)dwLength + 14];
					byte[] lfileSize = BitConverter.GetBytes(dwLength + 14);
					byte[] bmpFileFirst =
						new byte[] { 0x42, 0x4D, 0x2E, 0x3A, 1, 0, 0, 0, 0, 0, 0x36, 0x04, 0x00, 0x00 };
					System.Array.Copy(bmpFileFirst, 0, szHdr, 0, bmpFileFirst.Length);
					System.Array.Copy(lfileSize, 0, szHdr, 2, lfileSize.Length);
					// read the bitmap header.
					short sBPP = BitConverter.ToInt16(buf, 14);
					int dwNumColors = BitConverter.ToInt32(buf, 32);
					byte[] outOffBits;
					if (sBPP == 8)
					{
						if (dwNumColors != 0)
							outOffBits = BitConverter.GetBytes(54 + dwNumColors * 4);
						else
							outOffBits = BitConverter.GetBytes(54 + 1024);
					}
					else if (sBPP == 4)
					{
						dwNumColors = 16;
						outOffBits = BitConverter.GetBytes(54 + dwNumColors * 4);
					}
					else
						outOffBits = BitConverter.GetBytes(54);

					System.Array.Copy(outOffBits, 0, szHdr, 10, 4);
					System.Array.Copy(buf, 0, szHdr, bmpFileFirst.Length, (int)dwLength);
					try
					{
						MemoryStream stMemImg = new MemoryStream(szHdr, 0, szHdr.Length, false);
						img = Image.FromStream(stMemImg);
					}
					catch (Exception e) // error loading the DIB.
					{
						GARVAROLogger.Error(e);
						try
						{
							// Fallback decodes the raw buffer as if it were a complete image file.
							System.IO.MemoryStream stMemImg = new MemoryStream(buf, 0, buf.Length, false);
							img = Image.FromStream(stMemImg);
						}
						catch (Exception e2)
						{
							GARVAROLogger.Error(e2);
						}
					}
				}
				else
				{
					try
					{
						if (buf.Length == 0)
							return null;
						// Only the first dwLength bytes are decoded, so a buffer larger than the
						// stored length is allowed.
						MemoryStream stMemImg = new MemoryStream(buf, 0, (int)dwLength, false);
						img = Image.FromStream(stMemImg);
					}
					catch (Exception e2)
					{
						GARVAROLogger.Error(e2);
					}
				}
			}
			catch (Exception e)
			{
				GARVAROLogger.Error(e);
				img = null;
			}
			return img;
		}


		/// <summary>
		/// The UI is created lazily by CreateUI. Most operations below do nothing, or return false
		/// or null, while there is no live UI.
		/// </summary>
		NoteImageUI m_UI = null;
		// the forward request chain
		IPSNRequest m_ReqChain = null;
		// this picture box contains subrotines for manipulating the image.
		GARVAROPictBox m_garvaroPictBox = null;

		/// <summary>
		/// create our many-faceted image object.
		/// </summary>
		private GARVAROImage m_GARVAROImage = new GARVAROImage();

		/// <summary>
		/// Save the state of the handle box, so that ui changes will maintain the handleboxes
		/// that have been selected, that way the persist image can be used to replace the actual
		/// image. The persists image is used for the 2D image editor, and the border is just a
		/// blemish.
		/// </summary>
		GARVAROPictBox.HANDLEBOX m_State = GARVAROPictBox.HANDLEBOX.OFF;
		// The dirty flag is used to decide whether or not a CutCopyBuffer.PostObject should be performed.
		private bool m_bDirty = false;

		/// <summary>
		/// Create a UI for the image object.
		/// .32 2001-04-21
		/// </summary>
		/// <param name="hParent">typically callers this, or a frame in some cases.</param>
		/// <returns>reference to newly created UI object.</returns>
		public NoteImageUI CreateUI(Control hParent)
		{
			// A disposed UI counts as absent, so calling this again after the UI is closed builds
			// a fresh one on the new parent.
			if (!HasUI)
			{
				m_UI = new NoteImageUI(this, m_garvaroPictBox, m_GARVAROImage);
				m_UI.Parent = hParent;
			}
			return m_UI;
		}

		public GARVAROPictBox GARVAROPictureBox
		{
			get
			{
				if (!HasUI)
					return null;
				return this.m_UI.GARVAROPictureBox;
			}
		}

		/// <summary>
		/// Get the ID of this image.
		/// .32 2001-04-21
		/// </summary>
		/// <returns>ID</returns>
		public uint ImageID
		{
			get { return GARVAROImage.ImageID; }
		}
		
		/// <summary>
		/// We're dirty if we've been changed.
		/// .32 2001-04-21
		/// </summary>
		/// <returns>this object is dirty.</returns>
		// A user can also set this value to specify if the image has changed
		public bool Dirty
		{
			// Dirty is true if either this object or its UI has pending changes. Clearing m_bDirty
			// does not clear the UI's flag.
			get {  return m_bDirty || (HasUI && m_UI.Dirty);}
			set 
			{
				m_bDirty = value;
				// Take notice of image modification.
				if (m_bDirty == true)
				{
					// Only a change to true is reported up the request chain; setting false is
					// silent.
					GARVARORequest.Invoke(m_ReqChain, this,
						new GARVARORequestArgs(GARVARORequestID.NoteContentChanged));
				}
			}
		}

		/// <summary>
		/// Later, get rid of this member. It's proper scope is with the NoteImage and NoteImageUI
		/// objects alone.
		/// .32
		/// </summary>
		public GARVAROImage GARVAROImage
		{
			get { return m_GARVAROImage; }
		}
		public bool HasUI
		{
			// Checking IsDisposed keeps callers from using a UI whose window has already been
			// destroyed.
			get { return m_UI != null && !m_UI.IsDisposed;}
		}
		public NoteImageUI UI { get { return m_UI; } }
		
		public bool HasImage
		{
			get { return m_GARVAROImage.Image != null; }
		}
		public GARVAROPictBox.PicAlignOptions Align
		{
			get {return m_garvaroPictBox.ImageAlignment; } // shortcut without undoing stuff.
			set	{ m_garvaroPictBox.ImageAlignment = value; }
		}
		public GARVAROPictBox.PicTransparencyOptions Transparency
		{// needed for Load/Save XML only... remove eventually.
			get {return m_garvaroPictBox.Transparency; }
			set { m_garvaroPictBox.Transparency = value; }
		}
		public Color TransBGColor
		{
			get {return m_garvaroPictBox.TransBGColor; }
			set { m_garvaroPictBox.TransBGColor = value; }
		}
		public string CommandPath
		{
			get { return m_garvaroPictBox.CommandPath; }
			set
			{
				// Both sides are passed through Safe.Str before comparing, so resetting the same
				// value does not mark the note dirty.
				value = Safe.Str(value);
				if (value.CompareTo(Safe.Str(m_garvaroPictBox.CommandPath)) == 0)
					return;
				m_garvaroPictBox.CommandPath = value;
				this.Dirty = true;	// later... remember whatever the image is linked to for commands.
			}
		}
		public GARVAROPictBox.PicAlignOptions ImageAlignment
		{
			get { return m_garvaroPictBox.ImageAlignment; }
			set
			{
				if (value == m_garvaroPictBox.ImageAlignment)
					return;
				// Unlike the Align setter, this goes through ChangeImageAlignment and marks the
				// note dirty. Align is a direct set used while loading, where the note must not
				// become dirty.
				m_garvaroPictBox.ChangeImageAlignment(value);
				this.Dirty = true;
			}
		}
		public string ToolTip
		{
			get { return m_garvaroPictBox.ToolTip; }
			set
			{
				value = Safe.Str(value);
				if (value.CompareTo(Safe.Str(m_garvaroPictBox.ToolTip)) == 0)
					return;
				m_garvaroPictBox.ToolTip = value;
				this.Dirty = true;	// later... remember whatever the image is linked to for commands.
			}
		}
		/// <summary>
		/// For internal use only...
		/// .32
		/// </summary>
		public GARVAROPictBox.HANDLEBOX HandleBoxPersistState
		{
			get {return m_State; }
			set { m_State = value; }
		}
		
		/// <summary>
		/// Find out what image to persist in the case the image is odd size.
		/// .32 2001-04-21
		/// </summary>
		/// <returns>persist image, 
		// basically we need to return the image we saved last, or if we're in edit mode return
		//    the UI's image.</returns>
		public Image PersistImage
		{
			get 
			{ 
				// While a UI exists its persist image wins, since it may hold edits not yet copied
				// back to m_GARVAROImage.
				if (m_UI != null)
					return m_UI.PersistImage;
				// return the latest saved image not the uninitialized persist image in GARVAROImage.
				return m_GARVAROImage.Image; 
			}
		}
		
		// Indicate whether the persist image is empty.
		public bool PersistImageDirty
		{
			get
			{
				// part of the logic to display odd size images resizable.
				return ((m_UI != null) && m_UI.PersistImageDirty);
			}
		}

        /// <summary>
        /// Get menu items for this file, including image operations.
        /// .37		2001-07-31
        /// </summary>
        /// <returns>array of menuitems</returns>
		public MenuItem[] GetNoteMenuItems()
		{
			MenuItem[] miaCustom = null;
			if (this.HasUI)
				miaCustom = m_UI.GetNoteMenuItems();
			return miaCustom;
		}
		/// <summary>
		/// Drop data in the Note UI.
		/// .37		2001-07-31
		/// </summary>
		/// <param name="iData">IDataObject to drop</param>
		/// <returns>bool as to whether the data could be dropped successfully.</returns>
		public bool Drop(IDataObject iData)
		{
			bool bSuccess = false;
			if (this.HasUI)
				bSuccess = m_UI.Drop(iData);
			return bSuccess;
		}
		/// <summary>
		/// Query whether the UI can accept given data.
		/// .37		2001-07-31
		/// </summary>
		/// <param name="iData"></param>
		/// <returns></returns>
		public bool CanDrop(IDataObject iData)
		{
			bool bSuccess = false;
			if (this.HasUI)
				bSuccess = m_UI.CanDrop(iData);
			return bSuccess;
		}
		public void RotateImage180()
		{
			if (this.HasUI)
				m_UI.RotateImage180();
		}
		
		public void RotateImage90Clockwise()
		{
			if (this.HasUI)
				m_UI.RotateImage90Clockwise();
		}
		
		public void RotateImage90CounterClockwise()
		{
			if (this.HasUI)
				m_UI.RotateImage90CounterClockwise();
		}
		
		public void SelectCrop()
		{
			if (this.HasUI)
				m_UI.SelectCrop();
		}

		public void UndoImageOp()
		{
			if (this.HasUI)
				m_UI.UndoImageOp();
		}
		
		public bool HasImageOps()
		{
			return (this.HasUI && m_UI.HasImageOps());
		}

		/// <summary>
		/// Open the given image.
		/// .32 2001-04-21
		/// </summary>
		/// <param name="sPath">path to open</param>
		/// <param name="bQuery">whether or not to ask the user "are you sure" before overwriting the
		///    current image.</param>
		/// <returns>whether or not the image was loaded.</returns>
		public bool SetImagePath(string sPath, bool bQuery)
		{
			return (HasUI && m_UI.SetImagePath(sPath, bQuery));
		}
		public string ImagePath
		{
			get
			{
				if (HasUI)
					return m_UI.ImagePath;
				return null;
			}
		}
		public void ChangeTransparency(int value)
		{
			if (this.HasUI)
				m_UI.ChangeTransparency(value);
		}
		public bool QueryImageChange(Control frmParent)
		{
			bool bSuccess = false;
			if (HasUI)
				bSuccess = m_UI.QueryImageChange(frmParent);
			return bSuccess;
		}
		public bool QueryImageClear(Control frmParent)
		{
			bool bSuccess = false;
			if (HasUI)
				bSuccess = m_UI.QueryImageClear(frmParent);
			return bSuccess;
		}

		public int SaveXML (XmlElement xmlLogo, int lFlags)
		{
			Stream stream = null;
			try
			{
				// Nothing is written for an empty image, and the element is left without
				// attributes or children.
				if (this.HasImage) 
				{
					// How to image is aligned.
					xmlLogo.SetAttribute("align", (((int)m_garvaroPictBox.ImageAlignment) + 1).ToString());
					xmlLogo.SetAttribute("transparent", (((int)m_garvaroPictBox.Transparency) + 1).ToString());
					
					if (this.m_garvaroPictBox.CommandPath.Length > 0)
						XMLUtil.SetChildElement(xmlLogo, "command", this.m_garvaroPictBox.CommandPath);
					if (this.m_garvaroPictBox.ToolTip.Length > 0)
						XMLUtil.SetChildElement(xmlLogo, "tooltip", this.m_garvaroPictBox.ToolTip);
					XmlElement xmlImg = xmlLogo.OwnerDocument.CreateElement("image");
					XMLUtil.SetChildElement(xmlImg, "type", ((int)GARVAROImage.ImageID).ToString());
					XMLUtil.SetChildElement(xmlImg, "id", "");	// This image needs to be fetched from the archive.
					XmlElement imgprop = xmlLogo.OwnerDocument.CreateElement("imageprop");
					XMLUtil.SetChildElement(imgprop, "size", m_garvaroPictBox.SaveImage.Size);
					XmlElement xmlData = xmlLogo.OwnerDocument.CreateElement("bob");
					XmlElement xmlID = xmlData.OwnerDocument.CreateElement("id");
					xmlData.AppendChild(xmlID);
					XMLUtil.SetChildElement(xmlID, "id", "");
					XMLUtil.SetChildElement(xmlID, "type", ((int)GARVAROImage.ImageID).ToString());
					UInt32 nBob = 0;

					// The saved picture includes the current scaling, so the stored size and data
					// describe what is displayed rather than the source image.
					Image img = this.m_garvaroPictBox.Transform(GARVAROPictBox.TRANSFORM.INCLUDE_SCALE);
					// nBob is 0, so GetImageStream saves as BMP and sets nBob to the DIB type
					// code.
					stream = GetImageStream(ref nBob, img);
					int sz = (int)stream.Length;
					byte[] buf = new byte[sz];
					int szread = stream.Read(buf, 0, sz);
					// Data and length are only written when the whole stream was read in one call.
					// Otherwise the element is still appended, without bobdata or length.
					if (szread == sz) 
					{
						byte [] szBOB = null;
						UInt32 dwBOB = 0;
						uucode.uuencode (buf, (uint)szread, ref szBOB, ref dwBOB);
						XMLUtil.SetChildElement(xmlData, "bobdata", System.Text.Encoding.ASCII.GetString(szBOB));
						XMLUtil.SetChildElement(xmlID, "length", sz);
					}
					xmlImg.AppendChild(imgprop);
					xmlImg.AppendChild(xmlData);
					xmlLogo.AppendChild(xmlImg);
				}
			}
			catch (Exception e)
			{
				GARVAROLogger.Error(e);
			}
			finally
			{
				Safe.Dispose(stream);
			}
			// Always returns 0, and errors are only logged.
			return 0;
		}

		public int LoadXML (XmlElement xmlLogo, int lFlags)
		{
			// this seeming redundancy is because of the unfortunate way we encode the alignment in this property.
			string sz = xmlLogo.GetAttribute("align");
			// A missing attribute falls back to Center; present values are stored plus one, so "1"
			// maps to enum value 0.
			if (sz != null && sz.Length > 0)
			{
				int ap = System.Convert.ToInt32(sz);
				this.Align = (GARVAROPictBox.PicAlignOptions)(ap - 1);
			}
			else
				this.Align = GARVAROPictBox.PicAlignOptions.Center;
			
			sz = xmlLogo.GetAttribute("transparent");
			if (sz != null && sz.Length > 0)
			{
				int ap = System.Convert.ToInt32(sz);
				this.Transparency = (GARVAROPictBox.PicTransparencyOptions)(ap - 1);
			}
			else
				this.Transparency = GARVAROPictBox.PicTransparencyOptions.MIN;
				

			XMLUtil.GetChildElement(xmlLogo, "command", ref sz);
			this.CommandPath = sz;
			
			string sztooltip = null;
			XMLUtil.GetChildElement(xmlLogo, "tooltip", ref sztooltip);
			this.ToolTip = sztooltip;
            
			XmlElement xmlImg = XMLUtil.GetChildElement(xmlLogo, "image");
			uint imgType = 0;
			XMLUtil.GetChildElement(xmlImg, "type", ref imgType);
			// The image type from XML replaces ImageID before decoding, so LoadImage below
			// receives the stored type.
			GARVAROImage.ImageID = imgType;	// should be already there.

			string szID = null;
			XMLUtil.GetChildElement(xmlImg, "id", ref szID);
			XmlElement imgprop = XMLUtil.GetChildElement(xmlImg, "imageprop");
			// Without an imageprop element the picture is not touched, and only the alignment,
			// transparency, command and tooltip are applied.
			if (imgprop != null)
			{
				XmlElement xmlData = XMLUtil.GetChildElement(xmlImg, "bob");
				XmlElement xmlID = XMLUtil.GetChildElement(xmlData, "id");

				uint length = 0;
				XMLUtil.GetChildElement(xmlID, "length", ref length);
				
				string szBOB = null;
				XMLUtil.GetChildElement(xmlData, "bobdata", ref szBOB);
				byte[] szBytes = szBOB == null ? null : System.Text.Encoding.ASCII.GetBytes(szBOB);
				byte[] szBuf = null;
				uint dwSize = 0;
				// The decoded buffer may be longer than the image; the stored length limits what
				// LoadImage decodes.
				uucode.uudecode(szBytes, ref szBuf, ref dwSize);
				// ok, we have the image now. set it.
				this.m_GARVAROImage.PersistScale = 1.0f;
				this.HandleBoxPersistState = GARVAROPictBox.HANDLEBOX.OFF;
				this.m_GARVAROImage.Image = LoadImage(ImageID, szBuf, length);
                
				// XML stores no background color, so it is derived from the transparency mode.
				// UPPERLEFT samples pixel (0,0) of a decoded Bitmap; otherwise there is no colour.
				switch(Transparency)
				{
					case GARVAROPictBox.PicTransparencyOptions.MIN:
						TransBGColor = Color.Empty;
						break;
					case GARVAROPictBox.PicTransparencyOptions.WHITE:
						TransBGColor = Color.White;
						break;
					case GARVAROPictBox.PicTransparencyOptions.UPPERLEFT:
						TransBGColor = (this.m_GARVAROImage.Image as Bitmap)?.GetPixel(0,0) ?? Color.Empty;
						break;
				}
			}
			return 0;
		}

		public static void SaveImage(CPBinaryStream bstream, uint dwType, Image theImage)
		{
			TempFileStream file = null;
			try
			{
				file = new TempFileStream();
				DWORD dwDIB = BOBID.DWImageID(BOBID.BOB_DIB);

				// Type 0 is treated as DIB. The BMP is written without its 14-byte file header,
				// preceded by the remaining length; e.g. a 1200-byte BMP writes 1186, then bytes
				// from offset 14. LoadImage rebuilds the header on read.
				if (dwType == dwDIB || dwType == 0)
				{
					ImageFormat fmt = ImageFormat.Bmp;
					theImage.Save(file, fmt);
					// Now write to bstream, the size of the file minus the BMP header.
					DWORD sz = (uint)file.Length - 14;
					file.Seek(14, SeekOrigin.Begin);
					bstream.Write(sz);
					bstream.Write(file, false);
					// dwType is a by-value parameter, so this assignment does not reach the
					// caller.
					dwType = dwDIB;
				}
				else
				{
					if (dwType == BOBID.DWImageID(BOBID.BOB_DIB))
						theImage.Save(file, ImageFormat.Bmp);
					else if (dwType == BOBID.DWImageID(BOBID.BOB_JPG))
						theImage.Save(file, ImageFormat.Jpeg);
					else if (dwType == BOBID.DWImageID(BOBID.BOB_GIF))
						theImage.Save(file, ImageFormat.Gif);
					else if (dwType == BOBID.DWImageID(BOBID.BOB_PNG))
						theImage.Save(file, ImageFormat.Png);
					else if (dwType == BOBID.DWImageID(BOBID.BOB_WMF))
						theImage.Save(file, ImageFormat.Wmf);
					else if (dwType == BOBID.DWImageID(BOBID.BOB_EMF))
						theImage.Save(file, ImageFormat.Emf);
					else if (dwType == BOBID.DWImageID(BOBID.BOB_MEMORYBMP))
						theImage.Save(file, ImageFormat.Png);
					else // default
						theImage.Save(file, ImageFormat.Bmp);

					// Non-DIB types store the full encoded file, preceded by its length, so the
					// loader can pass it to Image.FromStream unchanged.
					DWORD sz = (uint)file.Length;

					bstream.Write(sz);
					bstream.Write(file);
				}
			}
			catch (Exception e)
			{
				GARVAROLogger.Error(e);
			}
			finally
			{
				file.Close();
				Safe.Dispose(file);
			}
		}

		public bool LoadFromStream(
			CPBinaryStream bstream		// stream to read
			)
		{
			// Read the format version.
			short ap = 0; 
			// The first short is the format version. A value above 0 means extra fields follow the
			// image data, read below.
			bstream.Read(out ap);
			int ap2 = 0;
			bstream.Read(out ap2);
			// Stored values are enum plus one, as in the XML form.
			this.Align = (GARVAROPictBox.PicAlignOptions)(ap2 - 1);

			bstream.Read(out ap2);
			this.Transparency = (GARVAROPictBox.PicTransparencyOptions)(ap2 - 1);

			string szCommand = null;
			bstream.Read(out szCommand);
			this.CommandPath = szCommand;

			string szToolTip = null;
			bstream.Read(out szToolTip);
			this.ToolTip = szToolTip;

			// Read the image format.
			bstream.Read(out ap2);
			short available = 0;
			bstream.Read(out available);
			// A flag other than 1 means no picture was stored, and the image fields are not read
			// at all.
			if (available == 1)
			{
				uint imgType = 0;
				bstream.Read(out imgType);
				GARVAROImage.ImageID = imgType;

				string szNote = null;
				bstream.Read(out szNote);

				Size sz = Size.Empty;
				bstream.Read(out sz);
				short xAdj = 0;
				short yAdj = 0;
				bstream.Read(out xAdj);
				bstream.Read(out yAdj);
				int cTime = 0;
				// The time and the two reserved words are read and dropped. They must still be
				// consumed to keep the stream aligned with the layout.
				bstream.Read(out cTime);	// <-- discard the time.

				uint dwReserved = 0;
				bstream.Read(out dwReserved);
				bstream.Read(out dwReserved);

				Image img = LoadImage(ImageID, bstream);
				if (img != null || ap > 0)
				{
					// These fields come after the image bytes, so they can only be read once
					// LoadImage has consumed the picture. They are read even if the image fails
					// to decode, so the stream stays aligned.
					if (ap > 0)
					{
						// If we have a transcolor, use it.
						int transBGColor = 0;
						bstream.Read(out transBGColor);
						this.TransBGColor = Color.FromArgb(transBGColor);
						// Use this to maintain the scaling of the persist image.
						double dPersistScale = 0;
						bstream.Read(out dPersistScale);
						this.m_GARVAROImage.PersistScale = (float)dPersistScale;
						int nHandleBoxState = 0;
						bstream.Read(out nHandleBoxState);
						this.HandleBoxPersistState = (GARVAROPictBox.HANDLEBOX)nHandleBoxState;
					}
					else
					{
						// ok... this is 4.0 file, set the TransBGColor, based on the transparency.
						switch(Transparency)
						{
							case GARVAROPictBox.PicTransparencyOptions.MIN:
								TransBGColor = Color.Empty;
								break;
							case GARVAROPictBox.PicTransparencyOptions.WHITE:
								TransBGColor = Color.White;
								break;
							case GARVAROPictBox.PicTransparencyOptions.UPPERLEFT:
								TransBGColor = (img as Bitmap)?.GetPixel(0,0) ?? Color.Empty;
								break;
						}
						this.m_GARVAROImage.PersistScale = 1.0f;	// compatibility with v4.0
						this.HandleBoxPersistState = GARVAROPictBox.HANDLEBOX.OFF;
					}
					if (img != null)
					{
						this.m_GARVAROImage.Image = img;
						// load the image into the image box, as well.
						m_garvaroPictBox.LoadImage(this.m_GARVAROImage, false);
					}
				}
			}
			// Returns true even when no picture was stored or decoding failed.
			return true;
		}

		public static Stream GetImageStream(ref uint dwType, Image theImage)
		{
			TempFileStream stmT = null;
			try
			{
				// The caller owns the returned stream and must dispose it. On an error it may be
				// returned partly written, or null if creation failed.
				stmT = new TempFileStream();
				DWORD dwDIB = BOBID.DWImageID(BOBID.BOB_DIB);

				// Type 0 means "choose for me": BMP is used and the DIB code is reported back
				// through the ref parameter.
				if (dwType == dwDIB || dwType == 0)
				{
					ImageFormat fmt = ImageFormat.Bmp;
					theImage.Save(stmT, fmt);
					dwType = dwDIB;
				}
				else
				{
					if (dwType == BOBID.DWImageID(BOBID.BOB_DIB))
						theImage.Save(stmT, ImageFormat.Bmp);
					else if (dwType == BOBID.DWImageID(BOBID.BOB_JPG))
						theImage.Save(stmT, ImageFormat.Jpeg);
					else if (dwType == BOBID.DWImageID(BOBID.BOB_GIF))
						theImage.Save(stmT, ImageFormat.Gif);
					else if (dwType == BOBID.DWImageID(BOBID.BOB_PNG))
						theImage.Save(stmT, ImageFormat.Png);
					else if (dwType == BOBID.DWImageID(BOBID.BOB_WMF))
						theImage.Save(stmT, ImageFormat.Wmf);
					else if (dwType == BOBID.DWImageID(BOBID.BOB_EMF))
						theImage.Save(stmT, ImageFormat.Emf);
					else if (dwType == BOBID.DWImageID(BOBID.BOB_MEMORYBMP))
						theImage.Save(stmT, ImageFormat.Png);
					else // default
						theImage.Save(stmT, ImageFormat.Bmp);
				}
				// Make sure the file knows to give us the right data.
				stmT.Seek(0, SeekOrigin.Begin);
			}
			catch (Exception e)
			{
				GARVAROLogger.Error(e);
			}
			return stmT;
		}

		public int CopyToDB(int nImageID, OleDbConnection conn)
		{
			return 1;
		}
		public int CopyToDB(int nImageID, OleDbConnection cnSrc, OleDbConnection cnDst)
		{
			// cnSrc is archive
			// cnDst is pad
			return 1;
		}
		public bool LoadFromDB(int nID, OleDbConnection cnSrc)
		{
			return true;
		}

		public int SaveToDB(int nImageID, OleDbConnection conn)
		{
			return 1;
		}

		public bool DeleteFromDB(int nImageID, OleDbConnection cn)
		{
			return true;
		}

		public bool SaveToStream(CPBinaryStream bstream, bool bClearDirty)
		{
			return true;
		}

		/// <summary>
		/// Print the image to fit in the given graphics.
		/// .32 2001-04-21
		/// </summary>
		/// <param name="e">printpageeventargs, with graphics e.g., </param>
		public void Print(PrintPageEventArgs e, bool bToPrinter)
		{
			if (HasImage)
			{
				// Graphics state is saved and restored so transforms or clipping set while
				// printing do not leak into later note elements.
				GraphicsState gsr = e.Graphics.Save();
				m_garvaroPictBox.PrintImage(e, bToPrinter);
				e.Graphics.Restore(gsr);
			}
		}

		/// <summary>
		/// Get a printed height from the NoteElement, in Screen device units.
		/// .32 2001-04-21
		/// </summary>
		/// <param name="e">Printing data.</param>
		/// <returns>Physical height for the note element.</returns>
		public int GetPrintHeight(PrintPageEventArgs e)
		{
			GraphicsState gsr = e.Graphics.Save();
			float fScale = m_garvaroPictBox.PrintGetScaleToFit(e);
			Size sz = m_garvaroPictBox.PrintGetRequiredSize(e);
			e.Graphics.Restore(gsr);
			// The required size is divided by the fit scale to give the unscaled height; e.g. a
			// height of 500 at scale 0.5 gives 1000.
			return (int)(sz.Height / fScale);
		}

		// Same as above, but doesn't automatically scale down.
		public Size PrintGetRequiredSize(PrintPageEventArgs e)
		{
			GraphicsState gsr = e.Graphics.Save();
			Size sz = m_garvaroPictBox.PrintGetRequiredSize(e);
			e.Graphics.Restore(gsr);
			return sz;
		}

		/// <summary>
		/// Used by the executive to allow the receiver to send arbitrary requests to this object.
		/// .32 2001-04-21
		/// </summary>
		/// <param name="requester">requester this note image on behalf of.</param>
		/// <param name="args">arguments.</param>
		/// <returns>whatever results are expected...</returns>
		public object Request(object requester, GARVARORequestArgs args)
		{
			return GARVARORequest.Invoke(m_ReqChain, this, args);
		}

		public void Unload()
		{
			// The picture box is unloaded before the image object it displays.
			Unloader.Unload(m_garvaroPictBox);
			Unloader.Unload(m_GARVAROImage);
		}
	}
}
