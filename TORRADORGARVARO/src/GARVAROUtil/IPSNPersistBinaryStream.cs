/*
 * Declares saving and loading through a CPBinaryStream with a version number and a clear-dirty
 * flag.
 */
using TORRADOR.GARVARO.Util;

namespace TORRADOR.GARVARO.GARVAROUtil
{
	public interface IPSNPersistBinaryStream
	{
		bool SaveToStream (CPBinaryStream pBinaryStream,short nVersion,bool bClearDirty);
		bool LoadFromStream (CPBinaryStream pBinaryStream,short nVersion);
	}
}
