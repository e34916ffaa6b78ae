namespace Ozeki;

/// <summary>
/// Factory used to build a page component on demand instead of holding one built in advance.
/// </summary>
public delegate OzGPC CreateGPC();

/// <summary>
/// The Action function with string output type.
/// </summary>
public delegate string ActionString();

/// <summary>
/// Allows the action to operate on an object.
/// </summary>
public delegate void ActionWithObject(object Obj);

/// <summary>
/// A ratio for conversions from One Unit to the other.
/// </summary>
public enum ConversionRatio
{
    //
    // Summary:
    //     1024 Bytes = 1 KB.
    KiloByte = 0,
    //
    // Summary:
    //     1024 KiloBytes = 1 MB.
    Mega = 1,
    //
    // Summary:
    //     1024 MegaBytes = 1 GB.
    Giga = 2,
    // The name the Linux memory provider uses: kilobytes to megabytes is one step of 1024
    KBToMB = KiloByte
}


#region HTTP

public enum HTTPRequestMethod : byte
{
    /// <summary>
    /// The nice type name is the text shown to users, so renaming a member does not change what is
    /// displayed.
    /// </summary>
    [OzA_NiceTypeName("GET")]
	GET,
    [OzA_NiceTypeName("POST")]
	POST,
    [OzA_NiceTypeName("PUT")]
	PUT,
    [OzA_NiceTypeName("DELETE")]
	DELETE 
}
#endregion

public interface IBrowserConnection
{
	OzGPC GetGPC();
}

public enum OzAdminType : sbyte
{
	GridWithForm,
	Grid,
	Form
}

public enum OzAdminTypeForSelection : sbyte
{
	GridWithForm,
	GridWithFormSelect,
	Grid,
	Form
}

public enum OzApplicationInstanceType : byte
{
	// Summary:
	//     Default instance type for P classes which handle what was set in constructor.
	//
	Default = 0,
	//
	// Summary:
	//     This instance type will create different instances for each connection.
	//
	Connection = 1
}

public delegate void OzAuthenticationResultHandler(OzAuthenticationProvider sender, OzAuthenticationResult result);

/// <summary>
/// The member order sets the underlying byte values, so new statuses must be added at the end to
/// keep stored values valid.
/// </summary>
public enum OzAuthenticationStatus : byte
{
    [OzA_NiceTypeName("User not found")]
	UserNotFound, 
    [OzA_NiceTypeName("User successfully logged in")]
	UserSuccessfullyLoggedIn, 
    [OzA_NiceTypeName("User logon failed")]
	UserLogonFailed, 
    [OzA_NiceTypeName("Pending")]
	Pending,
    [OzA_NiceTypeName("Two-factor authentication required")]
	TwoFactorRequired,
    [OzA_NiceTypeName("Two-factor challenge generated")]
	TwoFactorChallengeGenerated,
    [OzA_NiceTypeName("Two-factor authentication failed")]
	TwoFactorFailed
}

public enum OzCacheSpace : byte
{
	// Summary:
	//     Caches IO entities on the Server's local hard drive
	Disk,
	//
	// Summary:
	//     Caches IO entities in the server's memory
	Memory,
	//
	// Summary:
	//     Caches IO entities on the local hard drive, in the system's temporary folder
	Temp
}

/// <summary>
/// These values are passed on as key storage flags, so they must not be renumbered.
/// </summary>
public enum OzCertificateKeyStorageMode
{
	NonPersistent = 6,
	Persistent = 22,
	Ephemeral = 36,
}

/// <summary>
/// The numbers are exchanged with the browser side, so each must stay the same on both ends; zero
/// means no command.
/// </summary>
public enum OzBCMCommandTypes : sbyte
{
	Null = 0,
	CloseBrowser = 1,
	CloseWindows = 2,
	ConversationCreated = 3,
	FriendAvailabilityChange = 4,
	LoginWindow = 5,
	OpenBrowser = 6,
	ShowStatusHint = 7,
	SuccessfulLogin = 8,
	SuccessfulLogout = 9,
	AppListRequest = 10,
	FileOpenRequest = 11
}

public enum FormFactor
{
	Unknown,
	Other,
	SIP,
	DIP,
	ZIP,
	SOJ,
	Proprietary,
	SIMM,
	DIMM,
	TSOP,
	PGA,
	RIMM,
	SODIMM,
	SRIMM,
	SMD,
	SSMP,
	QFP,
	TQFP,
	SOIC,
	LCC,
	PLCC,
	BGA,
	FPBGA,
	LGA
}

/// <summary>
/// The values skip from DDR2_FB_DIMM to 24 for DDR3, so FBD2 is 25; members inserted before DDR3
/// must not reach 24.
/// </summary>
public enum MemoryType
{
	Unknown = 0,
	Other,
	DRAM,
	Synchronous_DRAM,
	Cache_DRAM,
	EDO,
	EDRAM,
	VRAM,
	SRAM,
	RAM,
	ROM,
	Flash,
	EEPROM,
	FEPROM,
	EPROM,
	CDRAM,
	_3DRAM,
	SDRAM,
	SGRAM,
	RDRAM,
	DDR,
	DDR2,
	DDR2_FB_DIMM,
	/// <summary>
	/// Pinned explicitly because the counted values before it stop at 22.
	/// </summary>
	DDR3 = 24,
	FBD2
}

/// <summary>
/// These numbers must match the native window message and system command codes exactly, since they
/// are compared with raw message values.
/// </summary>
public enum NativeWindowMessage
{
	WM_MOVING = 534,
	WM_WINDOWPOSCHANGED = 71,
	WM_WINDOWPOSCHANGING = 70,
	WM_MOVE = 3,
	WM_ENTERSIZEMOVE = 561,
	SC_MINIMIZE = 61472,
	WM_SYSCOMMAND = 274,
	WM_EXITSIZEMOVE = 562
}
/// <summary>
/// Callback delegate for reporting exceptions in application modules to the UI.
/// </summary>
/// <param name="errorMessage">Description of the exception.</param>
public delegate void OnThreadModuleException(string errorMessage);
