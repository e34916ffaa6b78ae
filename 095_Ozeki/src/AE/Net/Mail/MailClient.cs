namespace AE.Net.Mail;

/// <exclude />
public enum AuthMethods
{
    Login,
    CRAMMD5,
    SaslOAuth
}

/// <exclude />
[Flags]
public enum Flags
{
    None = 0,
    Seen = 1,
    Answered = 2,
    Flagged = 4,
    Deleted = 8,
    Draft = 16
}

/// <exclude />
public enum MailPriority
{
    /// <summary>
    /// Values 1, 3 and 5 are out of order, so comparing them numerically orders Low, Normal, High.
    /// </summary>
    Normal = 3,
    High = 5,
    Low = 1
}

/// <summary>
/// Common base interface for MailClients such as IMAP and POP3
/// </summary>
/// <exclude />
public interface IMailClient : IDisposable
{
    /// <summary>
    /// Gets the total number of mail messages
    /// </summary>
    int GetMessageCount();

    /// <summary>
    /// Gets the mail message at the specified index
    /// </summary>
    /// <param name="index">The mail message index starting at 0</param>
    /// <param name="headersonly">True to prevent downloading of the entire message body</param>
    OzMailMessage GetMessage(int index, bool headersonly = false);

    /// <summary>
    /// Gets the mail message with the specified unique ID
    /// </summary>
    /// <param name="uid">The unique ID</param>
    /// <param name="headersonly">True to prevent downloading of the entire message body</param>
    OzMailMessage GetMessage(string uid, bool headersonly = false);

    /// <summary>
    /// Deletes the specified message from the server
    /// </summary>
    /// <param name="uid">The unique ID</param>
    void DeleteMessage(string uid);

    /// <summary>
    /// Delets the specified message from the server
    /// </summary>
    /// <param name="msg">The message to delete</param>
    void DeleteMessage(OzMailMessage msg);

    /// <summary>
    /// Disconnects from the mail server
    /// </summary>
    void Disconnect();

    /// <exclude />
    event EventHandler<WarningEventArgs> Warning;
}
