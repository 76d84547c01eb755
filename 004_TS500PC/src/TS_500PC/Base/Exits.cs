/*
 * Declares plain data holders and enums that the rest of the application shares. It covers
 * string-valued setting records, security users, initial device selection, login state, log
 * entries, device action modes, and enums for schedules, screens and adjustment modes. The structs
 * carry no behavior. Most settings are kept as strings, so parsing and range checks fall to the
 * code that reads them. Several enums use explicit, negative or duplicated numeric values, which
 * matters wherever members are cast to or from integers.
 */
using System;
using System.Windows.Forms;
using TS_500PC.Share;
using TS_500PC.SoundLogic;

namespace TS_500PC.Base
{
	/// <summary>
	/// Every option is held as a string, so the code that reads it must convert and range-check
	/// values such as the bulk-delete hours and minutes. The Command fields run from Command3 to
	/// Command10 and then jump to Command41 through Command100.
	/// </summary>
	public struct stBSetting
	{
		public string BousaiGuideTime;

		public string SelectGuideUse;

		public string SelectAlarmUse;

		public string OperatGuideUse;

		public string FastPlaybackUse;

		public string BousaiRecPriority;

		public string BousaiRecMethod;

		public string TimeStampUse;

		public string SelectSignalDigits;

		public string RecCount;

		public string SelectDisableStartTime;

		public string SelectDisableEndTime;

		public string EmergencyAllDelete;

		public string DeleteTimer;

		public string IndivisualDelete;

		public string BulkDeleteHour1;

		public string BulkDeleteMin1;

		public string BulkDeleteHour2;

		public string BulkDeleteMin2;

		public string BulkDeleteHour3;

		public string BulkDeleteMin3;

		public string Command3;

		public string Command4;

		public string Command5;

		public string Command6;

		public string Command7;

		public string Command8;

		public string Command9;

		public string Command10;

		public string Command41;

		public string Command42;

		public string Command43;

		public string Command44;

		public string Command45;

		public string Command46;

		public string Command47;

		public string Command48;

		public string Command49;

		public string Command50;

		public string Command51;

		public string Command52;

		public string Command53;

		public string Command54;

		public string Command55;

		public string Command56;

		public string Command57;

		public string Command58;

		public string Command59;

		public string Command60;

		public string Command61;

		public string Command62;

		public string Command63;

		public string Command64;

		public string Command65;

		public string Command66;

		public string Command67;

		public string Command68;

		public string Command69;

		public string Command70;

		public string Command71;

		public string Command72;

		public string Command73;

		public string Command74;

		public string Command75;

		public string Command76;

		public string Command77;

		public string Command78;

		public string Command79;

		public string Command80;

		public string Command81;

		public string Command82;

		public string Command83;

		public string Command84;

		public string Command85;

		public string Command86;

		public string Command87;

		public string Command88;

		public string Command89;

		public string Command90;

		public string Command91;

		public string Command92;

		public string Command93;

		public string Command94;

		public string Command95;

		public string Command96;

		public string Command97;

		public string Command98;

		public string Command99;

		public string Command100;
	}

	/// <summary>
	/// Channel, group and pattern numbers are 16-bit shorts, so values above 32767 cannot be stored
	/// here.
	/// </summary>
	public struct stCheckAllMes
	{
		public short MesCh;

		public short GrpNo;

		public short PattNo;

		public LogType Type;
	}

	/// <summary>
	/// Password, validity-period and Auth fields are all strings, so any date or flag parsing
	/// happens outside this struct.
	/// </summary>
	public struct stSequrityUser
	{
		public string UserUse;

		public string Pass;

		public string PassCheck;

		public string PassPeriodStartTime;

		public string PassPeriodEndTime;

		public string Auth1;

		public string Auth2;

		public string Auth3;

		public string Auth4;

		public string Auth5;

		public string Auth6;

		public string Auth7;

		public string Auth8;

		public string Auth9;

		public string Auth10;

		public string Auth11;
	}

	/// <summary>
	/// Only the NTP hour and minute and the trap and polling ports are ints; every other setting,
	/// including the IP addresses, is kept as text.
	/// </summary>
	public struct stSetting
	{
		public string ReservationTime;

		public string DisconnectCheck;

		public string MessageRepeat;

		public string MessageTime;

		public string PreMessage;

		public string HolidayInLieu;

		public string TimeAccount;

		public string DayAccount;

		public string WeekAccount;

		public string MonthAccount;

		public string Overwrite;

		public string CorrectionWay;

		public string MakeTime;

		public string NtpIpAddress;

		public int NtpHour;

		public int NtpMinute;

		public string SnmpTrap;

		public string TrapIpAddress1;

		public string TrapIpAddress2;

		public int TrapPort;

		public int PollingPort;

		public string Community;
	}

	/// <summary>
	/// Values are explicit: 0 to 5 for the TS500 variants, then 100 and 101. A cast such as
	/// (ActionMode)100 yields ATD39S_III, while 6 to 99 name no member.
	/// </summary>
	public enum ActionMode
	{
		TS500_Basic = 0,
		TS500_ExtSound = 1,
		TS500F_Basic = 2,
		TS500F_Select = 3,
		TS500B_Basic = 4,
		TS500B_Select = 5,
		ATD39S_III = 100,
		IVR2430_II = 101
	}

	public struct stInitSelect
	{
		public string MachineName;

		public string DataName;

		public string IpAdr;

