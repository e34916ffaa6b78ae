using System;

namespace Ozeki.Media {

	/// <summary>
	/// Provides data for the SpeakPositionChanged event.
	/// </summary>
	public class SpeakPositionChangedEventArgs : EventArgs {
		/// <summary>
		/// The position of the speak in characters.
		/// </summary>
		public int Position;

		/// <summary>
		/// Creates a new SpeakPositionChangedEventArgs instance.
		/// </summary>
		/// <param name="position">The position of the speak in characters.</param>
		public SpeakPositionChangedEventArgs(int position) {
			// Counted in characters of the spoken text, not in bytes or audio samples.
			Position = position;
		}
	}
}
