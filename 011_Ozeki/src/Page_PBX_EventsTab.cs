/*
 * Tab control with one event-log tab per registered log source. Sources live in a static
 * dictionary keyed by name and shared by every instance. The first construction fills it with the
 * PBX, SIP, sessions and call-manager sources. Each tab wraps a Page_Events for its source.
 */
using System.Collections.Generic;

namespace Ozeki
{
	[OzA_Icon("Page_Events_icon.svg")]
	[OzA_NiceTypeName("PBX Events")]
	[OzA_Description("View the PBX log messages")]
	public class Page_PBX_EventsTab : OzGPC_TabControl
	{
		private static Dictionary<string, OzLogSource> _logSources;

		public static void RegisterLogSource(string name, OzLogSource logSource)
		{
			if (_logSources == null)
				_logSources = new Dictionary<string, OzLogSource>();

			lock (_logSources)
			{
				// If a name is already present, it keeps its first source and the new one is
				// ignored.
				if (_logSources.ContainsKey(name))
					return;

				_logSources.Add(name, logSource);
			}
		}

		public Page_PBX_EventsTab() : base(TabPosition.Top, OzGPC_TabControl.TabControlStyle.Fullpage, OzContentStoreMode.ClientSide)
		{
			setInitialCSS();

			#region Event page Batch Load
			// The defaults are added only when nothing has been registered yet. If another caller
			// registered a source first, these four are skipped.
			if (_logSources == null)
			{
				RegisterLogSource(@"PBX", OzFeaturePBX.Instance.M.LogSource);
				RegisterLogSource(@"SIP", OzFeaturePBX.Instance.LogSourceSIPTransport);
				RegisterLogSource(@"Sessions", OzFeaturePBX.Instance.LogSourcePBXSessions);
				RegisterLogSource(@"CallManager", OzLogSource.Create(@"PBX.CallManager"));
			}
			#endregion Event page Batch Load

			// Holding the lock while iterating keeps a concurrent RegisterLogSource from changing
			// the dictionary during the enumeration.
			lock (_logSources)
			{
				foreach (var records in _logSources)
				{
					Page_Events pageEvents = new Page_Events(records.Value, 500);
					OzGPC_TabItem pbxTab = new OzGPC_TabItem(records.Key, pageEvents);
					AddTab(pbxTab);
				}
			}
		}

		private void setInitialCSS()
		{
			CSS.Box.Display = BoxDisplay.Grid;
			CSS.Box.Flex = "1";
			CSS.Box.AlignItems = BoxAlignItems.Stretch;
			CSSUpdate();
		}
	}
}
