/*
 * Wraps one Windows registry key at a time in a UtilReg object whose Open, Create, GetValue and
 * SetValue calls mostly report success as a bool instead of throwing. The object holds a single
 * current key. Open and Create replace it with a subkey of that key or of another one. The
 * key-name overloads of GetValue and SetValue open the subkey first and leave the object on it, so
 * the order of calls decides which key later calls reach. A new object starts at
 * HKEY_CURRENT_USER. After Close, calls that act on the current key return false or null. Objects
 * built on a shared key skip finalization, while the others close their key when collected.
 * TempFileStream, also defined here, is a FileStream over an empty file that GetTempFileName has
 * already created, which is why FileMode.Open works; the file is deleted when the stream is
 * disposed.
 */
using System;
using Microsoft.Win32;


namespace TORRADOR.GARVARO.Util
{
    /// <summary>
    /// Summary description for UtilReg.
    /// </summary>
    public class UtilReg
    {
        /// <summary>
        /// The one key that every instance method reads or writes. Null means no key is held, which
        /// is the state after Close or after an Open that found nothing.
        /// </summary>
        private RegistryKey m_hk = null;

        #region public properties
        public RegistryKey RegKey
        {
            get
            {
                return m_hk;
            }
            set
            {
                // The setter closes the key it replaces. A handle shared with another object
                // through the copy constructor is therefore closed for both objects.
                if (m_hk != null)
                {
                    m_hk.Close();
                }
                m_hk = value;
            }
        }
        /// <summary>
        /// HKCR and ClassesRoot, HKCU and CurrentUser, and HKLM and LocalMachine are alias pairs;
        /// both members of a pair return the same predefined root key from Registry.
        /// </summary>
        public static RegistryKey HKCR
        {
            get
            {
                return Registry.ClassesRoot;
            }
        }
        public static RegistryKey ClassesRoot
        {
            get
            {
                return Registry.ClassesRoot;
            }
        }
        public static RegistryKey HKCU
        {
            get
            {
                return Registry.CurrentUser;
            }
        }
        public static RegistryKey CurrentUser
        {
            get
            {
                return Registry.CurrentUser;
            }
        }
        public static RegistryKey HKLM
        {
            get
            {
                return Registry.LocalMachine;
            }
        }
        public static RegistryKey LocalMachine
        {
            get
            {
                return Registry.LocalMachine;
            }
        }
        #endregion

        /// <summary>
        /// These are Win32 registry value-type codes. The little-endian names reuse the numbers of
        /// REG_DWORD (4) and REG_QWORD (11). The methods below let the .NET type of the value they
        /// pass choose the stored type instead.
        /// </summary>
        public const int REG_NONE = ( 0 );   // No value type
        public const int REG_SZ = ( 1 );    // Unicode nul terminated string
        public const int REG_EXPAND_SZ = ( 2 );   // Unicode nul terminated string
        public const int REG_BINARY = ( 3 );   // Free form binary
        public const int REG_DWORD = ( 4 );   // 32-bit number
        public const int REG_DWORD_LITTLE_ENDIAN = ( 4 );   // 32-bit number (same as REG_DWORD)
        public const int REG_DWORD_BIG_ENDIAN = ( 5 );   // 32-bit number
        public const int REG_LINK = ( 6 );   // Symbolic Link (unicode)
        public const int REG_MULTI_SZ = ( 7 );   // Multiple Unicode strings
        public const int REG_RESOURCE_LIST = ( 8 );   // Resource list in the resource map
        public const int REG_FULL_RESOURCE_DESCRIPTOR = ( 9 );   // Resource list in the hardware description
        public const int REG_RESOURCE_REQUIREMENTS_LIST = ( 10);
        public const int REG_QWORD = ( 11 );  // 64-bit number
        public const int REG_QWORD_LITTLE_ENDIAN = ( 11 );   // 64-bit number (same as REG_QWORD)

