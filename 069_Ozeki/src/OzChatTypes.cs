using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// How the chat core of this program takes part in the P2P network: not at all, as a client, or
    /// as a server (OzFeatureP2P.UpgradeToServer / DowngradeFromServer).
    /// </summary>
    public enum OzChatOperationModeType
    {
        Off,
        Client,
        Server
    }

    /// <summary>
    /// Whether a friend lets the other side of a friendship reach him.
    /// </summary>
    public enum OzAccessType
    {
        Allowed,
        Blocked,
        NotDefinedYet,
        Unblocked = Allowed
    }

    /// <summary>
    /// The station's P2P services (directory, domain controller, relay) given to the chat core;
    /// OzFeatureP2PServer (173) is one.
    /// </summary>
    public interface IOzP2P_ServiceProvider
    {
    }

    /// <summary>
    /// Why messages of a conversation were updated (OzConversationMessageManager.OnItemUpdateWithReason).
    /// </summary>
    public enum OzMessageUpdateReason
    {
        Modified,
        Deleted,
        Highlighted,
        Submitted,
        Delivered,
        Viewed,
        SubmitFailed,
        Expired,
        IsReplaced = Modified,
        IsTextModified = Modified,
        IsDeleted = Deleted,
        IsHighlighted = Highlighted,
        IsSubmitted = Submitted,
        IsDeliveredToParticipant = Delivered,
        IsViewed = Viewed,
        IsFailed = SubmitFailed
    }

    /// <summary>
    /// The updated messages and the reason of the update.
    /// </summary>
    public class OzArgsMessageUpdate<T> : EventArgs
    {
        public List<T> Items { get; private set; }
        public OzMessageUpdateReason Object { get; private set; }

        public OzArgsMessageUpdate(List<T> items, OzMessageUpdateReason reason)
        {
            Items = items;
            Object = reason;
        }
    }

    /// <summary>
    /// Highlight set on or taken off a chat message.
    /// </summary>
    public enum OzChatMessageHighlightType
    {
        Highlight,
        hightlight = Highlight,
        reset
    }

    /// <summary>
    /// A file upload of a chat message that failed, with the error text.
    /// </summary>
    public class OzFileUploadFailedArgs : EventArgs
    {
        public string ErrorMessage { get; private set; }
        public OzMessage Message { get; private set; }

        public OzFileUploadFailedArgs(string errorMessage, OzMessage message)
        {
            ErrorMessage = errorMessage;
            Message = message;
        }
    }
}
