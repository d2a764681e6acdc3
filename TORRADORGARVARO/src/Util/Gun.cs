namespace TORRADOR.GARVARO.Util
{
	/// <summary>
	/// Globally unique names.
	/// </summary>
	public class Gun
	{
		public static string GetNewGUN()
		{
			return System.Guid.NewGuid().ToString("B").ToUpper();
		}
	}
}
