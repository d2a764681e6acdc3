/*
 * Wraps a COM structured storage in a reference count so that nested storages keep their parents
 * alive until released. Create builds a wrapper with count 1 and adds a reference to the parent.
 * The static Release drops one reference; at zero it commits, releases the parent and frees the
 * COM object. The storage methods forward to the wrapped object, and most of them catch
 * exceptions, log them and return 0xFFFFFFFF. STGC, STGM and OleResult hold the flag and result
 * values passed to and returned from these calls.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using TORRADOR.GARVARO.Win32;

namespace TORRADOR.GARVARO.Util
{
    #region class STGC
    /// <summary>
    /// Commit flag values for Commit; the final Release commits with 0, which is DEFAULT.
    /// </summary>
    public class STGC
    {
        public const int DEFAULT = 0;
        public const int OVERWRITE = 1;
        public const int ONLYIFCURRENT = 2;
        public const int DANGEROUSLYCOMMITMERELYTODISKCACHE = 4;
        public const int CONSOLIDATE = 8;
    }
    #endregion

    /// <summary>
    /// A helper class for IStorage
    /// </summary>
    public class GARVAROStorage : UCOMIStorage
    {
        /// <summary>
        /// Holds the reference the constructor added to the parent, which is given back only when
        /// this wrapper's count reaches zero.
        /// </summary>
        private GARVAROStorage _stgParent = null;
        /// <summary>
        /// Starts at 1 for a valid storage. It reaches 0 only through Release, which commits and
        /// frees the COM object.
        /// </summary>
        private int _nRef = 0;
        /// <summary>
        /// Set to null by the final Release, after which Valid returns false and Storage returns
        /// null.
        /// </summary>
        private UCOMIStorage _stg = null;
        /// <summary>
        /// True only for a non-null wrapper whose COM storage has not yet been released.
        /// </summary>
        public static bool Valid(GARVAROStorage stg)
        {
            return (null != stg && null != stg._stg);
        }
        /// <summary>
        /// A null storage yields null, not a wrapper with count 0, so callers test the result for
        /// null.
        /// </summary>
        public static GARVAROStorage Create(UCOMIStorage stg, GARVAROStorage stgParent)
        {
            if (null == stg)
                return null;
            return ( new GARVAROStorage(stg, stgParent) );
        }
        /// <summary>
        /// Always returns null, so stg = GARVAROStorage.Release(stg) drops the reference and clears
        /// the variable in one step. Exceptions from the final commit are logged instead of thrown.
        /// </summary>
        public static GARVAROStorage Release(GARVAROStorage stg)
        {
            try
            {
                if (null != stg)
                    stg.Release();
            }
            catch (Exception e)
            {
                // report exception and return no object
                GARVAROLogger.Error(e);
            }
            return null;
        }
        /// <summary>
        /// Returns its argument, so other = GARVAROStorage.AddRef(stg) shares the wrapper in one
        /// step; each such call needs a matching Release.
        /// </summary>
        public static GARVAROStorage AddRef(GARVAROStorage stg)
        {
            try
            {
                if (null != stg)
                    stg.AddRef();
            }
            catch (Exception e)
            {
                // report exception and return the object
                GARVAROLogger.Error(e);
            }
            return stg;
        }
        /// <summary>
        /// Gets OnDispose once per wrapper: either in the constructor for a null storage, or when
        /// the count reaches zero.
        /// </summary>
        private GARVARODisposableCounter _DisposableCounter = new GARVARODisposableCounter("GARVAROStorage");
        public GARVAROStorage(UCOMIStorage stg, GARVAROStorage stgParent)
        {
            GARVAROLogger.Assert( null != stg, "Null Storage passed to GARVAROStorage" );
            _stg = stg;
            _stgParent = stgParent;
            // A null storage gets count 0, keeps no hold on its parent, and counts as disposed at
            // once.
            _nRef = ( null != _stg ? 1 : 0 );
            if (_nRef == 0)
            {
                _DisposableCounter.OnDispose();
                return;
            }
            // add Ref our parent
	        GARVAROStorage.AddRef( _stgParent );

        }

        /// <summary>
        /// Hands out the raw COM object without adding a reference, so it must not be used after
        /// the wrapper's final Release.
        /// </summary>
        public UCOMIStorage Storage
        {
            get
            {
                return ( _stg );
            }
        }

        /// <summary>
        /// Raises only this wrapper's count; neither the COM object nor the parent gains a
        /// reference.
        /// </summary>
        public int AddRef()
        {
            return ( ++_nRef );
        }

        /// <summary>
        /// At zero, the order is commit, release parent, then free the COM object. This way the
        /// child's changes are committed into the parent before the parent itself commits.
        /// </summary>
        int Release()
        {
            GARVAROLogger.Assert( _nRef > 0, "Over Releasing a Storage" );
            --_nRef;
            // Example: opening a child from a root with count 1 raises the root to 2. Releasing
            // the root drops it to 1 and commits nothing. Releasing the child then drops it to 0,
            // commits it, and releases the root to 0, which commits and frees the root.
            if (0 == _nRef && null != _stg)
            {
                // commit changes to file system
                _stg.Commit( 0 );

                // release our parent
		        if ( null != _stgParent )
			        GARVAROStorage.Release( _stgParent );

                // clean up
                _DisposableCounter.OnDispose();
                
                // release on com since we're allocating it
                Safe.ReleaseComObject(_stg);

                // clean up
                _stg = null;
            }
            return ( _nRef );
        }

        #region UCOMIStorage
        #region UCOMIStorage Members

        /// <summary>
        /// Callers check the returned code rather than catching, because exceptions become a
        /// failure code with a null stream.
        /// </summary>
        public uint CreateStream( string wcsName, int grfMode, int reserved1, int reserved2,
							  out System.Runtime.InteropServices.ComTypes.IStream stream )
        {
            try
            {
                return _stg.CreateStream( wcsName, grfMode, reserved1, reserved2, out stream );
            }
            catch (Exception e)
            {
                GARVAROLogger.Error( e );
            }
            stream = null;
            // 0xFFFFFFFF matches OleResult.E_FAIL.
            return 0xFFFFFFFF;
        }

        /// <summary>
        /// Has no try/catch, so exceptions from the COM call reach the caller, unlike CreateStream.
        /// </summary>
        public uint OpenStream( string wcsName, IntPtr reserved1, int grfMode, int reserved2,
						       out System.Runtime.InteropServices.ComTypes.IStream stream )
        {
            return _stg.OpenStream( wcsName, reserved1, grfMode, reserved2, out stream );
        }

        /// <summary>
        /// Returns the raw COM child without a wrapper, so this parent gains no reference and the
        /// caller owns the child.
        /// </summary>
        public uint CreateStorage( string wcsName, int grfMode, int reserved1, int reserved2,
							      out UCOMIStorage stg )
        {
            try
            {
                return _stg.CreateStorage( wcsName, grfMode, reserved1, reserved2, out stg );
            }
            catch (Exception e)
            {
                GARVAROLogger.Error( e );
            }
            stg = null;
            return 0xFFFFFFFF;
        }

        /// <summary>
        /// The wrapped child must be given back through GARVAROStorage.Release, which commits it
        /// and then releases this parent.
        /// </summary>
        public uint CreateStorage( string wcsName, int grfMode, int reserved1, int reserved2,
							        out GARVAROStorage stg )
        {
            // Stays at the failure value only when the COM call itself throws; otherwise it
            // carries the HRESULT from CreateStorage.
            uint dwRC = 0xFFFFFFFF;
            try
            {
                UCOMIStorage istg = null;
                dwRC = _stg.CreateStorage( wcsName, grfMode, reserved1, reserved2, out istg );
                // The wrapper takes the parent as this and adds a reference to it. If creation
                // yields null, stg is null and the HRESULT is returned.
                stg = GARVAROStorage.Create( istg, this );
            }
            catch (Exception e)
            {
                GARVAROLogger.Error(e);
                stg = null;
            }
            return ( dwRC );
        }

        /// <summary>
        /// Raw overload with no try/catch and no wrapper; the parent is not referenced by the
        /// result.
        /// </summary>
        public uint OpenStorage( string wcsName, IntPtr reserved1, int grfMode, IntPtr reserved2,
							      int reserved, out UCOMIStorage stg )
        {
            return _stg.OpenStorage( wcsName, reserved1, grfMode, reserved2, reserved, out stg );
        }

        /// <summary>
        /// Mirrors the wrapping CreateStorage: a non-null result holds a reference on this storage
        /// until it is released.
        /// </summary>
        public uint OpenStorage( string wcsName, IntPtr reserved1, int grfMode, IntPtr reserved2,
						        int reserved, out GARVAROStorage stg )
        {
            uint dwRC = 0xFFFFFFFF;
            try
            {
                UCOMIStorage istg = null;
                dwRC = _stg.OpenStorage( wcsName, reserved1, grfMode, reserved2, reserved, out istg );
                stg = GARVAROStorage.Create( istg, this );
            }
            catch (Exception e)
            {
                GARVAROLogger.Error(e);
                stg = null;
            }
            return ( dwRC );
        }

        /// <summary>
        /// Exceptions from the copy are logged and reported as 0xFFFFFFFF.
        /// </summary>
        public uint CopyTo( uint ciidExclude, IntPtr rgiidExclude, string snbExclude,
						    UCOMIStorage pstgDest )
        {
            try
            {
                return _stg.CopyTo( ciidExclude, rgiidExclude, snbExclude, pstgDest );
            }
            catch (Exception e)
            {
                GARVAROLogger.Error( e );
            }
            return 0xFFFFFFFF;
        }

        public uint MoveElementTo( string pwcsName, UCOMIStorage pstgDest,
							       string pwcsNewName, uint grfFlags )
        {
            try
            {
                return _stg.MoveElementTo( pwcsName, pstgDest, pwcsNewName, grfFlags);
            }
            catch (Exception e)
            {
                GARVAROLogger.Error( e );
            }
            return 0xFFFFFFFF;
        }

        public uint Commit( uint grfCommitFlags ) // commit storage using STGC values
        {
            try
            {
                return _stg.Commit( grfCommitFlags );
            }
            catch (Exception e)
            {
                GARVAROLogger.Error( e );
            }
            return 0xFFFFFFFF;
        }

        /// <summary>
        /// Discards changes not yet committed; exceptions are logged and reported as 0xFFFFFFFF.
        /// </summary>
        public uint Revert()
        {
            try
            {
                return _stg.Revert();
            }
            catch (Exception e)
            {
                GARVAROLogger.Error( e );
            }
            return 0xFFFFFFFF;
        }

        public uint EnumElements( uint reserved1, IntPtr reserved2, uint reserved3, IntPtr ppenum )
        {
            try
            {
                return _stg.EnumElements( reserved1, reserved2, reserved3, ppenum );
            }
            catch (Exception e)
            {
                GARVAROLogger.Error( e );
            }
            return 0xFFFFFFFF;
        }

        /// <summary>
        /// Any failure, including the unlogged not-found case, returns 0xFFFFFFFF.
        /// </summary>
        public uint DestroyElement( string pwcsName )
        {
            try
            {
                return _stg.DestroyElement( pwcsName );
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // STG_E_FILENOTFOUND is expected when destroying an element that doesn't exist, so
                // it is not logged.
                if ( e.ErrorCode != unchecked((int)0x80030002) ) // file not found
                    GARVAROLogger.Error(e);
            }
            catch (Exception e)
            {
                GARVAROLogger.Error(e);
            }
            return 0xFFFFFFFF;
        }
        #endregion
        #endregion
    }


    #region class STGM
    /// <summary>
    /// Mode bits ORed together into grfMode for the create and open calls. For example, TRANSACTED
    /// | READWRITE | SHARE_EXCLUSIVE gives 0x00010012.
    /// </summary>
    public class STGM
    {
        public const int DIRECT = 0x00000000;
        public const int TRANSACTED = 0x00010000;
        public const int SIMPLE = 0x08000000;

        /// <summary>
        /// READ is zero, so a mode with no access bits set opens read-only.
        /// </summary>
        public const int READ = 0x00000000;
        public const int WRITE = 0x00000001;
        public const int READWRITE = 0x00000002;

        public const int SHARE_DENY_NONE = 0x00000040;
        public const int SHARE_DENY_READ = 0x00000030;
        public const int SHARE_DENY_WRITE = 0x00000020;
        public const int SHARE_EXCLUSIVE = 0x00000010;

        public const int PRIORITY = 0x00040000;
        public const int DELETEONRELEASE = 0x04000000;
        public const int NOSCRATCH = 0x00100000;

        public const int CREATE = 0x00001000;
        public const int CONVERT = 0x00020000;
        /// <summary>
        /// FAILIFTHERE is zero, the same as READ and DIRECT, so it only documents intent when ORed
        /// into a mode.
        /// </summary>
        public const int FAILIFTHERE = 0x00000000;
        public const int NOSNAPSHOT = 0x00200000;
    }
    #endregion

    #region class OleResult
    /// <summary>
    /// Values to compare with the uint codes the storage methods return; S_OK and S_FALSE are both
    /// success codes.
    /// </summary>
    public class OleResult
    {
        public const uint E_FAIL = 0xFFFFFFFF;
        public const uint S_OK = 0;
        public const uint S_FALSE = 1;
	}
    #endregion
}
