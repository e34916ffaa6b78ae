/*
 * Declares the base contracts, from A to M, that Ozeki components implement. Many are small
 * capability interfaces with a single getter for a GPC, display name, help or battery level.
 * Others pair control calls with events that report changes, such as the browser window host, the
 * file watcher and the drive monitor. The last two extend IOzMH and take an OzMessage.
 */
namespace Ozeki;

public interface IOzApp
{
	OzApp App { get; set; }
}

/// <summary>
/// Every window call names its target by an OzBrowserWindowDescription, so one host can drive
/// several windows. Window events carry that description back, and OnPageLoadError adds two strings
/// to it.
/// </summary>
public interface IOzBrowserWindow : IDisposable
{
	bool IsBrowserWindowActive { get; }

	OzBrowserWindowDescription DefaultWindow { get; }

	void CreateWindow(OzBrowserWindowDescription desc);

	void HideWindow(OzBrowserWindowDescription desc);

	void ShowWindow(OzBrowserWindowDescription desc);

	void CloseWindow(OzBrowserWindowDescription desc);

	void ReloadWindow(OzBrowserWindowDescription desc);

	void InvokeJS(OzBrowserWindowDescription desc, string js);

	void LoadURL(OzBrowserWindowDescription desc, string url);

	void InvokeJSAsync(OzBrowserWindowDescription desc, string js);

	void CallOnLoadingStateChanged();

	event EventHandler<OzEventArgs<string>> OnNavigatingTo;

	event EventHandler<OzEventArgs<OzBrowserWindowDescription, string, string>> OnPageLoadError;

	event EventHandler<OzEventArgs<string>> OnHTMLElementClicked;

	event EventHandler<OzEventArgs<OzBCM>> OnBrowserCallback;

	void Initialize();

	void SetDefaultWindow(OzBrowserWindowDescription desc);

	event EventHandler<OzEventArgs<OzBrowserWindowDescription>> OnWindowPositionOrSizeChanged;

	event EventHandler<OzEventArgs<OzBrowserWindowDescription>> OnWindowClosed;

	event EventHandler<OzEventArgs<OzBrowserWindowDescription>> OnWindowActivated;

	event EventHandler OnLoadingStateChanged;
}

/// <summary>
/// Both members take the OzC in question, so busy state is asked and reported per object passed in.
/// </summary>
public interface IOzBusyInspector
{
	bool IsBusy(OzC c);

	void SubmitStarted(OzC c);
}

public interface IOzButtonController
{
    bool State { get; }
}

public interface IOzCharger
{
	string GetBatteryLevel();

	event EventHandler<OzPowerChangeArgs> OnChargerStateChanged;
}

public interface IOzCleanup
{
	void DoCleanup();
}

public interface IOzConnectionPreviewLabelProvider
{
	OzGPC GetConnectionPreviewLabel();
}

public interface IOzControlTableProvider
{
	List<OzControlTableItem> GetControlTableItems(OzHttpRequestParams r);
}

public interface IOzDetectionLogProvider_C
{
    OzDetectionLogCache DetectionLogCache { get; }
}

public interface IOzDevice
{
	OzGPC GetConfigGPC();

	OzGPC GetTestGPC();
}

/// <summary>
/// Start and Stop switch monitoring and Started reads it back. The drive event carries no data
/// beyond its sender, which CallOnDriveInformationChanged takes as a parameter.
/// </summary>
public interface IOzDiskDriveMonitor
{
    event EventHandler OnDriveInformationChanged;

	void CallOnDriveInformationChanged(object sender);

	void StartDetectDrivePresenceMonitor();

	void StopDetectDrivePresenceMonitor();

    bool Started { get; }
}

public interface IOzDisplayName
{
	string GetDisplayName();
}

/// <summary>
/// Adds chunk-by-chunk reporting to the inherited progress callbacks, with the same stateObject
/// parameter they use.
/// </summary>
public interface IOzDownloadMonitor : IOzProgressMonitor
{
	void ChunkDownloaded(string chunk, object stateObject);
}

public interface IOzExpiringItem
{
	DateTime CreateDate { get; }
}

/// <summary>
/// Renames use their own argument type, while change, create and delete share
/// OzFileWatcherEventArgs.
/// </summary>
public interface IOzFileWatcher : IDisposable
{
	event EventHandler<OzFileWatcherEventArgs> OnChanged;

	event EventHandler<OzFileWatcherEventArgs> OnCreated;

	event EventHandler<OzFileWatcherEventArgs> OnDeleted;

	event EventHandler<OzFileWatcherRenamedArgs> OnRenamed;

	void StartWatcher();

	void StopWatcher();

	bool IncludeSubdirectories { get; set; }
}

public interface IOzGridFilterItem : IDisposable
{
	event EventHandler<EventArgs> OnFilter;
}

public interface IOzGridRowFormatter
{
	void FormatRow(OzGPC_TableRow row);
}

public interface IOzHelp
{
	OzGPC GetHelpGPC();
}

/// <summary>
/// Each OzA_List attribute gives a property its column title: Type name, Type and Count.
/// </summary>
[OzA_NiceTypeName("Manager")]
[OzA_Description("A manager is responsible for maintaining a list of items.")]
public interface IOzItemManagerDisplay
{
	[OzA_List("Type name")]
	string DisplayName { get; }

	[OzA_List("Type")]
	Type ItemType { get; }

	[OzA_List("Count")]
	int Count { get; }
}

public interface IOzLogConsumer
{
	void DoLog(OzLogMessage log);

	void Close();

	void Reset();
}

/// <summary>
/// Login success hands over both the authentication result and the session, a login request hands
/// over the session and a string, and logout hands over the request parameters.
/// </summary>
public interface IOzLoginPage : IDisposable
{
	event EventHandler<OzEventArgs<OzAuthenticationResult, OzHttpSession>> OnLoginSuccess;

	event EventHandler<OzEventArgs<OzHttpSession, string>> OnLoginRequest;

	event EventHandler<OzEventArgs<OzHttpRequestParams>> OnLogout;
}

/// <summary>
/// The reading is not returned by this call, because RequestReading returns void.
/// </summary>
public interface IOzMH_AnalogSensor : IOzMH
{
	void RequestReading(OzMessage msg);
}

public interface IOzMH_Buzzer : IOzMH
{
	void Beep();
}
