namespace Ozeki;

/// <summary>
/// Key-value editor with an extra label between the key and value fields.
/// </summary>
/// <typeparam name="TKey">Type of key.</typeparam>
/// <typeparam name="TValue">Type of value.</typeparam>
public class OzGPC_KeyValue_CustomLabel<TKey, TValue>
        : OzGPC_KeyValuePairEditor<TKey, TValue>
{
    /// <summary>
    /// Creates a horizontal alignable wrapper for a label between the key and value
    /// fields.
    /// </summary>
    /// <param name="labelBetween">Label between the fields.</param>
    public OzGPC_KeyValue_CustomLabel(string labelBetween)
        : this(null, null, labelBetween)
    { }

    /// <summary>
    /// Creates a horizontal alignable wrapper for a label between the key and value
    /// fields.
    /// </summary>
    /// <param name="labelBetween">Label between the fields.</param>
    /// <param name="keyWidth">Width of key input. Null leaves the default width.</param>
    /// <param name="valueWith">Width of value input. Null leaves the default width.</param>
    public OzGPC_KeyValue_CustomLabel(string? keyWidth, string? valueWith,
                                      string labelBetween)
    {
        // An empty or null width keeps the default width of the key box.
        if (!string.IsNullOrEmpty(keyWidth))
        {
            TextBoxKey.CSS.Box.Width = keyWidth;
            TextBoxKey.CSSUpdate();
        }

        if (!string.IsNullOrEmpty(valueWith))
        {
            TextBoxValue.CSS.Box.Width = valueWith;
            TextBoxValue.CSSUpdate();
        }

        // Position 2 puts the label between the key field and the value field in the existing
        // content.
        Content.Insert(2, new OzGPC_Label(labelBetween), "auto", "auto");
    }
}
