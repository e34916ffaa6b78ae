/*
 * Describes one reflected property for list, form and validation use. The constructor keeps the
 * PropertyInfo, the owning type and the first OzA_List, OzA_Form and OzA_Validator attributes
 * found on the property. The attribute helpers search the property with inheritance included, and
 * CydaLio's copy code uses HasAttribute, GetAttribute, GetValue and SetValue. GetValue checks the
 * item against OwnerType and turns each failure into null, so callers get a missing value instead
 * of an exception.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;

namespace Ozeki
{
    [Serializable]
    public class OzPropertyDesc
    {
        public Type OwnerType;
        public PropertyInfo Info;
        public Type PropertyType => Info.PropertyType;
        public OzA_List ListAttr;
        public OzA_Form FormAttr;
        public OzA_Validator ValidatorAttr;

        public bool IsDictionary
        {
            // The interface is looked up by its simple name, so Dictionary<,> matches through its
            // non-generic IDictionary.
            get { return PropertyType.GetInterface("IDictionary") != null; }
        }

        public bool IsClass
        {
            // String is a class, but here it is treated as a plain value.
            get { return PropertyType.IsClass && PropertyType != typeof(string); }
        }

        public override string ToString()
        {
            return Info.Name + " (" + PropertyType.ToString() + ")";
        }
        
        private Attribute[] GetAttributes(PropertyInfo info, Type type)
        {
            if (info == null)
            {
                // Returns an empty array for a descriptor built from a null PropertyInfo, so
                // HasAttribute gives false instead of throwing.
                return new Attribute[0];
            }

            return (Attribute[]) info.GetCustomAttributes(type, true);
        }  
        
        private Attribute[] GetAttributesValidator(PropertyInfo info)
        {
            var a = GetAttributes(info, typeof(OzA_Validator));
            if (a == null || a.Length == 0)
            {
                // Falls back to validators declared on the property's type when the property
                // itself has none.
                a = (Attribute[]) info.PropertyType.GetCustomAttributes(
                    typeof(OzA_Validator), true);
            }

            return a;
        }  

        public bool HasAttribute<T>()
        {
            return HasAttribute(typeof(T));
        }

        public bool HasAttribute(Type t)
        {
            return GetAttributes(Info, t).Length != 0;
        }

        public T GetAttribute<T>()
        {
            return (T)(object)GetAttribute(typeof(T));
        }

        public Attribute GetAttribute(Type t)
        {
            var attributes = GetAttributes(Info, t);
            if (attributes.Length != 0)
            {
                // Only the first match counts when an attribute is applied more than once.
                return attributes[0];
            }

            return null;
        }
        
        public override bool Equals(object obj)
        {
            var other = obj as OzPropertyDesc;
            if (other == null)
            {
                return false;
            }

            // Two descriptors whose form attributes share a Name are equal even for different
            // properties. List names decide only when either side lacks a form attribute, and
            // otherwise reference equality applies.
            if (other.FormAttr != null && FormAttr != null)
            {
                return other.FormAttr.Name == FormAttr.Name;
            }
            if (other.ListAttr != null && ListAttr != null)
            {
                return other.ListAttr.Name == ListAttr.Name;
            }
            
            return base.Equals(obj);
        }
        
        public void SetValue(object item, object value)
        {
            // A read-only property is skipped without error, so the target keeps its old value.
            if (Info.CanWrite)
            {
                Info.SetValue(item, value);
            }
        }
        
        public object GetValue(object item, bool createIfNull=false)
        {
            if (item == null)
            {
                return null;
            }
            
            try
            {
                // An item that is not of OwnerType or a type derived from it gives null, e.g. a
                // descriptor of one class asked about an unrelated object.
                if (OwnerType.IsAssignableFrom(item.GetType()))
                {
                    return GetValueOfObject(item, createIfNull);
                }
                else
                {
                    return null;
                }
            }
            catch        
            {
                return null;
            }
        }
        
        private object GetValueOfObject(object item, bool createIfNull = false)
        {
            if (item == null)
            {
                return null;
            }
            
            // The getter method of the property will be called 
            object value = Info.GetValue(item, null);
            if (value == null)
            {
                if (!createIfNull)
                {
                    return null; 
                }

                try
                {
                    // This is true for string and also for object-typed properties. Both get an
                    // empty string, which is not stored back into the item.
                    if (PropertyType.IsAssignableFrom(typeof(string)))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        // Needs a public parameterless constructor. The new instance is written
                        // into the item so later reads see the same object, and failures such as
                        // an abstract type return null.
                        var instance = Activator.CreateInstance(PropertyType);
                        Info.SetValue(item, instance);
                        return instance;
                    }
                }
                catch     
                {
                    return null;
                }
            }
            else
            {
                return value;
            }
        }
        
        public OzPropertyDesc(PropertyInfo info, Type ownerType)
        {
            if (info == null)
            {
                // A null PropertyInfo leaves every field null, OwnerType included.
                return;
            }
            
            OwnerType = ownerType;
            Info = info;
            var attrs = info.GetCustomAttributes(typeof(OzA_List));
            if (attrs.Count() > 0)
            {
                // Only the first OzA_List is kept when several are applied.
                ListAttr = attrs.ToList()[0] as OzA_List;
            }

            FormAttr=info.GetCustomAttribute(typeof(OzA_Form)) as OzA_Form;
            ValidatorAttr = info.GetCustomAttribute(typeof(OzA_Validator)) as OzA_Validator;
        }

        public OzPropertyDesc(OzPropertyDesc copyFrom)
        {
            // The references are copied, so the copy shares the PropertyInfo and attribute objects
            // with the source; a null source leaves every field null.
            if (copyFrom == null)
            {
                return;
            }

            OwnerType = copyFrom.OwnerType;
            Info = copyFrom.Info;
            ListAttr = copyFrom.ListAttr;
            FormAttr = copyFrom.FormAttr ;
            ValidatorAttr = copyFrom.ValidatorAttr;
        }
    }
}
