using System.Runtime.Serialization;

namespace Ozeki.Media {
	/// <summary>
	/// Represents the information about an STT provider's voice.
	/// </summary>
	[DataContract(Name = "VoiceInfo", Namespace = "Ozeki.Media")]
	public class VoiceInfo {
		/// <summary>
		/// Creates a new VoiceInfo instance.
		/// </summary>
		public VoiceInfo() { }

		/// <summary>
		/// Creates a new VoiceInfo instance.
		/// </summary>
		/// <param name="language">The language of the voice.</param>
		/// <param name="name"> The name of the voice.</param>
		public VoiceInfo(string language, string name) {
			// No validation; both values are stored as given and serialized as data members.
			Language = language;
			Name = name;
		}

		/// <summary>
		/// Gets or sets the language of the voice.
		/// </summary>
		[DataMember]
		public string Language { get; set; }

		/// <summary>
		/// Gets or sets the name of the voice.
		/// </summary>
		[DataMember]
		public string Name { get; set; }
	}
}
