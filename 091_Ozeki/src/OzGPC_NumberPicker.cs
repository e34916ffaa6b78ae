using System;

namespace Ozeki
{
[OzA_Model(typeof(OzGPC_NumberPicker_Model), "NumberPicker")]
public abstract class OzGPC_NumberPicker<T> : OzGPC_Input<T>
{
    /// <summary> Returns the OzGPC_NumberPicker_Model model with the appropriate type. </summary>
    public OzGPC_NumberPicker_Model Model
    {
        get
        {
            return base.Model as OzGPC_NumberPicker_Model;
        }
    }
    /// <summary>
    /// Sets whether the number picker accepts any decimal number or only whole steps.
    /// </summary>
    public NumberPickerType NumberType
    {
        // The HTML step attribute carries the mode: "any" allows decimals, and any other value is
        // treated as Integer.
        get
        {
            if (Model.Step == "any") return NumberPickerType.Double;
            return NumberPickerType.Integer;
        }
        set
        {
            if (value == NumberPickerType.Double)
            {
                Model.Step = "any";
            }
            else
            {
                Model.Step = "1";
            }
        }
    }


    public double MinValue
    {
        get
        {
            return Model.MinValue;
        }
        set
        {
            Model.MinValue = value;
        }
    }

    public double MaxValue
    {
        get
        {
            return Model.MaxValue;
        }
        set
        {
            Model.MaxValue = value;
        }
    }

    /// <summary>
    /// Creates an OzGPC_NumberPicker.
    /// </summary>
    public OzGPC_NumberPicker() : this(string.Empty) { }

    /// <summary>
    /// Creates an OzGPC_NumberPicker with the given numeric limits.
    /// </summary>
    /// <param name="value"> Initial numeric value. </param>
    /// <param name="min"> Minimal numeric value. </param>
    /// <param name="max"> Maximal numeric value. </param>
    public OzGPC_NumberPicker(T value, double min, double max) : this(string.Empty, value, min, max) { }

    /// <summary>
    /// Creates an OzGPC_NumberPicker with the given name and numeric limits.
    /// </summary>
    /// <param name="name"> Name of the OzGPC_NumberPicker. </param>
    /// <param name="value"> Initial numeric value. </param>
    /// <param name="min"> Minimal numeric value. </param>
    /// <param name="max"> Maximal numeric value. </param>
    /// <param name="type"> Number type of the picker. </param>
    public OzGPC_NumberPicker(string name, T value = default, double min = int.MinValue, double max = int.MaxValue, NumberPickerType type = NumberPickerType.Double)
    {
        Name = name;
        Value = value;
        MinValue = min;
        MaxValue = max;
        // Required is set to true by default for every picker.
        Required = true;
        NumberType = type;
        CSS.Box.Width = "70px";
        CSSUpdate();

        // On change, the script checks the range. On blur, the value is sent back to the server.
        JS.Script.InitScript(OzScriptType.OnChange, null);
        JS.Script.OnChange.Function = new OzJSFunction("NumberCheckRange(this);");
        JS.Script.InitScript(OzScriptType.OnBlur, null);
        JS.Script.OnBlur.Function = new OzJSFunction("NumberPickerChange(this);");
    }


    /// <summary>
    /// Swaps a decimal comma for a dot so the browser's number input accepts the value in any
    /// culture. For example, "3,5" becomes "3.5".
    /// </summary>
    public override string ToHtmlString(T value)
    {
        return value.ToString().Replace(",", ".");
    }

    public override void OnClientActionReceived(OzHttpRequestParams request)
    {
        string res;
        if (request.RequestParamList.TryGetValue("number", out res))
        {
            object parsed;
            // The client value arrives in the "number" parameter. Unparsable text leaves Value
            // unchanged and raises no change event.
            if (TryParse(request, this, res, out parsed))
            {
                if (parsed is T)
                {
                    Value = (T)parsed;
                }
                else
                {
                    // Parse always yields a double, so pickers of other types convert it here. For
                    // example, 7.0 becomes the int 7.
                    Value = (T)Convert.ChangeType(parsed, typeof(T));
                }
                OzAjaxUpdateArgs args = new OzAjaxUpdateArgs(request);
                this.CallOnInputValueChange(args);
            }
        }
    }

    public override void SetValue(object value)
    {
        base.SetValue(value);
    }


    public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
    {
        return OzGPC_NumberPicker<T>.Parse(from, out to);
    }

    /// <summary>
    /// Parses with the invariant culture, so "2.5" reads as 2.5 regardless of server locale. On
    /// failure, to holds 0.
    /// </summary>
    public static bool Parse(string from, out object to)
    {
        double dbl = 0;
        bool success = CyneTraStrings.TryToDoubleInvariant(from, out dbl);

        to = dbl;
        return success;
    }
}
}
