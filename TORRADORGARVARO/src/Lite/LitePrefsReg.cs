/*
 * Stores and reads the program's user preferences in the Windows registry under one fixed root
 * path, split into the sections System, Misc, Alarm, Find, Print and Update. Each static property
 * joins the root with a section name and calls a GetPref or SetPref overload with a value name.
 * Many getters substitute a default constant or -1 when the read fails, and most setters log a
 * failed write through GARVAROLogger. Each overload builds a fresh UtilReg, opens or creates the
 * section, reads or writes one value and closes it, so no registry handle is kept between calls.
 * Rectangles are stored as 16 bytes holding left, top, right and bottom.
 */
using Microsoft.Win32;
using System.Drawing;
using System;
using System.Text;
using System.IO;

using TORRADOR.GARVARO.Util;

namespace TORRADOR.GARVARO.Lite
{
	/// <summary>
	/// Static-only preference store; every property goes straight to the registry on each get or
	/// set, so nothing is cached and two reads can differ if the value changes in between.
	/// </summary>
	public class LitePrefsReg
	{
		#region GARVARO default names and registry variables
		//Registry hierarchy for GARVARO
		//HKCU->Software->GARVARO->...
		private const String PSNROOT = @"Software\3M\Post-it(R) Digital Notes\";

		//GARVARO Registry Section Names
		private const String GARVARO_REG_SYSTEM = "System";
		/// <summary>
		/// Value names used inside the sections; a full key path is built as PSNROOT + section, for
		/// example PSNROOT + "System", and the value name is passed separately.
		/// </summary>
		private const String GARVARO_REG_SYSTEM_COMMONNAME = "CommonName";
		private const String GARVARO_REG_SYSTEM_SYSTEMNAME = "SystemName";
		private const String GARVARO_REG_MISC = "Misc";
		private const String GARVARO_REG_MISC_SOUNDS = "Sounds";
		/// <summary>
		/// Fallback for SoundsOn when the value cannot be read, so sounds count as on until a 0 is
		/// written.
		/// </summary>
		private const int GARVARO_REG_MISC_SOUNDS_DEFAULT = 0x1;
		private const String GARVARO_REG_MISC_NPDISPLAY = "Display NotePad";
		private const String GARVARO_REG_MISC_DBLCLICK = "DoubleClickURL";
		private const String GARVARO_REG_MISC_CONFIRM_TRASH = "ConfirmBeforeEmptyTrash";
		private const String GARVARO_REG_MISC_EMPTY_ON_EXIT = "EmptyTrashOnExit";
		private const String GARVARO_REG_MISC_REMIND_FULL = "RemindWhenTrashFull";
		/// <summary>
		/// Not stored in the registry; it is only exposed through TrashMaxNotes as a fixed limit of
		/// 30.
		/// </summary>
		private const int GARVARO_REG_MISC_TRASH_MAX_NOTES = 30;
		private const string GARVARO_REG_MISC_LAST_NOTE_COLOR = "LastNoteColor";
		private const string GARVARO_REG_MISC_LAST_FONT_COLOR = "LastFontColor";
		private const string GARVARO_REG_UPDATE = "Update";
		private const string GARVARO_REG_UPDATE_CHECK_UPDATE = "CheckUpdate";
		private const String GARVARO_REG_ALARM = "Alarm";
		private const String GARVARO_REG_ALARM_NOTIFIER = "AlarmNotifierType";
		private const String GARVARO_REG_ALARM_REPEAT = "AlarmRepeat";
		private const String GARVARO_REG_ALARM_FINDALARMS = "FindAlarms";
		private const String GARVARO_REG_ALARM_REPEATINTVL = "AlarmRepeatInterval";
		/// <summary>
		/// Fallback for AlarmRepeatInterval when no value is stored, and also returned directly by
		/// AlarmRepeatIntervalDefault.
		/// </summary>
		private const int GARVARO_REG_ALARM_REPEATINTVL_DEFAULT = 30;
		private const String GARVARO_REG_ALARM_SNOOZEINTVL = "AlarmSnoozeInterval";
		/// <summary>
		/// Fallback for AlarmSnoozeInterval, also returned by SnoozeIntervalDefault.
		/// </summary>
		private const int GARVARO_REG_ALARM_SNOOZEINTVL_DEFAULT = 5;
		/// <summary>
		/// Alarm and Find both use the value name "Position", but in different sections, so the two
		/// positions do not collide.
		/// </summary>
		private const String GARVARO_REG_ALARM_POSITION = "Position";
		private const String GARVARO_REG_ALARM_SHOW = "Show";
		private const String GARVARO_REG_FIND = "Find";
		private const String GARVARO_REG_FIND_POSITION = "Position";
		private const String GARVARO_REG_FIND_SHOW = "Show";
		private const String GARVARO_REG_FIND_SEARCHTRASH = "SearchTrash";
		private const String GARVARO_REG_SYSTEM_HKCREATE = "CreateNoteHotkey";
		private const String GARVARO_REG_SYSTEM_HKSHOWHIDERESTORE = "HideRestoreHotkey";
		private const String GARVARO_REG_SYSTEM_HKFIND = "FindHotkey";
		private const String GARVARO_REG_SYSTEM_HKALAMRM = "AlarmHotkey";
		private const String GARVARO_REG_SYSTEM_BACKUP = "BackupEnable";
		private const String GARVARO_REG_SYSTEM_USERAGENT = "UserAgent";
		private const String GARVARO_REG_SYSTEM_BACKUP_FILE = "BackupFile";
		private const String GARVARO_REG_SYSTEM_EXIT_CONFIRM = "OnExitConfirm";
		private const String GARVARO_REG_SYSTEM_SPLASH_CONFIRM = "SplashConfirm";
		private const String GARVARO_REG_PRINT = "Print";
		private const String GARVARO_REG_PRINT_WIZARD = "Wizard";
		private const int GARVARO_REG_SYSTEM_HKDEFAULT = 0;
		private const String GARVARO_REG_SYSTEM_DEFAULTNOTE = "DefaultNote";
		/// <summary>
		/// Returned by DefaultNote when no value can be read; it is never written back by this
		/// code.
		/// </summary>
		private const String GARVARO_REG_SYSTEM_DEFAULTNOTE_DEFAULTGUID = "{11944AF4-6CE5-11D1-9004-0020AF6DCD1D}";
		private const String GARVARO_REG_SYSTEM_DEFAULTNOTE_DEFAULTNAME = "Post-it® Digital Note";
		private const String GARVARO_REG_SYSTEM_DEFAULT_NOTECOLORNAME = "DefaultNoteColor";
		/// <summary>
		/// Shared fallback of 0 for DefaultNoteColor, LastNoteColor and LastFontColor.
		/// </summary>
		private const int GARVARO_REG_SYSTEM_DEFAULT_NOTECOLOR = 0x0;
		private const String GARVARO_REG_SYSTEM_DEFAULT_FONTFACENAME = "DefaultFontFace";
		private const String GARVARO_REG_SYSTEM_DEFAULT_FONTFACE = "Arial";
		private const String GARVARO_REG_SYSTEM_DEFAULT_FONTSIZENAME = "DefaultFontSize";
		/// <summary>
		/// Default font size of 10, returned when DefaultFontSize cannot be read.
		/// </summary>
		private const int GARVARO_REG_SYSTEM_DEFAULT_FONTSIZE = 0xA;
		private const string GARVARO_REG_SYSTEM_DAYSLEFT = "DaysLeft";

