/*
 * Contract for a download backend: Download starts an item, and progress arrives as started,
 * complete and failed events; a failure carries an extra string.
 */
using System;
using Ozeki;

namespace Ozeki
{
	public interface IOzDownloadProvider
	{
		void Download(OzDownloadItem item);

		event EventHandler<OzEventArgs<OzDownloadItem>> OnDownloadStarted;

		event EventHandler<OzEventArgs<OzDownloadItem>> OnDownloadComplete;

		event EventHandler<OzEventArgs<OzDownloadItem, string>> OnDownloadFailed;
	}
}
