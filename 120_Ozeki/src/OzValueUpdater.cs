/*
 * Applies posted form values to an object's properties in two passes. The first pass converts and
 * validates each field of the property tree in form Order and collects failures in the invalid
 * list; any failure stops the update before anything is written. The second pass compares each
 * converted value with the current value and with the value the form showed. For managed items it
 * also checks the value against the item manager's constraints, then writes it, stopping at the
 * first constraint failure. The posted values of collection inputs, grouped per field, are kept in
 * a dictionary used by both passes.
 */
using Ozeki.OzParser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki;

public class OzValueUpdater
{
    /// <summary>
    /// Returns failure when any field fails conversion or validation. When a constraint fails or
    /// anything throws, it returns failure together with the modified flag so far, and writes made
    /// before that point stay applied.
    /// </summary>
    public OzValueUpdaterResult Update(
        OzHttpRequestParams request,
        OzGPC_GForm sender,
        object item,
        System.Collections.Generic.List<OzPropertyTreeItem> properties,
        System.Collections.Generic.Dictionary<string, string> httpPostValues,
        string formName,
        OzGForm_Style style,
        System.Collections.Generic.List<OzInvalidValue> invalidValues)
    {
        System.Collections.Generic.Dictionary<OzPropertyTreeItem, System.Collections.Generic.Dictionary<string, string>> propandvalues = new System.Collections.Generic.Dictionary<OzPropertyTreeItem, System.Collections.Generic.Dictionary<string, string>>();
        bool modified = false;
        try
        {
            properties = GetProperties(properties, style);
            if (properties == null)

                return new OzValueUpdaterResult(true, false);

            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<OzPropertyTreeItem, object>> settable = 
                findPostValuesForProperties(request, sender, item, properties, httpPostValues, formName, invalidValues, propandvalues);
            if (settable == null)

                return new OzValueUpdaterResult(false, false);

            OzManagedItem managedItem = item as OzManagedItem;
            OzItemManager manager = null;
            // Only managed items get a manager, and constraints are checked before writing only
            // when one exists.
            if (managedItem != null)
                manager = managedItem.M.GetItemManager() as OzItemManager;

            // The values the item had before this update: a box left as the form showed it is not
            // written, though an earlier box of the same value (Name, NameAtDomain) changed it.
            System.Collections.Generic.List<object> shown = settable.Select(x => { try { return x.Key.GetPropertyValue(x.Key.ParentObject); } catch { return null; } }).ToList();

            // none invalid so nothing is wrong with the attribute values
            // we can try setting the ent
            for (int i = 0; i < settable.Count; i++)
            {
                System.Collections.Generic.KeyValuePair<OzPropertyTreeItem, object> entry2 = settable[i];
                bool temp = false;
                bool retres;
                // temp receives whether this entry changed the item; modified accumulates it so
                // that a later failure still reports earlier writes.
                retres = updateTreeItem(entry2, shown[i], managedItem, manager, ref temp, out object constraint, propandvalues);
                if (!retres)

                    return ConstraintValidation(constraint, entry2.Key, modified, invalidValues);
                
                modified = modified || temp;
            }
            return new OzValueUpdaterResult(true, modified);
        }
        catch
        {
            return new OzValueUpdaterResult(false, modified);
        }
    }
    /// <summary>
    /// Narrows the fields to the style's RequiredProperties by comparing OriginalName, the name
    /// without list prefixes.
    /// </summary>
    private System.Collections.Generic.List<OzPropertyTreeItem> GetProperties(System.Collections.Generic.List<OzPropertyTreeItem> properties, OzGForm_Style style)
    {


        if (style != null)
            if (style.RequiredProperties != null)
                properties = properties.Where(x => x.FormAttr != null && style.RequiredProperties.Contains(x.FormAttr.OriginalName)).ToList(); 
        return properties;
    }

