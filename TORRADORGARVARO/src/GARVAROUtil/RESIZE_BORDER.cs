/*
 * Names the border or corner that a handle resizes; RB_NONE means none.
 */
namespace TORRADOR.GARVARO.GARVAROUtil
{
	internal enum RESIZE_BORDER
	{
		RB_NONE = 0,
		RB_TOP = 1,
		RB_RIGHT = 2,
		RB_BOTTOM = 3,
		RB_LEFT = 4,
		RB_TOPLEFT = 5,
		RB_TOPRIGHT = 6,
		RB_BOTTOMLEFT = 7,
		RB_BOTTOMRIGHT = 8
	}
}
