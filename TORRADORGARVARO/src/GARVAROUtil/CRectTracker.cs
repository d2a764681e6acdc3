/*
 * Lays out eight square handles around a selection rectangle, draws them, and maps a mouse point
 * to the handle under it and a resize cursor. InitTrackerRects fills the shared handle and
 * hot-spot fields from the rectangle. DrawSelectionTrackers and CursorCheck both call it first, so
 * each works from the rectangle it was given. The mode is fixed at construction: cropping uses
 * black and all eight handles, and sizing uses red and only the handles that the alignment allows.
 * IsShown repeats the sizing switch in DrawSelectionTrackers, so the two must change together or a
 * handle could be hit without being drawn.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TORRADOR.GARVARO.GARVAROUtil
{
	internal class CRectTracker
	{
		
		#region Members
		
		/// <summary>
		/// SIZING colours everything red and limits handles by alignment; CROPPING colours black
		/// and always uses all eight handles.
		/// </summary>
		public enum TRACKERMODE
		{
			SIZING = 0, 
			CROPPING = 1
		}
		
		// Sizes
		private const int GRABWIDTH = 5;
		/// <summary>
		/// Side of each drawn handle, and also the total amount added to a handle's width and
		/// height to form its hot spot (GRABWIDTH on each side).
		/// </summary>
		private const int HOTSPOTWIDTH = 10;
		
		// Tracker rectangles
		private Rectangle m_TopLeft, m_TopLeftHotSpot;
		/// <summary>
		/// Each handle has a drawn rectangle and a larger hot spot for hit testing; both hold stale
		/// values until the next InitTrackerRects call.
		/// </summary>
		private Rectangle m_TopCenter, m_TopCenterHotSpot;
		private Rectangle m_TopRight, m_TopRightHotSpot;
		
		private Rectangle m_CenterLeft, m_CenterLeftHotSpot;
		private Rectangle m_CenterRight, m_CenterRightHotSpot;
		
		private Rectangle m_BottomLeft, m_BottomLeftHotSpot;
		private Rectangle m_BottomCenter, m_BottomCenterHotSpot;
		private Rectangle m_BottomRight, m_BottomRightHotSpot;
		
		private TRACKERMODE m_trackerMode;
		/// <summary>
		/// Starts as Center and changes only through the write-only ImageAlignment property.
		/// </summary>
		private TORRADOR.GARVARO.Lite.GARVAROPictBox.PicAlignOptions m_imageAlignment = TORRADOR.GARVARO.Lite.GARVAROPictBox.PicAlignOptions.Center;
		
		public CRectTracker(TRACKERMODE tm)
		{
			m_trackerMode = tm;
		}
		
		/// <summary>
		/// Draws a focus rectangle on the bitmap in the mode colour, red for sizing and black for
		/// cropping, with a transparent background; it neither reads nor updates the handle
		/// rectangles.
		/// </summary>
		public void DrawSelectionGhostRect(System.Drawing.Rectangle rc, System.Drawing.Bitmap bm)
		{
			Graphics g = System.Drawing.Graphics.FromImage(bm);
			switch (m_trackerMode)
			{
				case TRACKERMODE.SIZING: 
					ControlPaint.DrawFocusRectangle(g, rc, System.Drawing.Color.Red, System.Drawing.Color.Transparent); 
					break;
				case TRACKERMODE.CROPPING: 
					ControlPaint.DrawFocusRectangle(g, rc, System.Drawing.Color.Black, System.Drawing.Color.Transparent); 
					break;
			}
			g.Dispose();
		}
		
		/// <summary>
		/// Write-only; the new value is used by the next DrawSelectionTrackers or CursorCheck call,
		/// since both read it through the drawing switch or IsShown.
		/// </summary>
		public TORRADOR.GARVARO.Lite.GARVAROPictBox.PicAlignOptions ImageAlignment
		{
			set
			{
				m_imageAlignment = value;
			}
		}
		
		/// <summary>
		/// Example: rc = (100, 50, 40, 20) gives a top-left handle at (95, 45) of size 10x10,
		/// centred on the corner, and a hot spot at (90, 40) of size 20x20. Midpoints use integer
		/// division, so a width of 41 puts the top-centre handle at 100 + 20 - 5 = 115.
		/// </summary>
		public void InitTrackerRects(System.Drawing.Rectangle rc)
		{
			// Size shared by all tracker handles
			System.Drawing.Size size = new System.Drawing.Size(HOTSPOTWIDTH, HOTSPOTWIDTH);
			System.Drawing.Point pt;
			
			// Create the rectangles for TOP LEFT handlers
			pt = new System.Drawing.Point(rc.X - GRABWIDTH, rc.Y - GRABWIDTH);
			m_TopLeft = new System.Drawing.Rectangle(pt, size);
			// Each hot spot extends GRABWIDTH past its handle on every side, so the handle is
			// easier to hit than its drawn size suggests.
			m_TopLeftHotSpot = new System.Drawing.Rectangle(m_TopLeft.X - GRABWIDTH, m_TopLeft.Y - GRABWIDTH, m_TopLeft.Width + HOTSPOTWIDTH, m_TopLeft.Height + HOTSPOTWIDTH);
			
			// Create the rectangles for TOP CENTER handlers
			pt = new System.Drawing.Point(rc.X + rc.Width / 2 - GRABWIDTH, rc.Y - GRABWIDTH);
			// The midpoint minus half the handle centres the 10-wide handle on the edge.
			m_TopCenter = new System.Drawing.Rectangle(pt, size);
			m_TopCenterHotSpot = new System.Drawing.Rectangle(m_TopCenter.X - GRABWIDTH, m_TopCenter.Y - GRABWIDTH, m_TopCenter.Width + HOTSPOTWIDTH, m_TopCenter.Height + HOTSPOTWIDTH);
			
			// Create rectangles for TOP RIGHT handlers
			pt = new System.Drawing.Point(rc.X + rc.Width - GRABWIDTH, rc.Y - GRABWIDTH);
			m_TopRight = new System.Drawing.Rectangle(pt, size);
			m_TopRightHotSpot = new System.Drawing.Rectangle(m_TopRight.X - GRABWIDTH, m_TopRight.Y - GRABWIDTH, m_TopRight.Width + HOTSPOTWIDTH, m_TopRight.Height + HOTSPOTWIDTH);
			
			// Create the rectangles for CENTER LEFT handlers
			pt = new System.Drawing.Point(rc.X - GRABWIDTH, rc.Y + rc.Height / 2 - GRABWIDTH);
			m_CenterLeft = new System.Drawing.Rectangle(pt, size);
			m_CenterLeftHotSpot = new System.Drawing.Rectangle(m_CenterLeft.X - GRABWIDTH, m_CenterLeft.Y - GRABWIDTH, m_CenterLeft.Width + HOTSPOTWIDTH, m_CenterLeft.Height + HOTSPOTWIDTH);
			
			// Create the rectangles for CENTER RIGHT handlers
			pt = new System.Drawing.Point(rc.X + rc.Width - GRABWIDTH, rc.Y + rc.Height / 2 - GRABWIDTH);
			m_CenterRight = new System.Drawing.Rectangle(pt, size);
			m_CenterRightHotSpot = new System.Drawing.Rectangle(m_CenterRight.X - GRABWIDTH, m_CenterRight.Y - GRABWIDTH, m_CenterRight.Width + HOTSPOTWIDTH, m_CenterRight.Height + HOTSPOTWIDTH);
			
			// Create the rectangles for BOTTOM LEFT handlers
			pt = new System.Drawing.Point(rc.X - GRABWIDTH, rc.Y + rc.Height - GRABWIDTH);
			m_BottomLeft = new System.Drawing.Rectangle(pt, size);
			m_BottomLeftHotSpot = new System.Drawing.Rectangle(m_BottomLeft.X - GRABWIDTH, m_BottomLeft.Y - GRABWIDTH, m_BottomLeft.Width + HOTSPOTWIDTH, m_BottomLeft.Height + HOTSPOTWIDTH);
			
			// Create the rectangles for BOTTOM CENTER handlers
			pt = new System.Drawing.Point(rc.X + rc.Width / 2 - GRABWIDTH, rc.Y + rc.Height - GRABWIDTH);
			m_BottomCenter = new System.Drawing.Rectangle(pt, size);
			m_BottomCenterHotSpot = new System.Drawing.Rectangle(m_BottomCenter.X - GRABWIDTH, m_BottomCenter.Y - GRABWIDTH, m_BottomCenter.Width + HOTSPOTWIDTH, m_BottomCenter.Height + HOTSPOTWIDTH);
			
			// Create the rectangles for BOTTOM RIGHT handlers
			pt = new System.Drawing.Point(rc.X + rc.Width - GRABWIDTH, rc.Y + rc.Height - GRABWIDTH);
			m_BottomRight = new System.Drawing.Rectangle(pt, size);
			m_BottomRightHotSpot = new System.Drawing.Rectangle(m_BottomRight.X - GRABWIDTH, m_BottomRight.Y - GRABWIDTH, m_BottomRight.Width + HOTSPOTWIDTH, m_BottomRight.Height + HOTSPOTWIDTH);
		}
		
		/// <summary>
		/// Recomputes the handle rectangles from rc and then fills them with a brush in the mode
		/// colour. Drawing goes straight onto the caller's Graphics, which this method does not
		/// dispose.
		/// </summary>
		public void DrawSelectionTrackers(System.Drawing.Rectangle rc, System.Drawing.Graphics g)
		{
			Brush b = (new System.Drawing.SolidBrush(m_trackerMode == TRACKERMODE.SIZING? System.Drawing.Color.Red : System.Drawing.Color.Black));
			InitTrackerRects(rc);

			if (m_trackerMode == TRACKERMODE.CROPPING)
			{
				g.FillRectangle(b, m_TopLeft);
				g.FillRectangle(b, m_TopCenter);
				g.FillRectangle(b, m_TopRight);
				g.FillRectangle(b, m_CenterLeft);
				g.FillRectangle(b, m_CenterRight);
				g.FillRectangle(b, m_BottomLeft);
				g.FillRectangle(b, m_BottomCenter);
				g.FillRectangle(b, m_BottomRight);
			}
			else
			{
				// Sizing mode never draws the top row. Left alignment shows bottom, bottom-right
				// and right; Center shows the bottom row and both sides; Right shows bottom-left,
				// bottom and left. Any other alignment draws no handles.
				switch (m_imageAlignment)
				{
					case TORRADOR.GARVARO.Lite.GARVAROPictBox.PicAlignOptions.Left: 
						g.FillRectangle(b, m_BottomCenter);
						g.FillRectangle(b, m_BottomRight);
						g.FillRectangle(b, m_CenterRight);
						break;
					case TORRADOR.GARVARO.Lite.GARVAROPictBox.PicAlignOptions.Center: 
						g.FillRectangle(b, m_BottomLeft);
						g.FillRectangle(b, m_BottomCenter);
						g.FillRectangle(b, m_BottomRight);
						g.FillRectangle(b, m_CenterLeft);
						g.FillRectangle(b, m_CenterRight);
						break;
					case TORRADOR.GARVARO.Lite.GARVAROPictBox.PicAlignOptions.Right: 
						g.FillRectangle(b, m_BottomLeft);
						g.FillRectangle(b, m_BottomCenter);
						g.FillRectangle(b, m_CenterLeft);
						break;
				}
			}
			// Only the brush created here is released; the Graphics belongs to the caller.
			b.Dispose();
		}
		
		/// <summary>
		/// Refreshes the handle rectangles from rc and finds the handle whose hot spot holds pt,
		/// among those DrawSelectionTrackers shows in this mode. enResult gets that handle's
		/// border (RB_NONE when there is none) and the result is its sizing cursor, or the
		/// default cursor.
		/// </summary>
		public Cursor CursorCheck(Rectangle rc, Point pt, ref RESIZE_BORDER enResult)
		{
			// Recomputing here keeps the hit test tied to rc rather than to whatever rectangle was
			// drawn last.
			InitTrackerRects(rc);
			Cursor HResult = Cursors.Default;
			enResult = RESIZE_BORDER.RB_NONE;

			// Corners come first, since their hot spots overlap the edges' near small pictures.
			if (IsShown(RESIZE_BORDER.RB_TOPLEFT) && m_TopLeftHotSpot.Contains(pt))
				enResult = RESIZE_BORDER.RB_TOPLEFT;
			else if (IsShown(RESIZE_BORDER.RB_TOPRIGHT) && m_TopRightHotSpot.Contains(pt))
				enResult = RESIZE_BORDER.RB_TOPRIGHT;
			else if (IsShown(RESIZE_BORDER.RB_BOTTOMLEFT) && m_BottomLeftHotSpot.Contains(pt))
				enResult = RESIZE_BORDER.RB_BOTTOMLEFT;
			else if (IsShown(RESIZE_BORDER.RB_BOTTOMRIGHT) && m_BottomRightHotSpot.Contains(pt))
				enResult = RESIZE_BORDER.RB_BOTTOMRIGHT;
			else if (IsShown(RESIZE_BORDER.RB_TOP) && m_TopCenterHotSpot.Contains(pt))
				enResult = RESIZE_BORDER.RB_TOP;
			else if (IsShown(RESIZE_BORDER.RB_BOTTOM) && m_BottomCenterHotSpot.Contains(pt))
				enResult = RESIZE_BORDER.RB_BOTTOM;
			else if (IsShown(RESIZE_BORDER.RB_LEFT) && m_CenterLeftHotSpot.Contains(pt))
				enResult = RESIZE_BORDER.RB_LEFT;
			else if (IsShown(RESIZE_BORDER.RB_RIGHT) && m_CenterRightHotSpot.Contains(pt))
				enResult = RESIZE_BORDER.RB_RIGHT;

			// Opposite corners share a diagonal cursor, and top/bottom or left/right share a
			// straight one. RB_NONE matches no case and keeps the default cursor.
			switch (enResult)
			{
				case RESIZE_BORDER.RB_TOPLEFT:
				case RESIZE_BORDER.RB_BOTTOMRIGHT:
					HResult = Cursors.SizeNWSE;
					break;
				case RESIZE_BORDER.RB_TOPRIGHT:
				case RESIZE_BORDER.RB_BOTTOMLEFT:
					HResult = Cursors.SizeNESW;
					break;
				case RESIZE_BORDER.RB_TOP:
				case RESIZE_BORDER.RB_BOTTOM:
					HResult = Cursors.SizeNS;
					break;
				case RESIZE_BORDER.RB_LEFT:
				case RESIZE_BORDER.RB_RIGHT:
					HResult = Cursors.SizeWE;
					break;
			}
			return HResult;
		}

		/// <summary>
		/// Whether DrawSelectionTrackers draws the handle of this border.
		/// </summary>
		private bool IsShown(RESIZE_BORDER enBorder)
		{
			// In cropping mode all eight handles are drawn, so every border can be hit.
			if (m_trackerMode == TRACKERMODE.CROPPING)
				return true;
			switch (m_imageAlignment)
			{
				case TORRADOR.GARVARO.Lite.GARVAROPictBox.PicAlignOptions.Left:
					return enBorder == RESIZE_BORDER.RB_BOTTOM || enBorder == RESIZE_BORDER.RB_BOTTOMRIGHT || enBorder == RESIZE_BORDER.RB_RIGHT;
				case TORRADOR.GARVARO.Lite.GARVAROPictBox.PicAlignOptions.Center:
					return enBorder == RESIZE_BORDER.RB_BOTTOMLEFT || enBorder == RESIZE_BORDER.RB_BOTTOM || enBorder == RESIZE_BORDER.RB_BOTTOMRIGHT
						|| enBorder == RESIZE_BORDER.RB_LEFT || enBorder == RESIZE_BORDER.RB_RIGHT;
				case TORRADOR.GARVARO.Lite.GARVAROPictBox.PicAlignOptions.Right:
					return enBorder == RESIZE_BORDER.RB_BOTTOMLEFT || enBorder == RESIZE_BORDER.RB_BOTTOM || enBorder == RESIZE_BORDER.RB_LEFT;
			}
			// This is reached by alignments that the drawing switch also ignores, so no handle can
			// be hit and CursorCheck returns the default cursor.
			return false;
		}
		#endregion		// Members
	}
}
