using System.Xml.Serialization;

namespace Ozeki.OzML.Commands
{
    /// <summary>The outcome of a Call command sent to its finished URL: how the call ended and how long it talked.</summary>
    [XmlRoot("Response")]
    public class OzApi_CommandResult_Call : OzApi_CommandResultStandard
    {
        [OzA_Api_Param("Duration", "Talk time of the call in seconds (0 if it was not answered).", "35", false, false)]
        public int Duration { get; set; }

        [OzA_Api_Param("CallState", "The state the call ended in (e.g. Completed, Busy, RingTimeout).", "Completed", false, false)]
        public string CallState { get; set; }

        public OzApi_CommandResult_Call()
            : base(OzApi_ResponseCodes.Ok) { }

        public OzApi_CommandResult_Call(int duration, string callState)
            : this()
        {
            Duration = duration;
            CallState = callState;
        }
    }
}
