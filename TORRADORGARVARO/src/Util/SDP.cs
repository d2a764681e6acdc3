/*
 * Lists placement modes; each nonzero value is a distinct single bit.
 */
namespace TORRADOR.GARVARO.Util
{
	public enum SDP
	{
		Normal		= 0,
		UpperLeft	= 1,
		Review		= 2,
		Center		= 4,
	}
}
