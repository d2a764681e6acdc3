/*
 * Declares saving and loading an object through a COM IStream.
 */
using System.Runtime.InteropServices.ComTypes;

namespace TORRADOR.GARVARO.GARVAROUtil
{
	public interface IPSNPersistStream	{
		bool	SaveToStream(IStream pStream,bool bClearDirty);
		bool	LoadFromStream(IStream pStream);
	}
}
