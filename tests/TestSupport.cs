using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows.Forms;
using BrowserStandIn;
using TORRADOR.GARVARO.Util;
using Xunit;

// The registry, the clipboard and the windows are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Ui
{
    /// <summary>Lets the windows handle what is queued for them.</summary>
    public static void Pump()
    {
        for (int i = 0; i < 10; i++)
        {
            Application.DoEvents();
            Thread.Sleep(15);
        }
    }
}

/// <summary>
/// The browser stand-in on a page of the test's own, with the band registered as the installer
/// does it.
/// </summary>
static class Browser
{
    public static string BandAssembly
    {
        get { return typeof(WELSATRO64BitBookMark.WELSATRO64BitBookMarkBar).Assembly.Location; }
    }

    public static BrowserForm Open(string html, string url, bool b64Bit = false)
    {
        Assert.Equal(0, BrowserStandIn.Program.Register(BandAssembly, true));
        string page = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
        File.WriteAllText(page, html);
        BrowserForm form = new BrowserForm(page, url, b64Bit);
        form.Show();
        Ui.Pump();
        return form;
    }

    /// <summary>Selects the page's shown text from the start of one piece to the end of another.</summary>
    public static void Select(BrowserForm form, string from, string to)
    {
        string text = form.PageView.Text;
        int start = text.IndexOf(from);
        int end = text.IndexOf(to, start) + to.Length;
        form.PageView.Select(start, end - start);
    }

    public static Button BandButton(BrowserForm form)
    {
        return ((Control)form.Bands.Single()).Controls.OfType<Button>().Single();
    }

    /// <summary>The folders the installer makes for notes (which one is used goes by the OS version).</summary>
    public static string[] NotesFolders()
    {
        string[] folders = new string[] {
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low/Notes",
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/PELDERIO/PDNotes/Notes" };
        foreach (string folder in folders)
            Directory.CreateDirectory(folder);
        return folders;
    }

    public static HashSet<string> Notes()
    {
        return new HashSet<string>(NotesFolders().SelectMany(f => Directory.GetFiles(f, "*.xml")));
    }

    /// <summary>The one note that appeared since the listing given.</summary>
    public static string NewNote(HashSet<string> before)
    {
        return Notes().Except(before).Single();
    }
}

/// <summary>
/// A picture server on this machine: it serves one PNG under any .png address and keeps the
/// addresses asked for.
/// </summary>
sealed class LocalHttp : IDisposable
{
    private readonly HttpListener m_listener = new HttpListener();
    public readonly List<string> Requests = new List<string>();
    public readonly Bitmap Picture = Pictures.Make(40, 30);
    public readonly string Url;

    public LocalHttp()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        m_listener.Prefixes.Add(Url);
        m_listener.Start();
        MemoryStream png = new MemoryStream();
        Picture.Save(png, ImageFormat.Png);
        byte[] body = png.ToArray();
        new Thread(() =>
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_listener.GetContext(); }
                catch (Exception) { return; }
                lock (Requests) Requests.Add(context.Request.Url.PathAndQuery);
                bool bPicture = context.Request.Url.AbsolutePath.EndsWith(".png");
                context.Response.StatusCode = bPicture ? 200 : 404;
                if (bPicture)
                    context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        m_listener.Close();
    }
}

static class Pictures
{
    /// <summary>A picture with a different colour in each pixel, so turns and cuts show.</summary>
    public static Bitmap Make(int width, int height)
    {
        // With alpha: Mono keys a transparent colour out of such pictures only.
        Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        // A resolution, as a picture from a file has; a new bitmap under Mono has none.
        bmp.SetResolution(96, 96);
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
                bmp.SetPixel(x, y, Color.FromArgb(x * 255 / width, y * 255 / height, 100));
        return bmp;
    }

    public static void AssertSame(Bitmap expected, Image actual)
    {
        Bitmap bmp = new Bitmap(actual);
        Assert.Equal(expected.Size, bmp.Size);
        for (int x = 0; x < bmp.Width; x += 3)
            for (int y = 0; y < bmp.Height; y += 3)
                Assert.Equal(expected.GetPixel(x, y).ToArgb(), bmp.GetPixel(x, y).ToArgb());
    }
}

/// <summary>
/// Runs something with this process's standard output going to a file, so what the programs it
/// starts print can be read back; waits until the text looked for shows up.
/// </summary>
static class Stdout
{
    [DllImport("libc")] private static extern int dup(int fd);
    [DllImport("libc")] private static extern int dup2(int fd, int fd2);
    [DllImport("libc")] private static extern int open(string path, int flags, int mode);
    [DllImport("libc")] private static extern int close(int fd);

    public static string Capture(Action action, string until)
    {
        string file = Path.GetTempFileName();
        Console.Out.Flush();
        int saved = dup(1);
        int fd = open(file, 0x401 /* O_WRONLY | O_APPEND */, 0);
        dup2(fd, 1);
        close(fd);
        try
        {
            action();
            for (int i = 0; i < 300 && !File.ReadAllText(file).Contains(until); i++)
                Thread.Sleep(100);
        }
        finally
        {
            Console.Out.Flush();
            dup2(saved, 1);
            close(saved);
        }
        return File.ReadAllText(file);
    }
}

/// <summary>An IStream over memory, as a caller hands one to the library.</summary>
class MemoryIStream : IStream
{
    private readonly MemoryStream m_stream = new MemoryStream();

    public void Read(byte[] pv, int cb, IntPtr pcbRead)
    {
        int n = m_stream.Read(pv, 0, cb);
        if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, n);
    }
    public void Write(byte[] pv, int cb, IntPtr pcbWritten)
    {
        m_stream.Write(pv, 0, cb);
        if (pcbWritten != IntPtr.Zero) Marshal.WriteInt32(pcbWritten, cb);
    }
    public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
    {
        long pos = m_stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
        if (plibNewPosition != IntPtr.Zero) Marshal.WriteInt64(plibNewPosition, pos);
    }
    public void SetSize(long libNewSize) { m_stream.SetLength(libNewSize); }
    public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) { pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG(); pstatstg.cbSize = m_stream.Length; }
    public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
    public void Commit(int grfCommitFlags) { }
    public void Revert() { }
    public void LockRegion(long libOffset, long cb, int dwLockType) { }
    public void UnlockRegion(long libOffset, long cb, int dwLockType) { }
    public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
}
