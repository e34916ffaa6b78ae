/*
 * Keeps one shared list of factories that build input providers for a conversation's text editor,
 * starting with a built-in emoji replacement factory. Other code adds factories with
 * RegisterProvider and reads them with GetProviders. Both calls lock the list, and GetProviders
 * returns a copy, so a caller can loop over it while other threads register more. The single
 * instance is created on first use under a double-checked lock.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki {
  public class OzChatClient_Reg_InputProviders {
    public delegate IOzInputProvider EditorProvider(OzGPC_Conversation conversation);

    private List<EditorProvider> providers;
    private static readonly object _sync = new object();

    private static OzChatClient_Reg_InputProviders _instance;

    private void registerDefaultProvides() {
      providers = new List<EditorProvider>();
      providers.Add(createSmileIcon);
    }

    public void RegisterProvider(EditorProvider provider) {
      lock (providers) {
        providers.Add(provider);
      }
    }

    public List<EditorProvider> GetProviders() {
      lock (providers) {
        // Returns a copy so the caller can iterate without holding the lock.
        return providers.ToList();
      }
    }

    public static OzChatClient_Reg_InputProviders Instance {
      get {
        if (_instance == null) {
          CreateInstance();
        }
        return _instance;
      }
    }

    public static void CreateInstance() {
      if (_instance != null) {
        return;
      }
      lock (_sync) {
        if (_instance != null) {
          return;
        }
        _instance = new OzChatClient_Reg_InputProviders();
      }
    }

    public OzChatClient_Reg_InputProviders() {
      registerDefaultProvides();
    }

    /// <summary>
    /// Returns null on Android and iOS, so whoever calls the factories must skip null providers.
    /// Elsewhere it builds the emoji replacement from the conversation's own user, the editor's ID
    /// and its balloon list.
    /// </summary>
    private IOzInputProvider createSmileIcon(OzGPC_Conversation conversation) {
      if (CyneTraWindows.IsRunningOnAndroid() || CyneTraWindows.IsRunningOniOS()) {
        return null;
      }
      return new OzGPC_EmojiReplace(conversation.MySelf, conversation.TextEditor.ID, conversation.BalloonList);
    }
  }
}
