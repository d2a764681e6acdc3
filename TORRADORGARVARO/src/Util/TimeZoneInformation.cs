using System;
using System.Runtime.InteropServices;

namespace TORRADOR.GARVARO.Util
{
	/// <summary>
	/// Layout of the Win32 SYSTEMTIME.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SystemTime
	{
		public short wYear;
		public short wMonth;
		public short wDayOfWeek;
		public short wDay;
		public short wHour;
		public short wMinute;
		public short wSecond;
		public short wMilliseconds;
	}

	/// <summary>
	/// Layout of the Win32 TIME_ZONE_INFORMATION: biases in minutes (UTC = local + bias), and the
	/// dates on which standard and daylight time begin.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct TimeZoneInformation
	{
		public int Bias;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string StandardName;
		public SystemTime StandardDate;
		public int StandardBias;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string DaylightName;
		public SystemTime DaylightDate;
		public int DaylightBias;

		public int SizeOf()
		{
			return Marshal.SizeOf(typeof(TimeZoneInformation));
		}
	}

	/// <summary>
	/// Origin values for IStream.Seek.
	/// </summary>
	public enum STREAM_SEEK
	{
		STREAM_SEEK_SET = 0,
		STREAM_SEEK_CUR = 1,
		STREAM_SEEK_END = 2
	}

	public class TZI
	{
		/// <summary>
		/// The machine's current zone, with this year's daylight rule in Windows' form: a month,
		/// a day of the week and its week (1-5) in wDay; no month where there is no daylight time.
		/// </summary>
		public static TimeZoneInformation GetCurrentTZ()
		{
			TimeZoneInfo tz = TimeZoneInfo.Local;
			TimeZoneInformation tzi = new TimeZoneInformation();
			tzi.Bias = -(int)tz.BaseUtcOffset.TotalMinutes;
			// The names are cut to fit the 32-character fields, their last place kept for the NUL.
			tzi.StandardName = Fit(tz.StandardName);
			tzi.DaylightName = Fit(tz.DaylightName);
			DateTime now = DateTime.Now;
			foreach (TimeZoneInfo.AdjustmentRule rule in tz.GetAdjustmentRules())
			{
				if (rule.DateStart <= now && now <= rule.DateEnd && rule.DaylightDelta != TimeSpan.Zero)
				{
					tzi.DaylightBias = -(int)rule.DaylightDelta.TotalMinutes;
					tzi.DaylightDate = ToSystemTime(rule.DaylightTransitionStart);
					tzi.StandardDate = ToSystemTime(rule.DaylightTransitionEnd);
				}
			}
			return tzi;
		}

		private static string Fit(string s)
		{
			s = Safe.Str(s);
			return s.Length > 31 ? s.Substring(0, 31) : s;
		}

		private static SystemTime ToSystemTime(TimeZoneInfo.TransitionTime t)
		{
			SystemTime st = new SystemTime();
			st.wMonth = (short)t.Month;
			st.wDayOfWeek = (short)t.DayOfWeek;
			st.wDay = (short)(t.IsFixedDateRule ? t.Day : t.Week);
			st.wHour = (short)t.TimeOfDay.Hour;
			st.wMinute = (short)t.TimeOfDay.Minute;
			st.wSecond = (short)t.TimeOfDay.Second;
			return st;
		}
	}
}
