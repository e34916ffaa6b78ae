using OzPBXPluginAPI.Message;
using OzPBXPluginAPI.Message.SMS;
using Ozeki.OzML.ContentProvider;
using Ozeki.OzML.RecordWrapper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Media;
using Ozeki.OzML.Messsage;

namespace Ozeki
{
    /// <summary>
    /// Lets a component claim a dialed number before normal routing; true means the number has been
    /// captured.
    /// </summary>
    public interface IOzPBXCallCapture
    {
        bool CallCaptured(string dialedNumber);
    }
}
namespace Ozeki.OzML
{
    /// <summary>
    /// Defines the possible parties of a voice gateway session, specifying whether the session applies to the caller, 
    /// the callee, or both sides.
    /// </summary>
    public enum SessionParty
    {
        /// <summary>
        /// The session pertains only to the caller.
        /// </summary>
        Caller,
        /// <summary>
        /// The session pertains only to the callee.
        /// </summary>
        Callee,
        /// <summary>
        /// The session pertains to both the caller and the callee.
        /// </summary>
        All
    }
}
namespace Ozeki.OzML.ContentProvider
{
    /// <summary>
    /// Provides access to content that is downloaded from a URL or stored locally.
    /// </summary>
    public interface IContentManager
    {
        /// <summary>
        /// Requests the content of the given URL and calls the completed action when the content is available.
        /// </summary>
        UrlContentResult GetContentFromUrl(string contentUrl, Action<ContentFileMetaData> completedAction);
        /// <summary>
        /// Opens a locally stored content file.
        /// </summary>
        System.IO.FileStream GetLocalContent(string file);
        /// <summary>
        /// Gets the size limit of the content that can be requested from a URL.
        /// </summary>
        int UrlContentLimit { get; }
    }

    /// <summary>
    /// Specifies the outcomes of requesting content from a URL and indicates how the content retrieval was handled.
    /// </summary>
    public enum UrlContentResult
    {
        /// <summary>
        /// Indicates that the content to be downloaded has been cached locally and is immediately available. Therefore, 
        /// no additional download step is required, and the content can be accessed directly from the local cache.
        /// </summary>
        CachedContent, 
        /// <summary>
        /// Indicates that the system is in the process of downloading the requested content from the specified URL. This indicates that the download operation is currently underway but has not yet completed. 
        /// The content will be available once the download finishes.
        /// </summary>
        Downloading,
        /// <summary>
        /// Indicates that the attempt to download the requested content has failed. Possible reasons include network issues, 
        /// invalid URLs, or server errors. Note: The UI logs these cases as "not available" the downloading fails because the URL is not available.
        /// </summary>
        DownloadFailed,
        /// <summary>
        /// Indicates that the requested content size exceeds the maximum allowable limit.
        /// </summary>
        FileTooLarge
    }
}
namespace Ozeki.OzML.Messsage
{
    /// <summary>
    /// Pairs sent SMS messages with later delivery reports by message id.
    /// </summary>
    internal interface ISmsDeliveryManager
    {
        /// <summary>
        /// Must be called before the matching DeliveryReceived, or the id has nothing to match
        /// against.
        /// </summary>
        void SmsSent(SmsWithDeliveryUrl msg);

        /// <summary>
        /// Returns the message sent under the given id, so its delivery URL can be used for the
        /// report.
        /// </summary>
        SmsWithDeliveryUrl DeliveryReceived(string id);
    }
}
namespace Ozeki.OzML.RecordWrapper
{
    /// <summary>
    /// Exposes methods for managing a stream recorder, which writes audio data from a stream to a file.
    /// It provides methods to start and stop recording, accesses the handler function for sending audio signals,
    /// and property to determine whether the device is currently recording.
    /// </summary>
    internal interface IStreamRecorder
    {
        /// <summary>
        /// Gets the inner AudioReceiver handler of the IStreamRecorder implementation.
        /// The inner AudioReceiver is responsible to sending samples to the input buffer.
        /// </summary>
        /// <returns>Ozeki.Media.AudioReceiver</returns>
        Ozeki.Media.IAudioReceiver GetInnerHandler();
        /// <summary>
        /// Indicates whether the recorder is currently recording (true) or not (false).
        /// </summary>
        /// <returns>bool whether recording is active or inactive</returns>
        bool Running { get; }

        /// <summary>
        /// Starts the recorder.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the recording.
        /// </summary>
        void Stop();

