/*
 * Holds the active-call listing result, which XmlSerializer writes under a <Response> root with
 * the inherited status fields and an <ActiveCalls> list of <Call> items built from
 * OzActiveCallModel. The parameterless constructor sets the Ok code and is also the one
 * XmlSerializer needs. The list constructor chains to it and stores the list it is given.
 * GetExampleXmlResponse returns a fixed sample of the serialized shape for the documentation.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Ozeki.OzML.Models;

namespace Ozeki.OzML.Commands.Result
{
    /// <summary>
    /// Names the root element Response instead of the class name, the same as the other command
    /// results.
    /// </summary>
    [XmlRoot("Response")]
    public class OzApi_CommandResult_ListActiveCalls : OzApi_CommandResultStandard
    {
        /// <summary>
        /// XmlArray names the wrapper element and XmlArrayItem names each entry, producing
        /// &lt;ActiveCalls&gt;&lt;Call&gt;…&lt;/Call&gt;&lt;/ActiveCalls&gt;.
        /// </summary>
        [XmlArray(ElementName = "ActiveCalls")]
        [XmlArrayItem(ElementName = "Call")]
        [OzA_Api_Param("ActiveCalls", "It contains <Call> nodes. Between the <Call> nodes the details of a call is shown. There are as many pair of nodes as many active calls in progress. The parameters shown between the nodes are: CallId, Source, CallerId, Destination, CallerDialed, CalleeDialed, StartTime, RingDuration, TalkDuration and CallState.", "", true, false)]
        public List<OzActiveCallModel> ActiveCalls { get; set; }

        public OzApi_CommandResult_ListActiveCalls()
            : base(OzApi_ResponseCodes.Ok) { }

        /// <summary>
        /// Stores the caller's list reference without copying it, so later changes to that list
        /// appear in the serialized output.
        /// </summary>
        public OzApi_CommandResult_ListActiveCalls(List<OzActiveCallModel> activeCalls)
            :this()
        {
            ActiveCalls = activeCalls;
        }

        /// <summary>
        /// Hand-written text rather than serializer output, so it has to be kept in step with the
        /// property names and attributes by hand.
        /// </summary>
        public override string GetExampleXmlResponse()
        {
            return "<?xml version=\"1.0\"?>\r\n" +
                   "<Response xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\r\n" +
                   "  <Code>200</Code>\r\n" +
                   "  <Message>Command successfully executed</Message>\r\n" +
                   "  <ActiveCalls>\r\n" +
                   "    <Call>\r\n" +
                   "      <CallId>1vQHKd</CallId>\r\n" +
                   "      <Source>103</Source>\r\n" +
                   "      <CallerId>103</CallerId>\r\n" +
                   "      <Destination>101</Destination>\r\n" +
                   "      <CallerDialed>101</CallerDialed>\r\n" +
                   "      <CalleeDialed>101</CalleeDialed>\r\n" +
                   "      <StartTime>2019-04-09 10:34:07</StartTime>\r\n" +
                   "      <RingDuration>0.749</RingDuration>\r\n" +
                   "      <TalkDuration>0.000</TalkDuration>\r\n" +
                   "      <CallState>Ringing</CallState>\r\n" +
                   "    </Call>\r\n" +
                   "    <Call>\r\n" +
                   "      <CallId>1zS1b3</CallId>\r\n" +
                   "      <Source>104</Source>\r\n" +
                   "      <CallerId>104</CallerId>\r\n" +
                   "      <Destination>105</Destination>\r\n" +
                   "      <CallerDialed>105</CallerDialed>\r\n" +
                   "      <CalleeDialed>105</CalleeDialed>\r\n" +
                   "      <StartTime>2019-04-09 10:35:32</StartTime>\r\n" +
                   "      <RingDuration>2.351</RingDuration>\r\n" +
                   "      <TalkDuration>3.056</TalkDuration>\r\n" +
                   "      <CallState>InCall</CallState>\r\n" +
                   "    </Call>\r\n" +
                   "  </ActiveCalls>\r\n" +
                   "</Response>";
        }
    }
}
