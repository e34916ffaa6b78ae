/*
 * Builds a web list that shows the performance text of the host's current protocol layer and of
 * every layer beneath it. The inner list is cleared and rebuilt on each full render and each ajax
 * update, so it shows the layer chain as it is at request time. With no current layer the list
 * stays empty.
 */
using System;
using Ozeki;

namespace Ozeki {
	public class OzGPC_ProtocolPerformanceMonitor : OzGPC_List {

		private IOzPHost C;
		private OzGPC_List statView;


		public OzGPC_ProtocolPerformanceMonitor(IOzPHost c) {
			C = c;

			statView = new OzGPC_List();
			statView.ItemDistance = "3px";
			updateStats();


			this.Add(statView);

		}



		private void updateStats() {
			statView.Clear();


			OzP p = C.CurrentP();

			if (p == null)
				return;

			createStatsForLayer(p);

			statView.Refresh();
		}

		private void createStatsForLayer(OzP p) {
			statView.Add(new OzGPC_HR("100%", "1px"));
			statView.Add(new OzGPC_Label(p.ToString()));
			// The label renders as HTML, so CRLF line breaks are turned into break tags to keep
			// the text on separate lines.
			statView.Add(new OzGPC_Label(p.GetPerformanceInfo().Replace("\r\n", "<BR>"), OzGPC_Label.ContentMode.HTML));

			// Recursion walks down the stack until a layer has nothing below it, giving one block
			// per layer, top first.
			if (p.LayerBelow != null) {
				createStatsForLayer(p.LayerBelow);
			}


		}


		public override void IndexB(OzHttpRequestParams r) {
			updateStats();

			base.IndexB(r);
		}

		protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams r) {
			updateStats();

			base.IndexAjax_UpdateIfNeeded(r);
		}


	}
}
