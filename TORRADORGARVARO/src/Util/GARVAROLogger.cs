using System;

namespace TORRADOR.GARVARO.Util
{
	/// <summary>
	/// The library's log: errors and failed assertions go to standard error, debug lines to the
	/// debug trace.
	/// </summary>
	public class GARVAROLogger
	{
		public static void Error(Exception e)
		{
			Error(null, e);
		}

		public static void Error(string sMessage, Exception e)
		{
			Error((sMessage != null ? sMessage + ": " : "") + e);
		}

		public static void Error(string sMessage)
		{
			Console.Error.WriteLine("GARVARO error: " + sMessage);
		}

		public static void Debug(string sMessage)
		{
			System.Diagnostics.Debug.WriteLine(sMessage);
		}

		public static void Assert(bool bCondition, string sMessage)
		{
			if (!bCondition)
				Error("Assertion failed: " + sMessage);
		}
	}
}
