/*
 * Builds a flat list of form fields for an object. It reflects the object's properties that carry
 * a form attribute, and also those of its powers when the object is a power host. Fields are
 * merged by name and filtered by visibility and by the style's required and ignore lists. Nested
 * objects and list elements are walked recursively, so their fields join the same flat list. Each
 * leaf field records the object that owns it and a description of its parent property, and the
 * value updater reads and writes through these.
 */
using Ozeki.Common;
using Ozeki.Framework.Logic;
using Ozeki.Libs.Plugins;
using System.Linq;

namespace Ozeki;

public class OzPropertyTree
{
    public static System.Collections.Generic.List<OzPropertyTreeItem> GetPropertyTree4Form(object obj, OzGForm_Style style)
    {
        System.Collections.Generic.List<string> requiredProps = style.RequiredProperties;

        // The top-level call has no parent description and uses the default depth budget of 20.
        return GetPropertyTreeItems4Form(obj, null, style);
    }

    private static System.Collections.Generic.List<OzPropertyTreeItem> GetPropertyTree4Form(object obj, OzPropertyDesc parentInfo, OzGForm_Style style)
    {
        return GetPropertyTreeItems4Form(obj, parentInfo, style);
    }

    /// <summary>
    /// Returns null once the depth budget is spent, and callers skip a null result; a null object
    /// yields an empty list. The budget is passed by reference to each property of this object, so
    /// each nested object walked lowers it for its later siblings: starting at 20, the first nested
    /// object recurses with 19 and the second with 18.
    /// </summary>
    private static System.Collections.Generic.List<OzPropertyTreeItem> GetPropertyTreeItems4Form(object obj,  OzPropertyDesc parentInfo, OzGForm_Style style, int maxrecursion=20)
    {
        if (maxrecursion <= 0)
            return null;
        System.Collections.Generic.List<OzPropertyTreeItem> propertyTreeItems = new System.Collections.Generic.List<OzPropertyTreeItem>();
        if (obj == null)

            return propertyTreeItems;
            
        
        OzEntityDescription entityDescription = OzEntityDescription.Create(obj);
        System.Collections.Generic.List<OzPropertyDesc> properties = getPropertiesWithFormAttribute(obj, entityDescription);
        foreach (OzPropertyDesc prop in properties)
        {
            AddPropertyToForm(obj, prop, parentInfo, style,ref maxrecursion, propertyTreeItems);
        }
        return propertyTreeItems;
    }
    
    private static System.Collections.Generic.List<OzPropertyDesc> getPropertiesWithFormAttribute(object obj, OzEntityDescription entityDescription)
    {
        System.Collections.Generic.List<OzPropertyDesc> formProperties = new System.Collections.Generic.List<OzPropertyDesc>();
        addDirectProperties(obj, entityDescription, formProperties);
        addPowerProperties(obj, entityDescription, formProperties);
        // Direct properties are added before power properties, so when both share a form name the
        // object's own property is kept and the power's is dropped.
        return formProperties.DistinctBy(x => x.FormAttr.Name).ToList();
    }

    private static void addDirectProperties(object obj, OzEntityDescription entityDescription, System.Collections.Generic.List<OzPropertyDesc> properties)
    {
        System.Collections.Generic.List<OzPropertyDesc> tempProperties = entityDescription.Properties.ToList();
        foreach (OzPropertyDesc prop in tempProperties)
        {
            if (prop.FormAttr != null)
            {
                // The owner type passed here is the object's runtime type, while power properties
                // pass the power type instead.
                OzPropertyDesc newpropdesc = new OzPropertyDesc(prop.Info, obj.GetType());
                properties.Add(newpropdesc);
            }
        }
    }

    private static void addPowerProperties(object obj, OzEntityDescription entityDescription, System.Collections.Generic.List<OzPropertyDesc> properties)
    {
        IOzPowerHost powerHost = obj as IOzPowerHost;
        if (powerHost == null)
            return;
        powerHost.InitPowers();
        foreach (System.Type pwrType in powerHost.PowerHost.GetPowers())
        {
            addPowerTypeProperties(pwrType, properties);
        }
    }

