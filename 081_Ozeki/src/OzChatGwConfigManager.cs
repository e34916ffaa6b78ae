
/*
 * Keeps the chat gateway configuration entries as a persistent item manager, exposed through one
 * lazily created Instance that OzAppAI returns as its config manager. Its default entries are a
 * single OzConf_ChatGwSettings. SelectByType finds an entry by its type's nice name.
 */
namespace Ozeki;

[OzA_NiceTypeName("Chat gateway settings", Plural = "Settings")]
[OzA_Icon("OzSystemConfig_icon.svg")]
[OzA_Description("Configure your Chat Gateway")]
public class OzChatGwConfigManager : OzItemManager<OzConf>
{
	private static readonly object _sync = new object();

	private static OzChatGwConfigManager _instance;

	/// <summary>
	/// Gets the single instance of the class.
	/// </summary>
	public static OzChatGwConfigManager Instance
	{
		get
		{
			if (_instance == null)
			{
				lock (_sync)
				{
					if (_instance == null)
					{
						_instance = new OzChatGwConfigManager();
					}
				}
			}

			return _instance;
		}
	}

	public OzChatGwConfigManager()
	{
		Name = "Config";
		ID = "System";
		string[] validDirectories =
		[
			"Config",
			"ChatGateway",
			"setting_"
		];
		// Makes the manager persistent, restricted to the three directory names listed above.
		MakePersistent(validDirectories);
	}

	public override List<OzConf> CreateDefaultEntries()
	{
		return new List<OzConf>()
		{
			new OzConf_ChatGwSettings()
		};
	}

	public T SelectByType<T>() where T : OzConf, new()
	{
		// The lookup key is the type's NiceTypeName, so only an entry stored under that name is
		// found.
		var descr = OzEntityDescription<T>.Get;
		string niceName = descr.NiceTypeName;
		return Select<T>(niceName);
	}
}
