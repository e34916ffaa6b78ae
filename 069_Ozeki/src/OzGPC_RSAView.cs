using System.Collections.Generic;

namespace Ozeki {

	/// <summary>
	/// Shows an RSA key in a compact way.
	/// </summary>
	public class OzGPC_RSAView : OzGPC_Label {

		/// <summary> </summary>
		public OzGPC_RSAView(string rsaKey) {
			// The label shows a short form of the key; the tooltip shows the full key split into
			// 36-character lines.
			Text = CyneTraStrings.GetFrontWithDots(rsaKey, 8);
			List<string> list = CyneTraStrings.SplitToSize(rsaKey, 36);
			string rsakeyDisplay = string.Join("\r\n", list);
			OzGPCEx_ToolTip.AddToolTip(this, rsakeyDisplay);
		}
	}
}
