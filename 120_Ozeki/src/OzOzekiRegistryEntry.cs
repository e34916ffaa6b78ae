namespace Ozeki
{
	/// <summary>
	/// Registry entry that can be downloaded from the OzekiRegistry Feature
	/// </summary>
	public class OzOzekiRegistryEntry : OzManagedItem
	{
		/// <summary>
		/// Key is an alias for ID, so setting Key changes the item's identity.
		/// </summary>
		public string Key { get { return ID; } set { ID = value; } }
		public string Name;
		public string Description;
		public string DefaultValue;
		public string DownloadedValue;
		public string ConfiguredValue;

		public string CurrentValue()
		{
			// A configured value takes priority over a downloaded one, and that over the default;
			// empty strings count as unset.
			if (!string.IsNullOrEmpty(ConfiguredValue)) return ConfiguredValue;
			if (!string.IsNullOrEmpty(DownloadedValue)) return DownloadedValue;
			return DefaultValue;
		}
	}
}
