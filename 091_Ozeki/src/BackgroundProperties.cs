/*
 * Exposes CSS background properties as typed C# properties over the shared CSS generator held by
 * the base class. Each getter reads a property by its CSS name, and each setter writes it back
 * with CSS.Add. Enum-typed values go through OzA_NiceTypeName to map between enum members and
 * attribute names, and colors go through OzColorTranslator. LinearGradientColors keeps its own
 * field and writes the same "background" key that Background uses. RemoveCSS deletes one property,
 * chosen by enum value.
 */
using System;

namespace Ozeki;

public class BackgroundProperties : CSSProperties<BackgroundPropertiesEnum>
{
    /// <summary>
    /// Holds the last gradient assigned through LinearGradientColors; the getter returns this field
    /// instead of parsing the CSS, so it is null until the setter runs and again after
    /// RemoveCSS(LinearGradienColor).
    /// </summary>
    private OzLinearGradient _linearGradientColors;

    public BackgroundProperties(CSSGenerator css)
        : base(css)
    {
    }
    public string Background
    {
        get =>  CSS.GetProperty("background");
        set => CSS.Add("background", value);
    }
    public BackgroundAttachment? Attachment
    {
        // Reads the stored attribute text and maps it back to the enum member whose attribute name
        // matches it.
        get => (BackgroundAttachment)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BackgroundAttachment), CSS.GetProperty("background-attachment"));
        set => CSS.Add("background-attachment", OzA_NiceTypeName.Get(value));
    }
    public OzColor Color
    {
        get => OzColorTranslator.FromHtml(CSS.GetProperty("background-color"));
        set => CSS.Add("background-color", OzColorTranslator.ToHtml(value));
    }
    /// <summary>
    /// Reads and writes the same "background-color" key as Color, but as raw text that does not
    /// pass through OzColorTranslator.
    /// </summary>
    public string ColorStr
    {
        get => CSS.GetProperty("background-color");
        set => CSS.Add("background-color", value);
    }
    public string Image
    {
        get => CSS.GetProperty("background-image");
        set => CSS.Add("background-image", value);
    }
    public string Position
    {
        get => CSS.GetProperty("background-position");
        set => CSS.Add("background-position", value);
    }
    public BackgroundRepeat? Repeat
    {
        get => (BackgroundRepeat)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BackgroundRepeat), CSS.GetProperty("background-repeat"));
        set => CSS.Add("background-repeat", OzA_NiceTypeName.Get(value));
    }
    public BackgroundClip? Clip
    {
        get => (BackgroundClip)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BackgroundClip), CSS.GetProperty("background-clip"));
        set
        {
            string str = OzA_NiceTypeName.Get(value);
            CSS.Add("background-clip", str);
        }
    }
    public BackgroundOrigin? Origin
    {
        get => (BackgroundOrigin)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(BackgroundOrigin), CSS.GetProperty("background-origin"));
        set => CSS.Add("background-origin", OzA_NiceTypeName.Get(value));
    }
    public string Size
    {
        get => CSS.GetProperty("background-size");
        set => CSS.Add("background-size", value);
    }
    public OzLinearGradient LinearGradientColors
        {
        get => _linearGradientColors;
        set
        {
            _linearGradientColors = value;
            // The gradient is rendered with ToString and stored under the shorthand "background"
            // key.
            CSS.Add("background", value.ToString());
        }
        }
    public override void RemoveCSS(BackgroundPropertiesEnum propertyName)
    {
        switch (propertyName)
        {
            case BackgroundPropertiesEnum.Background:
                CSS.Remove("background");
                break;
            case BackgroundPropertiesEnum.Attachment:
                CSS.Remove("background-attachment");
                break;
            case BackgroundPropertiesEnum.Color:
                CSS.Remove("background-color");
                break;
            case BackgroundPropertiesEnum.Image:
                CSS.Remove("background-image");
                break;
            case BackgroundPropertiesEnum.Position:
                CSS.Remove("background-position");
                break;
            case BackgroundPropertiesEnum.Repeat:
                CSS.Remove("background-repeat");
                break;
            case BackgroundPropertiesEnum.Clip:
                CSS.Remove("background-clip");
                break;
            case BackgroundPropertiesEnum.Origin:
                CSS.Remove("background-origin");
                break;
            case BackgroundPropertiesEnum.Size:
                CSS.Remove("background-size");
                break;
            // Clears the cached gradient as well as the key; removing Background deletes the same
            // key but leaves _linearGradientColors set, so the getter can still return it.
            case BackgroundPropertiesEnum.LinearGradienColor:
                _linearGradientColors = null;
                CSS.Remove("background");
                break;
             // Enum values with no case are ignored.
             default:
                break;
        }
    }
}
