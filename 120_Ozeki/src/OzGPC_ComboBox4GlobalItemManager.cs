/*
 * Combo boxes whose item manager is not passed in but fetched from OzDefaultItemManagerList for T.
 * The lookup runs inside each constructor call. A default manager for T must therefore be set
 * before construction, or the base class receives null. The _Null variant only supplies a
 * placeholder label for the empty choice.
 */
using System;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzGPC_ComboBox4GlobalItemManager_Null<T> : OzGPC_ComboBox4GlobalItemManager<T> where T : OzManagedItemWithName, new()
    {
        /// <summary>
        /// Placeholder text used as the label of the empty option when the caller gives no other.
        /// </summary>
        private const string _nullOption = "--Please select--";

        /// <summary>
        /// A call with no arguments binds here rather than to the all-optional constructor below,
        /// because C# prefers the overload that needs no default values.
        /// </summary>
        public OzGPC_ComboBox4GlobalItemManager_Null() : base("", _nullOption)
        {
        }

        public OzGPC_ComboBox4GlobalItemManager_Null(string name = "",
            string nullOptionName = _nullOption) : base(name, nullOptionName)
        {
        }
    }

    public class OzGPC_ComboBox4GlobalItemManager<T> : OzGPC_ComboBox4ItemManager<T>
        where T : OzManagedItemWithName, new()
    {
        public OzGPC_ComboBox4GlobalItemManager() : base(
            OzDefaultItemManagerList.GetDefaultItemManager<T>())
        {
        }

        public OzGPC_ComboBox4GlobalItemManager(
            Expression<Func<T, bool>> filterExpression) : base(
            OzDefaultItemManagerList.GetDefaultItemManager<T>(), filterExpression)
        {
        }

        /// <summary>
        /// The types array is passed with an empty name.
        /// </summary>
        public OzGPC_ComboBox4GlobalItemManager(
            params Type[] types) : base(OzDefaultItemManagerList.GetDefaultItemManager<T>(),
            "", types)
        {
        }

        public OzGPC_ComboBox4GlobalItemManager(string name) : base(
            OzDefaultItemManagerList.GetDefaultItemManager<T>(), name)
        {
        }

        public OzGPC_ComboBox4GlobalItemManager(string name,
            string nullOptionName) : base(OzDefaultItemManagerList.GetDefaultItemManager<T>(),
            name, nullOptionName)
        {
        }

        /// <summary>
        /// The base call takes the filter before name and nullOptionName, which is the reverse of
        /// this constructor's parameter order.
        /// </summary>
        public OzGPC_ComboBox4GlobalItemManager(string name, string nullOptionName,
            Expression<Func<T, bool>> filterExpression) : base(
            OzDefaultItemManagerList.GetDefaultItemManager<T>(), filterExpression, name,
            nullOptionName)
        {
        }
    }
}
