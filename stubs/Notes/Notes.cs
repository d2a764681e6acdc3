// Stand-in for the notes program that the band starts with a new note's path (the program is
// not on these machines). It reads the note and shows on standard output what it holds: its
// text and plain text (title, address and selection) and its picture, decoded back through
// the library's uucode.
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using TORRADOR.GARVARO.Util;

namespace NotesStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: notes note.xml");
                return 2;
            }
            XmlDocument note = new XmlDocument();
            note.Load(args[0]);
            Console.WriteLine("Note: " + args[0]);
            Console.WriteLine("Contents: " + Text(note, "//contents"));
            Console.WriteLine("Plain text: " + Text(note, "//plaintext"));

            XmlNode bob = note.SelectSingleNode("//logo/image/bob/bobdata");
            if (bob == null)
            {
                Console.WriteLine("Picture: none");
                return 0;
            }
            byte[] data = null;
            uint length = 0;
            uucode.uudecode(Encoding.ASCII.GetBytes(bob.InnerText), ref data, ref length);
            using (Image picture = Image.FromStream(new MemoryStream(data, 0, (int)length)))
            {
                Console.WriteLine("Picture: " + picture.Width + "x" + picture.Height + ", " + length + " bytes");
            }
            return 0;
        }

        private static string Text(XmlDocument note, string xpath)
        {
            XmlNode node = note.SelectSingleNode(xpath);
            return node == null ? "" : node.InnerText;
        }
    }
}