    private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<OzPropertyTreeItem, object>> findPostValuesForProperties(
        OzHttpRequestParams request,
        OzGPC_GForm sender,
        object item,
        System.Collections.Generic.List<OzPropertyTreeItem> properties,
        System.Collections.Generic.Dictionary<string, string> httpPostValues, string formName,
        System.Collections.Generic.List<OzInvalidValue> invalidValues,
        System.Collections.Generic.Dictionary<OzPropertyTreeItem, System.Collections.Generic.Dictionary<string, string>> propandvalues)
    {
        System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<OzPropertyTreeItem, object>> retval = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<OzPropertyTreeItem, object>>();
        // Fields without a form attribute sort first, then lower Order comes first; this order
        // also decides which field consumes a posted key first and the order of writes.
        System.Collections.Generic.List<OzPropertyTreeItem> TemporaryProperties = properties.OrderBy(x => x.FormAttr != null ? x.FormAttr.Order : int.MinValue).ToList();
        foreach (OzPropertyTreeItem prop in TemporaryProperties)
        {
            // A false from updateProperty, from a failed collection parse or an exception on a
            // field without a validator, aborts at once. Ordinary validation failures are checked
            // only after every field has been tried, so all invalid fields are reported together.
            if (!updateProperty(request, sender, item, prop, httpPostValues, formName, invalidValues, retval,propandvalues))
                return null;
        }
        if (invalidValues.Count > 0)
            return null;
        return retval;
    }
    /// <summary>
    /// Returns true, skipping the field, when the field cannot take input: no setter, no generated
    /// input data, a hidden row or hidden input, no form attribute, or a control that is neither
    /// IInput nor IOzInputCollection.
    /// </summary>
    private bool updateProperty(OzHttpRequestParams request, OzGPC_GForm sender, object item, OzPropertyTreeItem prop, System.Collections.Generic.Dictionary<string, string> httpPostValues,
        string formName,
        System.Collections.Generic.List<OzInvalidValue> invalidValues,
        System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<OzPropertyTreeItem, object>> settable,
        System.Collections.Generic.Dictionary<OzPropertyTreeItem, System.Collections.Generic.Dictionary<string, string>> propandvalues
        )
    {
        OzGForm_InputData inputData = (prop.GeneratedInput as OzGForm_InputData);
        if (prop.Info.GetSetMethod() == null)

            return true;

        if (inputData == null)

            return true;

        if (inputData.Row != null)
            if (inputData.Row.Visibility == OzVisibility.Hidden)

                return true;

        if (inputData.Input is OzGPC_HiddenInput)

            return true;

        OzA_Form attr = prop.FormAttr;
        if (attr == null)

            return true;

        OzGPC gpc = (prop.GeneratedInput as OzGForm_InputData).Input;

        if (!(gpc is IInput) && !(gpc is IOzInputCollection))

            return true;

        try
        {
            object converted = GetValue(request, sender, attr, formName, gpc, httpPostValues, prop, invalidValues,propandvalues);

            // A collection input whose parse failed aborts the whole update.
            if (((prop.GeneratedInput as OzGForm_InputData).Input) is IOzInputCollection && converted == null)
                return false;

            // A null conversion, such as a failed single-input parse, skips IsValid (which would
            // reject null) and is queued as is; the write pass skips it only when the property is
            // already null.
            if (converted == null)
            {
                AddToSetable(prop, converted, settable);
                return true;
            }
            if (!IsValid(request, sender, converted, prop, out OzInvalidValue invalid, item))
                invalidValues.Add(invalid);
            else
                AddToSetable(prop, converted, settable);
        }
        catch (System.Exception ex3)
        {
            OzLogger.Log(OzFramework.LogSource, LogLevel.Normal, "Error dugin form generation update for attribute " + attr.ToString() + ". " + ex3.Message);
            if (prop.ValidatorAttr == null)
                return false;
        }
        return true;
    }
    private void AddToSetable(OzPropertyTreeItem prop, object converted, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<OzPropertyTreeItem, object>> settable)
    {
        System.Collections.Generic.KeyValuePair<OzPropertyTreeItem, object> entry = new System.Collections.Generic.KeyValuePair<OzPropertyTreeItem, object>(prop, converted);
        settable.Add(entry);
    }
    private static object GetValue(OzHttpRequestParams request, OzGPC_GForm sender,
        OzA_Form componentAttr,
        string formName,
        OzGPC ozgpc,
        System.Collections.Generic.Dictionary<string, string> httpPostValues,
        OzPropertyTreeItem prop,
        System.Collections.Generic.List<OzInvalidValue> invalidValues,
        System.Collections.Generic.Dictionary<OzPropertyTreeItem,System.Collections.Generic.Dictionary<string,string>> propandvalues )
    {
        object value = null;
        string valueInHttp = string.Empty;
        // The posted key is the form name followed by the field name: form name f1 and field Email
        // give f1Email.
        string key = componentAttr.Name;
        if (!string.IsNullOrEmpty(formName))
        {
            key = formName + componentAttr.Name;
        }

        if (httpPostValues.TryGetValue(key, out valueInHttp))
        {
            string valueString = CyneTraStrings.Trim(valueInHttp);
            value = GetValueFromInputGPC(request, sender, ozgpc, valueString, prop);
            // The consumed key is removed so that later fields, whose collection lookup matches
            // keys by substring, do not pick it up.
            httpPostValues.Remove(key);
        }
        else
        {
            // Without an exact key, the field is treated as a possible collection input whose
            // values are posted under keys containing this name.
            value = GetValueFromInputCollection(request, sender, ozgpc, httpPostValues, prop, key,propandvalues,invalidValues);
        }
        return value;
    }
    private static bool isBasicType(OzPropertyTreeItem prop)
    {
        // Enums and Nullable<T> also count as basic, because both are value types.
        return prop.Info.PropertyType.IsPrimitive || prop.Info.PropertyType.IsValueType || prop.Info.PropertyType == typeof(string);
    }
    private static object GetValueFromInputGPC(OzHttpRequestParams request, OzGPC_GForm sender, OzGPC ozgpc, string value, OzPropertyTreeItem prop)
    {
        IInput input = ozgpc as IInput;
        object temp;
        // Null means the control is not a single input or it rejected the text.
        if ((input == null) || !input.TryParse(request, sender, value, out temp))
        {
            return null;
        }
        if (prop.Info.PropertyType.IsEnum)
        {
            return ParseEnum(temp, value, prop);
        }
        return Parse(temp, value, prop);
    }
    private static object ParseEnum(object temp, string value, OzPropertyTreeItem prop)
    {
        if (temp is System.Enum)
        {
            return temp;
        }
        // An unknown enum name makes Enum.Parse throw, and updateProperty catches and logs that.
        return System.Enum.Parse(prop.Info.PropertyType, value);
    }
    /// <summary>
    /// Basic types are coerced to the exact property type, so a parsed long 5 for an int property
    /// becomes int 5. If ChangeType throws, as it does for a Nullable&lt;T&gt; target, the parsed
    /// value is kept unchanged.
    /// </summary>
    private static object Parse(object temp, string value, OzPropertyTreeItem prop)
    {
        object retVal;
        if (isBasicType(prop))
        {
            try
            {
                retVal = System.Convert.ChangeType(temp, prop.Info.PropertyType);
            }
            catch
            {
                retVal = temp;
            }
        }
        else
        {
            return temp;
        }
        return retVal;
    }
    private static object GetValueFromInputCollection(OzHttpRequestParams request, OzGPC_GForm sender,
        OzGPC ozgpc,
        Dictionary<string, string> httpPostValues,
        OzPropertyTreeItem prop,
        string name,
        Dictionary<OzPropertyTreeItem, Dictionary<string, string>> propandvalues,
        System.Collections.Generic.List<OzInvalidValue> invalidValues)
    {
        object retVal = null;

        // The current value is read through ParentObject. A null non-basic value is replaced with
        // a new instance from the type's parameterless constructor, so the collection input has an
        // object to fill.
        object currentOfObject = prop.GetPropertyValue(prop.ParentObject);
        if (currentOfObject == null && !isBasicType(prop))
        {
            currentOfObject = System.Convert.ChangeType(System.Activator.CreateInstance(prop.Info.PropertyType), prop.Info.PropertyType);
        }
        // Every posted key containing the name is collected, so for name f1Items both
        // f1Items_0_Price and f1Items_1_Price go to the input; the set is recorded per field for
        // the write pass.
        System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> one = httpPostValues.Where(x => x.Key.Contains(name)).ToList();
        Dictionary<string, string> onedict = new Dictionary<string, string>();
        foreach (System.Collections.Generic.KeyValuePair<string, string> key in one)
        {
            onedict.Add(key.Key, key.Value);
        }
        propandvalues.Add(prop, onedict);
        // A plain single input whose key was not posted gets the current value back, which the
        // write pass then treats as unchanged and skips.
        IOzInputCollection input = ozgpc as IOzInputCollection;
        if (input != null)
        {
            if (!input.TryParse(request, sender, onedict, currentOfObject, prop, out retVal,invalidValues))
            {

                // Returns null so the caller aborts the update on a failed collection parse.
                return null;
            }
        }
        else
            retVal = currentOfObject;

        return retVal;
    }
    /// <summary>
    /// Null is never valid, and for null invalid comes back as null. A non-null value without a
    /// validator attribute is valid. On failure the field is marked on the form, and an
    /// OzInvalidValue carries the validator, the field name and the message.
    /// </summary>
    public static bool IsValid(OzHttpRequestParams request, object sender, object converted, OzPropertyTreeItem prop, out OzInvalidValue invalid, object parent = null)
    {
        if (converted == null)
        {
            Invalid(prop, null, "The value could not be converted");
            invalid = null;
            return false;
        }

        OzA_Validator type = prop.ValidatorAttr;
        if (type == null)
        {
            invalid = null;
            return true;
        }

        OzValidator validator;
        string errorMessage;
        if (IsValid(request, sender, type, converted, parent, out validator, out errorMessage))
        {
            invalid = null;
            return true;
        }

        Invalid(prop, validator, errorMessage);
        invalid = new OzInvalidValue(validator, prop.FormAttr.Name, errorMessage);
        return false;
    }
    private static bool IsValid(OzHttpRequestParams request, object sender, OzA_Validator type, object value, object parent, out OzValidator validator, out string errorMessage)
    {
        validator = null;
        errorMessage = "";

        if (type.Type == null)

            return true;

        // The validator is built from the attribute's type with its Parameters as constructor
        // arguments, and it receives the edited item as Object.
        validator = System.Activator.CreateInstance(type.Type, type.Parameters) as OzValidator;

        if (validator == null)
        {
            errorMessage = "Could not create validator instance";
            return false;
        }

        validator.Object = parent;
        return validator.IsValid(request, sender, value, out errorMessage);
    }
    private static void Invalid(OzPropertyTreeItem input, OzValidator validator, string errorMessage)
    {
        // Only fields with a validator attribute are marked on the form.
        if (input.ValidatorAttr == null) return;
            
        displayInvalidInput(input, validator, errorMessage);
    }
    /// <summary>
    /// Marks a field invalid on its row with a red outline and an extra cell holding a vertical
    /// list, a tooltip icon and a red short description. IsTemp records that the cell was added, so
    /// repeated failures reuse it instead of adding more. For label position Before_middle_right
    /// the list takes one cell spanning two columns; other positions get an empty cell followed by
    /// the list.
    /// </summary>
    private static void displayInvalidInput(OzPropertyTreeItem input, OzValidator validator, string errorMessage)
    {
        OzGForm_InputData data = input.GeneratedInput as OzGForm_InputData;
        if (data == null) return;
        if (data.Row == null) return;

        if (data.Input != null)
        {
            data.Input.CSS.Basic.Outline = "2px solid red";
            data.Input.RefreshStyle();
        }
        if (!data.IsTemp)
        {
            OzGPC_List list = new OzGPC_List
            {
                Orientation = OzListItemType.Vertical
            };
            data.List = list;
            if (input.FormAttr.LabelPosition == OzA.LabelPosition.Before_middle_right)
            {
                OzGPC_TableData td = new OzGPC_TableData(list)
                {
                    Colspan = 2
                };
                data.Row.AddTableData(td);
            }
            else
            {
                data.Row.AddTableData(new OzGPC_TableData());
                data.Row.AddTableData(list, 1);
            }
            data.IsTemp = true;
        }
        // An empty message falls back to the validator's long description; the constraint path
        // passes an empty string, so it always shows that description.
        string message = (string.IsNullOrEmpty(errorMessage) ? validator.LongDescription : errorMessage);
        if (data.ToolTip != null)
        {
            OzGPCEx_ToolTip.AddToolTip(data.ToolTip, message);
        }
        else if (!string.IsNullOrEmpty(message))
        {
            OzGPC_Image img = new OzGPC_Image("/GForm/Image/red_question.svg")
            {
                Class = "PopUp"
            };
            OzGPCEx_ToolTip.AddToolTip(img, message);
            data.ToolTip = img;
            data.List.Add(img);
        }
        if (data.After != null)
        {
            data.After.Text = validator.ShortDescription;
        }
        else
        {
            OzGPC_Label after = new OzGPC_Label(validator.ShortDescription);
            after.CSS.Color.Color = OzColor.Red;
            after.CSSUpdate();
            data.After = after;
            data.List.Add(after);
        }

        data.Row.Refresh();
    }
    private bool updateTreeItem(System.Collections.Generic.KeyValuePair<OzPropertyTreeItem, object> toSet, object shown,
        OzManagedItem managedItem, OzItemManager manager, ref bool modified, out object constraint, Dictionary<OzPropertyTreeItem, Dictionary<string, string>> propandvalues)
    {
        constraint = null;
        // Any exception is swallowed and the entry counts as handled; when SetValue throws,
        // modified is not set.
        try
        {
            OzPropertyTreeItem prop = toSet.Key;
            OzGForm_InputData inputData = (prop.GeneratedInput as OzGForm_InputData);
            OzGPC gpc = inputData != null ? inputData.Input : null;
            object converted = toSet.Value;
            object temp = prop.GetPropertyValue(prop.ParentObject);
            if (!propandvalues.TryGetValue(prop, out Dictionary<string, string> all))
            {
                all = null;
            }
            // Nothing is done when the property is null and stays null.
            if (converted == null && temp == null)

                return true;
            
            // Inputs that manage an object write it themselves and report whether it changed; the
            // equality and constraint checks below are not applied to them.
            if (gpc is IOzPropertyTreeObject inputWithObjectSet)
            {
                return inputWithObjectSet.SetObjectValue(prop, temp, converted, all, out modified, out _);
            }

            // An unchanged value (as it is now or as the form showed it) is neither constraint
            // checked nor written, and it does not mark the item modified.
            if ((converted != null) && (converted.Equals(temp) || converted.Equals(shown)))
            {
                return true;
            }

            // A constraint failure returns false with the reason in constraint, and Update turns
            // that into an invalid value and stops.
            if ((manager != null) && (!manager.ConstraintValidationPassed(managedItem, prop.Info, converted, out constraint)))
            {
                return false;
            }

            SetValue(toSet,propandvalues);
            
            modified = true;
        }
        catch (Exception)
        {
        }
        return true;
    }
    /// <summary>
    /// Entries here passed updateProperty's checks, so GeneratedInput is input data. A collection
    /// input first receives its recorded posted values and the new value through SetValueOfObject;
    /// the property itself is then always assigned through the owner-type lookup.
    /// </summary>
    private static void SetValue(KeyValuePair<OzPropertyTreeItem, object> toSet, Dictionary<OzPropertyTreeItem, Dictionary<string, string>> propandvalues)
    {
        var tempInputCollection = (toSet.Key.GeneratedInput as OzGForm_InputData).Input as IOzInputCollection;
        if (tempInputCollection != null)
        {
            if (propandvalues.ContainsKey(toSet.Key))
            {
                Dictionary<string, string> myvalues = propandvalues[toSet.Key];
                tempInputCollection.SetValueOfObject(myvalues, toSet.Value, toSet.Key);
            }
        }
        toSet.Key.SetPropertyValue(toSet.Key.ParentObject, toSet.Value);
    }
    /// <summary>
    /// Reports a failed constraint as an invalid value under the field name and on the form, and
    /// ends the update as failed with the modified flag left by earlier entries.
    /// </summary>
    private OzValueUpdaterResult ConstraintValidation(object constraint, OzPropertyTreeItem toSet, bool modified,
        System.Collections.Generic.List<OzInvalidValue> invalidValues)
    {
        var constr = new OzValidator_Constraint(constraint);
        var invalidValue = new OzInvalidValue(constr, toSet.FormAttr.Name);
        invalidValues.Add(invalidValue);
        displayInvalidInput(toSet, constr, "");
        return new OzValueUpdaterResult(false, modified);
    }
}
