/*
 * Declares a public class with only an empty parameterless constructor.
 */
using TORRADOR.GARVARO.GARVAROUtil;
using TORRADOR.GARVARO.Lite;
using TORRADOR.GARVARO.Util;



namespace WELSATROCommonUtility
{
	public class CommonUtility
	{
		public CommonUtility()
		{
		}
	}
}