    private static void addPowerTypeProperties(System.Type pwrType, System.Collections.Generic.List<OzPropertyDesc> properties)
    {
        OzEntityDescription pwrEntityDescription = OzEntityDescription.Create(pwrType);
        System.Collections.Generic.List<OzPropertyDesc> tempPwrProperties = pwrEntityDescription.Properties.ToList();
        foreach (OzPropertyDesc prop in tempPwrProperties)
        {
            // Properties without a form attribute, and any named "Name", are skipped, so a power
            // never contributes a Name field.
            if (prop.FormAttr == null || prop.FormAttr.Name == "Name")
                continue;
            
            OzPropertyDesc newpropdesc = new OzPropertyDesc(prop.Info, pwrType);
            properties.Add(newpropdesc);
        }
    }
    
    private static void AddPropertyToForm(object obj, OzPropertyDesc prop,
        OzPropertyDesc parentInfo, OzGForm_Style style, ref int maxrecursion,
        System.Collections.Generic.List<OzPropertyTreeItem> list)
    {
        if (prop.FormAttr.Visibility == OzVisibility.Hidden)
            return;
           
        // HideIfEmpty drops a property only when its value is null and its type is neither
        // Nullable<T> nor string, so a null string or a null int? still gets a field.
        if (prop.FormAttr.HideIfEmpty)
            if (prop.GetValue(obj, false) == null && System.Nullable.GetUnderlyingType(prop.PropertyType) == null)
                if (prop.PropertyType != typeof(string))
                    return;

        if (((prop.FormAttr.Type == null) ? true : false) && prop.PropertyType.IsGenericType)
        {
            AssignGenericPropertyToList(prop, obj, parentInfo, style,ref maxrecursion, list);
            return;
        }
            
        AssignToList(prop, obj, parentInfo, style, ref maxrecursion, list);
    }

    /// <summary>
    /// Expands a list value into fields for each element; a value that is not an IList, including
    /// null, falls back to normal handling. Each element is walked one level deeper without
    /// lowering the shared counter, and its fields are renamed and reordered under the list
    /// property: for list property Items with Order 3, element 1's field Price with Order 2 becomes
    /// Items_1_Price with Order 32.
    /// </summary>
    private static void AssignGenericPropertyToList(OzPropertyDesc prop, object obj, OzPropertyDesc parentInfo, OzGForm_Style style, ref int maxrecursion, System.Collections.Generic.List<OzPropertyTreeItem> list )
    {
        System.Collections.IList entities = prop.GetValue(obj, false) as System.Collections.IList;
        if (entities == null)
        {
            AssignToList(prop, obj, parentInfo, style, ref maxrecursion, list);
            return;
        }

        for(int i =0;i<entities.Count;i++ )
        {
            var temp = GetPropertyTreeItems4Form(entities[i], prop, style, maxrecursion - 1);
            if (temp == null) continue;
            temp.ForEach(
                x => {
                    x.FormAttr.Name = prop.FormAttr.Name + "_" + i + "_" + x.FormAttr.Name;
                    var attr = x.FormAttr;
                    attr.Order = attr.Order + (prop.FormAttr.Order * 10);
                }
             );
            list.AddRange(temp);
        }
    }
    /// <summary>
    /// Fills in a default input first. A property that still has no input type is treated as a
    /// nested object whose fields are pulled in; any other property becomes a leaf field.
    /// </summary>
    private static void AssignToList(OzPropertyDesc prop, object obj, OzPropertyDesc parentInfo, OzGForm_Style style, ref int maxrecursion, System.Collections.Generic.List<OzPropertyTreeItem> list)
    {
        AssignDefaultInput(prop);
        if (((prop.FormAttr.Type == null) ? true : false))
        {
            AssignToParentGroupbox(prop, parentInfo);
            AddPropDescriptionToTree(obj, prop, style, ref maxrecursion, list);
            return;
        }
        AddToList(list, parentInfo, style, obj, prop);
    }

