// A short example of the library's picture box: it shows the picture named on the command line,
// and its context menu calls the box's public operations, so the handles, turns, alignment,
// transparency, undo and the clipboard can be tried by hand.
using System;
using System.Drawing;
using System.Windows.Forms;
using TORRADOR.GARVARO.Lite;
using TORRADOR.GARVARO.Util;

namespace PictBoxExample
{
    public class ExampleForm : Form, IPSNRequest
    {
        private readonly GARVAROPictBox m_box;

        public ExampleForm(string path)
        {
            Text = "Picture box example";
            Size = new Size(700, 600);
            m_box = new GARVAROPictBox((IPSNRequest)this);
            m_box.Location = Point.Empty;
            m_box.AllowDrop = true;
            m_box.OnNoteEvent += OnNoteEvent;
            Controls.Add(m_box);

            GARVAROImage image = new GARVAROImage();
            image.Image = Image.FromFile(path);
            m_box.LoadImage(image, true);

            // The box's own "Picture Tools" menu comes first; the entries after it call the box directly.
            m_box.ContextMenu = new ContextMenu(new MenuItem[] {
                m_box.GetNoteMenuItems()[0],
                new MenuItem("Resize", (s, e) => m_box.Scale_Selected()),
                new MenuItem("Crop", (s, e) => m_box.Crop_Selected()),
                new MenuItem("Handles off", (s, e) => m_box.TurnOffHandles()),
                new MenuItem("-"),
                new MenuItem("Rotate 90° CW", (s, e) => m_box.RotateNinetyCW()),
                new MenuItem("Rotate 90° CCW", (s, e) => m_box.Rotate90CCW()),
                new MenuItem("Rotate 180°", (s, e) => m_box.RotateOneEighty()),
                new MenuItem("Align left", (s, e) => m_box.ChangeImageAlignment(GARVAROPictBox.PicAlignOptions.Left)),
                new MenuItem("Align center", (s, e) => m_box.ChangeImageAlignment(GARVAROPictBox.PicAlignOptions.Center)),
                new MenuItem("Align right", (s, e) => m_box.ChangeImageAlignment(GARVAROPictBox.PicAlignOptions.Right)),
                new MenuItem("No transparency", (s, e) => m_box.ChangeTransparency(GARVAROPictBox.PicTransparencyOptions.NONE, false)),
                new MenuItem("White is transparent", (s, e) => m_box.ChangeTransparency(GARVAROPictBox.PicTransparencyOptions.WHITE, false)),
                new MenuItem("Upper-left colour is transparent", (s, e) => m_box.ChangeTransparency(GARVAROPictBox.PicTransparencyOptions.UPPERLEFT, false)),
                new MenuItem("Undo", (s, e) => m_box.UndoOp()),
                new MenuItem("-"),
                new MenuItem("Cut", (s, e) => m_box.Cut()),
                new MenuItem("Copy", (s, e) => m_box.Copy()),
                new MenuItem("Paste", (s, e) => m_box.Paste()) });
        }

        /// <summary>The note's part of the box's chain: the room it may take.</summary>
        public object Request(object requester, GARVARORequestArgs args)
        {
            if (args.ID == GARVARORequestID.GetMaxSize)
                return ClientSize;
            if (args.ID == GARVARORequestID.GetNoteType)
                return 0;
            return null;
        }

        private void OnNoteEvent(object sender, GARVAROEventArgs args)
        {
            // The box asks its holder for the size its picture now needs.
            if (args.ID == GARVAROEventID.ChangeImageSize)
                m_box.ParentResize((Rectangle)args.Data);
        }

        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: PictBoxExample picture");
                return;
            }
            Application.Run(new ExampleForm(args[0]));
        }
    }
}
