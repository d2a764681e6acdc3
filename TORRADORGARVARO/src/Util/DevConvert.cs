/*
 * Converts lengths between screen pixels and device-independent units: hundredths of an inch,
 * points (72 per inch), twips (1440 per inch) and HiMetric (2540 per inch). Every pixel conversion
 * opens a Graphics on window handle zero, which is the screen. It reads the horizontal or vertical
 * DPI, disposes the Graphics, and scales by DPI over units per inch. The plain unit conversions
 * need no device. No state is kept, so each call queries the DPI again, and every result is cast
 * to int, which truncates toward zero.
 */
using Microsoft.Win32;
using System;
using System.Drawing;
using TORRADOR.GARVARO.Util;

namespace TORRADOR.GARVARO.Util {
	/// <summary>
	/// Summary description for DevConvert.
	/// </summary>
	public class  DevConvert
	{
		// Functions to convert between logical Device device units and actual pixels on a display.
		public static int HundrethsToPixelsX(int val) {
			IntPtr hwndScreen = new IntPtr(0);
			Graphics g = Graphics.FromHwnd(hwndScreen);
			float fDpiX = g.DpiX;
			g.Dispose();
			// Example at 96 DPI: 150 hundredths becomes 150 * 96 / 100 = 144 pixels.
			return (int)((val * fDpiX) / 100d);
		}
		public static int HundrethsToPixelsY(int val) {
			IntPtr hwndScreen = new IntPtr(0);
			Graphics g = Graphics.FromHwnd(hwndScreen);
			float fDpiY = g.DpiY;
			g.Dispose();
			return (int)((val * fDpiY) / 100d);
		}
		public static int PixelsToHundrethsX(int val) {
			IntPtr hwndScreen = new IntPtr(0);
			Graphics g = Graphics.FromHwnd(hwndScreen);
			float fDpiX = g.DpiX;
			g.Dispose();
			// Example at 96 DPI: 100 pixels becomes 10000 / 96 = 104.17, truncated to 104;
			// converting 104 back gives 99, so a round trip can lose a unit.
			return (int)(val * 100d / fDpiX);
		}
		public static int PixelsToHundrethsY(int val) {
			IntPtr hwndScreen = new IntPtr(0);
			Graphics g = Graphics.FromHwnd(hwndScreen);
			float fDpiY = g.DpiY;
			g.Dispose();
			return (int)(val * 100d / fDpiY);
		}
		public static int PixelsToPtsX(int val) {
			IntPtr hwndScreen = new IntPtr(0);
			Graphics g = Graphics.FromHwnd(hwndScreen);
			float fDpiX = g.DpiX;
			g.Dispose();
			// Example at 96 DPI: 100 pixels becomes 100 * 72 / 96 = 75 points.
			return (int)(val * 72d / fDpiX);
		}
		public static int PixelsToPtsY(int val) {
			IntPtr hwndScreen = new IntPtr(0);
			Graphics g = Graphics.FromHwnd(hwndScreen);
			float fDpiY = g.DpiY;
			g.Dispose();
			return (int)(val * 72d / fDpiY);
		}
		/// <summary>
		/// Edges are converted one by one and the size is taken as their difference, so width and
		/// height absorb the truncation of both edges; at 96 DPI, x from 1 to 3 maps to points 0
		/// and 2, width 2, where scaling the width 2 alone would give 1.
		/// </summary>
		public static Rectangle PixelsToPts(Rectangle rect) {
			int left = PixelsToPtsX(rect.Left);
			int right = PixelsToPtsX(rect.Right);
			int bottom = PixelsToPtsY(rect.Bottom);
			int top = PixelsToPtsY(rect.Top);
			Rectangle rectRet = new Rectangle(left, top,(right - left), (bottom - top));
			return rectRet;
		}
		public static Point PixelsToPts(Point pt) {
			int x = PixelsToPtsX(pt.X);
			int y = PixelsToPtsY(pt.Y);
			return new Point(x, y);
		}
		public static float HundrethsToInch(int val) {
			return ((float)val / (float)100);
		}
		/// <summary>
		/// The decimal is taken as inches and passes through double and float; 1.25 becomes 125.
		/// </summary>
		public static int ToHundreths(decimal sVal) {
			float fVal = (float)Convert.ToDouble(sVal);
			return InchToHundreths(fVal);
		}
		public static int InchToHundreths(float val) {
			return (int)(100 * val);
		}
		#region TWIPS
		/// <summary>
		/// There are 14.4 twips per hundredth of an inch (1440 / 100), so 1440 twips gives 100, and
		/// 10 twips truncates to 0.
		/// </summary>
		public static int TwipsToHundreths(int val) {
			return (int)((double)val / 14.4);
		}
		public static int HundrethsToTwips(int val) {
			return (int)((double)val * 14.4);
		}
		/// <summary>
		/// Truncation to whole points happens before the multiply by 20 twips per point, so results
		/// are multiples of 20; at 96 DPI one pixel gives 0 points and so 0 twips.
		/// </summary>
		public static int PixelsToTwipsX(int val) {
			return (PixelsToPtsX(val) * 20);
		}
		public static int PixelsToTwipsY(int val) {
			return (PixelsToPtsY(val) * 20);
		}
		/// <summary>
		/// The using block releases the Graphics even though the return happens inside it.
		/// </summary>
		public static int TwipsToPixelsX(int val) {
			IntPtr hwndScreen = new IntPtr(0);
			using(Graphics g = Graphics.FromHwnd(hwndScreen)) {
				float fDpiX = g.DpiX;
				return (int)((val * fDpiX) / 1440d);
			}
		}
		public static int TwipsToPixelsY(int val) {
			IntPtr hwndScreen = new IntPtr(0);
			using(Graphics g = Graphics.FromHwnd(hwndScreen)) {
				float fDpiY = g.DpiY;
				return (int)((val * fDpiY) / 1440d);
			}
		}
		/// <summary>
		/// Unlike PixelsToPts, the width and height are scaled directly rather than derived from
		/// converted edges.
		/// </summary>
		public static Rectangle TwipsToPixels(Rectangle r) {

			Point p = new Point(TwipsToPixelsX(r.Left), TwipsToPixelsY(r.Top));
			Size s = new Size(TwipsToPixelsX(r.Width), TwipsToPixelsY(r.Height));
			return new Rectangle(p, s);
		}
		#endregion
		#region POINTS
		public static int PtsToPixelsX(int val) {
			IntPtr hwndScreen = new IntPtr(0);
			Graphics g = Graphics.FromHwnd(hwndScreen);
			float fDpiX = g.DpiX;
			g.Dispose();
			return (int)((val * fDpiX) / 72d);
		}
		public static int PtsToPixelsY(int val) {
			IntPtr hwndScreen = new IntPtr(0);
			Graphics g = Graphics.FromHwnd(hwndScreen);
			float fDpiY = g.DpiY;
			g.Dispose();
			return (int)((val * fDpiY) / 72d);
		}
		/// <summary>
		/// Same edge-then-difference approach as PixelsToPts, so the size carries the truncation of
		/// both edges.
		/// </summary>
		public static Rectangle PtsToPixels(Rectangle rect) {
			int left = PtsToPixelsX(rect.Left);
			int right = PtsToPixelsX(rect.Right);
			int bottom = PtsToPixelsY(rect.Bottom);
			int top = PtsToPixelsY(rect.Top);

			Rectangle rectRet = new Rectangle(left, top,(right - left), (bottom - top));
			return rectRet;
		}