		public string SubNet;

		public string GateWay;

		public int Port;

		public ActionMode ActMode;

		public bool ScheduleUse;

		public bool GroupUse;

		public bool NewSet;

		public int LastDataUse;
	}

	public enum MoveUpStatus
	{
		Non,
		Set,
		Already
	}

	public enum GroupResStatus
	{
		Response,
		Stop,
		MoveUp
	}

	public enum OutputLevel
	{
		Normal,
		Max,
		Biggest
	}

	public enum AutoAccountMode
	{
		Time,
		Day,
		Week
	}

	public struct stAutoAccount
	{
		public bool AutoAccount;

		public AutoAccountMode AutoStartMode;

		public int AutoStartWeek;

		public int AutoStartTimeHour;

		public int AutoStartTimeMinute;
	}

	/// <summary>
	/// Master, User1 and User2 take 0, 1 and 2, while Non is pinned at 255, well away from the user
	/// numbers.
	/// </summary>
	public enum LoginUserMode
	{
		Master,
		User1,
		User2,
		Non = 255
	}

	public struct stLocalData
	{
		public bool LoginStatus;

		public LoginUserMode LoginUser;

		public string Password;

		public bool File;

		public DateTime LastAccessTime;

		public int DebugLevel;
	}

	public struct stErrorMes
	{
		public string Type;

		public string ErrorMes;
	}

	public struct stExportMes
	{
		public int MesCh;

		public bool MesCheck;
	}

	/// <summary>
	/// INFO through CAUTION take 0 to 3, and UNKNOWN restates the next value, 4. Information is an
	/// alias of INFO (0), and Error is 5. Because two names share 0, ToString on that value may
	/// return either name.
	/// </summary>
	public enum LogType
	{
		INFO,
		RECOVERY,
		WARNING,
		CAUTION,
		UNKNOWN = 4,
		Information = INFO,
		Error = 5
	}

	public struct stLogData
	{
		public string SourceID;

		public string DestID;

		public string Type;

		public DateTime LogTime;

		public string MachineIpAdr;

		public string PcIpAdr;

		public string UserId;

		public uint Code;

		public int Code_Det;

		public int Disp;

		public string Message;

		public string Notes;
	}
}
namespace TS_500PC.Share
{
	public enum FormKbn
	{
		PATTERN_EDIT,
		PATTERN_LIST
	}

	public enum TabForm
	{
		NONE,
		EXIT,
		AUTO_DOWNLOAD,
		COUNT_MONITOR,
		EXPORT_IMPORT,
		FILE,
		FILE_SELECT,
		GROUP_ADD_LAYOUT,
		GROUP_SELECT,
		INITIAL_SELECT,
		INITIAL_SETTING,
		LINE_MONITOR,
		LINE_SETTING,
		MACHINE_SETTING,
		MAIN_MENU,
		MANUAL_DOWNLOAD,
		PATTERN_LIST,
		SCHEDULE_EDIT,
		SEQURITY_SETTING,
		USB_DOWNLOAD
	}

	/// <summary>
	/// NOTHING and SCHEDULE_WEEKLY are both 0, so once stored or compared as values the two cannot
	/// be told apart.
	/// </summary>
	public enum ScheduleTypeValue
	{
		NOTHING = 0,
		SCHEDULE_WEEKLY = 0,
		HOLIDAY = 1,
		COMPENSATION_HOLIDAY = 2,
		SPECIFIC_DATE = 3,
		SCHEDULE_MONTHLY = 4
	}

	/// <summary>
	/// NOTHING takes 0, so SUNDAY to SATURDAY are 1 to 7, one above System.DayOfWeek, where Sunday
	/// is 0. Converting a DayOfWeek therefore needs +1; for example, Monday (1) becomes MONDAY (2).
	/// </summary>
	public enum DayOfWeekOrg
	{
		NOTHING,
		SUNDAY,
		MONDAY,
		TUESDAY,
		WEDNESDAY,
		THURSDAY,
		FRIDAY,
		SATURDAY,
		WEEKDAY,
		WEEKDAY_AND_SATURDAY
	}

	/// <summary>
	/// Values rise from 0 to 6 in declaration order, so numeric comparisons between members follow
	/// the order written here.
	/// </summary>
	public enum Priority
	{
		NOTHING,
		SCHEDULE_WEEKLY,
		SCHEDULE_MONTHLY,
		HOLIDAY,
		SPECIFIC_DATE_MONTHLY,
		SPECIFIC_DATE_YEARLY,
		SPECIFIC_DATE_ONE_DAY
	}

	public enum YearCondition
	{
		ALL,
		SCHEDULE_WEEKLY,
		SCHEDULE_MONTHLY,
		HOLIDAY,
		SPECIFIC_DATE
	}

	public enum Flag
	{
		OFF,
		ON
	}

	public enum TimeDiv
	{
		Start,
		End
	}

	public enum HolidayCategory
	{
		INITIAL,
		DEFAULT,
		SETTING
	}

	/// <summary>
	/// None is -1, which leaves StepList and PatternList at 0 and 1.
	/// </summary>
	public enum AdjustTrigger
	{
		None = -1,
		StepList,
		PatternList
	}

	/// <summary>
	/// NewStepSelect is -1, so Start, End and Both are 0, 1 and 2.
	/// </summary>
	public enum AdjustMode
	{
		NewStepSelect = -1,
		Start,
		End,
		Both
	}
}
