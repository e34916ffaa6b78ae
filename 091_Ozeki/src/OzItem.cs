using System;
using System.Xml.Serialization;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
namespace Ozeki
{
    /// <summary>
    /// This is the base object of the generic f2 pattern.<br />
    /// All other objects are inherited from this object.
    /// Some of this class's functions are inherited from <see cref="OzDisposeable"/>:<br />
    /// (This object can be attached to events, but some important things can happen even if the user doesn't expect it.
    /// This object's destructor, will call its own Dispose method. For more information see the definition of <see cref="OzDisposeable"/>
    /// )
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzItem", Namespace = "Ozeki")]
    public class OzItem : OzDisposeable
    {
        /// <summary>
        /// This method will get called 'OnDeserialize', use this method see <see cref="OnDeserializedByOzF2"/> for details.
        /// </summary>
        protected virtual void OnDeserialized()
        {
        }

        /// <summary>
        /// Because of legacy reasons, 'OnDeserialize' event was not used to call 'OnDeserialize' events.<br />
        /// Instead another system is used to call these methods, that starts with the call of this method.(This is where it gets confusing. This method is maybe the first OnDeserialize event what is occured after deserilzation but this is not the only 'OnDeserialize' event which is called.)
        /// </summary>
        public virtual void OnDeserializedByOzF2()
        {
            // Nested items finish their deserialization hooks before this item's own hook runs.
            OnDeserializedRecursive();
            OnDeserialized();
        }

        private void OnDeserializedRecursive()
        {
            OzEntityDescription ed = OzEntityDescription.Create(GetType());
            // Only DataMember properties are walked, so an item held in a non-DataMember property
            // gets no hook.
            foreach (OzPropertyDesc prop in ed.GetPropertiesWithAttribute(typeof(DataMemberAttribute)))
            {
                OnDeserializePropertyOzItem(prop.Info);
                OnDeserializeOzItemEnumerable(prop.Info);
            }
        }

        private bool OnDeserializePropertyOzItem(PropertyInfo propInfo)
        {
            bool propIsOzItem = typeof(OzItem).IsAssignableFrom(propInfo.PropertyType);
            if (propIsOzItem)
            {
                var ozItem = propInfo.GetValue(this) as OzItem;
                if (ozItem != null)
                {
                    ozItem.OnDeserializedByOzF2();
                }
            }

            return propIsOzItem;
        }

        private void OnDeserializeOzItemEnumerable(PropertyInfo propInfo)
        {
            // A string is IEnumerable of char and is skipped here.
            if (propInfo.PropertyType.Equals(typeof(string)))
            {
                return;
            }

            var iEnumerable = propInfo.GetValue(this) as IEnumerable;
            if (iEnumerable == null)
            {
                return;
            }

            CallOnDeserializedOnMemberEnumarable(iEnumerable);
        }


        private void CallOnDeserializedOnMemberEnumarable(IEnumerable enumerable)
        {
            if (enumerable == null)
            {
                return;
            }

            var dictionary = enumerable as IDictionary;
            if (dictionary != null)
            {
                // Both values and keys are visited so OzItems in either position get the hook.
                var values = dictionary.Values;
                var keys = dictionary.Keys;
                CallOnDeserializedOnMemberEnumarable(values);
                CallOnDeserializedOnMemberEnumarable(keys);
                return;
            }

            foreach (var item in enumerable)
            {
                var ozItem = item as OzItem;
                if (ozItem == null)
                {
                    // An element that is not an OzItem is skipped and the walk goes on
                    // with the later elements.
                    continue;
                }

                ozItem.OnDeserializedByOzF2();
            }
        }
    }
}
