/*
 * Converts a chat message into a display component by asking a list of provider functions in order
 * and taking the first non-null result, or else a plain text component built from the message
 * text. One shared instance is created lazily, and its constructor adds the deleted-message and
 * HTML-message providers.
 */
using System;
using System.Collections.Generic;

namespace Ozeki {
  public class OzChatClient_Reg_MessageToGPC {
    private List<Func<OzMessage, OzGPC>> providers;
    private static readonly object _sync = new object();

    private static OzChatClient_Reg_MessageToGPC _instance;

    private void registerDefaultProvides() {
      providers = new List<Func<OzMessage, OzGPC>>();
      // The deleted check is tried before the HTML one, so a removed message shows the removal
      // notice even when it has subject or HTML tags.
      providers.Add(DeletedMessage);
      providers.Add(HtmlMessage);
    }

    public void RegisterProvider(Func<OzMessage, OzGPC> provider) {
      lock (providers) {
        // Inserting at index 0 means the most recently registered provider is tried before all
        // earlier ones and before both defaults.
        providers.Insert(0, provider);
      }
    }

    public OzGPC ToGPC(OzMessage message) {
      lock (providers) {
        foreach (Func<OzMessage, OzGPC> provider in providers) {
          OzGPC gpc = provider(message);
          if (gpc != null) {
            return gpc;
          }
        }
      }
      return OzTextMessage.ContentGPC(message.Text);
    }

    public OzGPC HtmlMessage(OzMessage message) {
      // A message with only a Body tag returns null here and ends up in the plain text fallback.
      if (!message.Tags.ContainsTag("Subject") && !message.Tags.ContainsTag("HtmlBody")) {
        return null;
      }
      string subject = message.Tags.GetTag("Subject");
      string htmlBody = message.Tags.GetTag("HtmlBody");
      string body = message.Tags.GetTag("Body");
      string receiveTime = message.Tags.GetTag("DateReceived");

      if (string.IsNullOrEmpty(subject) && string.IsNullOrEmpty(htmlBody) && string.IsNullOrEmpty(body)) {
        return null;
      }
      OzGPC_List list = new OzGPC_List();
      list.ItemDistance = "5px";
      if(!string.IsNullOrEmpty(receiveTime)) {
        OzGPC_Label receivedTime = new OzGPC_Label(receiveTime);
        receivedTime.CSS.Text.FontStyle = OzFontStyle.Italic;
        receivedTime.CSSUpdate();
        list.Add(receivedTime);
      }
      if (!string.IsNullOrEmpty(subject)) {
        OzGPC_Label subjectLabel = new OzGPC_Label(subject);
        subjectLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
        subjectLabel.CSSUpdate();
        list.Add(subjectLabel);
      }
      // HtmlBody wins over Body; when HtmlBody is empty, Body goes into a plain label, even if
      // only a subject was set and Body is empty.
      if (!string.IsNullOrEmpty(htmlBody)) {
        list.Add(new OzGPC_HtmlRaw("<iframe sandbox style=\"width:100%\" srcdoc=\"" + CyneTraStrings.HtmlSpecialChars(htmlBody, false) + "\"></iframe>"));
      } else {
        list.Add(new OzGPC_Label(body));
      }
      return list;
    }

    public OzGPC DeletedMessage(OzMessage msg) {
      if (!msg.IsDeleted) {
        return null;
      }
      return OzTextMessage.ContentGPC("This message has been removed");
    }

    public static OzChatClient_Reg_MessageToGPC Instance {
      get {
        if (_instance == null) {
          CreateInstance();
        }
        return _instance;
      }
    }

    /// <summary>
    /// Checked outside the lock to skip locking once created, then again inside so two racing
    /// callers build only one instance.
    /// </summary>
    public static void CreateInstance() {
      if (_instance != null) {
        return;
      }
      lock (_sync) {
        if (_instance != null) {
          return;
        }
        _instance = new OzChatClient_Reg_MessageToGPC();
      }
    }

    public OzChatClient_Reg_MessageToGPC() {
      registerDefaultProvides();
    }
  }
}
