namespace Ozeki;

/// <summary>
/// Represents a single form row with a label and associated input items for use in form layouts.
/// </summary>
/// <remarks>OzGPC_FormItem is typically used to construct form UI elements where each row consists of a label
/// followed by one or more related input controls.</remarks>
public class OzGPC_FormItem : OzGPC_TableRow
{
    /// <summary>
    /// Initializes a new instance of the OzGPC_FormItem class with the specified label and item.
    /// </summary>
    /// <param name="label">The label text to display for the form item.</param>
    /// <param name="item">The item associated with the label.</param>
    public OzGPC_FormItem(string label, OzGPC item)
    {
        var itemLabel = new OzGPC_Label(label);
        // The label always takes the first cell, so the input lands in the second cell and lines
        // up under other rows that have a label.
        Data.Add(new(itemLabel));

        Data.Add(new(item));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OzGPC_FormItem"/> class with a specified label and one or more
    /// items.
    /// </summary>
    /// <param name="label">The label text to be displayed for the form item.</param>
    /// <param name="items">One or more items to include in the form item. Each item represents an individual control or data entry.</param>
    public OzGPC_FormItem(string label, params OzGPC[] items)
    {
        var itemLabel = new OzGPC_Label(label);
        Data.Add(new(itemLabel));

        // With an empty items array, the row holds only the label cell.
        foreach (var i in items)
        {
            // Items are added in the order given, one cell each, after the label cell.
            Data.Add(new (i));
        }
    }

    /// <summary>
    /// Initializes a new instance of the OzGPC_FormItem class using the specified item.
    /// </summary>
    /// <param name="item">The item
    /// to be wrapped in the form item.</param>
    public OzGPC_FormItem(OzGPC item)
    {
        // This row has no label cell, so the item sits in the first column, where other rows place
        // their labels.
        Data.Add(new(item));
    }

    /// <summary>
    /// Initializes a new instance of the OzGPC_FormItem class using the specified collection of items.
    /// </summary>
    /// <param name="items">A collection of items to associate with the form item. Each item represents an element that will be
    /// part of the form item's data.</param> 
    public OzGPC_FormItem(params OzGPC[] items)
    {
        // An empty array gives a row with no cells; a null array throws when it is enumerated.
        foreach (var i in items)
        {
            Data.Add(new(i));
        }
    }
}
