/*
 * Maps a value type to the default input control and attribute set used to edit it. The static
 * constructor seeds the map with a fixed set of basic types. TryGet looks in that map first. For
 * an enum type that has no entry, it builds an enum combo-box setup on the fly.
 */
using System;
using System.Collections.Concurrent;

namespace Ozeki
{
    public class OzGFormDefaultInputs
    {
        /// <summary>
        /// Shared across threads. TryAdd keeps the first entry for a type, so a later add for the
        /// same type returns false and leaves the stored entry as it was.
        /// </summary>
        static ConcurrentDictionary<Type, OzAttributeCache> _defaultTypes = new ConcurrentDictionary<Type, OzAttributeCache>();

        static OzGFormDefaultInputs()
        {
            AddManually(typeof(byte), typeof(OzGPC_ByteEditor));
            AddManually(typeof(string), typeof(OzGPC_TextBox));
            AddManually(typeof(bool), typeof(OzGPC_CheckBox));
            AddManually(typeof(int), typeof(OzGPC_NumberPickerInt));
            AddManually(typeof(double), typeof(OzGPC_NumberPickerDouble));
            AddManually(typeof(DateTime), typeof(OzGPC_DateTimePicker));
            AddManually(typeof(TimeSpan), typeof(OzGPC_TimeSpanPicker));
            AddManually(typeof(OzPassword), typeof(OzGPC_OzPasswordEditor));

        }



        /// <summary>
        /// Wraps a control type in a cache that holds only a Form attribute whose Type is that
        /// control. For example, string maps to OzGPC_TextBox.
        /// </summary>
        static bool AddManually(Type type, Type inputGPCType)
        {
            OzAttributeCache ddc = new OzAttributeCache();
            ddc.Form = new OzA_Form("");
            ddc.Form.Type = inputGPCType;
            return AddDefaultType(type, ddc);
        }

        static bool AddDefaultType(Type type, OzAttributeCache attributes)
        {
            return _defaultTypes.TryAdd(type, attributes);
        }

        /// <summary>
        /// Fills the cache from the OzA_Form, OzA_Validator and OzA_List attributes on the type's
        /// entity description. Any attribute that is not present stays null.
        /// </summary>
        static bool AddDefaultType(Type type)
        {
            OzEntityDescription entityDesc = OzEntityDescription.Create(type);
            OzAttributeCache ddc = new OzAttributeCache();
            OzA_Form? form = entityDesc.GetCustomAttribute(typeof(OzA_Form)) as OzA_Form;
            OzA_Validator? validator = entityDesc.GetCustomAttribute(typeof(OzA_Validator)) as OzA_Validator;
            OzA_List? list = entityDesc.GetCustomAttribute(typeof(OzA_List)) as OzA_List;
            ddc.Form = form;
            ddc.Validator = validator;
            ddc.List = list;

            return AddDefaultType(type, ddc);
        }

        public static bool TryGet(Type type, out OzAttributeCache attributes)
        {
            if (_defaultTypes.TryGetValue(type, out attributes))
                return true;

            else if (type.IsEnum)
            {
                // Enum results are built fresh on every call and never stored in the map. The form
                // uses OzGPC_ComboBox_Enum closed over the enum type, and list views use
                // OzGPC_LabelEnum.
                Type enumType = typeof(OzGPC_ComboBox_Enum<>).MakeGenericType(type);
                attributes = new OzAttributeCache();
                attributes.Form = new OzA_Form();
                attributes.Form.Type = enumType;
                attributes.List = new OzA_List();
                attributes.List.Type = typeof(OzGPC_LabelEnum);
                return true;
            }

            // On false, attributes holds the default value left by the failed TryGetValue.
            return false;
        }
    }
}
