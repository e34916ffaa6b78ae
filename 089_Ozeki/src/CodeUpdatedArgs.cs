using System;

namespace Ozeki;

/// <summary>
/// Event arguments carrying the current code of the editor
/// </summary>
public class CodeUpdatedArgs : EventArgs
{
	/// <summary>
	/// Editor text as it was when the event was raised; set only by the constructor.
	/// </summary>
	public string CodeString { get; private set; }

	public CodeUpdatedArgs(string codeString)
	{
		CodeString = codeString;
	}
}
