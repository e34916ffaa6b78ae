// Part of the stand-in for the Tropo WebAPI C# library (see Tropo.cs).
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace ozDrvTropo.Tropo
{
    /// <summary>
    /// The session object Tropo posts for an incoming message: {"session": {...}}.
    /// </summary>
    public class Session
    {
        public string Id { get; set; }
        public string AccountId { get; set; }
        public string CallId { get; set; }
        public string Timestamp { get; set; }
        public string UserType { get; set; }
        public string InitialText { get; set; }
        public Endpoint From { get; set; }
        public Endpoint To { get; set; }

        public Session( string json )
        {
            var root = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>( json );
            var session = root.ContainsKey( "session" ) ? (Dictionary<string, object>)root[ "session" ] : root;
            Id = Text( session, "id" );
            AccountId = Text( session, "accountId" );
            CallId = Text( session, "callId" );
            Timestamp = Text( session, "timestamp" );
            UserType = Text( session, "userType" );
            InitialText = Text( session, "initialText" );
            From = ReadEndpoint( session, "from" );
            To = ReadEndpoint( session, "to" );
        }

        private static Endpoint ReadEndpoint( Dictionary<string, object> session, string key )
        {
            object value;
            var endpoint = new Endpoint();
            if ( session.TryGetValue( key, out value ) && value is Dictionary<string, object> )
            {
                var fields = (Dictionary<string, object>)value;
                endpoint.Id = Text( fields, "id" );
                endpoint.Name = Text( fields, "name" );
                endpoint.Channel = Text( fields, "channel" );
                endpoint.Network = Text( fields, "network" );
            }
            return endpoint;
        }

        private static string Text( Dictionary<string, object> fields, string key )
        {
            object value;
            return fields.TryGetValue( key, out value ) && value != null ? value.ToString() : null;
        }
    }
}
