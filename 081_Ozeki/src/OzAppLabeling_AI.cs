/*
 * Supplies the AI app's brand, product name, contact text, description and icons to the labeling
 * base class. It does this as one lazily created shared instance, which OzAppAI.DefaultLabel
 * returns. The version text is worked out from the master version on first read and cached.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[DataContract(Name = "OzAppLabeling_AI", Namespace = "Ozeki")]
public class OzAppLabeling_AI : OzAppLabeling
{
	private static readonly object _sync = new object();

	private static OzAppLabeling_AI _instance;

	string _version;

	public override string BrandName => "OZEKI";
	public override string ProductName => "AI";

	public override Type AppType => typeof(OzAppAI);

	public override string Version
	{
		get
		{
			// A null _version means the version has not been computed yet; after the first read
			// this returns the cached text without another lookup.
			if (_version != null)
				return _version;
			_version = OzFeatureMyComputer.MasterVersion.ToString(3);

			return _version;
		}
	}

	public override string Website => "aichat.example";

	public override string Email => "info@aichat.example";

	public override string ProductDescription =>
		@"Ozeki AI gives you the ability to setup your own AI system. You can use local
                    and online AI models and you can create AI chat bots to chat with them. A built in messaging gateway
                    allows yout to connect your AI chat bots to business systems through voice,chat email or
                    through an API. Take advantage of AI and make your business more efficient.";

	public override string Icon => "OzIcon_tech_support/083-video-call.svg";
	public override string ToolbarImage => "OZEKI_App_image.svg";

	public static OzAppLabeling_AI Instance
	{
		get
		{
			if (_instance == null)
			{
				// Same double-checked locking as OzAppAI.Instance: the lock is only taken while no
				// instance exists.
				lock (_sync)
				{
					if (_instance == null)
					{
						_instance = new OzAppLabeling_AI();
					}
				}
			}

			return _instance;

		}
	}

	private OzAppLabeling_AI()
	{

	}
}
