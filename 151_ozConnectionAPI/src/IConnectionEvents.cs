using CyneTra;

namespace ozConnectionAPI {
    // simplifying connection events
    public interface IConnectionEvents {

        // events that relate to server startup or shut down

        // this event is called straight after the assembly is loaded.
        // it should  be used to create instances of persistent objects required by the connection class.
        // because this event occurs BEFORE the connection is fully instantiated,
        // reference to the server object is not available in this event handler.
        void DoAssemblyLoaded(string assemblyPath);
        /// <summary>
        /// Hands the host to the connection; handlers that use the server are only valid after this
        /// call.
        /// </summary>
        void DoInit(IConnection myServer);
        void OnShutdown();

        // this event is called to get the name of the connection
        // The Name is used to build connection title appearing in UI
        string OnGetNiceName();

        // This function is called to display the connection description 
        // used to form a list of all connections installed on the server.
        OzConnectionDescription OnGetDescription();

        // these functions represent events that relate to the connection configuration
        System.Windows.Forms.Form OnGetConfigformControl();
        string OnGetConfigFormControlName();

        // these functions represent events when connections are established or are about to be established
        // different connection types may override these functions to perform their own connection types.
        int OnConnect();
        void OnDisconnect();

        // these functions represent events for sending and receiving messages
        // different connection types may override these functions for specific activity
        // during the transmission process, for example, preparing for setting up a modem call.
        bool SendTextAsBinary();
        bool SendMultipartTextAsBinary();
        bool SendUnicodeTextAsBinary();
        bool SendSegmented();

        /// <summary>
        /// Returns one of the SUBMIT_ constants from OzConnectionEventsImpl; SUBMIT_WAITFORRESULT
        /// defers the outcome.
        /// </summary>
        int OnSubmit(OzConnectionSMS sms, ref int errorCode, ref string errorMessage);

        // These events represent general events used for manipluating the configuraiton at connection start up
        void OnConfigure(ozHashtable settings, System.Text.StringBuilder errors);

        // This event is used to make periodic checks for new messages
        void OnPoll();

        void OnStart();

        /// <summary>
        /// AllowedByAll is read-only here; the base class sets it only through its protected
        /// setter.
        /// </summary>
        bool AllowedByAll { get; }
        bool AllowedInTrial { get; }

    }
}