        #region constructor, destructor, memory allocation methods                
        /// <summary>
        /// Unlike the two constructors below, this one keeps finalization, so a collected instance
        /// closes whichever key it holds at that moment, which may be a subkey opened later.
        /// </summary>
        public UtilReg()
        {
            // when we allocate a utilreg with no register, its going to be registry::currentuser
            m_hk = Registry.CurrentUser;
        }
        /// <summary>
        /// Shares the source's handle rather than opening a new one. Whichever of the two closes
        /// first invalidates the key for the other; collecting this one leaves it open.
        /// </summary>
        public UtilReg( UtilReg Src )
        {
            // set our key to the src key
            m_hk = Src.m_hk;
            GC.SuppressFinalize(this);
        }

        public UtilReg( RegistryKey rk )
        {
            m_hk = rk;
            // The caller keeps its own reference to rk. This object closes rk only on an explicit
            // Close or a RegKey assignment, never through finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer closes the key. An object built on a shared key has no finalizer, so the
        /// key stays open for the caller that still uses it.
        /// </summary>
        ~UtilReg()
        {
            Close();
        }

        // close the specified key
        public static void Close( UtilReg theKey )
        {
            // A null argument is ignored, so an object that was never created can be passed
            // without a check.
            if ( theKey != null )
                theKey.Close();
        }
        // close the specified key
        public void Close()
        {
            // close our key
            if (m_hk != null)
            {
                m_hk.Close();
            }
            // Clearing the field makes a second Close do nothing, and it makes later GetValue and
            // SetValue calls return false instead of touching a closed handle.
            m_hk = null;
        }

        public void Flush()
        {
            if (m_hk != null)
            {
                // Writes this key's pending changes to the registry; with no key held there is
                // nothing to write.
                m_hk.Flush();
            }
        }
        #endregion

        #region unit test

        /// <summary>
        /// A manual console check against HKEY_CURRENT_USER. Each block opens a path, then reads,
        /// writes or deletes, and prints a line only when a result differs from what the block
        /// expects. Nothing asserts, so results must be read from the output.
        /// </summary>
        private static void RunTest(RegistryKey rkey)
        {
			
            Console.WriteLine("TestZero, Open test------------------------");
            // we may be registry::localmachine now, so the path below will fail
            UtilReg r1 = new UtilReg();
            // Passing r1 as its own base keeps its root key open, because Open skips closing a key
            // that equals the base.
            if (r1.Open(r1, "Software\\PELDERIO\\Alex Owns a House\\Kitchen", false))
            {
                Console.WriteLine("Open on non-existent path succeeded.  Huh?");
            }

            // we may be registry::localmachine now, so the path below will fail
            r1.RegKey = Registry.CurrentUser;
            if (r1.Open("Software\\PELDERIO\\Alex Owns a House\\Kitchen", false))
            {
                Console.WriteLine("Open on non-existent path succeeded.  Huh?");
            }
            r1.Close();

            //----------------
            Console.WriteLine("TestOne, Open test------------------------");
            // we may be registry::localmachine soon, so the path could fail
            UtilReg r2 = new UtilReg();
            string lpString;
            int ldValue;
            if (r2.Open(r2, "Software\\PELDERIO\\Post-it(R) Digital Notes\\System", false))
            {
                if (!r2.GetValue("CommonName", out lpString))
                    Console.WriteLine("GetValue string failed");
                if (!r2.GetValue("BackupError", out ldValue))
                    Console.WriteLine("testOne:GetValue Int32 failed");
            }
            r2.Close();

            //----------------
            Console.WriteLine("TestTwo, Open test------------------------");
            // we may be registry::localmachine soon, so the paths could fail
            r2 = new UtilReg();
            // Same reads as the block above, but Open is taken relative to the current key instead
            // of through a base object.
            if (r2.Open("Software\\PELDERIO\\Post-it(R) Digital Notes\\System", false))
            {
                if (!r2.GetValue("CommonName", out lpString))
                    Console.WriteLine("testTwo:GetValue string failed");
                if (!r2.GetValue("BackupError", out ldValue))
                    Console.WriteLine("testTwo:GetValue Int32 failed");
            }
            r2.Close();


            //----------------
            Console.WriteLine("TestThree, Open test------------------------");
            // we may be registry::localmachine soon, so the paths could fail
            r2 = new UtilReg();
            // The key-name overload opens the subkey and leaves r2 on it, so this read happens one
            // level below the key that Open reached.
            if (r2.Open("Software\\PELDERIO\\Post-it(R) Digital Notes", false) &&
                 !r2.GetValue("System", "CommonName", out lpString))
            {
                Console.WriteLine("testThree:GetValue string failed");
            }
            r2.Close();

            //----------------
            Console.WriteLine("TestFour, Open test------------------------");
            // we may be registry::localmachine soon, so the paths could fail
            r2 = new UtilReg();
            if (r2.Open("Software\\PELDERIO\\Post-it(R) Digital Notes", false) &&
                !r2.GetValue("System", "BackupError", out ldValue))
            {
                Console.WriteLine("testThree:GetValue Int32 failed");
            }
            r2.Close();

            //----------------
            //----------------
            UtilReg r3 = new UtilReg();
            // The write tests open with write access; on a read-only key every SetValue would
            // catch the failure and return false.
            if (r3.Open("Software\\PELDERIO\\Post-it(R) Digital Notes\\System", true))
            {
                Console.WriteLine("TestFive, DeleteValue test------------------------");
                // DeleteValue reports success for a value that is already absent, so this first
                // delete passes whether or not the value was left over from an earlier run.
                if (r3.DeleteValue("DeleteValueTest"))
                {
                    if (r3.GetValue("DeleteValueTest", out lpString))
                    {
                        Console.WriteLine("testFive:DeleteValue string failed2");
                    }
                }
                else
                {
                    Console.WriteLine("testFive:DeleteValue string failed1");
                }

                // Set, read back, then delete again; each step is checked through GetValue.
                if (r3.SetValue("DeleteValueTest", "JordanSample"))
                {
                    if (!r3.GetValue("DeleteValueTest", out lpString))
                    {
                        Console.WriteLine("testFive:SetValue string failed2");
                    }
                }
                else
                {
                    Console.WriteLine("testFive:SetValue string failed1");
                }

                if (r3.DeleteValue("DeleteValueTest"))
                {
                    if (r3.GetValue("DeleteValueTest", out lpString))
                    {
                        Console.WriteLine("testFive:DeleteValue string failed2");
                    }
                }
                else
                {
                    Console.WriteLine("testFive:DeleteValue string failed1");
                }

                if (r3.DeleteValue("DeleteValueTestInt"))
                {
                    if (r3.GetValue("DeleteValueTestInt", out ldValue))
                    {
                        Console.WriteLine("testFive:DeleteValue Int32 failed2");
                    }
                }
                else
                {
                    Console.WriteLine("testFive:DeleteValue Int32 failed1");
                }

                // 88 goes through the int overload as a DWORD and is read back through the int
                // GetValue.
                if (r3.SetValue("DeleteValueTestInt", 88))
                {
                    if (!r3.GetValue("DeleteValueTestInt", out ldValue))
                    {
                        Console.WriteLine("testFive:SetValue Int32 failed2");
                    }
                }
                else
                {
                    Console.WriteLine("testFive:SetValue Int32 failed1");
                }

                if (r3.DeleteValue("DeleteValueTestInt"))
                {
                    if (r3.GetValue("DeleteValueTestInt", out ldValue))
                    {
                        Console.WriteLine("testFive:DeleteValue Int32 failed2");
                    }
                }
                else
                {
                    Console.WriteLine("testFive:DeleteValue Int32 failed1");
                }
            }
            r3.Close();

            //----------------
            UtilReg r4 = new UtilReg();
            if (r4.Open("Software\\PELDERIO\\Post-it(R) Digital Notes\\System", true))
            {
                Console.WriteLine("TestSix, SetValue test------------------------");
                if (r4.SetValue("SetValueTestStr", "JordanSample"))
                {
                    if (!r4.GetValue("SetValueTestStr", out lpString))
                    {
                        Console.WriteLine("testSix:SetValue string failed2");
                    }
                }
                else
                {
                    Console.WriteLine("testSix:SetValue string failed1");
                }

                // Writing the same name a second time checks that SetValue overwrites an existing
                // value instead of failing.
                if (r4.SetValue("SetValueTestStr", "AlexExample"))
                {
                    if (!r4.GetValue("SetValueTestStr", out lpString))
                    {
                        Console.WriteLine("testSix:SetValue string failed2");
                    }
                }
                else
                {
                    Console.WriteLine("testSix:SetValue string failed1");
                }

                if (r4.SetValue("SetValueTestInt", 88))
                {
                    if (!r4.GetValue("SetValueTestInt", out ldValue))
                    {
                        Console.WriteLine("testSix:SetValue Int32 failed2");
                    }
                }
                else
                {
                    Console.WriteLine("testSix:SetValue Int32 failed1");
                }

                if (r4.SetValue("SetValueTestInt", 11))
                {
                    if (!r4.GetValue("SetValueTestInt", out ldValue))
                    {
                        Console.WriteLine("testSix:SetValue Int32 failed2");
                    }
                }
                else
                {
                    Console.WriteLine("testSix:SetValue Int32 failed1");
                }

                // Cleanup ignores the results because the checks above have already run.
                r4.DeleteValue("SetValueTestStr");
                r4.DeleteValue("SetValueTestInt");
            }
            r4.Close();

            //----------------
            UtilReg r5 = new UtilReg();
            if (r5.Open("Software\\PELDERIO\\Post-it(R) Digital Notes\\System", true))
            {
                Console.WriteLine("TestSeven, Create test------------------------");
                // Create moves r5 onto the new subkey, so a second object is opened on the parent
                // to delete that subkey.
                if (!r5.Create(r5, "AlexTests"))
                {
                    Console.WriteLine("testSeven failed");
                }
                UtilReg r6 = new UtilReg();
                r6.Open("Software\\PELDERIO\\Post-it(R) Digital Notes\\System", true);
                if (!r6.DeleteSubKey("AlexTests"))
                {
                    Console.WriteLine("TestSeven, DeleteSubKey existing failed");
                }
                // This is expected to succeed again, because DeleteSubKey counts an absent subkey
                // as deleted.
                if (!r6.DeleteSubKey("AlexTests"))
                {
                    Console.WriteLine("TestSeven, DeleteSubKey nonexisting failed");
                }
                r6.Close();
            }
            r5.Close();

            //----------------
            UtilReg r7 = new UtilReg();
            if (r7.Open("Software\\PELDERIO\\Post-it(R) Digital Notes\\System", true))
            {
                Console.WriteLine("TestEight, Copy Constructor test------------------------");
                if (!r7.Create(r7, "AlexTests"))
                {
                    Console.WriteLine("testEight failed");
                }
                // r8 shares r7's handle, which by now points at the created subkey. Closing r8
                // closes that handle for r7 as well, before r7.Close runs.
                UtilReg r8 = new UtilReg(r7);
                if (!r8.SetValue("SongTitles", "TrippyHappyBunny"))
                {
                    Console.WriteLine("testEight: copy constructor, SetValue string failed");
                }
                if (!r8.SetValue("Plays", 129))
                {
                    Console.WriteLine("testEight: copy constructor, SetValue unsigned long failed");
                }
                r8.Close();
            }
            r7.Close();

            //----------------
            UtilReg r9 = new UtilReg();
            // AppEvent is opened directly under HKEY_CURRENT_USER. The nested Open's result is
            // ignored, so this block only checks that the calls return.
            if (r9.Open("AppEvent", false))
            {
                UtilReg r10 = new UtilReg();
                // r10 is rebased onto r9's key. Open first closes r10's starting key, because the
                // two keys differ.
                r10.Open(r9, "EventLabels", false);
                r10.Close();
            }
            r9.Close();
        }
        #endregion unit test

        #region open/create/close methods

        /// <summary>
        /// Steps down from the current key to lpSubKey; for example, HKEY_CURRENT_USER with
        /// "Software" becomes HKEY_CURRENT_USER\Software. If the subkey can't be opened, the object
        /// ends with no key and returns false. A null subkey keeps the current key and returns
        /// whether one is held. Opening with bWrite false makes later SetValue calls on this key
        /// catch the failure and return false.
        /// </summary>
        public bool Open( string lpSubKey, bool bWrite)
        {
            if (m_hk != null && lpSubKey != null)
            {
                RegistryKey newKey = m_hk.OpenSubKey(lpSubKey, bWrite);
                m_hk = newKey;
            }
            return m_hk != null;
        }
        /// <summary>
        /// Closes the current key first, unless hk is that same key, which is still needed. An
        /// empty or null subkey leaves the object with no key and returns false.
        /// </summary>
        public bool Open(RegistryKey hk, string lpSubKey, bool bWrite )
        {
            bool bRet = false;
            try
            {
                if (m_hk != null)
                {
                    // hk may be this object's own key, as in Open(this, ...). Closing it here
                    // would break the OpenSubKey call below.
                    if (m_hk != hk)
                        m_hk.Close();
                    m_hk = null;
                }
                // With a non-empty subkey and a null hk, the call throws, and the catch turns that
                // into false.
                if (lpSubKey != null && lpSubKey.Length > 0)
                    m_hk = hk.OpenSubKey(lpSubKey, bWrite);

                // return our status
                bRet = (null != m_hk);
            }
            catch (Exception)
            {
            }
            return bRet;
        }
        public bool Open( UtilReg rEntry, string lpSubKey, bool bWrite)
        {
            
            // When rEntry is another object, it keeps its key, and this object ends on a separate
            // subkey handle.
            return ( Open(rEntry.m_hk, lpSubKey, bWrite ) );
        }
        /// <summary>
        /// Opens lpSubKey under hk for writing and creates it only if that open fails. Either way
        /// the object ends on the subkey with write access. Because Open runs first, the current
        /// key is given up (closed unless it is hk) even when creation then fails.
        /// </summary>
        public bool Create( RegistryKey hk, string lpSubKey)
        {
            // create this subkey

            if (!Open(hk, lpSubKey, true))
            {
                if (lpSubKey != null && lpSubKey.Length > 0)
                    m_hk = hk.CreateSubKey(lpSubKey);
            }
            return m_hk != null;
        }
        public bool Create(UtilReg rEntry, string lpSubKey)
        {
            // Passing this object itself creates the subkey under its own current key and moves
            // onto the child, as the tests do.
            return ( Create(rEntry.m_hk, lpSubKey) );
        }

        /// <summary>
        /// Returns true when the subkey is absent afterwards, including when it never existed, and
        /// false with no key or name. It throws if the subkey still has children.
        /// </summary>
        public bool DeleteSubKey(string lpSubKey )
        {
      
            if (m_hk == null || lpSubKey == null)
                return false;
            m_hk.DeleteSubKey(lpSubKey, false);
            // Reopening the name confirms the outcome. The probe handle is closed right away, so
            // only the null test remains.
            RegistryKey hkLeft = m_hk.OpenSubKey(lpSubKey);
            if (hkLeft != null)
                hkLeft.Close();
            return hkLeft == null;
        }
        /// <summary>
        /// Removes lpSubKey together with all its children, then reports whether it is gone. A
        /// subkey that never existed makes DeleteSubKeyTree throw, and the catch turns that into
        /// false; this differs from DeleteSubKey, which succeeds on a missing subkey.
        /// </summary>
        public bool DeleteKeyAndSubKeys(string lpSubKey)
        {
            bool b = false;
            try
            {
                if (m_hk != null && lpSubKey != null)
                    m_hk.DeleteSubKeyTree(lpSubKey);

                // With no key or a null name, this lookup throws, and the catch yields false.
                b = m_hk.OpenSubKey(lpSubKey) == null;
            }
            catch (Exception)
            {
                b = false;
            }
            return b;
        }

        /// <summary>
        /// Success means the value is absent afterwards. A missing value counts as success; with
        /// no key there is no success.
        /// </summary>
        public bool DeleteValue( string lpValueName)
        {
            // Passing false means a missing value is not an error here; the read-back below
            // decides the result.
            if (m_hk != null && lpValueName != null)
                m_hk.DeleteValue(lpValueName, false);
            return m_hk != null && m_hk.GetValue(lpValueName) == null;
        }

        #endregion

        #region set/get methods

		// This function replaces the default (unnamed) value for a registry key 
		// with the given string.
		// Return Value: if the function succeeds, the return value is TRUE; if the 
		// function fails, the return value is FALSE.
		public bool SetValue( string lpValue)
		{
            // An empty name addresses the key's unnamed default value. A null lpValue throws and
            // returns false.
            if (m_hk == null)
                return false;
            try
            {
                m_hk.SetValue("", lpValue);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stored as a string value (REG_SZ), because the .NET type chooses the kind. A read-only
        /// key or a null lpValue throws, and the catch returns false.
        /// </summary>
        public bool SetValue( string lpValueName, string lpValue )
        {
            if (m_hk == null || lpValueName == null)
                return false;
            try
            {
                // set the name
                m_hk.SetValue(lpValueName, lpValue);
            }
            catch (Exception)
            {
                return false;
            }
            // return success
            return true;
        }

        /// <summary>
        /// The key-name overloads move this object onto the subkey for good, so later calls act on
        /// the subkey. If it can't be opened, nothing is written and false is returned.
        /// </summary>
        public bool SetValue( string lpKeyName, string lpValueName, string lpValue )
        {
            if (m_hk == null || lpValueName == null || lpKeyName == null)
                return false;
            try
            {
                // open the key
                if (!Open(lpKeyName, true))
                    return false;
                // Reached only after Open succeeded. A failed open has already left the object
                // with no key, so later calls fail as well.
                m_hk.SetValue(lpValueName, lpValue);
            }
            catch (Exception)
            {
                return false;
            }
            // return success
            return true;
        }

        /// <summary>
        /// An int is stored as REG_DWORD. The bool overloads below map to 1 or 0 and route through
        /// this form.
        /// </summary>
        public bool SetValue( string lpValueName, int dwValue )
        {
            if (m_hk == null || lpValueName == null)
                return false;
            try
            {
                // set the name
                m_hk.SetValue(lpValueName, dwValue);
            }
            catch (Exception)
            {
                return false;
            }
            // return success
            return true;
        }

        /// <summary>
        /// The subkey is opened with write access, so the write works even when the current key was
        /// opened read-only. The object stays on the subkey afterwards.
        /// </summary>
        public bool SetValue( string lpKeyName, string lpValueName, int dwValue )
        {
            if (m_hk == null || lpValueName == null || lpKeyName == null)
                return false;
            try
            {
                // open the key
                if (!Open(lpKeyName, true))
                    return false;
                m_hk.SetValue(lpValueName, dwValue);
            }
            catch (Exception)
            {
                return false;
            }
            // return success
            return true;
        }

        /// <summary>
        /// A byte array is stored as REG_BINARY. A null array throws and returns false.
        /// </summary>
        public bool SetValue(string lpValueName, byte[] byteValues )
        {
            if (m_hk == null || lpValueName == null )
                return false;
            try
            {
                // set the name
                m_hk.SetValue(lpValueName, byteValues);
            }
            catch (Exception)
            {
                return false;
            }
            // return success
            return true;
        }

        /// <summary>
        /// A null lpKeyName passes the guard. Open then keeps the current key, and the value is
        /// written there.
        /// </summary>
        public bool SetValue( string lpKeyName, string lpValueName, byte[] byteValues )
        {
            if (m_hk == null || lpValueName == null)
                return false;
            try
            {
                // open the key
                if (!Open(lpKeyName, true))
                    return false;
                m_hk.SetValue(lpValueName, byteValues);
            }
            catch (Exception)
            {
                return false;
            }
            // return success
            return true;
        }

        /// <summary>
        /// nLength only sizes the buffer returned when nothing is read. A stored value replaces
        /// that buffer whole, so a 16-byte value comes back with length 16 even when nLength is 4.
        /// A value of another type fails the cast and returns false with the zero-filled buffer.
        /// </summary>
        public bool GetValue(string lpValueName, out byte[] byteValues, int nLength)
        {
            byteValues = new byte[nLength];

            if (m_hk != null && lpValueName != null)
            {
                try
                {
                    object o = m_hk.GetValue(lpValueName);
                    if (null == o)
                        return false;
                    byteValues = (byte[])o;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            // Returns false when there is no key or name, leaving the zero-filled buffer.
            return m_hk != null && lpValueName != null;
        }
        public bool GetValue(string lpKeyName, string lpValueName, out byte[] byteValues, int nLength)
        {
            // grab our value
            byteValues = null;
            // byteValues is preset to null, so a failed Open returns null rather than a buffer; on
            // success the inner call sets it. The object stays on the opened subkey.
            return Open( lpKeyName, false ) && GetValue(lpValueName,out byteValues, nLength);
        }

        public bool GetValue( string lpKeyName, string lpValueName, out int dwValue )
        {
            // grab our value
            dwValue = 0;
            // A failed Open leaves 0, while a failed read inside the inner call leaves -1.
            return Open( lpKeyName, false ) && GetValue(lpValueName,out dwValue);
        }

        public bool SetValue( string lpKeyName, string lpValueName, bool value)
        {
            // true is stored as the DWORD 1 and false as 0, and the write goes through the int
            // key-name overload.
            int setting = ( value == true ? 1 : 0 );
            return SetValue( lpKeyName, lpValueName, setting );
        }
        public bool SetValue( string lpValueName, bool value)
        {
            // Same 1/0 mapping as above, but written to the current key.
            int setting = ( value == true ? 1 : 0 );
            return SetValue( lpValueName, setting );
        }

        public bool SetValue( string lpKeyName, string lpValueName, uint dwValue )
        {
            if (m_hk == null || lpValueName == null || lpKeyName == null)
                return false;
            try
            {
                // open the key
                if (!Open(lpKeyName, true))
                    return false;
                // The cast keeps the bits, so 3000000000 is stored as -1294967296, and the uint
                // GetValue turns it back.
                m_hk.SetValue(lpValueName, (int)dwValue);
            }
            catch (Exception)
            {
                return false;
            }
            // return success
            return true;
        }
        /// <summary>
        /// Stored as a signed 32-bit DWORD, so 4294967295 is written as -1, as by the key-name
        /// overload above.
        /// </summary>
        public bool SetValue(string lpValueName, uint dwValue)
        {
            if (m_hk == null || lpValueName == null)
                return false;
            try
            {
                // set the value
                m_hk.SetValue(lpValueName, (int)dwValue);
            }
            catch (Exception)
            {
                return false;
            }
            // return success
            return true;
        }

        /// <summary>
        /// With a null key or name, this returns false with -1. A value that isn't stored as a
        /// DWORD fails the cast and returns false.
        /// </summary>
        public bool GetValue(string lpValueName, out int dwValue)
        {
            // grab our value
            dwValue = -1;
            if (m_hk != null && lpValueName != null)
            {
                try
                {
                    object o = m_hk.GetValue(lpValueName);
                    // A missing value returns false before the cast and leaves -1.
                    if (null == o)
                        return false;
                    dwValue = (int)o;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return m_hk != null && lpValueName != null;
        }
        public bool GetValue( string lpKeyName, string lpValueName, out uint dwValue )
        {
            // grab our value
            dwValue = 0;
            // Failure before the read leaves 0. After a successful Open, the object stays on the
            // subkey.
            return Open( lpKeyName, false ) && GetValue(lpValueName,out dwValue);
        }
        public bool GetValue(string lpValueName, out uint dwValue)
        {
            dwValue = 0;
            // grab our value
            if (m_hk != null && lpValueName != null)
            {
                try
                {
                    object o = m_hk.GetValue(lpValueName);
                    if (null == o)
                        return false;
                    // The value must be unboxed as int first and then reinterpreted, so a stored
                    // -1 reads back as 4294967295.
                    dwValue = (uint)(int)o;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return m_hk != null && lpValueName != null;
        }

        public bool GetValue( string lpKeyName, string lpValueName, out bool bValue)
        {
            bool bRC = false;
            // On failure bValue is true, not false, so a caller that ignores the return value gets
            // true.
            bValue = true;

            // grab our value
            int dwValue = 0;
            if ( GetValue( lpKeyName, lpValueName, out dwValue ))
            {
                // Any nonzero DWORD reads as true; for example, 5 gives true and 0 gives false.
                bValue = ( dwValue == 0 ? false : true );
                bRC = true;
            }

            return ( bRC );
        }

        public bool GetValue(string lpValueName, out bool bValue)
        {
            bool bRC = false;
            // Same mapping as the key-name overload: a missing or unreadable value gives true with
            // a false return.
            bValue = true;

            // grab our value
            int dwValue = 0;
            if (GetValue(lpValueName, out dwValue))
            {
                bValue = (dwValue == 0 ? false : true);
                bRC = true;
            }

            return (bRC);
        }

        public bool GetValue( string lpKeyName, string lpValueName, out string sValue )
        {
            sValue = "";
            // The object stays on the subkey. A failed Open returns with sValue still empty.
            return ( Open( lpKeyName, false ) && GetValue( lpValueName, out sValue ) );
        }

        public bool GetValue( string lpValueName, out string sValue )
        {
            sValue = "";
            // grab our value
            if (m_hk != null && lpValueName != null)
            {
                try
                {
                    // A missing value gives null and therefore false. A non-string value (DWORD,
                    // binary, multi-string) throws on the cast and returns false. Expandable
                    // strings come back with environment variables expanded, which is
                    // RegistryKey.GetValue's default.
                    sValue = (string)m_hk.GetValue(lpValueName);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return (m_hk != null && lpValueName != null && null != sValue);
        }

        public bool GetValue( out string sValue )
        {
            sValue = "";
            // grab our value
            if (m_hk != null)
            {
                try
                {
                    // A null name reads the key's unnamed default value, the one that
                    // SetValue(string) writes.
                    sValue = (string)m_hk.GetValue(null);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return (m_hk != null && null != sValue);
        }

        /// <summary>
        /// Returns the names of the immediate children, or null when no key is held; an empty array
        /// means a key without subkeys.
        /// </summary>
        public string[] GetSubKeyNames()
        {
            if (m_hk != null)
            {
                return m_hk.GetSubKeyNames();
            }
            return null;
        }

        /// <summary>
        /// Returns null when no key is held, so callers must test for null before iterating.
        /// </summary>
        public string[] GetValueNames()
        {
            if (m_hk != null)
            {
                return m_hk.GetValueNames();
            }
            return null;
        }

        #endregion set/get methods
    }
    /// <summary>
    /// Summary description for TempFileStream.
    /// </summary>
    public class TempFileStream : System.IO.FileStream
    {
        #region constructor, destructor
        /// <summary>
        /// creates a temporary file and
        /// returns a FileStream object
        /// that manipulates its content
        /// </summary>

        public TempFileStream() :
            base(System.IO.Path.GetTempFileName(),
                 System.IO.FileMode.Open)
        {
        }
        #endregion constructor, destructor

        #region public methods
        /// <summary>
        /// Deletes the backing file after the base class has closed its handle. The finally makes
        /// the delete run even if closing throws, and delete errors are swallowed so disposal
        /// doesn't fail when the file can't be removed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
            }
            finally
            {
                // delete the file
                try
                {
                    // Name holds the full path that GetTempFileName returned.
                    System.IO.File.Delete(this.Name);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion public methods
    }
}
