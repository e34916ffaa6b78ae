/*
 * HTTP filter that serves conversation synchronization queries on URLs starting with "/convsync".
 * The request body is read as text, deserialized from a JSON envelope into an OzConvSyncReq, and
 * dispatched on its ID to one of four handlers. All four read from OzConversationManagerOfRelay:
 * last positions of listed conversations, the messages after a position, the conversations a
 * participant is in, or a conversation's per-participant keys. Each handler produces a response
 * that reply stamps with this station's ID, serializes and writes as UTF-8 JSON. Failures are
 * logged to the file exchange server's log source and answered with 404.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzHttpRequestFilterConversatinSynchronizer : OzHttpRequestFilter
    {
        private static readonly object sync = new object();
        private static OzHttpRequestFilterConversatinSynchronizer _instance;

        public static OzHttpRequestFilterConversatinSynchronizer Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzHttpRequestFilterConversatinSynchronizer();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Private so that the Instance property is the only way to obtain the filter.
        /// </summary>
        private OzHttpRequestFilterConversatinSynchronizer()
        {
        }

        public override string Name
        {
            get
            {
                return "Conversation synchronizer";
            }
        }

        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {
            // Other URLs get false, leaving them to other filters; for /convsync the && runs
            // ProcessRequest, which always returns true, so the request counts as handled even
            // when it fails.
            return context.Request.RawUrl.StartsWith("/convsync")
                && ProcessRequest(context);
        }

        private bool ProcessRequest(IOzHttpListenerContext context)
        {
            try
            {
                // An empty body is answered with 404 before any deserialization is attempted.
                string text = CyneTraStrings.StreamToString(context.Request.InputStream, false);
                if (string.IsNullOrEmpty(text))
                {
                    OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Error, "Error in syncrhonization request. Empty request.");
                    OzHttpRequestFilterStaticContent.Response_404(context);
                    return true;
                }

                // The as cast yields null when the envelope holds some other type, and that case
                // is answered with 404 as well.
                OzConvSyncReq ozP2P_FileUploadReq = OzSerialize.DeserializeJsonEnv(text) as OzConvSyncReq;
                if (ozP2P_FileUploadReq == null)
                {
                    OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Error, "Error in syncrhonization request. Unserializable request.");
                    OzHttpRequestFilterStaticContent.Response_404(context);
                    return true;
                }

                // Any exception from dispatching, handling or replying ends up in the catch below,
                // which logs the message and sends 404.
                dispatchReq(context, ozP2P_FileUploadReq);

            }
            catch (Exception e)
            {
                OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Error, "Error in syncrhonization request. " + e.Message);
                OzHttpRequestFilterStaticContent.Response_404(context);
                return true;

            }

            return true;
        }

        private void reply(IOzHttpListenerContext context, OzConvSyncResp resp)
        {
            // Every response carries this station's ID so the caller can tell which relay
            // answered.
            resp.FromRealyStationID = OzFeatureMyComputer.StationID;
            string text = OzSerialize.SerializeJsonEnvToString(resp, null);
            if(text == null)
            {
                OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Error, "Error in syncrhonization request. Response data is null.");
                OzHttpRequestFilterStaticContent.Response_404(context);
            }
            context.Response.ContentType = "application/json; charset=utf-8";
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            // Closing the response sends it; the handlers themselves never write to the context.
            context.Response.Close();
        }

        private void handleReq_GetConversationKeys(IOzHttpListenerContext context, OzConvSyncReq_GetConversationKeys_Req req, out OzConvSyncResp resp)
        {
            // An unknown conversation gets an empty key array, not an error.
            OzConversation conv = OzConversationManagerOfRelay.Instance[req.ConversationID];
            if (conv == null)
            {
                resp = new OzConvSyncReq_GetConversationKeys_Resp(req.ConversationID, new string[0]);
                return;
            }
            resp = new OzConvSyncReq_GetConversationKeys_Resp(req.ConversationID, conv.KeyPerParticipantArray());

        }

        private void handleReq_GetConversationsOf(IOzHttpListenerContext context, OzConvSyncReq_GetConversationsOf_Req req, out OzConvSyncResp resp)
        {
            // Maps each conversation ID to its last position.
            Dictionary<string, int> convIdToPos = new Dictionary<string, int>();
            // Participants are matched by an OzFriend built from the requested username-at-domain
            // string.
            OzFriend participant = new OzFriend(req.UsernameAtDomain);
            foreach (OzConversation conv in OzConversationManagerOfRelay.Instance.Select().Where(x => x.ParticipantExists(participant)).Query())
            {
                convIdToPos.Add(conv.ID, conv.LastPosition);
            }
            resp = new OzConvSyncReq_GetConversationsOf_Resp(convIdToPos);
        }



        private void dispatchReq(IOzHttpListenerContext context, OzConvSyncReq req)
        {
            OzConvSyncResp resp = null;
            // Each case casts to the request type paired with that ID; a failed cast throws, and
            // ProcessRequest catches it and answers 404.
            switch (req.ID)
            {
                case "e667a098-756f-47ae-9743-efdf41f66ebd":
                    handleReq_GetPositions(context, (OzConvSyncReq_GetPositions_Req)req, out resp);
                    break;
                case "d47ce497-92dc-4170-88a9-ec0f7808c444":
                    handleReq_GetConverstaions(context, (OzConvSyncReq_GetConversation_Req)req, out resp);
                    break;
                case "336fefad-7811-4164-a3c9-314d9580dbce":
                    handleReq_GetConversationsOf(context, (OzConvSyncReq_GetConversationsOf_Req)req, out resp);
                    break;
                case "b199b4d3-1ecf-40c9-8bfa-40b9af92ab23":
                    handleReq_GetConversationKeys(context, (OzConvSyncReq_GetConversationKeys_Req)req, out resp);
                    break;

            }
            reply(context, resp);
        }

        private void handleReq_GetPositions(IOzHttpListenerContext context, OzConvSyncReq_GetPositions_Req req, out OzConvSyncResp resp)
        {
            Dictionary<string, int> convIdToPos = new Dictionary<string, int>();
            // IDs that the relay does not know are skipped. For example, a request for A, B and C
            // where B is unknown returns positions only for A and C.
            foreach (var convID in req.ConversationIDs)
            {
                OzConversation conv = OzConversationManagerOfRelay.Instance[convID];
                if (conv == null) continue;
                convIdToPos.Add(convID, conv.LastPosition);
            }
            resp = new OzConvSyncReq_GetPositions_Resp(convIdToPos);
        }

        private void handleReq_GetConverstaions(IOzHttpListenerContext context, OzConvSyncReq_GetConversation_Req req, out OzConvSyncResp resp)
        {
            List<OzMessage> messageList = new List<OzMessage>();
            OzConversation conv = OzConversationManagerOfRelay.Instance[req.ConversationID];
            // Messages are fetched only when the conversation has moved past the caller's
            // position. With LastPosition 10, a FromPosition of 10 returns an empty array, while a
            // FromPosition of 7 returns what GetSortedMessageList(7) yields.
            if (conv != null && conv.LastPosition > req.FromPosition)
            {
                messageList = conv.GetSortedMessageList(req.FromPosition);
            }
            resp = new OzConvSyncReq_GetConversation_Resp(messageList.ToArray());
        }

    }
}
