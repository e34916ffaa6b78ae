namespace Ozeki;
using System.Runtime.Serialization;

/// <summary>
/// Routing condition that matches while a chosen connection is not connected, so messages can be
/// sent another way while it is offline.
/// </summary>
[OzA_NiceTypeName("Connection offline")]
[OzA_Icon("OzOffline.png")]
[OzA_Description("Use this route while the selected connection is offline.")]
[OzA_FormHeader(DescriptionLabel = "Use this route while the selected connection is offline.")]
[DataContract(Name = "OzRoutingCondition_ConnectionOffline", Namespace = "Ozeki")]
public class OzRoutingCondition_ConnectionOffline : OzRoutingCondition {
    /// <summary>
    /// ID of the watched connection.
    /// </summary>
    [OzA_Form("ConnectionOffline", Order = 65, Label = "Connection", GroupBox = "Connection",
        Type = typeof(OzGPC_ComboBox_Connection_ForRouteSelection),
        Description = "This route will be used if the following connection is offline: ",
        TabPage = "General")]
    [DataMember]
    public string? ConnectionID { get; set; }

    protected override string GetName() {
        if (string.IsNullOrEmpty(ConnectionID)) {
            return "No connection is selected.";
        }
        return "Connection offline: " + ConnectionID;
    }

    /// <summary>
    /// A connection that no longer exists counts as offline.
    /// </summary>
    public override bool Match(OzMessage env) {
        if (string.IsNullOrEmpty(ConnectionID)) {
            return false;
        }
        OzC c = OzConnectionManager.Instance[ConnectionID];
        return c == null || c.ConnectionState != OzConnectionState.Connected;
    }

    public override bool Configured() {
        return !string.IsNullOrEmpty(ConnectionID);
    }
}
