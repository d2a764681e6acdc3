/*
 * Wraps one System.Drawing image together with a persisted format ID and a scale factor. Assigning
 * an image disposes the replaced instance and derives the ID from the new image's raw format
 * through SetBOBData, while assigning null resets the ID to zero. Unload disposes the held image
 * and reports the disposal to a counter created with each instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32;

using TORRADOR.GARVARO.Util;

namespace TORRADOR.GARVARO.Lite {
	public class GARVAROImage : IUnloadable {
		
		private Image m_theImage=null;
		/// <summary>
		/// Zero marks an instance with no image data; any non-null image assignment overwrites it
		/// with a format-derived value.
		/// </summary>
		private uint m_dwImageID=0;
		private float m_PersistScale=1.0F;
		GARVARODisposableCounter _DisposableCounter = new GARVARODisposableCounter("GARVAROImage");

		public Image Image{
			get{
				return m_theImage;
			}
			set{
				// The outgoing image is disposed, unless the same instance is assigned again.
				if (!ReferenceEquals(m_theImage, value))
					Safe.Dispose(m_theImage);
				m_theImage=value;
				if (m_theImage!=null)
				{
					SetBOBData(m_theImage.RawFormat);
				}
				else
				{
					m_dwImageID=0;  //reset the image ID so it doesn't get saved without any actual data
				}
			}
		}

		public float PersistScale{
			get{
				return m_PersistScale;
			}
			set{
				m_PersistScale=value;
			}
		}

		public uint ImageID{
			get{
				return m_dwImageID;
			}
			set{
				m_dwImageID=value;
			}
		}

		#region Persisted Values from IPSNNote
		/// <summary>
		/// Compares the format GUID with the standard formats in turn and stores the matching BOBID
		/// value, so a JPEG gives BOB_JPG, and any format not listed here, such as Tiff, falls back
		/// to the DIB value.
		/// </summary>
		public void SetBOBData(System.Drawing.Imaging.ImageFormat rf)
		{
			if (rf.Guid == System.Drawing.Imaging.ImageFormat.Bmp.Guid){
				m_dwImageID = BOBID.DWImageID(BOBID.BOB_DIB);
			}else if (rf.Guid == System.Drawing.Imaging.ImageFormat.Jpeg.Guid){
				m_dwImageID = BOBID.DWImageID(BOBID.BOB_JPG);
			}else if (rf.Guid == System.Drawing.Imaging.ImageFormat.Gif.Guid){
				m_dwImageID = BOBID.DWImageID(BOBID.BOB_PNG);
			}else if (rf.Guid == System.Drawing.Imaging.ImageFormat.Png.Guid){
				m_dwImageID = BOBID.DWImageID(BOBID.BOB_PNG);
			}else if (rf.Guid == System.Drawing.Imaging.ImageFormat.Wmf.Guid){
				m_dwImageID = BOBID.DWImageID(BOBID.BOB_WMF);
			}else if (rf.Guid == System.Drawing.Imaging.ImageFormat.Emf.Guid){
				m_dwImageID = BOBID.DWImageID(BOBID.BOB_EMF);
			}else if (rf.Guid == System.Drawing.Imaging.ImageFormat.MemoryBmp.Guid){
				m_dwImageID = BOBID.DWImageID(BOBID.BOB_MEMORYBMP);
			}else{
				m_dwImageID = BOBID.DWImageID(BOBID.BOB_DIB);
			}
			
		}
		#endregion Persisted Values

		/// <summary>
		/// Disposes the current image but leaves m_theImage and m_dwImageID as they are, then
		/// records the disposal on this instance's counter.
		/// </summary>
		public void Unload()
		{
			Safe.Dispose(m_theImage);
			_DisposableCounter.OnDispose();
		}

		public GARVAROImage()
		{
			
		}
	} //End Class
} //End namespace
