/*
 * Declares the COM IStorage interface for managed callers, so that streams and sub-storages can be
 * created, opened, copied, moved, committed, reverted, enumerated and destroyed by name. Each call
 * returns its native status code directly.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace TORRADOR.GARVARO.Util
{
	/// <summary>
	/// The Guid must equal the native interface IID, and the members must keep the native vtable
	/// order, because calls are dispatched by slot position and not by name.
	/// </summary>
	[Guid("0000000b-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface UCOMIStorage
	{
		/// <summary>
		/// Methods return the raw HRESULT as uint instead of throwing (PreserveSig); callers must
		/// check for zero (S_OK) themselves.
		/// </summary>
		[PreserveSig]
		uint CreateStream([MarshalAs(UnmanagedType.LPWStr)] string wcsName, int grfMode, int reserved1, int reserved2, out IStream stream);
		/// <summary>
		/// Arguments named reserved are passed as zero or IntPtr.Zero, as the native contract
		/// requires.
		/// </summary>
		[PreserveSig]
		uint OpenStream([MarshalAs(UnmanagedType.LPWStr)] string wcsName, IntPtr reserved1, int grfMode, int reserved2, out IStream stream);
		[PreserveSig]
		uint CreateStorage([MarshalAs(UnmanagedType.LPWStr)] string wcsName, int grfMode, int reserved1, int reserved2, out UCOMIStorage stg);
		[PreserveSig]
		uint OpenStorage([MarshalAs(UnmanagedType.LPWStr)] string wcsName, IntPtr reserved1, int grfMode, IntPtr reserved2, int reserved, out UCOMIStorage stg);
		[PreserveSig]
		uint CopyTo(uint ciidExclude, IntPtr rgiidExclude, [MarshalAs(UnmanagedType.LPWStr)] string snbExclude, UCOMIStorage pstgDest);
		[PreserveSig]
		uint MoveElementTo([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, UCOMIStorage pstgDest, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, uint grfFlags);
		[PreserveSig]
		uint Commit(uint grfCommitFlags);
		[PreserveSig]
		uint Revert();
		[PreserveSig]
		uint EnumElements(uint reserved1, IntPtr reserved2, uint reserved3, IntPtr ppenum);
		[PreserveSig]
		uint DestroyElement([MarshalAs(UnmanagedType.LPWStr)] string pwcsName);
	}
}
