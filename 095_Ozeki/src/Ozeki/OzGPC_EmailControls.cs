namespace Ozeki;

/// <summary>
/// Text box for an e-mail address.
/// </summary>
[OzA_SelectableInput(typeof(string))]
public class OzGPC_EmailBox : OzGPC_TextBox
{
    public OzGPC_EmailBox() : this("", "", "") { }

    public OzGPC_EmailBox(string name, string value = "", string placeholder = "") : base(name, value, placeholder)
    {
    }
}

/// <summary>
/// An e-mail address in a list, as a mailto link.
/// </summary>
public class OzGPC_MailTo : OzGPC_Hyperlink
{
    public OzGPC_MailTo(object value) : base("mailto:" + value, value?.ToString() ?? "")
    {
    }
}

/// <summary>
/// Preview of an e-mail: its icon and subject, then its content.
/// </summary>
public class OzGPC_EmailSimple : OzGPC_List
{
    private string _title;
    private OzGPC _icon;
    private OzGPC _content;

    public string Title { get => _title; set { _title = value; rebuild(); } }
    public OzGPC Icon { get => _icon; set { _icon = value; rebuild(); } }
    public OzGPC Content { get => _content; set { _content = value; rebuild(); } }

    public OzGPC_EmailSimple()
    {
        Orientation = OzListItemType.Vertical;
        ItemDistance = "3px";
    }

    private void rebuild()
    {
        Clear();
        var header = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
        if (_icon != null)
            header.Add(_icon);
        header.Add(new OzGPC_Label(_title ?? "", true));
        Add(header);
        if (_content != null)
            Add(_content);
    }
}
