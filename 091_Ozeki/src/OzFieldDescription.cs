using System;

namespace Ozeki;

[Serializable]
public class OzFieldDescription
{
    /// <summary>
    /// The <see cref="System.Reflection.FieldInfo"/>
    /// instance describing the field itself
    /// </summary>
    public System.Reflection.FieldInfo Info { get; private set; }
    /// <summary>
    /// The type of the field described
    /// </summary>
    public Type FieldType => Info.FieldType;
    /// <summary>
    /// Create an <see cref="OzFieldDescription"/> from a <see cref="System.Reflection.FieldInfo"/>
    /// </summary>
    /// <param name="info">The <see cref="System.Reflection.FieldInfo"/> that describes the object field to be processed</param>
    public OzFieldDescription(System.Reflection.FieldInfo info)
    {
        if(info != null)
        {
            Info = info;
        }
    }

    /// <summary>
    /// Get the value of the field being described from an instance
    /// </summary>
    /// <param name="item">The entity instance to get the value from</param>
    /// <param name="createIfNull">Create the value of the field if it is null or empty</param>
    /// <returns>The value of the described field</returns>
    public object GetValue(object item, bool createIfNull = false)
    {
        if(item == null)
        {
            return null;
        }
        try
        {
            object value = Info.GetValue(item);
            if(value == null)
            {
                if(!createIfNull)
                {
                    return null;
                }
                try
                {
                    // The check runs before Activator because string has no parameterless
                    // constructor. The empty string is returned but not stored in the field, so a
                    // later read with createIfNull false still yields null.
                    if(FieldType.IsAssignableFrom(typeof(string)))
                    {
                        return string.Empty;
                    }
                    // Only types with a public parameterless constructor get here; interfaces,
                    // abstract types and arrays throw, and the catch below turns that into null.
                    var result = Activator.CreateInstance(FieldType);
                    // The new instance is written back, so every later read returns this same
                    // object.
                    Info.SetValue(item, result);
                    return result;
                }
                catch
                {
                    return null;
                }
            }
            return value;
        }
        catch
        {
            return null;
        }    
    }

    /// <summary>
    /// Sets the value of a field in an entity instance
    /// </summary>
    /// <param name="item">The entity instance to operate on</param>
    /// <param name="value">The value to store</param>
    public void SetValue(object item, object value)
    {
        this.Info.SetValue(item, value);
    }

    /// <summary>
    /// Gets the attributes decorating the field or its type
    /// </summary>
    /// <param name="info">Describes the class field in question</param>
    /// <param name="type">The type of the attribute to search for</param>
    /// <returns>An array with the attributes of the required type</returns>
    private Attribute[] GetAttributes(System.Reflection.FieldInfo info, Type type)
    {
        if(info == null)
        {
            return Array.Empty<Attribute>();
        }
        
        // Attributes on the field's type take precedence. The field's own attributes are consulted
        // only when the type has none, so the two sets are never merged.
        object[] attributes = info.FieldType.GetCustomAttributes(type, true);
        if(attributes.Length == 0)
        {
            attributes = info.GetCustomAttributes(type, true);
        }
        // GetCustomAttributes with a Type argument returns an array of that element type, so the
        // cast depends on type deriving from Attribute.
        return (Attribute[])attributes;
    }
    /// <summary>
    /// Determines whether the described field has an attribute of the specified generic type
    /// </summary>
    /// <typeparam name="T">The attribute type to search for</typeparam>
    /// <returns><value>true</value> if the field has the defined attribute</returns>
    public bool HasAttribute<T>()
    {
        return HasAttribute(typeof(T));
    }

    /// <summary>
    /// Determines whether the described field has an attribute of the specified type
    /// </summary>
    /// <param name="t">The type of the attribute to search for</param>
    /// <returns><value>true</value> if the field has the defined attribute</returns>
    public bool HasAttribute(Type t)
    {
        return GetAttributes(Info, t).Length != 0;
    }

    /// <summary>
    /// Gets the attribute of the specified generic type, from the field or its type
    /// </summary>
    /// <typeparam name="T">The attribute type to search for</typeparam>
    /// <returns><value>null</value> if the field does not have the requested attribute; the requested <see cref="System.Attribute"/> otherwise</returns>
    public T GetAttribute<T>()
    {
        // The object cast allows converting to an unconstrained T; when nothing is found, a
        // reference type T gets null.
        return (T)(object)GetAttribute(typeof(T));
    }

    /// <summary>
    /// Gets the attribute of the specified type, from the field or its type
    /// </summary>
    /// <param name="t">The attribute type to search for</param>
    /// <returns><value>null</value> if the field does not have the requested attribute; the requested <see cref="System.Attribute"/> otherwise</returns>
    public Attribute GetAttribute(Type t)
    {
        Attribute[] attributes = GetAttributes(Info, t);
        if(attributes.Length != 0)
        {
            // When several match, the first in reflection order wins, and that order is not
            // specified.
            return attributes[0];
        }
        return null;
    }
    
    override public string ToString() => Info.Name + " (" + FieldType.ToString() + ")";
}
