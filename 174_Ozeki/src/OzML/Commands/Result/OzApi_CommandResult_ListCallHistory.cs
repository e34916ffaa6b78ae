/*
 * Holds a call-history query result: the total number of matches after filtering, plus a list of
 * OzCallHistoryModel items, serialized under a <Response> root. The converting constructor maps
 * each OzCallHistoryEntry to a model in input order and takes the total as a separate argument.
 * The list length and TotalRecords therefore come from the caller independently.
 * GetExampleXmlResponse gives a fixed sample of the output for documentation.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Ozeki;
using Ozeki.OzML.Models;
using Ozeki.PBX;

namespace Ozeki.OzML.Commands.Result
{
    [XmlRoot("Response")]
    public class OzApi_CommandResult_ListCallHistory : OzApi_CommandResultStandard
    {
        /// <summary>
        /// Set only from the constructor argument; nothing here compares it with Calls.Count, so it
        /// can report more matches than the list holds.
        /// </summary>
        [OzA_Api_Param("TotalRecords", "The total number of calls found in the history after filtering.", "50", true, false)]
        public int TotalRecords { get; set; }

        /// <summary>
        /// The property is called Calls but serializes as &lt;CallHistory&gt; with one &lt;Call&gt;
        /// element per entry.
        /// </summary>
        [XmlArray(ElementName = "CallHistory")]
        [XmlArrayItem(ElementName = "Call")]
        [OzA_Api_Param("Calls", "Between the <Call> nodes the details of a call is shown. There are as many pairs of <Call> nodes as many calls were filtered. The parameters shown between the <Call> nodes are: StartTime, Direction, Source, Destination, State, Dialed, CallerId, Type, CallId.", "", true, false)]
        public List<OzCallHistoryModel> Calls { get; set; }

        /// <summary>
        /// Sets the Ok code; XmlSerializer needs a public parameterless constructor like this one.
        /// </summary>
        public OzApi_CommandResult_ListCallHistory()
            : base(OzApi_ResponseCodes.Ok) { }

        /// <summary>
        /// entries must not be null, because its Count is read before the loop. An empty list gives
        /// an empty Calls list, which serializes as an empty CallHistory element.
        /// </summary>
        public OzApi_CommandResult_ListCallHistory(List<OzCallHistoryEntry> entries, int totalRecords)
            : this()
        {
            // The capacity is set to entries.Count in advance, since the loop adds exactly one
            // model per entry.
            Calls = new List<OzCallHistoryModel>(entries.Count);
            foreach (var entry in entries)
            {
                Calls.Add(new OzCallHistoryModel(entry));
            }
            TotalRecords = totalRecords;
        }

        /// <summary>
        /// Fixed documentation text, kept by hand in line with the XmlArray and XmlArrayItem names
        /// above.
        /// </summary>
        public override string GetExampleXmlResponse()
        {
            return "<?xml version=\"1.0\"?>\r\n" +
                   "<Response xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\r\n" +
                   "  <Code>200</Code>\r\n" +
                   "  <Message>Command successfully executed</Message>\r\n" +
                   "  <TotalRecords>18</TotalRecords>\r\n" +
                   "  <CallHistory>\r\n" +
                   "    <Call>\r\n" +
                   "      <StartTime>2019-04-02 13:03:06</StartTime>\r\n" +
                   "      <Direction>Internal</Direction>\r\n" +
                   "      <Source>102</Source>\r\n" +
                   "      <Destination>106</Destination>\r\n" +
                   "      <CallerId>102</CallerId>\r\n" +
                   "      <Dialed>106</Dialed>\r\n" +
                   "      <State>CalleeHungUp</State>\r\n" +
                   "      <Type>Audio</Type>\r\n" +
                   "      <CallId>1vyT3U</CallId>\r\n" +
                   "    </Call>\r\n" +
                   "    <Call>\r\n" +
                   "      <StartTime>2019-04-02 14:13:26</StartTime>\r\n" +
                   "      <Direction>Internal</Direction>\r\n" +
                   "      <Source>102</Source>\r\n" +
                   "      <Destination>106</Destination>\r\n" +
                   "      <CallerId>102</CallerId>\r\n" +
                   "      <Dialed>106</Dialed>\r\n" +
                   "      <State>CallerHungUp</State>\r\n" +
                   "      <Type>Audio</Type>\r\n" +
                   "      <CallId>R1v3O</CallId>\r\n" +
                   "    </Call>\r\n" +
                   "    <Call>\r\n" +
                   "      <StartTime>2019-04-02 14:44:42</StartTime>\r\n" +
                   "      <Direction>Internal</Direction>\r\n" +
                   "      <Source>102</Source>\r\n" +
                   "      <Destination>106</Destination>\r\n" +
                   "      <CallerId>102</CallerId>\r\n" +
                   "      <Dialed>106</Dialed>\r\n" +
                   "      <State>InCall</State>\r\n" +
                   "      <Type>Audio</Type>\r\n" +
                   "      <CallId>1hfNH</CallId>\r\n" +
                   "    </Call>\r\n" +
                   "  </CallHistory>\r\n" +
                   "</Response>";
        }
    }
}
