namespace Ozeki;

/// <summary>
/// Represents a hidden input field holding a string value.
/// </summary>
/// <remarks>Use OzGPC_HiddenInput to include non-displayed values in forms, such as tokens, ids, or state.</remarks>
[OzA_SelectableInput(typeof(string))]
[OzA_Model(typeof(OzGPC_HiddenInput_Model), "HiddenInput")]
public class OzGPC_HiddenInput : OzGPC_Input<string>
{
    /// <summary>
    /// Initializes a new instance of the OzGPC_HiddenInput class with an empty Value.
    /// </summary>
    public OzGPC_HiddenInput()
    {
        // Starting from an empty string rather than null keeps Value always set to a string, even
        // before any value is assigned.
        Value = string.Empty;
    }

    /// <summary>
    /// Initializes a new instance of the OzGPC_HiddenInput class with the specified name and value.
    /// </summary>
    /// <param name="name">The name of the hidden input element.</param>
    /// <param name="value">The initial value to be associated with the hidden input element.</param>
    public OzGPC_HiddenInput(string name, string value)
    {
        // Name and value are stored exactly as given, with no check for null or empty.
        Name = name;
        Value = value;
    }
}
