/*
 * Connects incoming SMS messages to a user-supplied PHP script run as a separate process. Each
 * non-system message reaching In is serialized to JSON, escaped for the command line and passed as
 * an argument to the PHP executable named in the configuration. The script file is kept on disk by
 * HandleOnUpdated, so it has to have been written before messages arrive. Any JSON the script
 * prints is read back as a message and sent out. OzFeaturePHP registers the connection type, and
 * Loader_PHP adds that feature to the feature manager.
 */
using Newtonsoft.Json;
using Ozeki.Libs.Rtf;
using Ozeki.Libs.Rtf.ControlCodes;
using Ozeki.Libs.Rtf.Elements;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Ozeki {
/* <summary>
You may write a script, that allows you to run PHP code when an SMS message arrives.
This script can implement any logic to do various tasks with the incoming messages,
and optionally send response SMS messages.
</summary> */
[OzA_NiceTypeName("PHP")]
[OzA_Icon("PHPTypeIcon.svg", Mini16x16="PHPMiniIcon.svg")]
[OzA_FormHeader(DescriptionLabel="You may write a script, that allows you to run PHP code when an SMS message arrives. This script can implement any logic to do various tasks with the incoming messages, and optionally send response SMS messages.")]
[OzA_Description(Description="You may write a script, that allows you to run PHP code when an SMS message arrives. This script can implement any logic to do various tasks with the incoming messages, and optionally send response SMS messages.", DescriptionTitle="Incoming message processing and autoresponding services", Order=95)]
[DataContract(Name="OzC_PHP", Namespace="Ozeki")]
public class OzC_PHP : OzC, IOzSMSApplication, IOzMonitored, IOzUpdateNotification {
    private const string Desc = @"You may write a script, that allows you to run PHP code when an SMS message arrives. This script can implement any logic to do various tasks with the incoming messages, and optionally send response SMS messages.";

    protected override void CreatePowers() {
        base.CreatePowers();
        //
        // Messaging Related
        //
        CreatePower(typeof(OzPowerFolderListNice));
        CreatePower(typeof(OzPowerMessaging_MPM));
        CreatePower(typeof(OzPowerMessaging_Odometer));
        CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
    }

    public override OzConnectionMode ConnectionMode {
        get { return OzConnectionMode.Master; }
    }

    /// <summary>
    /// The `as` cast yields null if Config holds some other configuration type.
    /// </summary>
    public OzConf_C_PHP ConnectionConfig {
        get { return Config as OzConf_C_PHP; }
    }

    protected override void CreateDefaultConfig() {
        Config = new OzConf_C_PHP();
    }

    /// <summary>
    /// Characters stripped from both ends of the script output, including carriage returns and line
    /// feeds, so stray leading or trailing bytes do not break JSON parsing.
    /// </summary>
    private static char[] _trimChars = "ď»ż\r\n".ToArray();

    /// <summary>
    /// System messages are passed back as OK without running the script. Other messages only queue
    /// the script run, so the base result is returned without waiting for the PHP process.
    /// </summary>
    public override OzProcResult In(OzMessageDeliveryTask task) {
        if (task.Message.IsSystemMessage()) return OzProcResult.OK;
        processMessage(task);
        return base.In(task);
    }

    static string _dataDir = Path.Combine(
        ZenbeNex.DataDir, "Communication", "PHP");

    /// <summary>
    /// The message is serialized and escaped on the caller's thread. Launching PHP, reading its
    /// output and sending any reply happen later in the queued action, so failures there are only
    /// logged.
    /// </summary>
    void processMessage(OzMessageDeliveryTask task) {
        string jsonMessage = JsonConvert.SerializeObject(task.Message);
        jsonMessage = escapeArgument(jsonMessage);
        RunOnMainThreadAsync("OzC_PHP/processMessage", () => {
            // The escaped JSON is wrapped in double quotes, which is why escapeArgument doubles
            // backslashes before quotes and at the end.
            var arguments = "-f \"" + ScriptFile() + "\" " + "\"" + jsonMessage + "\"";
            var exePath = ConnectionConfig.PathExe;
            // A missing executable aborts this message only, with an error in the log.
            if (!ZenbeNex.FileExists(exePath)) {
                OzLogger.Log(LogSource, LogLevel.Error, "File " + exePath + " doesn't exist.");
                return;
            }

            var response = OzProcess.OzExecuteAndLog(exePath, arguments, int.MaxValue, false);

            response = response.Trim(_trimChars);
            // Every "[]" in the output is rewritten to "{}" before deserializing, including any
            // that appear inside string values.
            response = response.Replace("[]", "{}");

            // Empty output, for example when the script echoes nothing, produces a warning and no
            // outgoing message.
            if (string.IsNullOrEmpty(response)) {
                OzLogger.Log(LogSource, LogLevel.Warning, "The response is empty!");
                return;
            }

            try {
                // Output that is not valid message JSON throws here and is logged instead of being
                // sent.
                var newMessage = JsonConvert.DeserializeObject<OzMessage>(response);
                Msg.Out(newMessage);
            } catch (Exception ex) {
                OzLogger.Log(LogSource, LogLevel.Error, "Exception: " + ex.Message);
            }
        });
    }

    /// <summary>
    /// Escapes a string so it survives as one double-quoted command-line argument. A run of n
    /// backslashes followed by a quote becomes 2n+1 backslashes plus the quote, and other backslash
    /// runs are copied unchanged. For example, a\"b becomes a\\\"b.
    /// </summary>
    static string escapeArgument(string value) {
        var sb = new StringBuilder();
        int backslashes = 0;
        foreach (char c in value) {
            if (c == '\\') {
                backslashes++;
                continue;
            }
            if (c == '"') {
                sb.Append('\\', backslashes * 2 + 1);
            } else {
                sb.Append('\\', backslashes);
            }
            sb.Append(c);
            backslashes = 0;
        }
        // Trailing backslashes are doubled so they cannot escape the closing quote added in
        // processMessage. For example, ab\ becomes ab\\.
        sb.Append('\\', backslashes * 2);
        return sb.ToString();
    }

    /// <summary>
    /// The file name depends on the connection's Name, so every connection instance gets its own
    /// script under the shared data directory.
    /// </summary>
    string ScriptFile() {
        return Path.Combine(_dataDir, Name + ".PHP");
    }

    /// <summary>
    /// Adding, updating or reconfiguring the connection rewrites the script file from the
    /// configuration, and deletion removes it. Other event types leave the file alone.
    /// </summary>
    protected override bool HandleOnUpdated(OzUpdateEventType type) {
        bool result = base.HandleOnUpdated(type);
        switch (type) {
            case OzUpdateEventType.Added:
            case OzUpdateEventType.Updated:
            case OzUpdateEventType.Configuration: {
                var script = ConnectionConfig.Script;
                ZenbeNex.WriteFile(ScriptFile(), script);
                break;
            }
            case OzUpdateEventType.Deleted: {
                ZenbeNex.DeleteFile(ScriptFile());
                break;
            }
        }
        return result;
    }
}

/* <summary>
Feature definition
</summary>
*/
[OzA_NiceTypeName("PHP")]
public class OzFeaturePHP : OzFeature {
    private OzFeaturePHP() { }

    /* <summary>
    Happens the first time the feature is required
    by the system.
    </summary>
    */
    protected override void DoRegisterTypes() {
        // Registers the connection under both the SMS application selector and the application
        // selector.
        OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_PHP));
        OzTypeSelector_Reg<OzC_Application>.RegisterType(typeof(OzC_PHP));
    }

    protected override OzFeature[] DoGetDependencies() {
        return new OzFeature[] { };
    }

    /// <summary>
    /// Read by the OzConf_C_PHP constructor on Windows. Changing it afterwards does not alter
    /// configurations that already exist.
    /// </summary>
    public static string PHPPathExe;

    #region Singleton implementation

    static OzFeaturePHP _instance;
    static readonly object _sync = new object();

    /// <summary>
    /// Double-checked locking gives one shared instance. The private constructor leaves this
    /// property as the only way to create one.
    /// </summary>
    public static OzFeaturePHP Instance {
        get {
            if (_instance == null) {
                lock (_sync) {
                    if (_instance == null) {
                        _instance = new OzFeaturePHP();
                    }
                }
            }
            return _instance;
        }
    }

    #endregion
}

/* <summary>
Class for loading feature.
</summary>
*/
public class Loader_PHP : OzLoader {
    public override void CreateTypes(object context) {
    }

    public override void CreateFeatures(object context) {
        // Only the feature is added here. The connection type itself is registered when the
        // feature's DoRegisterTypes runs.
        OzFeatureManager.Instance.Add(OzFeaturePHP.Instance);
    }

    public override void CreateApps(object context) {
    }
}
}