        /// <summary>
        /// A digitális állomány lezárása.
        /// </summary>
        void Dispose();
    }
}
namespace Ozeki.PBX
{
    /// <summary>
    /// Interface for all other interfaces that are need to raise an internal notification. 
    /// This is used because OzEventNotificationManager singleton object must not be accessible directly in less stable classes.
    /// </summary>
    public interface IOzEventNotificationManager
    {
        /// <summary>
        /// Overloads accept both plain and generic event handlers so any EventArgs type can be
        /// raised through the same manager.
        /// </summary>
        void SendNotification<T>(System.EventHandler eventHandler, object sender, T args) where T : EventArgs;
        void SendNotification<T>(System.EventHandler<T> eventHandler, object sender, T args) where T : EventArgs;
        /// <summary>
        /// Waiting variants take a timeout, presumably in milliseconds, bounding how long the
        /// sender blocks for delivery.
        /// </summary>
        void WaitSendNotification<T>(System.EventHandler eventHandler, object sender, T args, int timeout) where T : EventArgs;
        void WaitSendNotification<T>(System.EventHandler<T> eventHandler, object sender, T args, int timeout) where T : EventArgs;
    }
    public interface IOzExtensionConverter
    {
        Ozeki.VoIP.IPBXSIPClient ConvertExtension(Ozeki.VoIP.IPBXSIPClient extension);
    }
    public interface IOzMainCallGetter
    {
        Ozeki.VoIP.ICall GetMainCall(Ozeki.VoIP.ICall call);
    }
    public interface IOzNotificationManager
    {
        void SendNotification(
            OzNotificationMessageType messageType,
            string sourceName,
            string extraInformation = null);
        /// <summary>
        /// The bool gives the new connection state; extension identifies which entity changed.
        /// </summary>
        void ExtensionStateChanged(bool connected, string extension);
        void OutsideLineStateChanged(bool connected, string extension);
        /// <summary>
        /// Raised for extension and outside line state changes reported through the methods above.
        /// </summary>
        event EventHandler<OzStateChangedEventArgs> EntityStateChanged;
    }
    public interface IOzNumberingService
    {
        /// <summary>
        /// Defaults to Bottom, allocating from the low end of the free number range unless Top is
        /// asked for.
        /// </summary>
        string GetFirstAvailableID(OzNumberAllocateDirection allocateDirection = OzNumberAllocateDirection.Bottom);
    }
    public interface IOzOutsideLineExtension
    {
        string LineId { get; }
        IEnumerable<string> GetPhoneNumbers();
    }
    /// <summary>
    /// Driven by the record-and-play echo test; NextState moves through OzRecordAndPlayStates.
    /// </summary>
    internal interface IOzRecordAndPlayCallHandler
    {
        Ozeki.OzC C { get; }

        void NextState(OzRecordAndPlayStates nextState);
        /// <summary>
        /// Every Connect call should be paired with the matching Disconnect to detach the audio
        /// path when the state ends.
        /// </summary>
        void ConnectSender(Ozeki.Media.IAudioSender sender);
        void DisconnectSender(Ozeki.Media.IAudioSender sender);
        void ConnectReceiver(Ozeki.Media.IAudioReceiver receiver);
        void DisconnectReceiver(Ozeki.Media.IAudioReceiver receiver);
        void SendBeep();
    }
    public interface IOzSipOutsideLine : Ozeki.PBX.IOzOutsideLineExtension
    {
        bool AuthenticationRequired { get; }

        Ozeki.VoIP.AuthenticationResult CheckPassword(Ozeki.VoIP.RequestAuthenticationInfo authInfo);
    }
    /// <summary>
    /// Combines SIP client and outside line roles, so a trunk can be used wherever an outside line
    /// is expected.
    /// </summary>
    public interface IOzSipTrunkExtension : Ozeki.VoIP.ISIPExtension, Ozeki.VoIP.IPBXSIPClient, Ozeki.VoIP.IExtensionBase, Ozeki.VoIP.IUserAgentInstance, Ozeki.VoIP.ISIPClientCommon, Ozeki.PBX.IOzSipOutsideLine, Ozeki.PBX.IOzOutsideLineExtension
    {
        string RemoteHost { get; }
    }
    public interface ISIPExtensionInfo
    {
        string AuthorizationName { get; set; }
        string Password { get; set; }
        string LastIPAddress { get; set; }
        string UserAgentName { get; set; }
    }
    interface IEchoCallHandler
    {
        event EventHandler Completed;
    }
    internal interface IVoiceMailCommand
    {
        void Execute();
        event EventHandler OnCompleted;
    }
    internal enum CallQueueStates
    {
        Initial,
        AllBusy,
        RingTimeout
    }
    public enum NotificationType
    {
        Email,
        SMS,
        Call
    }
    /// <summary>
    /// States run in declared order from WelcomeMessage to Hangup, starting and ending in Init.
    /// </summary>
    internal enum OzRecordAndPlayStates
    {
        // before or after the operation, starts and ends only here
        Init,
        // message: welcome
        WelcomeMessage,
        // record the input
        Record,
        // playback the input
        Playback,
        // messsage: bye
        ByeMessage,
        // hang up the call
        Hangup
    };
}
namespace Ozeki.PBX.Json
{
    /// <summary>
    /// Values are positional; reordering changes the numbers of any stored or serialized state.
    /// </summary>
    public enum OzJson_SessionState
    {
        Ringing,
        Hold,
        Transfer,
        Completed,
        Error,
        InCall,
        Busy,
        Route
    }
}
