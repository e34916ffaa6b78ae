using System.Net;
using Ozeki.OzA_V3_Helping;

namespace Ozeki;

/// <summary>
/// A text field control with a preview extension. The preview shows how the entered text would be
/// displayed in HTML, turning Unicode escape sequences (e.g. \u2B50) into the actual characters.
/// </summary>
[OzA_Model(typeof(OzGPC_TextBoxNUnicodePreview_Model), "TextBoxNUnicodePreview.html")]
public class OzGPC_TextBoxNUnicodePreview : OzGPC_TextBox
{
    /// <inheritdoc/>
    protected override List<OzHtmlHead> HeadElements()
    {
        var v = base.HeadElements();
        v.Add(new OzHtmlHead_Script("TextBoxNUnicodePreview.js"));
        v.Add(new OzHtmlHead_CSS("TextBoxNUnicodePreview.css"));
        return v;
    }

    #region Public properties

    /// <summary>
    /// Gets the model of the control.
    /// </summary>
    public new OzGPC_TextBoxNUnicodePreview_Model? Model =>
                (OzGPC_TextBoxNUnicodePreview_Model?)base.Model;

    /// <summary>
    /// Gets or sets the preview label ID.
    /// </summary>
    public string? LabelID { get => Model.LabelID; set => Model.LabelID = value; }

    /// <summary>
    /// Gets or sets the preview label style class.
    /// Default is `emojiPreview`.
    /// </summary>
    public string? LabelClass { get => Model.LabelClass; set => Model.LabelClass = value; }
    #endregion

    #region Constructors

    /// <summary>
    /// Creates an empty control.
    /// </summary>
    public OzGPC_TextBoxNUnicodePreview()
        : base()
    {
        // A random label id keeps several preview boxes on one page from sharing an element id.
        LabelID = CyneTraStrings.RandomString(8);
        LabelClass = "emojiPreview";

        CSS.Box.AlignSelf = BoxAlignItems.Flex_Start;  // align label = align textbox
        CSSUpdate();

        // The script call needs both the box id and the label id, so LabelID must be set before
        // this line.
        String functionName = " UnicodeChanged('" + ID + "' ,'" + LabelID + "'); ";
        OnLoad = functionName;

        // When a key-up handler already exists, the preview call is appended to it so the handler
        // that was there before still runs.
        if (JS.Script.OnKeyUp == null)
        {
            JS.Script.InitScript(OzScriptType.OnKeyUp);
            JS.Script.OnKeyUp!.Function = new(functionName);
        }
        else
        {
            JS.Script.OnKeyUp.Function.Custom += functionName;
        }
    }
    #endregion
}

/// <summary>
/// The model of <see cref="OzGPC_TextBoxNUnicodePreview"/>.
/// </summary>
public class OzGPC_TextBoxNUnicodePreview_Model : OzGPC_TextBox_Model
{
    /// <summary>
    /// Gets or sets the ID of the preview label.
    /// </summary>
    public string? LabelID { get; set; }

    /// <summary>
    /// Gets or sets the style class of the preview label.
    /// </summary>
    public string? LabelClass { get; set; }
}


/// <summary>
/// An IP address editor that groups four <see cref="OzGPC_TextBox"/>s (octets) and a common
/// <see cref="OzGPC_Label"/> (dot).
/// This control sits inside a <see cref="OzGPC_List"/>.
/// </summary>
[OzA_NiceTypeName("IP address")]
[OzA_SelectableInput(typeof(string))]
public class OzGPC_IPTextBox : OzGPC_List, IOzInputCollection, IName
{
    /// <summary>
    /// List of textfield controls for the four octets.
    /// </summary>
    private List<OzGPC_TextBox>? _octets;

    /// <summary>
    /// The IP address changed.
    /// </summary>
    public event EventHandler<OzAjaxUpdateArgs_WithItemT<string?>?>? OnInputValueChanged;


    /// <inheritdoc/>
    public string? Name { get; set; }

    /// <inheritdoc/>
    protected override List<OzHtmlHead> HeadElements()
    {
        var v = base.HeadElements();
        v.Add(new OzHtmlHead_CSS("IpAddressControl.css"));
        v.Add(new OzHtmlHead_Script("IpAddressControl.js"));
        return v;
    }

    private bool IpAddressValid(string ipaddress)
    {
        return IPAddress.TryParse(ipaddress, out _);
    }

    /// <summary>
    /// Constructs the IP address control.
    /// </summary>
    public OzGPC_IPTextBox()
    {
        Orientation = OzListItemType.Horizontal;
        ItemDistance = "0";
        AddClass("IPAddress");

        OzGPC_Label dot = new(".");
        dot.AddClass("DotLabel");

        _octets = new();

        for (int i = 0; i < 4; i++)
        {
            OzGPC_TextBox octetTextBox = new();
            // Three characters is the most a decimal octet can have, for example 255.
            octetTextBox.MaxLength = 3;
            octetTextBox.CSS.Box.Width = "32px";
            octetTextBox.Class = "IPAddressOctect";
            octetTextBox.JS.Script.InitScript(OzScriptType.OnKeyUp);
            octetTextBox.JS.Script.InitScript(OzScriptType.OnKeyPress);
            octetTextBox.JS.Script.OnKeyUp!.Function = new("nextInputIpBox(event, this); ");
            octetTextBox.JS.Script.OnKeyPress!.Function = new("return isNumberIpBox(event); ");
            octetTextBox.CSSUpdate();

            _octets.Add(octetTextBox);

            // The same dot label instance is added after each of the first three octets, so the
            // last octet has no dot after it.
            if (i != 3)
                AddItems(octetTextBox, dot);
            else
                Add(octetTextBox);
        }
    }

    private void SetValue(object? value)
    {
        if (value is not string)
            return;

        if (_octets == null)
            return;

        // Values that do not have exactly four parts separated by dots are ignored, and the boxes
        // keep what they held before.
        var ips = ((string)value).Split('.');
        if (ips.Length != 4)
            return;

        for (int i = 0; i < 4; i++)
        {
            _octets[i].Value = ips[i];
        }
    }

    /// <inheritdoc/>
    public void SetValue(object? item, OzPropertyTreeItem ex)
    {
        SetValue(item);
    }

    /// <inheritdoc/>
    public void SetValueOfObject(Dictionary<string, string> from, object? obj, OzPropertyTreeItem reflection)
    {
        SetValue(obj);
    }

    /// <inheritdoc/>
    public bool TryParse(OzHttpRequestParams request, object? sender,
        Dictionary<string, string> from, object? obj, OzPropertyTreeItem reflection,
        out object? to, List<OzInvalidValue> invalidValues)
    {
        // The text boxes themselves are joined, so the result depends on their string conversion.
        var ip = string.Join(".", _octets!);
        // When every octet is empty, the result is an empty string and counts as a valid value
        // rather than an error.
        bool isEmpty = string.IsNullOrEmpty(ip.Replace(".", ""));

        if (IpAddressValid(ip) || isEmpty)
        {
            // An empty input is returned as string.Empty instead of as dots with nothing between
            // them.
            to = isEmpty ? string.Empty : ip;
            return true;
        }
        to = null;
        return false;
    }

    /// <inheritdoc/>
    public override void Dispose()
    {
        if (IsDisposed)
            return;

        lock (SYNC)
        {
            if (IsDisposed)
                return;

            if (_octets != null)
            {
                foreach (var d in _octets)
                {
                    // The octet boxes are disposed here explicitly, before base.Dispose runs on
                    // the list.
                    d.Dispose();
                }
                _octets.Clear();
                _octets = null;
            }
            base.Dispose();
        }
    }
}
