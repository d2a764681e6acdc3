using System.Windows.Forms;
using System.Drawing;

namespace TORRADOR.GARVARO.Util
{
	/// <summary>
	/// Summary description for DialogUtils.
	/// </summary>
	public class SetDialogPos
	{
		/// <summary>
		/// Computes the dialog position relative to its parent form...
		/// </summary>
		/// <param name="theDialog"></param>
		/// <param name="dwFlags"></param>
		static public Point SetPos(Form theParent, Form theDialog, SDP dwFlags)
		{
			Rectangle rectParent;
			Rectangle rectDialog;
			Rectangle rectDesktop;
            
			Screen primaryScreen = Screen.PrimaryScreen;
			// Uses the screen that holds the parent, or the primary screen when there is no
			// parent.
			if (theParent != null)
				primaryScreen = Screen.FromControl(theParent);

			rectDesktop = primaryScreen.WorkingArea;
			rectDialog = theDialog.Bounds;

			if (theParent != null)
				rectParent = theParent.Bounds;
			else
				rectParent = rectDialog;

			if (theParent != null && theParent.Parent != null)
			{
				// A child form's bounds are relative to its container, so they are converted to
				// screen coordinates.
				rectParent = theParent.Parent.RectangleToScreen(rectParent);
			}

			return SetPos(rectParent, rectDialog, rectDesktop, dwFlags);
		}

        static public Point SetPos(Control frmParent, Rectangle rParent, Form theDialog, SDP dwFlags)
        {
            Rectangle rectParent;
            Rectangle rectDialog;
            Rectangle rectDesktop;
            Screen primaryScreen = Screen.FromControl(frmParent);

            rectDesktop = primaryScreen.WorkingArea;
            rectDialog = theDialog.Bounds;
            rectParent = rParent;

            return SetPos(rectParent, rectDialog, rectDesktop, dwFlags);
        }

        static public Point SetPos(Control theParent, Form theDialog, SDP dwFlags)
		{
			Point pt = theDialog.Location;
			try
			{
                // Falls back to the owner, then to the active form. If all are null, the catch
                // keeps the dialog's current location.
                if (theParent == null)
					theParent = theDialog.Owner;

				if (theParent == null)
					theParent = Form.ActiveForm;

				Rectangle rectParent;
				Rectangle rectDialog;
				Rectangle rectDesktop;
				Screen primaryScreen = Screen.FromControl(theParent);

                rectDesktop = primaryScreen.WorkingArea;
				rectDialog = theDialog.Bounds;
				rectParent = theParent.Bounds;

				pt = SetPos(rectParent, rectDialog, rectDesktop, dwFlags);
			}
			catch (System.Exception e)
			{
				GARVAROLogger.Error(e);
			}

            return pt;
		}

		
		static public Point SetPos(Rectangle rParent, Rectangle rDialog, Rectangle rDesktop, SDP dwFlags)
		{
			// default: the dialog's current position
			Point pt = new Point(rDialog.Left, rDialog.Top);

            // UpperLeft takes priority over Center. With neither flag set, the standard right,
            // left, above, below order is used.
            if ((dwFlags & SDP.UpperLeft) != 0)
            {
                SetDialogPosUpperLeft(rParent, rDialog, dwFlags, out pt);
            }
            else if ((dwFlags & SDP.Center) != 0)
            {
                // Centres on the working area. For example, a 1920-wide desktop and a 400-wide
                // dialog give X 760.
                pt = new Point((rDesktop.Right + rDesktop.Left - rDialog.Width)/2, (rDesktop.Bottom + rDesktop.Top - rDialog.Height)/2);
            }
            else
            {
                SetDialogPosUpperStandard(rParent, rDialog, rDesktop, dwFlags, out pt);
            }

                
			// Make sure the dialog won't go off the bottom....
			if ((pt.Y + rDialog.Height) > rDesktop.Bottom)
            {
                pt.Y = rDesktop.Bottom - rDialog.Height - DevConvert.PtsToPixelsY(5);
            }

				
			// Make sure the dialog won't go off the right...
			if ((pt.X + rDialog.Width) > rDesktop.Right)
            {
                pt.X = rDesktop.Right - rDialog.Width - DevConvert.PtsToPixelsX(5);
            }

			if (pt.Y < rDesktop.Top)
            {
                pt.Y = rDesktop.Top;
            }
            
            if (pt.X < rDesktop.Left)
            {
                pt.X = rDesktop.Left;
            }

			return pt;

		}

        /// <summary>
        /// Positions a dialog near the upper left of the parent window...
        /// </summary>
        /// <param name="rParent"></param>
        /// <param name="rDialog"></param>
        /// <param name="dwFlags"></param>
        /// <param name="pt"></param>
        static private void SetDialogPosUpperLeft(Rectangle rParent, Rectangle rDialog, SDP dwFlags, out Point pt)
		{
			int iLeft = rParent.Left;
			int iTop = rParent.Top;

			pt = new Point(iLeft + DevConvert.PtsToPixelsX(20), 
				iTop + DevConvert.PtsToPixelsY(20));
		}

		/// <summary>
		/// Positions the dialog in the traditional fashion:
		/// first to the right
		/// if that doesn't fit then left,
		/// if that doesn't fit then above,
		/// if that doesn't fit then below...
		/// </summary>
		/// <param name="dwFlags"></param>
		/// <param name="pt"></param>
		static private void SetDialogPosUpperStandard(Rectangle rParent, Rectangle rDialog, Rectangle rDesktop, SDP dwFlags, out Point pt)
		{
			// If none of the four sides fits, this stays (0,0) and the clamping below moves it to
			// the working area's top-left corner.
			pt = new Point();
			
			// first try right....
			if ((rDesktop.Right - rParent.Right) >= 
				(rDialog.Width + DevConvert.PtsToPixelsX(20)))
			{
				pt.X = rParent.Right + DevConvert.PtsToPixelsX(10);
				pt.Y = rParent.Top + DevConvert.PtsToPixelsY(10);
				return;
			}

			// now try left...
			if ((rParent.Left - rDesktop.Left) >= (rDialog.Width + DevConvert.PtsToPixelsX(20)))
			{
				pt.X = rParent.Left - rDialog.Width - DevConvert.PtsToPixelsX(10);
				pt.Y = rParent.Top + DevConvert.PtsToPixelsY(10);
				return;
			}

			// not try top....
			if ((rParent.Top - rDesktop.Top) >= (rDialog.Height + DevConvert.PtsToPixelsY(20)))
			{
				pt.X = rParent.Left + DevConvert.PtsToPixelsX(10);
				pt.Y = rParent.Top - rDialog.Height - DevConvert.PtsToPixelsY(10);
				return;
			}

			// now try the bottom...
			if ((rDesktop.Bottom - rParent.Bottom) >= 
				(rDialog.Height + DevConvert.PtsToPixelsY(20)))
			{
				pt.X = rParent.Left + DevConvert.PtsToPixelsX(10);
				pt.Y = rParent.Bottom + DevConvert.PtsToPixelsY(10);
				return;
			}		
		}

	}
}