		#endregion

		#region Enums
		/// <summary>
		/// Stored as its integer value under Misc / "Display NotePad" by NotePadDisplay.
		/// </summary>
		public enum DesktopOptions
		{
			BOTH=0,
			DTONLY=1,
			TBONLY=2
		}
		/// <summary>
		/// Stored as its integer value under Update / "CheckUpdate"; a missing value reads as
		/// Manually.
		/// </summary>
		public enum CheckUpdateOptions
		{
			Manually=0,
			Automatically=1
		}
		#endregion

		#region Properties

		/// <summary>
		/// Read-only; on first use it creates and persists a value, so later reads return the same
		/// stored string.
		/// </summary>
		public static string SystemName
		{
			get
			{
				string sSystemName=null;
				
				// The string GetPref sets its out value to "" before opening, so a failed read
				// leaves at least that.
				if (!GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_SYSTEMNAME,out sSystemName))
				{//couldn't find system name
					// A new value is generated only when the read fails, then written so the next
					// read finds it.
					string sNewName = TORRADOR.GARVARO.Util.Gun.GetNewGUN();

					// The new name is returned only if the write succeeded; otherwise the error is
					// logged and the value left by the failed read is returned.
					if (SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_SYSTEMNAME,sNewName)) 
						sSystemName = sNewName;
					else
						TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set SystemName in Registry");
				}
				return sSystemName;
			}
		}
		public static string CommonName
		{
			get
			{
				string CommonName = null;
				// When absent, the current Windows user name is both stored and returned; the
				// write result is ignored, so the user name is returned even if storing fails.
				if (!GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_COMMONNAME,out CommonName))
				{//couldn't find common name
					SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_COMMONNAME,Environment.UserName);
					CommonName = Environment.UserName;
				}
				return  CommonName;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_COMMONNAME,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set CommonName in Registry");
			}
		}
		public static string UserAgent
		{
			get
			{
				string UserAgentName = null;
				// No fallback here: a failed read returns whatever GetPref left, which is "" when
				// the section cannot be opened.
				GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_USERAGENT,out UserAgentName);
				return  UserAgentName;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_USERAGENT,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set UserAgent in Registry");
			}
		}
		public static DesktopOptions NotePadDisplay
		{
			get
			{
				int iDO = -1;
				// A missing value falls back to BOTH (0); any stored integer is cast as is, so a
				// value outside 0 to 2 comes back as an unnamed DesktopOptions value.
				if (!GetPref(PSNROOT + GARVARO_REG_MISC,GARVARO_REG_MISC_NPDISPLAY,out iDO))
					iDO = (int)DesktopOptions.BOTH;
				return (DesktopOptions)iDO;
			}
			set
			{
				int iDO = (int)value;
				if (!SetPref(PSNROOT + GARVARO_REG_MISC,GARVARO_REG_MISC_NPDISPLAY,iDO))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set DesktopDisplay in Registry");
			}
		}
		//setting the default value to 1 (i.e sound is on)
		public static bool SoundsOn
		{
			get
			{
				int iValue = GARVARO_REG_MISC_SOUNDS_DEFAULT;
				// GetPref overwrites the initial value through its out parameter, which is why the
				// default is assigned again on failure.
				if (!GetPref(PSNROOT + GARVARO_REG_MISC,GARVARO_REG_MISC_SOUNDS,out iValue))
					iValue = GARVARO_REG_MISC_SOUNDS_DEFAULT;
				// Any non-zero stored value counts as on, not only 1.
				return (iValue==0?false:true);
			}
			set
			{
				int iValue = value==true?1:0;
				if (!SetPref(PSNROOT + GARVARO_REG_MISC,GARVARO_REG_MISC_SOUNDS,iValue))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Sounds in Registry");
			}
		}
		public static int ShowHideHotKey
		{
			get
			{
				int dwHotkey;
				// Each hotkey getter returns -1 when the value cannot be read, so callers can tell
				// "not set" apart from a stored 0.
				if (!GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_HKSHOWHIDERESTORE,out dwHotkey))
					dwHotkey = -1;
				return dwHotkey;
			}
			set
			{
				if ( !SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_HKSHOWHIDERESTORE,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set ShowHide HotKey in Registry");
			}
		}
		public static int CreateNoteHotKey
		{
			get
			{
				int dwHotkey;
				if (!GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_HKCREATE,out dwHotkey))
					dwHotkey = -1;
				return dwHotkey;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_HKCREATE,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Create Note HotKey in Registry");
			}
		}
		public static int FindNoteHotKey
		{
			get
			{
				int dwHotkey;
				if (!GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_HKFIND,out dwHotkey))
					dwHotkey = -1;
				return dwHotkey;
			}
			set
			{
				if ( !SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_HKFIND,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Find Notes HotKey in Registry");
			}
		}
		public static int AlarmListHotKey
		{
			get
			{
				int dwHotkey;
				if (!GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_HKALAMRM,out dwHotkey))
					dwHotkey = -1;
				return dwHotkey;
			}
			set
			{
				if ( !SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_HKALAMRM,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Alarm List HotKey in Registry");
			}
		}
		public static int DisplayWizard
		{
			get
			{
				int bShow;
				// Stored under the Print section; -1 means no value could be read.
				if (!GetPref(PSNROOT + GARVARO_REG_PRINT,GARVARO_REG_PRINT_WIZARD,out bShow))
					bShow = -1;
				return bShow;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_PRINT,GARVARO_REG_PRINT_WIZARD,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Display Wizard in Registry");
			}
		}
		public static int LastNoteColor
		{
			get
			{
				int nLastNoteColor;
				// A missing last note color falls back to 0 through the shared default note color
				// constant.
				if ( !GetPref( PSNROOT + GARVARO_REG_MISC, GARVARO_REG_MISC_LAST_NOTE_COLOR, out nLastNoteColor ) )
					nLastNoteColor = GARVARO_REG_SYSTEM_DEFAULT_NOTECOLOR;
				return nLastNoteColor;
			}
			set
			{
				if ( !SetPref(PSNROOT + GARVARO_REG_MISC, GARVARO_REG_MISC_LAST_NOTE_COLOR, value) )
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Last Note Color in Registry");
			}
		}

		public static int LastFontColor
		{
			get
			{
				int nLastFontColor;
				// Uses the note color default as well, so a missing font color also reads as 0.
				if ( !GetPref( PSNROOT + GARVARO_REG_MISC, GARVARO_REG_MISC_LAST_FONT_COLOR, out nLastFontColor ) )
					nLastFontColor = GARVARO_REG_SYSTEM_DEFAULT_NOTECOLOR;
				return nLastFontColor;
			}
			set
			{
				if ( !SetPref(PSNROOT + GARVARO_REG_MISC, GARVARO_REG_MISC_LAST_FONT_COLOR, value) )
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Last Font Color in Registry");
			}
		}

		public static CheckUpdateOptions CheckUpdates
		{
			get
			{
				// The out parameter overwrites this 1; a failed read then sets Manually (0), so
				// updates are manual until Automatically is written.
				int iCheckUpdate = 1;
				if (!GetPref(PSNROOT + GARVARO_REG_UPDATE,GARVARO_REG_UPDATE_CHECK_UPDATE, out iCheckUpdate))
					iCheckUpdate = (int)CheckUpdateOptions.Manually;
				return (CheckUpdateOptions) iCheckUpdate;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_UPDATE,GARVARO_REG_UPDATE_CHECK_UPDATE,(int) value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Last Font Color in Registry");
			}
		}

		public static string DefaultNote
		{
			get
			{
				string sDefaultNote;
				// The fallback GUID is returned but not stored, so the registry stays empty until
				// the setter runs.
				if (!GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_DEFAULTNOTE,out sDefaultNote))
					sDefaultNote = GARVARO_REG_SYSTEM_DEFAULTNOTE_DEFAULTGUID;
				return sDefaultNote;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_DEFAULTNOTE,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Default Note in Registry");
			}
		}
		public static bool Backup
		{
			get
			{
				int iBackup;
				// The read result is ignored; if the section cannot be opened GetPref leaves -1,
				// which the next line turns into true.
				GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_BACKUP,out iBackup);
				// Same 0-is-false rule as every bool property here: 0 maps to false and any other
				// number, including -1, maps to true.
				return (iBackup==0?false:true);
			}
			set
			{
				int iBackup = value==true?1:0;
				if (!SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_BACKUP,iBackup))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Backup Enable in Registry");
			}
		}
		public static string BackupFile
		{
			get
			{
				string sBackupFile;
				// A missing backup file path reads as an empty string rather than null.
				if (!GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_BACKUP_FILE, out sBackupFile))
					sBackupFile = "";
				return sBackupFile;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_BACKUP_FILE,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Backup File in Registry");
			}
		}
		public static bool ExitConfirm
		{
			get
			{
				int iExitConfirm;
				// Like Backup, the read result is not checked, so the stored value or GetPref's
				// leftover decides the result.
				GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_EXIT_CONFIRM,out iExitConfirm);
				return (iExitConfirm==0?false:true);
			}
			set
			{
				int iExitConfirm = value==true?1:0;
				if (!SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_EXIT_CONFIRM,iExitConfirm))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Exit Confirm in Registry");
			}
		}
		public static bool SplashConfirm
		{
			get
			{
				int iSplashConfirm;
				GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_SPLASH_CONFIRM,out iSplashConfirm);
				return (iSplashConfirm==0?false:true);
			}
			set
			{
				int iSplashConfirm = value==true?1:0;
				if (!SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_SPLASH_CONFIRM,iSplashConfirm))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Splash Confirm in Registry");
			}
		}
		public static bool DoubleClickURL
		{
			get
			{
				int iDoubleClickURL;
				// Stored in the Misc section, unlike the System-section flags above; the read
				// result is not checked.
				GetPref(PSNROOT + GARVARO_REG_MISC,GARVARO_REG_MISC_DBLCLICK,out iDoubleClickURL);
				return (iDoubleClickURL==0?false:true);
			}
			set
			{
				int iDoubleClickURL = value==true?1:0;
				if (!SetPref(PSNROOT + GARVARO_REG_MISC,GARVARO_REG_MISC_DBLCLICK,iDoubleClickURL))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set DoubleClickURL in Registry");
			}
		}
		public static bool ConfirmTrash
		{
			get
			{
				int iConfirmTrash;
				GetPref(PSNROOT + GARVARO_REG_MISC,GARVARO_REG_MISC_CONFIRM_TRASH,out iConfirmTrash);
				return (iConfirmTrash==0?false:true);
			}
			set
			{
				int iConfirmTrash = value==true?1:0;
				if (!SetPref(PSNROOT + GARVARO_REG_MISC,GARVARO_REG_MISC_CONFIRM_TRASH,iConfirmTrash))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set ConfirmBeforeEmptyTrash in Registry");
			}
		}
		public static bool EmptyExit
		{
			get
			{
				int iEmptyExit;
				GetPref(PSNROOT + GARVARO_REG_MISC,GARVARO_REG_MISC_EMPTY_ON_EXIT,out iEmptyExit);
				return (iEmptyExit==0?false:true);
			}
			set
			{
				int iEmptyExit = value==true?1:0;
				if (!SetPref(PSNROOT + GARVARO_REG_MISC,GARVARO_REG_MISC_EMPTY_ON_EXIT,iEmptyExit))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set EmptyTrashOnExit in Registry");
			}
		}
		public static bool RemindFull
		{
			get
			{
				int iRemindFull;
				GetPref(PSNROOT + GARVARO_REG_MISC,GARVARO_REG_MISC_REMIND_FULL,out iRemindFull);
				return (iRemindFull==0?false:true);
			}
			set
			{
				int iRemindFull = value==true?1:0;
				if (!SetPref(PSNROOT + GARVARO_REG_MISC,GARVARO_REG_MISC_REMIND_FULL,iRemindFull))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set RemindWhenTrashFull in Registry");
			}
		}
		public static bool AlarmRepeat
		{
			get
			{
				int iAlarmRepeat;
				// Same unchecked read as the other bool flags, here in the Alarm section.
				GetPref(PSNROOT + GARVARO_REG_ALARM,GARVARO_REG_ALARM_REPEAT,out iAlarmRepeat);
				return (iAlarmRepeat==0?false:true);
			}
			set
			{
				int iAlarmRepeat = value==true?1:0;
				if (!SetPref(PSNROOT + GARVARO_REG_ALARM,GARVARO_REG_ALARM_REPEAT,iAlarmRepeat))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set AlarmRepeat in Registry");
			}
		}
		/// <summary>
		/// Exposes the constant only; it never reads the registry, unlike AlarmRepeatInterval.
		/// </summary>
		public static int AlarmRepeatIntervalDefault
		{
			get
			{
				return GARVARO_REG_ALARM_REPEATINTVL_DEFAULT;
			}
		}
		/// <summary>
		/// Fixed limit of 30 taken from the constant; there is no setter and no registry value.
		/// </summary>
		public static int TrashMaxNotes
		{
			get
			{
				return GARVARO_REG_MISC_TRASH_MAX_NOTES;
			}
		}
		public static int AlarmRepeatInterval
		{
			get
			{
				int iAlarmRepeatIntvl;
				// A missing interval falls back to 30; stored values are returned without any
				// range check.
				if (!GetPref(PSNROOT + GARVARO_REG_ALARM,GARVARO_REG_ALARM_REPEATINTVL,out iAlarmRepeatIntvl))
					iAlarmRepeatIntvl = GARVARO_REG_ALARM_REPEATINTVL_DEFAULT;
				return iAlarmRepeatIntvl;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_ALARM,GARVARO_REG_ALARM_REPEATINTVL,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set AlarmRepeatInterval in Registry");
			}
		}
		public static int AlarmNotifierType
		{
			get
			{
				int iAlarmNotifierType;
				// -1 signals that no notifier type could be read.
				if (!GetPref(PSNROOT + GARVARO_REG_ALARM,GARVARO_REG_ALARM_NOTIFIER,out iAlarmNotifierType))
					iAlarmNotifierType = -1;
				return iAlarmNotifierType;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_ALARM,GARVARO_REG_ALARM_NOTIFIER,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set AlarmNotifierType in Registry");
			}
		}
		public static int SnoozeIntervalDefault
		{
			get
			{
				return GARVARO_REG_ALARM_SNOOZEINTVL_DEFAULT;
			}
		}

		public static int AlarmSnoozeInterval
		{
			get
			{
				int iAlarmSnoozeIntvl;
				// A missing snooze interval falls back to 5.
				if (!GetPref(PSNROOT + GARVARO_REG_ALARM,GARVARO_REG_ALARM_SNOOZEINTVL,out iAlarmSnoozeIntvl))
					iAlarmSnoozeIntvl = GARVARO_REG_ALARM_SNOOZEINTVL_DEFAULT;
				return iAlarmSnoozeIntvl;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_ALARM,GARVARO_REG_ALARM_SNOOZEINTVL,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set AlarmSnoozeInterval in Registry");
			}
		}
		public static int FindShowing
		{
			get
			{
				int bShow;
				// -1 when the Show value cannot be read, otherwise the stored integer as is.
				if (!GetPref(PSNROOT + GARVARO_REG_FIND,GARVARO_REG_FIND_SHOW,out bShow))
					bShow = -1;
				return bShow;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_FIND,GARVARO_REG_FIND_SHOW,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Find Show in Registry");
			}
		}
		public static Rectangle FindPosition
		{
			get
			{
				Rectangle rPos;
				// The Rectangle overload converts the stored left, top, right and bottom into X,
				// Y, Width and Height; on failure it returns an all-zero rectangle because the
				// overload sets that before reading.
				GetPref(PSNROOT + GARVARO_REG_FIND,GARVARO_REG_FIND_POSITION,out rPos);
				return rPos;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_FIND,GARVARO_REG_FIND_POSITION,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set the Find dialog Position in the Registry");
			}
		}
		public static byte[] FindPositionBytes
		{
			get
			{
				// This preallocated array is replaced, because the byte[] GetPref sets its out
				// parameter to null first; if the section cannot be opened, this property returns
				// null.
				byte[] bPos = new byte[16];
				GetPref(PSNROOT + GARVARO_REG_FIND,GARVARO_REG_FIND_POSITION,out bPos, 16);
				return bPos;
			}
			set
			{
				// Writes the raw bytes to the same value FindPosition uses, so they must already
				// be in left, top, right, bottom order to read back correctly as a Rectangle.
				if (!SetPref(PSNROOT + GARVARO_REG_FIND,GARVARO_REG_FIND_POSITION,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set the Find dialog Position in the Registry");
			}
		}
		public static bool SearchTrash
		{
			get
			{
				int bSearchTrash=0;
				// A failed read explicitly resets the value to 0, so searching the trash defaults
				// to off.
				if (!GetPref(PSNROOT + GARVARO_REG_FIND,GARVARO_REG_FIND_SEARCHTRASH,out bSearchTrash))
					bSearchTrash = 0;
				return (bSearchTrash==0?false:true);
			}
			set
			{
				// The bool is converted to 1 or 0 inline before it is written.
				if (!SetPref(PSNROOT + GARVARO_REG_FIND,GARVARO_REG_FIND_SEARCHTRASH,(value==true?1:0)))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Search Trash in Registry");
			}
		}

		public static int AlarmListShowing
		{
			get
			{
				// -1 when the alarm list's Show value cannot be read.
				int bShow;
				if (!GetPref(PSNROOT + GARVARO_REG_ALARM,GARVARO_REG_ALARM_SHOW,out bShow))
					bShow = -1;
				return bShow;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_ALARM,GARVARO_REG_ALARM_SHOW,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set AlarmList Show in Registry");
			}
		}
		public static Rectangle AlarmListPosition
		{
			get
			{
				Rectangle rPos;
				// Shares the Rectangle conversion with FindPosition, reading the Alarm section's
				// "Position" value.
				GetPref(PSNROOT + GARVARO_REG_ALARM,GARVARO_REG_ALARM_POSITION,out rPos);
				return rPos;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_ALARM,GARVARO_REG_ALARM_POSITION,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set the AlarmList dialog Position in the Registry");
			}
		}
		public static byte[] AlarmListPositionBytes
		{
			get
			{
				// As with FindPositionBytes, the out parameter replaces this array and can come
				// back null.
				byte[] bPos = new byte[16];
				GetPref(PSNROOT + GARVARO_REG_ALARM,GARVARO_REG_ALARM_POSITION,out bPos, 16);
				return bPos;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_ALARM,GARVARO_REG_ALARM_POSITION,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set the AlarmList dialog Position in the Registry");
			}
		}

		public static int DefaultNoteColor
		{
			get
			{
				int nNoteColor;
				// A missing default note color falls back to 0.
				if (!GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_DEFAULT_NOTECOLORNAME,out nNoteColor))
					nNoteColor = GARVARO_REG_SYSTEM_DEFAULT_NOTECOLOR;
				return nNoteColor;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_DEFAULT_NOTECOLORNAME,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Default Note Color in Registry");
			}
		}

		public static string DefaultFontFace
		{
			get
			{
				string sDefaultFontFace;
				// A missing font face falls back to "Arial".
				if (!GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_DEFAULT_FONTFACENAME,out sDefaultFontFace))
					sDefaultFontFace = GARVARO_REG_SYSTEM_DEFAULT_FONTFACE;
				return sDefaultFontFace;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_DEFAULT_FONTFACENAME,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Default Font Face in Registry");
			}
		}

		public static int DefaultFontSize
		{
			get
			{
				int dwDefaultFontSize;
				// A missing font size falls back to 10.
				if (!GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_DEFAULT_FONTSIZENAME,out dwDefaultFontSize))
					dwDefaultFontSize = GARVARO_REG_SYSTEM_DEFAULT_FONTSIZE;
				return dwDefaultFontSize;
			}
			set
			{
				if (!SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_DEFAULT_FONTSIZENAME,value))
					TORRADOR.GARVARO.Util.GARVAROLogger.Error("Couldn't set Default Font Size in Registry");
			}
		}

		public static int ShownOnDaysLeft
		{
			get
			{
				int iShowAtDaysLeft = 0;
				// A failed read resets the value to 0 after GetPref's -1.
				if (!GetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_DAYSLEFT,out iShowAtDaysLeft))
					iShowAtDaysLeft = 0;

				return iShowAtDaysLeft;
			}
			set
			{
				// The write result is ignored and no error is logged, unlike the other setters.
				SetPref(PSNROOT + GARVARO_REG_SYSTEM,GARVARO_REG_SYSTEM_DAYSLEFT,value);
			}
		}		

		#endregion

		#region Config file Functions
		//GetPref and SetPref read and write values of these types:
		//* 1. string
		//* 2. int
		//* 3. byte[] with 16 bytes filled out
		//* 4. Rectangle
		public static bool GetPref(string sSection, string sValueName, out string sValue)
		{
			// The out value is set before opening so it is assigned on every path, as C# requires;
			// Close runs whether or not Open succeeded.
			sValue = "";
			UtilReg reg = new UtilReg();
			bool bOk = false;
			// && short-circuits, so GetValue runs only after the section opened.
			if (reg.Open(sSection,false)
				&& reg.GetValue(sValueName,out sValue))
				bOk = true;
			reg.Close();
			return bOk;
		}
		public static bool GetPref(string sSection, string sValueName, out int dwValue)
		{
			// -1 is the value left when Open fails, because GetValue then never runs; the bool
			// properties turn that -1 into true.
			dwValue = -1;
			// There is no try block here, so an exception from UtilReg reaches the caller.
			UtilReg reg = new UtilReg();
			bool bOk = false;
			if (reg.Open(sSection,false)
				&& reg.GetValue(sValueName,out dwValue))
				bOk = true;
			reg.Close();
			return bOk;
		}
		/// <summary>
		/// Variant that passes sKey through to UtilReg along with the value name.
		/// </summary>
		public static bool GetPref (string sSection, string sKey, string sValueName, out string sValue)
		{
			bool bOk = false;
			sValue = "";
			// Any exception is caught and reported as false; Close sits inside the try, so it runs
			// only on the normal path.
			try
			{
				UtilReg reg = new UtilReg();
				if(reg.Open(sSection,false)
					&& reg.GetValue(sKey,sValueName,out sValue))
					bOk = true;
				reg.Close();
			}
			catch (Exception)
			{
				bOk = false;
			}
			return bOk;
		}
		/// <summary>
		/// Keyed int variant with the same -1 start value and no exception handling.
		/// </summary>
		public static bool GetPref(string sSection, string sKey, string sValueName, out int dwValue)
		{
			dwValue = -1;
			UtilReg reg = new UtilReg();
			bool bOk = false;
			if (reg.Open(sSection,false)
				&& reg.GetValue(sKey,sValueName,out dwValue))
				bOk = true;
			reg.Close();
			return bOk;
		}
		public static bool GetPref(string sSection, string sKey, string sValueName, out byte[] pData, int cBytes)
		{
			// pData starts as null, so callers get null when Open fails even if they passed in an
			// array.
			pData = null;
			UtilReg reg = new UtilReg();
			bool bOk = false;
			// Exceptions from Open or GetValue are swallowed and the method returns false; Close
			// still runs afterward because it is outside the try.
			try
			{
				if(reg.Open(sSection,false)
					&& reg.GetValue(sKey,sValueName,out pData,cBytes))
					bOk = true;
			}
			catch (Exception)
			{
			}
			reg.Close();
			return bOk;
		}
		/// <summary>
		/// Unkeyed byte variant used by FindPositionBytes and AlarmListPositionBytes; cBytes is
		/// passed on as the expected length, which those callers set to 16.
		/// </summary>
		public static bool GetPref(string sSection, string sValueName, out byte[] pData, int cBytes)
		{
			pData = null;
			UtilReg reg = new UtilReg();
			bool bOk = false;
			try
			{
				if(reg.Open(sSection,false)
					&& reg.GetValue(sValueName,out pData,cBytes))
					bOk = true;
			}
			catch (Exception)
			{
			}
			reg.Close();
			return bOk;
		}
		/// <summary>
		/// Writes go through Create with UtilReg.HKCU, not Open, so the section path is handed to
		/// Create before the value is set.
		/// </summary>
		public static bool SetPref (string sSection, string sValueName, string sValue)
		{
			UtilReg reg = new UtilReg();
			bool bRet = false;
			// SetValue runs only if Create succeeded; any failure returns false and leaves logging
			// to the caller.
			if (reg.Create(UtilReg.HKCU,sSection)
				&& reg.SetValue(sValueName,sValue))
				bRet = true;
			reg.Close();
			return bRet;
		}
		/// <summary>
		/// Integer write used by every int and bool property setter; bools arrive already converted
		/// to 1 or 0.
		/// </summary>
		public static bool SetPref(string sSection,string sValueName,int dwValue)
		{
			UtilReg reg = new UtilReg();
			bool bRet = false;
			if (reg.Create(UtilReg.HKCU,sSection)
				&& reg.SetValue(sValueName,dwValue))
				bRet = true;
			reg.Close();
			return bRet;
		}
		/// <summary>
		/// Keyed string write, passing sKey through to UtilReg's SetValue.
		/// </summary>
		public static bool SetPref (string sSection, string sKey, string sValueName, string sValue)
		{
			UtilReg reg = new UtilReg();
			bool bRet = false;
			if (reg.Create(UtilReg.HKCU,sSection)
				&& reg.SetValue(sKey,sValueName,sValue))
				bRet = true;
			reg.Close();
			return bRet;
		}
		/// <summary>
		/// Keyed int write with the same Create-then-SetValue order and no exception handling.
		/// </summary>
		public static bool SetPref(string sSection, string sKey, string sValueName, int dwValue)
		{
			UtilReg reg = new UtilReg();
			bool bRet = false;
			if (reg.Create(UtilReg.HKCU,sSection)
				&& reg.SetValue(sKey,sValueName,dwValue))
				bRet = true;
			reg.Close();
			return bRet;
		}
		public static bool SetPref(string sSection, string sKey, string sValueName, byte[] pData)
		{
			UtilReg reg = new UtilReg();
			bool bRet = false;
			// Exceptions are swallowed and reported as false, and finally guarantees Close runs on
			// every path.
			try
			{
				if (reg.Create(UtilReg.HKCU,sSection)
					&& reg.SetValue(sKey,sValueName,pData))
					bRet = true;
			}
			catch (Exception)
			{
			}
			finally
			{
				reg.Close();
			}
			return bRet;
		}
		/// <summary>
		/// Unkeyed byte write used by the *PositionBytes setters; the array is passed on without a
		/// length check.
		/// </summary>
		public static bool SetPref(string sSection, string sValueName, byte[] pData)
		{
			UtilReg reg = new UtilReg();
			bool bRet = false;
			try
			{
				if (reg.Create(UtilReg.HKCU,sSection)
					&& reg.SetValue(sValueName,pData))
					bRet = true;
			}
			catch (Exception)
			{
			}
			finally
			{
				reg.Close();
			}
			return bRet;
		}

		/// <summary>
		/// Reads 16 bytes as four Int32 values at offsets 0, 4, 8 and 12, then derives width and
		/// height. For example, stored 10, 20, 310, 220 gives Rectangle(10, 20, 300, 200).
		/// </summary>
		public static bool GetPref (string sSection, string sKey, string sValueName, out Rectangle pData)
		{
			// The all-zero rectangle is what callers get when the read fails or throws.
			pData = new Rectangle(0,0,0,0);
			UtilReg reg = new UtilReg();
			bool bOk = false;
			// This buffer is passed as an out argument, so GetValue replaces it; if it returns
			// fewer than 16 bytes, BitConverter throws and the catch reports false.
			byte[] buff = new byte[16];
			try
			{
				if(reg.Open(sSection,false)
					&& reg.GetValue(sKey,sValueName,out buff,16))
				{
					// Display Rectangle requires left, top,width and height
					// but we have to store the actual values left,top,right,bottom
					// so convert them and return the display rect
					int left = BitConverter.ToInt32(buff,0);
					int top	 = BitConverter.ToInt32(buff,4);
					int right = BitConverter.ToInt32(buff,8);
					int bottom = BitConverter.ToInt32(buff,12);
					int width = right - left;
					int height = bottom - top;
					pData = new Rectangle(left,top,width,height);
					bOk = true;
				}
			}
			catch (Exception )
			{
			}
			reg.Close();
			return bOk;
		}
		/// <summary>
		/// Unkeyed twin of the method above, used by FindPosition and AlarmListPosition; same
		/// layout and same all-zero result on failure.
		/// </summary>
		public static bool GetPref(string sSection, string sValueName, out Rectangle pData)
		{
			pData = new Rectangle(0,0,0,0);
			UtilReg reg = new UtilReg();
			bool bOk = false;
			byte[] buff = new byte[16];
			try
			{
				if(reg.Open(sSection,false)
					&& reg.GetValue(sValueName,out buff,16))
				{
					// Display Rectangle requires left, top,width and height
					// but we have to store the actual values left,top,right,bottom
					// so convert them and return the display rect
					int left = BitConverter.ToInt32(buff,0);
					int top	 = BitConverter.ToInt32(buff,4);
					int right = BitConverter.ToInt32(buff,8);
					int bottom = BitConverter.ToInt32(buff,12);
					int width = right - left;
					int height = bottom - top;
					pData = new Rectangle(left,top,width,height);
					bOk = true;
				}
			}
			catch (Exception )
			{
			}
			reg.Close();
			return bOk;
		}

		/// <summary>
		/// Converts X, Y, Width and Height into left, top, right and bottom before writing. For
		/// example, Rectangle(10, 20, 300, 200) stores 10, 20, 310, 220, which the reader turns
		/// back into the same rectangle.
		/// </summary>
		public static bool SetPref (string sSection, string sKey, string sValueName, Rectangle pData)
		{
			UtilReg reg = new UtilReg();
			bool bRet = false;
			byte[] buff = new byte[16];
			// Display Rectangle requires left, top,width and height
			// but we have to store the actual values left,top,right,bottom
			// so convert them before storing
			byte[] left = BitConverter.GetBytes(pData.X);
			byte[] top  = BitConverter.GetBytes(pData.Y);
			// Right is X plus Width and bottom is Y plus Height; the sums are not checked for
			// overflow.
			byte[] right = BitConverter.GetBytes(pData.X+pData.Width);
			byte[] bottom = BitConverter.GetBytes(pData.Y+pData.Height);
			// Each Int32 fills four consecutive bytes: left at 0-3, top at 4-7, right at 8-11 and
			// bottom at 12-15, the exact offsets the GetPref readers use.
			buff[0] = left[0];
			buff[1] = left[1];
			buff[2] = left[2];
			buff[3] = left[3];
			buff[4] = top [0];
			buff[5] = top [1];
			buff[6] = top [2];
			buff[7] = top [3];
			buff[8] = right[0];
			buff[9] = right[1];
			buff[10] = right[2];
			buff[11] = right[3];
			buff[12] = bottom[0];
			buff[13] = bottom[1];
			buff[14] = bottom[2];
			buff[15] = bottom[3];
			try
			{
				// Written through the keyed byte path, with the same swallow-exception and
				// always-Close pattern as the byte[] SetPref.
				if (reg.Create(UtilReg.HKCU,sSection)
					&& reg.SetValue(sKey,sValueName,buff))
					bRet = true;
			}
			catch (Exception)
			{
			}
			finally
			{
				reg.Close();
			}
			return bRet;
		}
		/// <summary>
		/// Unkeyed twin used by the FindPosition and AlarmListPosition setters; the bytes it writes
		/// are what the matching *PositionBytes getters return.
		/// </summary>
		public static bool SetPref(string sSection , string sValueName, Rectangle pData)
		{
			UtilReg reg = new UtilReg();
			bool bRet = false;
			byte[] buff = new byte[16];
			// Display Rectangle requires left, top,width and height
			// but we have to store the actual values left,top,right,bottom
			// so convert them before storing
			byte[] left = BitConverter.GetBytes(pData.X);
			byte[] top  = BitConverter.GetBytes(pData.Y);
			byte[] right = BitConverter.GetBytes(pData.X+pData.Width);
			byte[] bottom = BitConverter.GetBytes(pData.Y+pData.Height);
			buff[0] = left[0];
			buff[1] = left[1];
			buff[2] = left[2];
			buff[3] = left[3];
			buff[4] = top [0];
			buff[5] = top [1];
			buff[6] = top [2];
			buff[7] = top [3];
			buff[8] = right[0];
			buff[9] = right[1];
			buff[10] = right[2];
			buff[11] = right[3];
			buff[12] = bottom[0];
			buff[13] = bottom[1];
			buff[14] = bottom[2];
			buff[15] = bottom[3];
			try
			{
				// Returns true only when Create and SetValue both succeed; exceptions are
				// swallowed and Close runs in finally.
				if (reg.Create(UtilReg.HKCU,sSection)
					&& reg.SetValue(sValueName,buff))
					bRet = true;
			}
			catch (Exception)
			{
			}
			finally
			{
				reg.Close();
			}
			return bRet;
		}
		#endregion
	}
}
