/*
 * Serves file manager items over HTTP under the /filemanagerdownload/ prefix. Callers register an
 * item under a URL, and requests are matched by raw URL, with a leading '.' added on both sides so
 * keys agree. An item implementing IOzFMFile is answered from its in-memory FileData; otherwise
 * the file at its AbsolutePath is sent if it exists. A background job scheduled with a six-hour
 * TimeSpan clears all registrations.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
	public class OzHttpRequestFilterStatic_FileDownload : OzHttpRequestFilter
	{
		/// <summary>
		/// Keys always start with '.', matching the normalisation in each method.
		/// </summary>
		private ConcurrentDictionary<string, OzFM> Registrations;
		private static OzHttpRequestFilterStatic_FileDownload _instance;
		public override string Name { get { return "FileManager Download";} }             // this is the name of this service provider
		private static readonly object _sync = new object();
		public const string FileDownloadPrefix = "/filemanagerdownload/";

		public void RegisterContent(string url, OzFM fm)
		{
			lock (_sync)
			{
				if (!url.StartsWith("."))
				{
					//...even if it is the root e.g.: '\'
					url = "." + url;
				}

				// The first registration for a URL wins; later ones are ignored.
				if (Registrations.ContainsKey(url))
				{
					return;
				}

				Registrations.TryAdd(url, fm);
			}
		}

		public void UnRegisterContent(string url)
		{
			lock (_sync)
			{
				if (!url.StartsWith("."))
				{
					//...even if it is the root e.g.: '\'
					url = "." + url;
				}

				if (!Registrations.ContainsKey(url))
				{
					return;
				}

				OzFM removed;
				Registrations.TryRemove(url, out removed);
			}
		}

		public override bool ProcessHttpRequest(IOzHttpListenerContext context)
		{
			if (!context.Request.RawUrl.StartsWith(FileDownloadPrefix))
			{
				return false;
			}
			string url = context.Request.RawUrl;
			// Normalised like RegisterContent, so /filemanagerdownload/x is looked up as
			// ./filemanagerdownload/x.
			if (!url.StartsWith(".")) url = "." + url;

			if (string.IsNullOrEmpty(url))
				return false;

			OzFM fm = null;

			try
			{
				if (!Registrations.ContainsKey(url))
					return false;

				fm = Registrations[url];
			}
			catch
			{
				return false;
			}

			if (fm == null)
				return false;

			var file = fm as IOzFMFile;
			if (file != null)
			{
				// In-memory data is handed out once: FileData is cleared before responding, so a
				// repeat request no longer sees these bytes.
				var data = file.FileData;
				file.FileData = null;
				return OzHttpRequestFilterStaticContent.ResponseFromBytes(context, file.FileName, data);
			}

			var requestedRessourcePath = fm.AbsolutePath;

			if (!File.Exists(requestedRessourcePath))
				return false;

			if (context.Request.RawUrl.StartsWith(FileDownloadPrefix))
				return OzHttpRequestFilterStaticContent.ResponseFromFileResource(context, requestedRessourcePath);

			return false;
		}

		private OzHttpRequestFilterStatic_FileDownload()
		{
			Registrations = new ConcurrentDictionary<string, OzFM>();
			Unregistration();
		}

		private void Unregistration()
		{
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzHttpRequestFilterStatic_FileDownload/Unregistration", () =>
			{
				lock (_sync)
				{
					Registrations.Clear();
				}
			}, new TimeSpan(6, 0, 0));
		}

		/// <summary>
		/// Double-checked lock on the same _sync that guards registrations; construction also
		/// schedules the clearing job.
		/// </summary>
		public static OzHttpRequestFilterStatic_FileDownload Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzHttpRequestFilterStatic_FileDownload();
						}
					}
				}
				return _instance;
			}
		}
	}
}
