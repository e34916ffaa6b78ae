/*
 * Provides a text-command handler for a buzzer, along with note data. In checks a message string,
 * and if the string contains "beep" anywhere, it calls the handler's Beep while holding a lock on
 * that handler. Separately, a table maps note names such as "G#4" to integer frequencies.
 * TryConvertNote looks names up in that table without regard to case. HungarianAnthem is a
 * sequence of note names and durations, and every name in it is a key in the table.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ozeki;

public class OzMH_Buzzer
{
	/// <summary>
	/// Entries are ordered pairs of note name and duration. Every duration is a multiple of 333
	/// (333, 666, 999, 1332, 2664), so a 999 entry lasts three times as long as a 333 one.
	/// </summary>
	public static readonly List<KeyValuePair<string, ushort>> HungarianAnthem = new()
	{
		new KeyValuePair<string, ushort>("E4", 999),
		new KeyValuePair<string, ushort>("F4", 333),
		new KeyValuePair<string, ushort>("G4", 666),
		new KeyValuePair<string, ushort>("C5", 666),
		new KeyValuePair<string, ushort>("G4", 666),
		new KeyValuePair<string, ushort>("F4", 666),
		new KeyValuePair<string, ushort>("E4", 1332),
		new KeyValuePair<string, ushort>("A4", 666),
		new KeyValuePair<string, ushort>("G4", 666),
		new KeyValuePair<string, ushort>("F4", 666),
		new KeyValuePair<string, ushort>("E4", 666),
		new KeyValuePair<string, ushort>("D4", 666),
		new KeyValuePair<string, ushort>("E4", 666),
		new KeyValuePair<string, ushort>("F4", 1332),
		new KeyValuePair<string, ushort>("D4", 999),
		new KeyValuePair<string, ushort>("E4", 333),
		new KeyValuePair<string, ushort>("F4", 666),
		new KeyValuePair<string, ushort>("D5", 666),
		new KeyValuePair<string, ushort>("F4", 666),
		new KeyValuePair<string, ushort>("E4", 666),
		new KeyValuePair<string, ushort>("D4", 1332),
		new KeyValuePair<string, ushort>("G4", 666),
		new KeyValuePair<string, ushort>("F4", 666),
		new KeyValuePair<string, ushort>("E4", 666),
		new KeyValuePair<string, ushort>("D4", 666),
		new KeyValuePair<string, ushort>("C4", 666),
		new KeyValuePair<string, ushort>("D4", 666),
		new KeyValuePair<string, ushort>("E4", 1332),
		new KeyValuePair<string, ushort>("C5", 999),
		new KeyValuePair<string, ushort>("B4", 333),
		new KeyValuePair<string, ushort>("A4", 666),
		new KeyValuePair<string, ushort>("G#4", 666),
		new KeyValuePair<string, ushort>("A4", 666),
		new KeyValuePair<string, ushort>("B4", 666),
		new KeyValuePair<string, ushort>("E4", 1332),
		new KeyValuePair<string, ushort>("E5", 999),
		new KeyValuePair<string, ushort>("D5", 333),
		new KeyValuePair<string, ushort>("C5", 666),
		new KeyValuePair<string, ushort>("B4", 666),
		new KeyValuePair<string, ushort>("C5", 666),
		new KeyValuePair<string, ushort>("D5", 666),
		new KeyValuePair<string, ushort>("G4", 1332),
		new KeyValuePair<string, ushort>("F5", 999),
		new KeyValuePair<string, ushort>("E5", 333),
		new KeyValuePair<string, ushort>("D5", 666),
		new KeyValuePair<string, ushort>("C5", 666),
		new KeyValuePair<string, ushort>("B4", 999),
		new KeyValuePair<string, ushort>("A4", 333),
		new KeyValuePair<string, ushort>("G4", 666),
		new KeyValuePair<string, ushort>("F4", 666),
		new KeyValuePair<string, ushort>("E4", 666),
		new KeyValuePair<string, ushort>("E4", 666),
		new KeyValuePair<string, ushort>("D4", 666),
		new KeyValuePair<string, ushort>("D4", 333),
		new KeyValuePair<string, ushort>("E4", 333),
		new KeyValuePair<string, ushort>("C4", 2664),

	};
	/// <summary>
	/// Keys are an uppercase letter, an optional '#', then an octave from 4 to 6. There are no
	/// flats and no E#/B# keys, so those names fail lookup. All values fit in a ushort; the largest
	/// is 1976.
	/// </summary>
	public static Dictionary<string, int> NotesAndFrequencies = new()
	{
		// 🎵 Octave 4 (Middle C = C4)
		{ "C4", 262 },   { "D4", 294 },   { "E4", 330 },   { "F4", 349 },   { "G4", 392 },   { "A4", 440 },   { "B4", 494 },

		// 🎵 Octave 5 (One octave higher)
		{ "C5", 523 },   { "D5", 587 },   { "E5", 659 },   { "F5", 698 },   { "G5", 784 },   { "A5", 880 },   { "B5", 988 },

		// 🎵 Octave 6 (Higher)
		{ "C6", 1047 },  { "D6", 1175 },  { "E6", 1319 },  { "F6", 1397 },  { "G6", 1568 },  { "A6", 1760 },  { "B6", 1976 },

		// ♯ Sharps (in Octave 4)
		{ "C#4", 277 },  { "D#4", 311 },  { "F#4", 370 },  { "G#4", 415 },  { "A#4", 466 },

		// ♯ Sharps (in Octave 5)
		{ "C#5", 554 },  { "D#5", 622 },  { "F#5", 740 },  { "G#5", 831 },  { "A#5", 932 },

		// ♯ Sharps (in Octave 6)
		{ "C#6", 1109 }, { "D#6", 1245 }, { "F#6", 1480 }, { "G#6", 1661 }, { "A#6", 1865 },

	};
	
	public static OzProcResult In(IOzMH_Buzzer c, string stringRep)
	{
		// Null or empty text is reported as not handled without taking the lock.
		if(string.IsNullOrEmpty(stringRep))
			return OzProcResult.MessageNotHandled;
		if(handle_Beep(c, stringRep))
			return OzProcResult.MessageHandled;
		return OzProcResult.MessageNotHandled;
	}

	public static string GetHelp()
	{
		// The help text carries HTML bold tags and CRLF line breaks.
		return "\r\n<B>beep</B> - Play sound\r\n";
	}

	private static bool handle_Beep(IOzMH_Buzzer c, string stringRep)
	{
		lock(c)
		{
			// The pattern is unanchored, so any text containing "beep" in any case triggers it,
			// e.g. "BEEP twice" or "nobeeping".
			if(Regex.Match(stringRep, @"beep", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Success)
			{
				// Beep runs while the lock on c is held, so other callers locking the same c wait
				// for it.
				c.Beep();
				return true;
			}
			return false;
		}
	}
	
	public static bool TryConvertNote(string note, out ushort frequency)
	{
		// Uppercasing lets "g#4" match the "G#4" key and yield 415; a null note throws here.
		var normalized = note.ToUpperInvariant();
		// check in octave map
		if(NotesAndFrequencies.TryGetValue(normalized, out var value))
		{
			frequency = (ushort)value;
			return true;
		}
		
		// Unknown names leave frequency at 0 and return false.
		frequency = (ushort)0u;
		return false;
		
	}
}
