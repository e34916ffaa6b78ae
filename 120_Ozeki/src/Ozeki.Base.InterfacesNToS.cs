/*
 * Declares the base contracts, from N to S, for native windows, network and power hosts, camera
 * control, progress reporting, message routing and HTTP session tracking. Several of them only
 * expose one object, such as Auth, Protocol or PowerHost. Others are driven by callbacks that
 * carry a state object or session details.
 */
namespace Ozeki;

/// <summary>
/// Window events pass the window itself as the argument, so one handler can serve several windows.
/// Tag holds any object a caller attaches.
/// </summary>
public interface IOzNativeUIWindow
{
	event EventHandler<OzEventArgs<OzBCM>> OnBrowserCallback;

	event EventHandler<OzEventArgs<IOzNativeUIWindow>> OnWindowClosed;

	event EventHandler<OzEventArgs<IOzNativeUIWindow>> OnWindowClosing;

	event EventHandler<OzEventArgs<IOzNativeUIWindow>> OnWindowSizeChanging;

	event EventHandler<OzEventArgs<IOzNativeUIWindow>> OnWindowLocationChanging;

	event EventHandler<OzEventArgs<IOzNativeUIWindow>> OnWindowSizeOrPositionChanged;

	event EventHandler<OzEventArgs<IOzNativeUIWindow>> OnWindowActivated;

	object Tag { get; set; }

	bool SnapToBorder { get; set; }

	double Width { get; set; }

	double Height { get; set; }

	double MinWidth { get; set; }

	double MinHeight { get; set; }

	bool IsActive { get; }

	bool IsMinimized { get; }

	bool IsDestroyed { get; }

	double Top { get; set; }

	double Left { get; set; }

	void Close();

	void Show();

	void Show(bool hidden);

	void Hide();

	void BringUp();

	void Activate();

	void BringUpAndActivate();

	void BringToTop();

	void Minimize();

	void Maximize();

	/// <summary>
	/// The count is unsigned, so a negative number of flashes cannot be passed.
	/// </summary>
	void FlashIcon(uint count);

	void Highlight();

	void Unhighlight();
}

public interface IOzNetworkServiceAuthentication
{
    OzNetworkServiceAuthentication Auth { get; }
}

public interface IOzNetworkWatcher
{
	event EventHandler OnNetworkAvailabilityChanged;

	event EventHandler OnNetworkAddressChanged;
}

/// <summary>
/// Because OrderPosition is a float, an item can sit between two others without renumbering, for
/// example 1.5 between 1 and 2.
/// </summary>
public interface IOzOrderable
{
    float OrderPosition { get; set; }
}

public interface IOzPersistenceRemote
{
	void DownloadItems();
}

public interface IOzPHost
{
	OzP CurrentP();
}

public interface IOzPTZProvider
{
	bool IsPTZSupported();

	void MoveLeft();

	void MoveRight();

	void MoveUp();

	void MoveDown();

	void StopMoving();

	void ZoomIn();

	void ZoomOut();

	void SetHome();

	void ToHome();

	/// <summary>
	/// The direction is passed as a string and the duration as a double, and the interface sets no
	/// unit for either.
	/// </summary>
	void Patrol(string direction, double duration);

	string Reboot();
}

public interface IOzPowerHost
{
    OzPowerHost PowerHost { get; }

	void InitPowers();

	void InitAndStartPowers();
}

public interface IOzPowerHostExtra
{
	bool CanCreatePower(Type t);

	bool CanDeletePower(Type t);

	void DisposePowers();
}

/// <summary>
/// Each callback gets the stateObject so the caller can tell operations apart. Completed and total
/// amounts are long, so values past the int range still fit.
/// </summary>
public interface IOzProgressMonitor
{
	void Started(object stateObject);

	void ProgressUpdated_Download(int percent, long completedData, long totalData, object stateObject);

	void Completed(object stateObject);

	void Failed(object stateObject);
}

public interface IOzProtocol
{
    OzP Protocol { get; }
}

/// <summary>
/// The hook receives the routed delivery list, the sending OzC and the current task, and reports
/// its decision as a bool.
/// </summary>
public interface IOzRoutingInterceptor
{
	bool Intercept(List<OzMessageDeliveryTask> routedMessages, OzC sender, OzMessageDeliveryTask task);
}

public interface IOzRSAKeyProvider
{
	OzRSAKeys GetRSAKeyForContent(string from, string to, string data);
}

public interface IOzSensorValueChange
{
	event EventHandler<OzSensorValueChangedArgs> OnValueChanged;

	void RequestMeasurement();
}

/// <summary>
/// Tab notifications carry the session, the URL and the tab ID, while destruction carries only the
/// session ID.
/// </summary>
public interface IOzSessionGPC
{
	void Session_Constructed(OzHttpRequestParamsBasic request);

	void Session_Destroyed(string sessionID);

	void BrowserTab_Connected(OzHttpSession session, string url, string browserTabID);

	void BrowserTab_Disconnected(OzHttpSession session, string url, string browserTabID);
}
