/*
 * Describes one download request and holds its result. The caller fills in the request side (Url,
 * PostData, IsFileRequest, caller identifiers), and a provider such as the offline stores fills
 * ResponseBytes or ResponseString. The data-contract members let the item be serialized with its
 * state. CallerDataID and CallerData decide which content a store provider returns.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace Ozeki {

	[DataContract]
	[OzA_NiceTypeName("Download")]
	public class OzDownloadItem : OzManagedItem {
		public const int MaxTries = 3;

		[OzA_List("CreateDate")]
		[DataMember]
		public DateTime CreateDate { get; private set; }
		[OzA_List("Position")]
		[DataMember]
		public int Position { get; set; }

		[OzA_List("URL")]
		[DataMember]
		public string Url { get; set; }

		[DataMember]
		public string PostData;
		[DataMember]
		public bool IsFileRequest;

		/// <summary>
		/// Whether the answer is a file (raw bytes); items made for files say so.
		/// </summary>
		public virtual bool IsFileResponse { get { return IsFileRequest; } }

		/// <summary>
		/// Not a data member, so it is lost when the item is serialized; the same holds for the
		/// progress control.
		/// </summary>
		public OzHttpDownloadParams DownloadParams;

		[OzA_List("Progress", Type = typeof(OzGPC_Container))]
		public OzGPC Progress {
			get {
				// Created on first access and cached in _progress.
				return _progress ?? (_progress = new OzGPC_Progress(100));
			}
		}
		public OzGPC _progress;

		[OzA_List("Tries")]
		[DataMember]
		public int Tries { get; set; }

		[DataMember]
		public bool DownloadInProgress;

		[DataMember]
		public string Hint;

		[DataMember]
		public Dictionary<string, string> ResponseHeaders;

		[DataMember]
		public string ResponseString;

		[DataMember]
		public byte[] ResponseBytes;

		[DataMember]
		public string CallerID;
		[DataMember]
		public string CallerDataID;
		/// <summary>
		/// ConcurrentDictionary contains the caller's data. Can be used instead of or beside of CallerDataID
		/// </summary>
		[DataMember]
		ConcurrentDictionary<string, string> _callerData;

		/// <summary>
		/// ConcurrentDictionary contains the caller's data. Can be used instead of or beside of CallerDataID
		/// </summary>
		public ConcurrentDictionary<string, string> CallerData {
			get {
				// Created lazily, so an item deserialized without caller data still returns a
				// usable empty dictionary.
				return _callerData ?? (_callerData = new ConcurrentDictionary<string, string>());
			}
		}

		public OzDownloadItem() {
			// New items start with the full retry count of MaxTries (3) and a local-time creation
			// stamp.
			Tries = MaxTries;
			CreateDate = DateTime.Now;
		}


		/// <summary>
		/// The base versions only store the payload and never fail: errorMessage is empty and true
		/// is returned.
		/// </summary>
		public virtual bool DownloadComplete(byte[] data, out string errorMessage) {
			errorMessage = "";
			this.ResponseBytes = data;
			return true;
		}

		public virtual bool DownloadComplete(string data, out string errorMessage) {
			errorMessage = "";
			this.ResponseString = data;
			return true;
		}


		#region Events

		public event EventHandler<int> OnPercentChanged;

		/// <summary>
		/// Virtual, so subclasses can add work before or instead of notifying subscribers.
		/// </summary>
		public virtual void CallOnPercentChanged(int percent) {
			OnPercentChanged.Raise(this, percent);
		}

		#endregion

	}

}
