/*
 * Drives GARVAROPictBox as a note would. PictHost is a shown form that answers the box's requests
 * through IPSNRequest: a 600x600 maximum size and note type 0. DragBox calls the protected mouse
 * handlers directly to stand in for a user. The tests cover turning with undo, the scale and crop
 * handles and their limits, fitting large pictures, alignment and transparency in what is drawn,
 * clamping of transparency values, clipboard copy, cut and paste, file drops, opening the
 * picture's address, owner-drawn menu items and printing. Pictures.Make colours every pixel
 * differently, so comparing SaveImage against the original shows any turn or crop.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using TORRADOR.GARVARO.Lite;
using TORRADOR.GARVARO.Util;
using Xunit;

/// <summary>
/// A form holding a picture box, answering the requests the box sends up its chain as a note does.
/// </summary>
class PictHost : Form, IPSNRequest
{
    public readonly DragBox Box;

    /// <summary>
    /// The form is shown and its messages pumped so the box is laid out before a test uses it.
    /// </summary>
    public PictHost()
    {
        Size = new Size(700, 700);
        // Passing this as the chain makes the box send its size and note-type requests to Request
        // below.
        Box = new DragBox(this);
        Box.ImageAlignment = GARVAROPictBox.PicAlignOptions.Left;
        Controls.Add(Box);
        Show();
        Ui.Pump();
    }

    /// <summary>
    /// GetMaxSize gives 600x600, which later tests see as 588 shown pixels after the 12-pixel
    /// border. Every other request gets null, except GetNoteType, which gets 0.
    /// </summary>
    public object Request(object requester, GARVARORequestArgs args)
    {
        if (args.ID == GARVARORequestID.GetMaxSize)
            return new Size(600, 600);
        if (args.ID == GARVARORequestID.GetNoteType)
            return 0;
        return null;
    }

    public DragBox Load(Bitmap picture)
    {
        GARVAROImage image = new GARVAROImage();
        image.Image = picture;
        Box.LoadImage(image, true);
        return Box;
    }
}

/// <summary>The picture box with the mouse moved over it as a user does.</summary>
class DragBox : GARVAROPictBox
{
    /// <summary>
    /// The chain may be null; the large-picture test uses such a box, with no host to answer its
    /// requests.
    /// </summary>
    public DragBox(IPSNRequest chain) : base(chain) { }

    /// <summary>
    /// Press, a move to the midpoint, a move to the end, then release, all with the left button, as
    /// a drag over a handle produces.
    /// </summary>
    public void Drag(Point from, Point to)
    {
        OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
        OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, (from.X + to.X) / 2, (from.Y + to.Y) / 2, 0));
        OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
        OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
    }

    /// <summary>
    /// Point (20,20) lies inside the picture, which is drawn from (6,6) when left aligned.
    /// </summary>
    public void ClickPicture()
    {
        OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0));
        OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0));
    }

    public void DoubleClickPicture()
    {
        OnDoubleClick(EventArgs.Empty);
    }

    /// <summary>The frame around the picture, where the handles sit (left aligned: 6 in from the corner).</summary>
    public Rectangle Frame
    {
        // With a scaled picture of 60x40, this gives (5,5,62,42): a one-pixel ring around the
        // picture drawn at (6,6).
        get { Size shown = Transform(TRANSFORM.INCLUDE_SCALE).Size; return new Rectangle(5, 5, shown.Width + 2, shown.Height + 2); }
    }
}

public class PictBoxTests
{
    /// <summary>
    /// The bitmap is copied first because RotateFlip changes it in place, and the original is still
    /// needed for comparisons.
    /// </summary>
    private static Bitmap Turn(Bitmap bmp, RotateFlipType how)
    {
        Bitmap copy = new Bitmap(bmp);
        copy.RotateFlip(how);
        return copy;
    }

    [Fact]
    public void RotationsTurnTheSavedPictureAndUndoGoesBackStepByStep()
    {
        using (PictHost host = new PictHost())
        {
            Bitmap picture = Pictures.Make(60, 40);
            GARVAROPictBox box = host.Load(picture);
            Assert.True(box.HasImage);
            Pictures.AssertSame(picture, box.SaveImage);

            // The turns add up: 90 clockwise, then 180 makes 270, then 90 counter-clockwise makes
            // 180.
            box.RotateNinetyCW();
            Pictures.AssertSame(Turn(picture, RotateFlipType.Rotate90FlipNone), box.SaveImage);
            box.RotateOneEighty();
            Pictures.AssertSame(Turn(picture, RotateFlipType.Rotate270FlipNone), box.SaveImage);
            box.Rotate90CCW();
            Pictures.AssertSame(Turn(picture, RotateFlipType.Rotate180FlipNone), box.SaveImage);

            // Undo takes the last turn back first.
            box.UndoOp();
            Pictures.AssertSame(Turn(picture, RotateFlipType.Rotate270FlipNone), box.SaveImage);
            box.UndoOp();
            box.UndoOp();
            Pictures.AssertSame(picture, box.SaveImage);
            // After three undos for three turns, nothing is left to undo.
            Assert.False(box.HasOps());
        }
    }

    [Fact]
    public void DraggingHandlesScalesAndCrops()
    {
        using (PictHost host = new PictHost())
        {
            Bitmap picture = Pictures.Make(60, 40);
            DragBox box = host.Load(picture);
            Size shown = box.Transform(GARVAROPictBox.TRANSFORM.INCLUDE_SCALE).Size;

            // Scale mode: dragging the bottom-right corner right by half the shown width also
            // grows the height by the same ratio, so 60x40 shown becomes about 90x60, with one
            // pixel allowed for rounding.
            box.Scale_Selected();
            Rectangle frame = box.Frame;
            box.Drag(new Point(frame.Right, frame.Bottom), new Point(frame.Right + shown.Width / 2, frame.Bottom));
            Size scaled = box.Transform(GARVAROPictBox.TRANSFORM.INCLUDE_SCALE).Size;
            Assert.InRange(scaled.Width, shown.Width * 3 / 2 - 1, shown.Width * 3 / 2 + 1);
            Assert.InRange(scaled.Height, shown.Height * 3 / 2 - 1, shown.Height * 3 / 2 + 1);
            // Scaling changes only how large the picture is shown, so the saved pixels stay the
            // original ones while the box is marked dirty.
            Pictures.AssertSame(picture, box.SaveImage);
            Assert.True(box.Dirty);

            // Cropping the right edge by a third of the shown picture keeps its left two thirds.
            box.Crop_Selected();
            frame = box.Frame;
            // The right-edge handle is grabbed at mid height. Moving it left by a third of the
            // scaled width cuts 20 of the 60 source columns, leaving the 40x40 region checked
            // next.
            box.Drag(new Point(frame.Right, frame.Top + frame.Height / 2 + 2), new Point(frame.Right - scaled.Width / 3, frame.Top + frame.Height / 2 + 2));
            Pictures.AssertSame(picture.Clone(new Rectangle(0, 0, 40, 40), picture.PixelFormat), box.SaveImage);

            // One undo removes the crop. The saved picture then equals the original, since scaling
            // never changed it.
            box.UndoOp();
            Pictures.AssertSame(picture, box.SaveImage);
        }
    }

    [Fact]
    public void CropFollowsTheTurnAndStaysWithinThePicture()
    {
        using (PictHost host = new PictHost())
        {
            Bitmap picture = Pictures.Make(60, 40);
            DragBox box = host.Load(picture);
            box.RotateNinetyCW();
            box.Crop_Selected();
            // Turned clockwise, the 60-pixel width is shown vertically, so this is shown pixels
            // per source pixel along that edge.
            float scale = box.Transform(GARVAROPictBox.TRANSFORM.INCLUDE_SCALE).Height / 60f;

            // Turned clockwise, the shown bottom edge is the picture's right edge.
            Rectangle frame = box.Frame;
            Point bottom = new Point(frame.Left + frame.Width / 2 + 2, frame.Bottom);
            // Moving the shown bottom edge up by 20 source pixels removes 20 columns from the
            // picture's right side: 60 becomes 40 before the turn.
            box.Drag(bottom, new Point(bottom.X, bottom.Y - (int)Math.Round(20 * scale)));
            Pictures.AssertSame(Turn(picture.Clone(new Rectangle(0, 0, 40, 40), picture.PixelFormat), RotateFlipType.Rotate90FlipNone), box.SaveImage);

            // Dragged past the opposite edge a pixel is left; dragged out, it grows back only to the picture.
            frame = box.Frame;
            bottom = new Point(frame.Left + frame.Width / 2 + 2, frame.Bottom);
            // A drag far past the top leaves a single row in the saved, turned picture.
            box.Drag(bottom, new Point(bottom.X, bottom.Y - 1000));
            Assert.Equal(1, box.SaveImage.Height);
            // Undo returns to the 40-column crop. The outward drag then restores all 60 columns
            // and stops there.
            box.UndoOp();
            frame = box.Frame;
            bottom = new Point(frame.Left + frame.Width / 2 + 2, frame.Bottom);
            box.Drag(bottom, new Point(bottom.X, bottom.Y + 1000));
            Pictures.AssertSame(Turn(picture, RotateFlipType.Rotate90FlipNone), box.SaveImage);
        }
    }

    [Fact]
    public void ScalingStaysBetweenTheSmallestAndTheMaximumSize()
    {
        using (PictHost host = new PictHost())
        {
            DragBox box = host.Load(Pictures.Make(100, 80));
            box.Scale_Selected();
            Rectangle frame = box.Frame;
            // Dragging 2000 pixels out is cut back to the host's 600 maximum less 12, so 588 wide.
            box.Drag(new Point(frame.Right, frame.Bottom), new Point(frame.Right + 2000, frame.Bottom + 2000));
            Size big = box.Transform(GARVAROPictBox.TRANSFORM.INCLUDE_SCALE).Size;
            Assert.Equal(600 - 12, big.Width);

            frame = box.Frame;
            // Dragging far past the origin stops near 50 pixels high. The 100:80 ratio is kept,
            // giving 62 or 63 wide.
            box.Drag(new Point(frame.Right, frame.Bottom), new Point(-2000, -2000));
            Size small = box.Transform(GARVAROPictBox.TRANSFORM.INCLUDE_SCALE).Size;
            Assert.InRange(small.Height, 49, 50);
            Assert.InRange(small.Width, 62, 63);
        }
    }

    [Fact]
    public void LargePictureLoadsFittedToTheMaximumWidthWithOrWithoutAnAnswerFromTheChain()
    {
        // At 72 dpi the picture is shown larger than its pixels before it is fitted.
        Bitmap picture = Pictures.Make(1000, 900);
        picture.SetResolution(72, 72);
        using (PictHost host = new PictHost())
        using (Form bare = new Form())
        {
            DragBox unchained = new DragBox(null);
            bare.Controls.Add(unchained);
            bare.Show();
            int sixInches;
            using (Graphics g = host.CreateGraphics())
                sixInches = (int)Math.Round(6 * g.DpiX);
            foreach (DragBox box in new[] { host.Box, unchained })
            {
                GARVAROImage image = new GARVAROImage();
                image.Image = picture;
                // The same picture again is kept, not disposed.
                image.Image = picture;
                box.LoadImage(image, true);
                Size shown = box.Transform(GARVAROPictBox.TRANSFORM.INCLUDE_SCALE).Size;
                // The unchained box gets no 600 answer, so only six inches bounds it. Both limits
                // lose 12 pixels to the border. Height follows the 900/1000 ratio, within a pixel.
                int max = (box == unchained ? sixInches : Math.Min(600, sixInches)) - 12;
                Assert.Equal(max, shown.Width);
                Assert.InRange(shown.Height, max * 9 / 10 - 1, max * 9 / 10 + 1);
            }
        }
    }

    /// <summary>
    /// Renders the box into a bitmap of its own size. The box's background colour is cleared in
    /// first, so transparent or uncovered areas read as BackColor.
    /// </summary>
    private static Bitmap Drawn(GARVAROPictBox box)
    {
        Bitmap bmp = new Bitmap(box.Width, box.Height);
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.Clear(box.BackColor);
            box.DrawImage(g);
        }
        return bmp;
    }

    [Fact]
    public void AlignmentAndTransparencyChangeWhatIsDrawn()
    {
        using (PictHost host = new PictHost())
        {
            Bitmap picture = Pictures.Make(60, 40);
            // A white 10x10 square at (20,20)–(29,29), used below as the colour that becomes
            // transparent.
            for (int x = 0; x < 10; x++)
                for (int y = 0; y < 10; y++)
                    picture.SetPixel(x + 20, y + 20, Color.White);
            GARVAROPictBox box = host.Load(picture);
            host.Box.Width = 300;
            int back = box.BackColor.ToArgb();

            // Left aligned, the picture starts at (6,6), so its pixel (1,1) lands at (7,7).
            Assert.Equal(picture.GetPixel(1, 1).ToArgb(), Drawn(box).GetPixel(7, 7).ToArgb());
            box.ChangeImageAlignment(GARVAROPictBox.PicAlignOptions.Right);
            Bitmap right = Drawn(box);
            Assert.Equal(back, right.GetPixel(7, 7).ToArgb());
            // Right aligned in a 300-wide box, the picture's left edge is at 300 - 4 - 60 = 236,
            // so pixel 1 lands at 237. At (7,7) only background shows.
            Assert.Equal(picture.GetPixel(1, 1).ToArgb(), right.GetPixel(300 - 4 - 60 + 1, 7).ToArgb());
            box.ChangeImageAlignment(GARVAROPictBox.PicAlignOptions.Center);
            // Centered, the 60-wide picture starts at 150 - 30 = 120, putting pixel 1 at 121.
            Assert.Equal(picture.GetPixel(1, 1).ToArgb(), Drawn(box).GetPixel(150 - 30 + 1, 7).ToArgb());

            box.ChangeImageAlignment(GARVAROPictBox.PicAlignOptions.Left);
            // (31,31) shows source pixel (25,25), inside the white square.
            Assert.Equal(Color.White.ToArgb(), Drawn(box).GetPixel(6 + 25, 6 + 25).ToArgb());
            box.ChangeTransparency(GARVAROPictBox.PicTransparencyOptions.WHITE, false);
            Bitmap see = Drawn(box);
            // With white made transparent, that spot shows the background, while the coloured
            // pixel at (7,7) is still drawn.
            Assert.Equal(back, see.GetPixel(6 + 25, 6 + 25).ToArgb());
            Assert.Equal(picture.GetPixel(1, 1).ToArgb(), see.GetPixel(7, 7).ToArgb());
        }
    }

    [Fact]
    public void TransparencyIsClampedAndUpperLeftTakesTheCornerColour()
    {
        using (PictHost host = new PictHost())
        {
            Bitmap picture = Pictures.Make(60, 40);
            GARVAROPictBox box = host.Load(picture);
            // An out-of-range value 9 is stored as UPPERLEFT. The transparent colour then becomes
            // the picture's pixel (0,0).
            box.ChangeTransparency((GARVAROPictBox.PicTransparencyOptions)9, false);
            Assert.Equal(GARVAROPictBox.PicTransparencyOptions.UPPERLEFT, box.Transparency);
            Assert.Equal(picture.GetPixel(0, 0).ToArgb(), box.TransBGColor.ToArgb());
            // Setting the property to -3 is stored as MIN.
            box.Transparency = (GARVAROPictBox.PicTransparencyOptions)(-3);
            Assert.Equal(GARVAROPictBox.PicTransparencyOptions.MIN, box.Transparency);
        }
    }

    [Fact]
    public void CopyPasteCutAndDrop()
    {
        using (PictHost first = new PictHost())
        using (PictHost second = new PictHost())
        {
            Bitmap picture = Pictures.Make(60, 40);
            Bitmap turned = Turn(picture, RotateFlipType.Rotate90FlipNone);
            GARVAROPictBox box = first.Load(picture);
            box.RotateNinetyCW();
            box.ChangeImageAlignment(GARVAROPictBox.PicAlignOptions.Right);
            box.ToolTip = "Owl";
            // The copy carries the turned picture along with its alignment, tooltip and scaled
            // size, all of which the second box gets on paste.
            box.Copy();

            second.Box.Paste();
            Pictures.AssertSame(turned, second.Box.SaveImage);
            Assert.Equal(GARVAROPictBox.PicAlignOptions.Right, second.Box.ImageAlignment);
            Assert.Equal("Owl", second.Box.ToolTip);
            Assert.Equal(box.Transform(GARVAROPictBox.TRANSFORM.INCLUDE_SCALE).Size, second.Box.Transform(GARVAROPictBox.TRANSFORM.INCLUDE_SCALE).Size);
            // Undo after a paste goes back to the picture as it came, unturned.
            second.Box.UndoOp();
            Pictures.AssertSame(picture, second.Box.SaveImage);

            box.Cut();
            Assert.False(box.HasImage);
            // The cut disposes the box's picture; what was cut comes back, turned, in the same
            // box and in another one.
            box.Paste();
            Pictures.AssertSame(turned, box.SaveImage);
            second.Box.Paste();
            Pictures.AssertSame(turned, second.Box.SaveImage);
            Assert.Equal("Owl", second.Box.ToolTip);

            Bitmap other = Pictures.Make(30, 20);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            other.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            // Dropping a list with a PNG file returns true and replaces the picture.
            Assert.True(box.Drop(new DataObject(DataFormats.FileDrop, new string[] { file })));
            Pictures.AssertSame(other, box.SaveImage);

            Assert.False(box.Drop(new DataObject(DataFormats.Text, "not a picture")));
            // Text data is refused, and so is an empty temporary file. Each returns false and
            // leaves the dropped picture in place.
            Assert.False(box.Drop(new DataObject(DataFormats.FileDrop, new string[] { Path.GetTempFileName() })));
            Pictures.AssertSame(other, box.SaveImage);
        }
    }

    [Fact]
    public void ClickOnThePictureOpensItsAddress()
    {
        using (PictHost host = new PictHost())
        {
            DragBox box = host.Load(Pictures.Make(60, 40));
            StringWriter log = new StringWriter();
            TextWriter stderr = Console.Error;
            // Standard error is redirected so failed starts of an address can be read. The finally
            // block restores it for the tests that follow.
            Console.SetError(log);
            try
            {
                // No browser is on this machine, so the start of the address fails and is logged.
                box.CommandPath = "notes/owl.html";
                // A double click with a relative, non-http path logs nothing.
                box.DoubleClickPicture();
                Assert.Equal("", log.ToString());

                box.CommandPath = "http://127.0.0.1:1/owl.html";
                // With DoubleClickURL set, a single click does nothing. A double click tries to
                // start the address, and the failure is logged with its stack.
                LitePrefsReg.DoubleClickURL = true;
                box.ClickPicture();
                Assert.Equal("", log.ToString());
                box.DoubleClickPicture();
                Assert.Contains("InvokeURL", log.ToString());
                Assert.Contains("System.Diagnostics.Process.Start", log.ToString());

                log.GetStringBuilder().Clear();
                // With the preference off, a single click is enough to try the address.
                LitePrefsReg.DoubleClickURL = false;
                box.ClickPicture();
                Assert.Contains("InvokeURL", log.ToString());
            }
            finally
            {
                Console.SetError(stderr);
            }
        }
    }

    [Fact]
    public void OwnerDrawnRotateItemsMeasureAndDrawTheirText()
    {
        using (PictHost host = new PictHost())
        {
            MenuItem rotate = null;
            // Looks for "Rotate" among the sub-items of the first note menu item; its first child
            // is the clockwise turn. If no such item exists, rotate stays null and the next line
            // throws.
            foreach (MenuItem item in host.Load(Pictures.Make(60, 40)).GetNoteMenuItems()[0].MenuItems)
                if (item.Text == "Rotate")
                    rotate = item;
            MenuItem clockwise = rotate.MenuItems[0];
            Assert.True(clockwise.OwnerDraw);

            Bitmap drawn = new Bitmap(200, 40);
            using (Graphics g = Graphics.FromImage(drawn))
            {
                MeasureItemEventArgs measure = new MeasureItemEventArgs(g, 0);
                // OnMeasureItem and OnDrawItem are protected on MenuItem, so they are reached
                // through reflection with a graphics of the test's own.
                typeof(MenuItem).GetMethod("OnMeasureItem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(clockwise, new object[] { measure });
                Assert.True(measure.ItemWidth > SystemInformation.MenuCheckSize.Width && measure.ItemHeight > 0);
                g.Clear(Color.White);
                DrawItemEventArgs draw = new DrawItemEventArgs(g, SystemInformation.MenuFont, new Rectangle(0, 0, measure.ItemWidth, measure.ItemHeight), 0, DrawItemState.None, Color.Black, Color.White);
                typeof(MenuItem).GetMethod("OnDrawItem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(clockwise, new object[] { draw });
            }
            int inked = 0;
            for (int x = 0; x < drawn.Width; x++)
                for (int y = 0; y < drawn.Height; y++)
                    if (drawn.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
                        inked++;
            // More than 20 non-white pixels shows that text was drawn into the measured rectangle.
            Assert.True(inked > 20);
        }
    }

    [Fact]
    public void PrintDrawsThePictureInsideTheMarginsAtTheFittingScale()
    {
        using (PictHost host = new PictHost())
        {
            Bitmap picture = Pictures.Make(300, 100);
            GARVAROPictBox box = host.Load(picture);
            Bitmap page = new Bitmap(400, 400);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                Rectangle margins = new Rectangle(50, 60, 200, 300);
                PrintPageEventArgs e = new PrintPageEventArgs(g, margins, new Rectangle(0, 0, 400, 400), null);
                // A 300-wide picture in 200-wide margins needs a scale of about 0.67, so the
                // required width is 199 or 200.
                Assert.True(box.PrintGetScaleToFit(e) < 1.0f);
                Size size = box.PrintGetRequiredSize(e);
                Assert.InRange(size.Width, 199, 200);
                box.PrintImage(e, true);
            }
            // Pixels just left of x=50 and just above y=60 stay white, showing the picture starts
            // at the margin corner. Inked pixels at x=51 and x=248 and white at x=252 put its
            // right edge near 250.
            Assert.Equal(Color.White.ToArgb(), page.GetPixel(49, 100).ToArgb());
            Assert.Equal(Color.White.ToArgb(), page.GetPixel(100, 59).ToArgb());
            Assert.NotEqual(Color.White.ToArgb(), page.GetPixel(51, 61).ToArgb());
            Assert.NotEqual(Color.White.ToArgb(), page.GetPixel(248, 61).ToArgb());
            Assert.Equal(Color.White.ToArgb(), page.GetPixel(252, 61).ToArgb());
        }
    }
}
