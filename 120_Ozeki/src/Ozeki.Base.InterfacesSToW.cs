/*
 * Declares the base contracts, from S to W, for SMS connections, sound, static content, tags,
 * two-factor tokens, web requests and websocket client management. Most of them expose one
 * capability.
 */
namespace Ozeki;

public interface IOzSMSConnection
{
    OzLogSource LogSource { get; }

    string Name { get; }
}

public interface IOzSoftwareVersion
{
	string GetVersionDescriptor();
}

public interface IOzSoundPlayer : IDisposable
{
	void PlayAudio(string path);

	void PlayDefaultAudio();
}

public interface IOzStaticContentProvider : IDisposable
{
	OzEmbeddedResource GetStaticContent(IOzHttpListenerContext context, string url);
}

/// <summary>
/// It has no access modifier, so this interface is internal to its assembly.
/// </summary>
interface IOzTabControlProvider
{
    OzGPC_TabControl TabControl { get; set; }
}

public interface IOzTagProvider
{
	string MessageText { get; }

	/// <summary>
	/// Tags is a ConcurrentDictionary, so it can be read and written from several threads at once.
	/// </summary>
	System.Collections.Concurrent.ConcurrentDictionary<string, string> Tags { get; }

	void ToTags();

	void FromTags();
}

public interface IOzTestFormProvider
{
	OzGPC GetTestGPC();
}

public interface IOzTwoFactorTokenProvider
{
	OzTwoFactorProviderType Type { get; }

	/// <summary>
	/// All three token methods report failure detail through an out string as well as returning a
	/// bool.
	/// </summary>
	bool GenerateToken(OzC user, string password, string userProvidedTarget, out string errorMessage);

	bool ValidateToken(OzC user, string password, string token, out string errorMessage);

	bool CanGenerateToken(OzC user, string password, out string hint);
}

public interface IOzValidItem
{
	bool IsValid();
}

public interface IOzWebRequestExecutor
{
	System.Net.WebResponse ExecuteRequest(System.Net.WebRequest request);

	void ManageRequestTimeout(System.Net.WebClientEx client);
}

public interface IOzWebsocketClient_Manager
{
	void Add(OzP_WebsocketClientDotNet item);

	/// <summary>
	/// By default, removing an item also disposes it unless the caller passes false.
	/// </summary>
	bool Remove(OzP_WebsocketClientDotNet item, bool DisposeAfterRemove = true);

	bool ContainsKey(string ID);
}
