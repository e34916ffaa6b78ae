namespace Ozeki;

/// <summary>
/// Represents a filter form with configurable list items and layout. Used to dispay filter option set.
/// </summary>
/// <remarks>OzGPC_FilterForm provides a vertical list layout for filter items, each consisting of a label and
/// its associated input control. The form is set up for responsive design and each item's contents are aligned
/// to the center. Use the AddItem method to add filter criteria to the form.</remarks>
public class OzGPC_FilterForm : OzGPC_List
{
    /// <summary>
    /// Initializes a new instance of the OzGPC_FilterForm class with default layout settings.
    /// </summary>
    /// <remarks>The instance is configured for vertical alignment of items with a 10-pixel spacing and is
    /// set to use responsive design.</remarks>
    public OzGPC_FilterForm()
    {
        Orientation = OzListItemType.Vertical;
        ItemDistance = "10px";
        IsResponsive = true;
    }

    /// <summary>
    /// Adds a new item to the filter form, consisting of a label and an associated input element.
    /// </summary>
    /// <param name="label">The label to display for the input item.</param>
    /// <param name="item">The controll representing the input element to associate with the label.</param>
    public void AddItem(OzGPC_Label label, OzGPC item)
    {
        // Each label and input pair gets its own inner list, so the pair stays together as one
        // item when the responsive outer form rearranges its items.
        var container = new OzGPC_List
        {
            Orientation = OzListItemType.Vertical,
            ItemDistance = "5px",
        };
        // The alignment is written to the CSS box model first and only takes effect after
        // CSSUpdate, so the two calls must stay in this order.
        container.CSS.Box.AlignItems = BoxAlignItems.Center;
        container.CSSUpdate();
        // Adding the label before the item puts the label above its input in the vertical
        // container.
        container.Add(label);
        container.Add(item);

        // The container is added to the form only after it is fully built, as a single child of
        // the outer list.
        Add(container);
    }
}