		public static Point PtsToPixels(Point pt) {
			int x = PtsToPixelsX(pt.X);
			int y = PtsToPixelsY(pt.Y);
			return new Point(x, y);
		}
		public static Size PtsToPixels(Size sz) {
			int cx = PtsToPixelsX(sz.Width);
			int cy = PtsToPixelsY(sz.Height);
			return new Size(cx, cy);
		}
		#endregion
		#region HIMETRIC
		/// <summary>
		/// HiMetric units are hundredths of a millimetre, 2540 per inch; at 96 DPI, 2540 becomes 96
		/// pixels.
		/// </summary>
		public static int HiMetricToPixelsX(int val) {
			IntPtr hwndScreen = new IntPtr(0);
			Graphics g = Graphics.FromHwnd(hwndScreen);
			float fDpiX = g.DpiX;
			g.Dispose();
			return (int)((val * fDpiX) / 2540d);
		}
		public static int HiMetricToPixelsY(int val) {
			IntPtr hwndScreen = new IntPtr(0);
			Graphics g = Graphics.FromHwnd(hwndScreen);
			float fDpiY = g.DpiY;
			g.Dispose();
			return (int)((val * fDpiY) / 2540d);
		}
		public static Size HiMetricToPixels(Size szVal) {
			Size szRetVal = new Size(HiMetricToPixelsX(szVal.Width), HiMetricToPixelsY(szVal.Height));
			return szRetVal;
		}
		public static int PixelsToHiMetricX(int val) {
			IntPtr hwndScreen = new IntPtr(0);
			Graphics g = Graphics.FromHwnd(hwndScreen);
			float fDpiX = g.DpiX;
			g.Dispose();
			// The multiply by 2540 is done in double, so it cannot overflow int before the divide;
			// at 96 DPI, 10 pixels give 25400 / 96 = 264.58, truncated to 264.
			return (int)((val * 2540d) / fDpiX);
		}
		public static int PixelsToHiMetricY(int val) {
			IntPtr hwndScreen = new IntPtr(0);
			Graphics g = Graphics.FromHwnd(hwndScreen);
			float fDpiY = g.DpiY;
			g.Dispose();
			return (int)((val * 2540d) / fDpiY);
		}
		public static Size PixelsToHiMetric(Size szVal) {
			Size szRetVal = new Size(PixelsToHiMetricX(szVal.Width), PixelsToHiMetricY(szVal.Height));
			return szRetVal;
		}
		#endregion	
	}
}