    /// <summary>
    /// Looks up a default input for the property's type and fills only what the form attribute
    /// leaves unset, the input type and the validator; an explicit value for either is never
    /// overwritten.
    /// </summary>
    private static void AssignDefaultInput(OzPropertyDesc prop)
    {
        OzGFormDefaultInputs.TryGet(prop.PropertyType, out OzAttributeCache ozAttributeCache);
        if (((prop.FormAttr.Type == null) ? true : false) && ozAttributeCache != null)
        {
            prop.FormAttr.Type = ozAttributeCache.Form.Type;
        }
        if (prop.ValidatorAttr == null && ozAttributeCache != null)
        {
            prop.ValidatorAttr = ozAttributeCache.Validator;
        }
    }

    private static void AddPropDescriptionToTree(object obj, OzPropertyDesc prop, OzGForm_Style style, ref int maxrecursion, System.Collections.Generic.List<OzPropertyTreeItem> list)
    {
        object objValueofProp = prop.GetValue(obj, true);
        if (objValueofProp == null) return;
        // The pre-decrement lowers the caller's shared budget by one before recursing into the
        // nested object.
        var propertyList = GetPropertyTreeItems4Form(objValueofProp, prop, style,--maxrecursion);
        if (propertyList == null) return;
        // Only child items that ended up with an input type are kept, and they pass the style
        // filter again at this level.
        foreach (OzPropertyTreeItem item in propertyList)
        {
            if (item.FormAttr == null) continue;
            if (item.FormAttr.Type == null) continue;
            AddToList(style, item, list);
        }
    }

    /// <summary>
    /// A field is kept only when RequiredProperties is null or lists its name, and IgnoreProperties
    /// is null or does not list it, so ignore wins over required. The name compared may carry a
    /// list prefix, such as Items_1_Price.
    /// </summary>
    private static bool AddToList(OzGForm_Style style, OzPropertyTreeItem propTreeItem, System.Collections.Generic.List<OzPropertyTreeItem> list)
    {
        System.Collections.Generic.List<string> requiredProps = style.RequiredProperties;
        System.Collections.Generic.List<string> ignoreProps = style.IgnoreProperties;
        //get formateed name
        string formatedName = propTreeItem.FormAttr.Name;

        if (requiredProps == null || requiredProps.Contains(formatedName))
        {
            if (ignoreProps == null || !ignoreProps.Contains(formatedName))
            {
                list.Add(propTreeItem);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Wraps a leaf property as a tree item. Only if the style filter accepts it does the item get
    /// ParentObject, which is the object that owns the property, and a description of the enclosing
    /// property.
    /// </summary>
    private static void AddToList(System.Collections.Generic.List<OzPropertyTreeItem> list, OzPropertyDesc parentInfo, OzGForm_Style style, object parentObj, OzPropertyDesc itemInfo)
    {
        OzPropertyTreeItem item = new OzPropertyTreeItem(itemInfo);
        if (item.FormAttr == null)
            return;

        if( AddToList(style, item, list) )
        {
            item.ParentObject = parentObj;
            item.ParentDescription = new OzPropertyTreeItem(parentInfo);
        }
    }

    /// <summary>
    /// Nested fields with no group box or tab page of their own inherit the enclosing property's,
    /// so they render together with it; top-level fields have no parent and keep their own.
    /// </summary>
    private static void AssignToParentGroupbox(OzPropertyDesc prop, OzPropertyDesc parentInfo)
    {
        if (parentInfo == null) return;
        if (string.IsNullOrEmpty(prop.FormAttr.GroupBox))
            prop.FormAttr.GroupBox = parentInfo.FormAttr.GroupBox;
        if (string.IsNullOrEmpty(prop.FormAttr.TabPage))
            prop.FormAttr.TabPage = parentInfo.FormAttr.TabPage;
    }
}
