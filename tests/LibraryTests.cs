/*
 * Tests exercise the shared library one area at a time: a versioned binary stream written and read
 * back over an in-memory stream, typed and named registry preferences and a registry wrapper under
 * the current user, a reference-counted storage wrapper over a fake storage that logs its commits,
 * dialog placement and unit conversion, a hidden command window, and portable paths taken from
 * environment variables. Tests that use the registry delete their test keys first, so a run does
 * not depend on what an earlier run left behind. Apart from those keys and the environment
 * variables, the tests share no state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using Microsoft.Win32;
using TORRADOR.GARVARO.GARVAROUtil;
using TORRADOR.GARVARO.Lite;
using TORRADOR.GARVARO.Util;
using TORRADOR.GARVARO.Util.U3;
using TORRADOR.GARVARO.Win32;
using Xunit;

public class BinaryStreamTests
{
    [Fact]
    public void ValuesWrittenReadBackInOrder()
    {
        MemoryIStream istream = new MemoryIStream();
        // The short is a version number: after rewinding, a reader opened on the same stream
        // reports it as Version, so it is stored at the start of the stream.
        CPBinaryStream writer = new CPBinaryStream(istream, (short)7);
        DateTime when = new DateTime(2026, 12, 13, 18, 30, 15, 250);
        SystemTime st = new SystemTime { wYear = 2026, wMonth = 2, wDay = 28, wHour = 23, wMilliseconds = 999 };
        // Starting from the current zone fills every field; the few overridden here give known
        // values to compare after the round trip.
        TimeZoneInformation tzi = TZI.GetCurrentTZ();
        tzi.Bias = -60;
        tzi.StandardName = "Owl Standard Time";
        tzi.DaylightName = "Owl Summer Time";
        tzi.DaylightBias = -60;
        Guid guid = Guid.NewGuid();
        int written;
        // Each Write returns true on success, so the chain stops at the first failure; the array
        // overload also reports through written how many bytes it stored.
        Assert.True(writer.Write((short)-2) && writer.Write((byte)200) && writer.Write(true) && writer.Write(-5)
            && writer.Write(4000000000u) && writer.Write(-9000000000L) && writer.Write(2.5) && writer.Write(when)
            && writer.Write(st) && writer.Write(new Size(3, 4)) && writer.Write(new Rectangle(10, 20, 100, 50))
            && writer.Write("Ünïcode owl") && writer.Write(guid) && writer.Write(tzi)
            && writer.Write(new byte[] { 1, 2, 3, 4 }, 4, out written));
        // The stream and the two raw bytes go last, so the reads below can check partial and short
        // reads at the end of the data.
        writer.Write(new MemoryStream(new byte[] { 9, 8, 7 }));
        writer.Write(new byte[] { 5, 6 }, 0, 2);
        // The length after all writes is kept to check that the reads consume exactly what was
        // written.
        long length = writer.Length;

        writer.Position = 0;
        CPBinaryStream reader = new CPBinaryStream(istream);
        Assert.Equal(7, reader.Version);
        short s; byte b; bool f; int i; uint u; long l; double d; DateTime dt; SystemTime st2; Size sz; Rectangle r; string str; Guid g; TimeZoneInformation tzi2; byte[] bytes; int actual;
        // Reads return false on failure; collecting all fourteen results lets one assert show that
        // none failed.
        bool[] read = { reader.Read(out s), reader.Read(out b), reader.Read(out f), reader.Read(out i),
            reader.Read(out u), reader.Read(out l), reader.Read(out d), reader.Read(out dt),
            reader.Read(out st2), reader.Read(out sz), reader.Read(out r), reader.Read(out str),
            reader.Read(out g), reader.Read(out tzi2) };
        Assert.DoesNotContain(false, read);
        // The time zone is left out of this comparison and checked field by field, because its
        // names come back padded with nul characters.
        Assert.Equal(new object[] { (short)-2, (byte)200, true, -5, 4000000000u, -9000000000L, 2.5, when, st, new Size(3, 4), new Rectangle(10, 20, 100, 50), "Ünïcode owl", guid },
                     new object[] { s, b, f, i, u, l, d, dt, st2, sz, r, str, g });
        Assert.Equal(tzi.Bias, tzi2.Bias);
        Assert.Equal(tzi.StandardName, tzi2.StandardName.TrimEnd('\0'));
        Assert.Equal(tzi.DaylightName, tzi2.DaylightName.TrimEnd('\0'));
        Assert.Equal(tzi.DaylightDate, tzi2.DaylightDate);
        Assert.Equal(tzi.DaylightBias, tzi2.DaylightBias);

        // A byte block asked for in part skips the rest; a whole stream is copied out by its length.
        Assert.True(reader.Read(out bytes, 2, out actual));
        Assert.Equal(new byte[] { 1, 2 }, bytes);
        Assert.Equal(4, actual);
        MemoryStream copy = new MemoryStream();
        // The stream read is given the length 3 and copies 9, 8, 7 into copy.
        Assert.True(reader.Read(copy, 3, false));
        Assert.Equal(new byte[] { 9, 8, 7 }, copy.ToArray());
        // Asked for more than is left, the read gives what is left.
        byte[] tail = new byte[4];
        // This array read returns the count it actually got, 2 of the 4 asked for, so the last two
        // slots keep their zeros.
        Assert.Equal(2, reader.Read(tail, 0, 4));
        Assert.Equal(new byte[] { 5, 6, 0, 0 }, tail);
        Assert.Equal(length, reader.Position);

        // Past the end nothing more is read.
        Assert.False(reader.Read(out i));
        // Two bytes before the end is too little for an int, so this read fails too.
        reader.Seek(-2, SeekOrigin.End);
        Assert.False(reader.Read(out i));
        // For the short below to read 5 and 6, the failed read must have left the position at the
        // end, so stepping back two lands on those last two bytes.
        Assert.True(reader.Skip(-2));
        Assert.True(reader.Read(out s));
        Assert.Equal(BitConverter.ToInt16(new byte[] { 5, 6 }, 0), s);
    }

    /// <summary>
    /// A date whose month, day and time fields are out of range keeps its year and reads as the
    /// first of January, and a string whose length prefix runs past the data reads as empty.
    /// </summary>
    [Fact]
    public void OutOfRangeDateAndOverlongStringReadAsDefaults()
    {
        MemoryIStream istream = new MemoryIStream();
        CPBinaryStream writer = new CPBinaryStream(istream, (short)1);
        foreach (short part in new short[] { 2026, 13, 0, 40, 25, 61, 61, 1000 })
            writer.Write(part);
        // This int is read next as the string's length prefix; 1000 runs far past the end of the
        // stream.
        writer.Write(1000);
        writer.Position = 0;
        CPBinaryStream reader = new CPBinaryStream(istream);
        DateTime dt;
        string str;
        // The read still succeeds; only the value falls back.
        Assert.True(reader.Read(out dt));
        Assert.Equal(new DateTime(2026, 1, 1), dt);
        // A length longer than what is left reads as an empty string.
        Assert.True(reader.Read(out str));
        Assert.Equal("", str);
    }
}

public class PreferencesTests
{
    /// <summary>
    /// PSNROOT is a private static field of LitePrefsReg holding the root path of the preferences,
    /// read by reflection so the tests can delete the whole tree.
    /// </summary>
    private static string Root
    {
        get { return (string)typeof(LitePrefsReg).GetField("PSNROOT", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
    }

    [Fact]
    public void TypedPreferencesRoundTrip()
    {
        const string section = @"Software\TORRADOR Tests\Prefs";
        // With false as the second argument DeleteSubKeyTree does not throw when the key is
        // absent, so a first run and later runs start alike.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\TORRADOR Tests", false);
        string s;
        int n;
        byte[] bytes;
        Rectangle r;
        // A missing value makes GetPref return false and still sets its out value: an empty string
        // here, -1 for an int below.
        Assert.False(LitePrefsReg.GetPref(section, "Name", out s));
        Assert.Equal("", s);
        Assert.False(LitePrefsReg.GetPref(section, "Count", out n));
        Assert.Equal(-1, n);

        Assert.True(LitePrefsReg.SetPref(section, "Name", "Owl"));
        Assert.True(LitePrefsReg.SetPref(section, "Count", 42));
        Assert.True(LitePrefsReg.SetPref(section, "Bytes", new byte[] { 1, 2, 3 }));
        Assert.True(LitePrefsReg.SetPref(section, "Where", new Rectangle(10, 20, 100, 50)));
        // The key forms write into a key that is already there.
        Assert.True(LitePrefsReg.SetPref(section + @"\Key", "Made", 1));
        Assert.True(LitePrefsReg.SetPref(section, "Key", "Name", "Lark"));
        Assert.True(LitePrefsReg.SetPref(section, "Key", "Count", 7));
        Assert.True(LitePrefsReg.SetPref(section, "Key", "Bytes", new byte[] { 4, 5 }));
        Assert.True(LitePrefsReg.SetPref(section, "Key", "Where", new Rectangle(-5, 0, 5, 5)));

        Assert.True(LitePrefsReg.GetPref(section, "Name", out s));
        Assert.Equal("Owl", s);
        Assert.True(LitePrefsReg.GetPref(section, "Count", out n));
        Assert.Equal(42, n);
        // The byte read is given the count it expects, 3 here and 2 for the key form.
        Assert.True(LitePrefsReg.GetPref(section, "Bytes", out bytes, 3));
        Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
        Assert.True(LitePrefsReg.GetPref(section, "Where", out r));
        Assert.Equal(new Rectangle(10, 20, 100, 50), r);
        Assert.True(LitePrefsReg.GetPref(section, "Key", "Name", out s));
        Assert.Equal("Lark", s);
        Assert.True(LitePrefsReg.GetPref(section, "Key", "Count", out n));
        Assert.Equal(7, n);
        Assert.True(LitePrefsReg.GetPref(section, "Key", "Bytes", out bytes, 2));
        Assert.Equal(new byte[] { 4, 5 }, bytes);
        Assert.True(LitePrefsReg.GetPref(section, "Key", "Where", out r));
        Assert.Equal(new Rectangle(-5, 0, 5, 5), r);
    }

    [Fact]
    public void NamedPreferencesHaveDefaultsAndSystemNameIsMadeOnce()
    {
        // Clearing the root makes every named preference fall back to the defaults checked next.
        Registry.CurrentUser.DeleteSubKeyTree(Root.TrimEnd('\\'), false);
        Assert.True(LitePrefsReg.SoundsOn);
        Assert.Equal(LitePrefsReg.DesktopOptions.BOTH, LitePrefsReg.NotePadDisplay);
        Assert.Equal(-1, LitePrefsReg.CreateNoteHotKey);
        Assert.Equal(30, LitePrefsReg.AlarmRepeatInterval);
        Assert.Equal(5, LitePrefsReg.AlarmSnoozeInterval);
        Assert.Equal(LitePrefsReg.CheckUpdateOptions.Manually, LitePrefsReg.CheckUpdates);
        Assert.Equal("", LitePrefsReg.BackupFile);
        Assert.Equal(Rectangle.Empty, LitePrefsReg.FindPosition);
        Assert.Equal(0, LitePrefsReg.ShownOnDaysLeft);
        // CommonName defaults to the current user's name.
        Assert.Equal(Environment.UserName, LitePrefsReg.CommonName);

        LitePrefsReg.SoundsOn = false;
        LitePrefsReg.AlarmSnoozeInterval = 9;
        LitePrefsReg.FindPosition = new Rectangle(1, 2, 3, 4);
        LitePrefsReg.ShownOnDaysLeft = 3;
        Assert.False(LitePrefsReg.SoundsOn);
        Assert.Equal(9, LitePrefsReg.AlarmSnoozeInterval);
        Assert.Equal(new Rectangle(1, 2, 3, 4), LitePrefsReg.FindPosition);
        Assert.Equal(3, LitePrefsReg.ShownOnDaysLeft);

        // SystemName is made when absent and then kept, so a second read returns the same value;
        // once the tree is deleted a different one is made.
        string name = LitePrefsReg.SystemName;
        Assert.False(string.IsNullOrEmpty(name));
        Assert.Equal(name, LitePrefsReg.SystemName);
        Registry.CurrentUser.DeleteSubKeyTree(Root.TrimEnd('\\'), false);
        Assert.NotEqual(name, LitePrefsReg.SystemName);
    }

    /// <summary>
    /// NoInlining keeps the UtilReg made here out of the test method's frame, so the collection
    /// below can finalize it while the key is still in use.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void Share(RegistryKey key)
    {
        new UtilReg(key);
    }

    [Fact]
    public void RegistryObjectCreatesUnderItsOwnKeyAndFailsWithoutOne()
    {
        const string tests = @"Software\TORRADOR Tests";
        Registry.CurrentUser.DeleteSubKeyTree(tests, false);
        UtilReg reg = new UtilReg();
        // Create on an object with no key yet, given UtilReg.HKCU, makes the test key and takes it
        // as the object's key.
        Assert.True(reg.Create(UtilReg.HKCU, tests));
        // A subkey made under the object's own key, as the class's own test routine does.
        Assert.True(reg.Create(reg, "Reg"));
        Assert.True(reg.SetValue("Made", 1));
        reg.Close();

        // The key-name setter writes an unsigned value as a DWORD, read back whole.
        UtilReg parent = new UtilReg();
        Assert.True(parent.Open(tests, true));
        // 4000000000 is above int.MaxValue, so reading it back equal shows no sign was lost on the
        // way.
        Assert.True(parent.SetValue("Reg", "Big", 4000000000u));
        uint u;
        Assert.True(parent.GetValue("Big", out u));
        Assert.Equal(4000000000u, u);
        parent.Close();

        // A missing subkey: nothing is written, and the key-less object reads and deletes nothing.
        UtilReg missing = new UtilReg();
        Assert.True(missing.Open(tests, true));
        // No subkey named Gone exists under the test key, so the key-name setter returns false
        // rather than making one.
        Assert.False(missing.SetValue("Gone", "Name", "Owl"));
        int n;
        string s;
        Assert.False(missing.GetValue("Made", out n));
        Assert.False(missing.GetValue("Made", out s));
        Assert.False(missing.DeleteValue("Made"));
        Assert.False(missing.DeleteSubKey("Reg"));

        // A key handed to an object stays the caller's when that object is collected.
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(tests, true))
        {
            Share(key);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Had the finalized UtilReg closed the key it was given, this write would throw on the
            // closed key.
            key.SetValue("Still", 1);
        }
        Registry.CurrentUser.DeleteSubKeyTree(tests, false);
    }
}

/// <summary>A storage as a caller hands one in: it counts commits and answers with a set result.</summary>
class FakeStorage : UCOMIStorage
{
    /// <summary>
    /// Log is shared by a storage and every child it creates, so commits of parent and child land
    /// in one ordered list.
    /// </summary>
    public readonly List<string> Log;
    public readonly string Name;
    /// <summary>
    /// Every call but DestroyElement answers Result, letting a test check that results pass through
    /// the wrapper unchanged.
    /// </summary>
    public uint Result = 0;

    public FakeStorage(string name, List<string> log) { Name = name; Log = log; }

    public uint CreateStream(string wcsName, int grfMode, int reserved1, int reserved2, out IStream stream) { stream = new MemoryIStream(); return Result; }
    public uint OpenStream(string wcsName, IntPtr reserved1, int grfMode, int reserved2, out IStream stream) { stream = null; return Result; }
    public uint CreateStorage(string wcsName, int grfMode, int reserved1, int reserved2, out UCOMIStorage stg) { stg = new FakeStorage(wcsName, Log); return Result; }
    public uint OpenStorage(string wcsName, IntPtr reserved1, int grfMode, IntPtr reserved2, int reserved, out UCOMIStorage stg) { stg = new FakeStorage(wcsName, Log); return Result; }
    public uint CopyTo(uint ciidExclude, IntPtr rgiidExclude, string snbExclude, UCOMIStorage pstgDest) { return Result; }
    public uint MoveElementTo(string stringpwcsName, UCOMIStorage pstgDest, string pwcsNewName, uint grfFlags) { return Result; }
    public uint Commit(uint grfCommitFlags) { Log.Add("commit " + Name); return Result; }
    public uint Revert() { return Result; }
    public uint EnumElements(uint reserved1, IntPtr reserved2, uint reserved3, IntPtr ppenum) { return Result; }
    /// <summary>
    /// DestroyElement always throws, to check how the wrapper turns a thrown COMException into a
    /// result.
    /// </summary>
    public uint DestroyElement(string pwcsName) { throw new COMException("missing", unchecked((int)0x80030002)); }
}

public class StorageTests
{
    [Fact]
    public void CountedReleaseCommitsChildBeforeTheParentItHolds()
    {
        List<string> log = new List<string>();
        // Create gives null when handed no storage.
        Assert.Null(GARVAROStorage.Create(null, null));
        GARVAROStorage parent = GARVAROStorage.Create(new FakeStorage("parent", log), null);
        // A new wrapper holds one reference; AddRef makes it 2, and Release brings it back to 1
        // without committing.
        Assert.Equal(2, parent.AddRef());
        Assert.Null(GARVAROStorage.Release(parent));
        Assert.Empty(log);

        GARVAROStorage child;
        // A child made through the wrapper holds a reference on its parent.
        Assert.Equal(0u, parent.CreateStorage("child", STGM.CREATE, 0, 0, out child));
        Assert.Equal("child", ((FakeStorage)child.Storage).Name);
        // This drops the test's own reference, but the parent stays valid and uncommitted because
        // the child still holds it.
        GARVAROStorage.Release(parent);
        Assert.True(GARVAROStorage.Valid(parent));
        Assert.Empty(log);

        // Releasing the child commits it and then lets go of the parent, whose count falls to 0,
        // so the parent commits second and becomes invalid.
        GARVAROStorage.Release(child);
        Assert.Equal(new[] { "commit child", "commit parent" }, log.ToArray());
        Assert.False(GARVAROStorage.Valid(parent));
    }

    [Fact]
    public void StorageCallsPassThroughWithTheirResults()
    {
        List<string> log = new List<string>();
        FakeStorage inner = new FakeStorage("root", log);
        // The fake answers this code from every call, and each wrapper call below must return it
        // unchanged.
        inner.Result = 0x80030005;
        GARVAROStorage stg = GARVAROStorage.Create(inner, null);
        IStream stream;
        UCOMIStorage sub;
        Assert.Equal(0x80030005, stg.CreateStream("s", 0, 0, 0, out stream));
        Assert.Equal(0x80030005, stg.OpenStorage("o", IntPtr.Zero, 0, IntPtr.Zero, 0, out sub));
        Assert.Equal(0x80030005, stg.Commit(STGC.OVERWRITE));
        Assert.Equal(new[] { "commit root" }, log.ToArray());

        // A missing element is no error worth logging; the call still answers E_FAIL.
        StringWriter errors = new StringWriter();
        TextWriter stderr = Console.Error;
        Console.SetError(errors);
        try
        {
            Assert.Equal(OleResult.E_FAIL, stg.DestroyElement("gone"));
        }
        finally
        {
            Console.SetError(stderr);
        }
        Assert.Equal("", errors.ToString());
    }
}

public class PlacementAndUnitsTests
{
    /// <summary>
    /// A fixed desktop and dialog size keep expected positions independent of the real screen; only
    /// the point-to-pixel gaps depend on the resolution.
    /// </summary>
    private static readonly Rectangle Desktop = new Rectangle(0, 0, 1920, 1080);
    private static readonly Rectangle Dialog = new Rectangle(0, 0, 300, 200);

    [Fact]
    public void DialogGoesRightLeftAboveOrBelowItsParentAndStaysOnTheWorkingArea()
    {
        int p10x = DevConvert.PtsToPixelsX(10), p10y = DevConvert.PtsToPixelsY(10);
        int p20x = DevConvert.PtsToPixelsX(20), p20y = DevConvert.PtsToPixelsY(20);
        // The parent's right edge is 500, with room beside it, so the dialog goes right by a
        // 10-point gap and 10 points below the parent's top.
        Assert.Equal(new Point(500 + p10x, 100 + p10y), SetDialogPos.SetPos(new Rectangle(100, 100, 400, 300), Dialog, Desktop, SDP.Normal));
        // The parent ends at 1900, leaving 20 pixels, so the dialog goes left: 1500 - 300 - gap.
        Assert.Equal(new Point(1500 - 300 - p10x, 100 + p10y), SetDialogPos.SetPos(new Rectangle(1500, 100, 400, 300), Dialog, Desktop, SDP.Normal));
        // A parent as wide as the desktop leaves no room at the sides, so the dialog goes above
        // it: 400 - 200 - gap.
        Assert.Equal(new Point(p10x, 400 - 200 - p10y), SetDialogPos.SetPos(new Rectangle(0, 400, 1920, 300), Dialog, Desktop, SDP.Normal));
        // With no room above a parent at the top, the dialog goes below it at 300 plus the gap.
        Assert.Equal(new Point(p10x, 300 + p10y), SetDialogPos.SetPos(new Rectangle(0, 0, 1920, 300), Dialog, Desktop, SDP.Normal));
        // A parent 1000 pixels tall leaves no room on any side, so the dialog lands at the
        // desktop's corner.
        Assert.Equal(new Point(0, 0), SetDialogPos.SetPos(new Rectangle(0, 0, 1920, 1000), Dialog, Desktop, SDP.Normal));
        // UpperLeft places the dialog 20 points in from the parent's top-left corner.
        Assert.Equal(new Point(100 + p20x, 100 + p20y), SetDialogPos.SetPos(new Rectangle(100, 100, 400, 300), Dialog, Desktop, SDP.UpperLeft));
        // Center centers on the desktop, not the parent: (1920 - 300) / 2 = 810 and (1080 - 200) /
        // 2 = 440.
        Assert.Equal(new Point(810, 440), SetDialogPos.SetPos(new Rectangle(100, 100, 400, 300), Dialog, Desktop, SDP.Center));
        // UpperLeft here would run past the desktop's bottom-right, so the dialog is pulled back
        // to 5 points inside both edges.
        Assert.Equal(new Point(1920 - 300 - DevConvert.PtsToPixelsX(5), 1080 - 200 - DevConvert.PtsToPixelsY(5)),
                     SetDialogPos.SetPos(new Rectangle(1800, 1000, 100, 50), Dialog, Desktop, SDP.UpperLeft));
    }

    [Fact]
    public void UnitsConvertAtTheScreenResolution()
    {
        float dpi;
        using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            dpi = g.DpiX;
        // One inch in pixels is 100 hundredths, 72 points, 1440 twips or 2540 HiMetric units, and
        // each pair below converts both ways.
        int inch = (int)dpi;
        Assert.Equal(100, DevConvert.PixelsToHundrethsX(inch));
        Assert.Equal(inch, DevConvert.HundrethsToPixelsX(100));
        Assert.Equal(72, DevConvert.PixelsToPtsX(inch));
        Assert.Equal(inch, DevConvert.PtsToPixelsX(72));
        Assert.Equal(1440, DevConvert.PixelsToTwipsX(inch));
        Assert.Equal(inch, DevConvert.TwipsToPixelsX(1440));
        // Twips to hundredths needs no resolution: 1440 twips and 100 hundredths are both one
        // inch.
        Assert.Equal(100, DevConvert.TwipsToHundreths(1440));
        Assert.Equal(2540, DevConvert.PixelsToHiMetricX(inch));
        Assert.Equal(inch, DevConvert.HiMetricToPixelsX(2540));
        Assert.Equal(new Rectangle(0, 0, 72, 72), DevConvert.PixelsToPts(new Rectangle(0, 0, inch, inch)));
    }
}

public class CommandWindowAndPortablePathTests
{
    [Fact]
    public void CommandWindowRaisesItsEventsForTheCommandsPostedToIt()
    {
        // The factory gives a hidden window with that title, checked next.
        WELSATROCommandWindow wnd = WELSATROCommandWindow.CreateWELSATROCommandWindow();
        Assert.Equal("WELSATROCommand", wnd.Text);
        Assert.False(wnd.Visible);

        // No other window exists here: the stand-in finds none and the post is dropped.
        WELSATROCommandWindow.PostCloseCommand();
        WELSATROCommandWindow.PostRefreshCommand();

        List<string> heard = new List<string>();
        wnd.OnClose += (s, e) => heard.Add("close");
        wnd.OnRefresh += (s, e) => heard.Add("refresh");
        // WndProc is protected on Form, so the commands are delivered through reflection without a
        // message loop.
        MethodInfo wndProc = typeof(Form).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
        // The 7 raises neither event, so heard holds only close and refresh, in the order posted.
        foreach (uint command in new uint[] { WELSATROCommandWindow.CLOSE, 7, WELSATROCommandWindow.REFRESH })
            wndProc.Invoke(wnd, new object[] { Message.Create(wnd.Handle, (int)WM.COMMAND, (IntPtr)command, IntPtr.Zero) });
        Assert.Equal(new[] { "close", "refresh" }, heard.ToArray());
        wnd.Dispose();
    }

    [Fact]
    public void PortablePathsComeFromTheEnvironment()
    {
        // Both variables are cleared first so a value left by the machine or another test cannot
        // make IsU3 true; without them AppDataPath is empty.
        Environment.SetEnvironmentVariable("U3_HOST_EXEC_PATH", null);
        Environment.SetEnvironmentVariable("U3_APP_DATA_PATH", null);
        Assert.False(U3RT.IsU3);
        Assert.Equal("", U3RT.AppDataPath);
        Environment.SetEnvironmentVariable("U3_HOST_EXEC_PATH", "/media/u3/host");
        Environment.SetEnvironmentVariable("U3_APP_DATA_PATH", "/media/u3/data");
        try
        {
            Assert.True(U3RT.IsU3);
            Assert.Equal("/media/u3/host", U3RT.HostExecPath);
            Assert.Equal("/media/u3/data", U3RT.AppDataPath);
        }
        finally
        {
            // The finally block clears both again even when an assert fails, so later tests see no
            // portable paths.
            Environment.SetEnvironmentVariable("U3_HOST_EXEC_PATH", null);
            Environment.SetEnvironmentVariable("U3_APP_DATA_PATH", null);
        }
    }
}
