using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// What the GUI knows about a type: its display names, description, icon, the details page
    /// and ID parameter used to show an item, its type selector, and its described properties.
    /// Create returns one shared description per type; Fork gives a copy to change.
    /// </summary>
    public class OzEntityDescription
    {
        private static readonly ConcurrentDictionary<Type, OzEntityDescription> _descriptions = new ConcurrentDictionary<Type, OzEntityDescription>();

        public static OzEntityDescription Create(Type type)
        {
            if (type == null)
                return null;
            return _descriptions.GetOrAdd(type, t => new OzEntityDescription(t));
        }

        /// <summary>
        /// The description of the item's runtime type.
        /// </summary>
        public static OzEntityDescription Create(object item)
        {
            return Create(item?.GetType());
        }

        public static OzEntityDescription Get<TItem>()
        {
            return Create(typeof(TItem));
        }

        public static OzEntityDescription Get(Type type)
        {
            return Create(type);
        }

        /// <summary>
        /// The icon of the type, or an empty string.
        /// </summary>
        public static string GetIcon(Type type)
        {
            return Create(type)?.Icon?.Name ?? string.Empty;
        }

        /// <summary>
        /// The 16x16 icon of the type, or its icon when it has no mini one, or an empty string.
        /// </summary>
        public static string GetMiniIcon(Type type)
        {
            OzA_Icon icon = Create(type)?.Icon;
            if (icon == null) return string.Empty;
            return string.IsNullOrEmpty(icon.Mini16x16) ? icon.Name ?? string.Empty : icon.Mini16x16;
        }

        public Type T { get; private set; }

        /// <summary>
        /// The name of the described type, without its namespace.
        /// </summary>
        public string TypeName => T.Name;
        public OzA_Icon Icon { get; set; }
        private string _detailsPageName;

        /// <summary>
        /// The name of the items' details page among the "Details" pages: the type's name followed
        /// by "Details" unless a feature names it.
        /// </summary>
        public string DetailsPageName
        {
            get { return _detailsPageName ?? T.Name + "Details"; }
            set { _detailsPageName = value; }
        }
        public string IDName { get; set; }
        public Type TypeSelector { get; set; }

        private List<OzPropertyDesc> _properties;
        private List<OzFieldDescription> _fields;

        public OzEntityDescription(Type type)
        {
            T = type;
            Icon = GetCustomAttribute(typeof(OzA_Icon)) as OzA_Icon;
            IDName = "id";
        }

        private string _niceTypeName;
        private string _niceTypeNamePlural;

        /// <summary>
        /// The display name of the type; a fork may be given another.
        /// </summary>
        public string NiceTypeName
        {
            get { return _niceTypeName ?? OzA_NiceTypeName.GetName(T); }
            set { _niceTypeName = value; }
        }

        private string _niceTypeNameShort;

        public string NiceTypeNameShort
        {
            get
            {
                if (_niceTypeNameShort != null)
                    return _niceTypeNameShort;
                string shortName = Attribute<OzA_NiceTypeName>()?.ShortName;
                return string.IsNullOrEmpty(shortName) ? NiceTypeName : shortName;
            }
            set { _niceTypeNameShort = value; }
        }

        public string NiceTypeNamePlural
        {
            get
            {
                if (_niceTypeNamePlural != null)
                    return _niceTypeNamePlural;
                string plural = Attribute<OzA_NiceTypeName>()?.Plural;
                return string.IsNullOrEmpty(plural) ? NiceTypeName + "s" : plural;
            }
            set { _niceTypeNamePlural = value; }
        }

        /// <summary>
        /// The display name made safe for file and folder names.
        /// </summary>
        public string NiceTypeNameFileName => CyneTraStrings.ToFileName(NiceTypeName ?? T.Name);

        /// <summary>
        /// The name with a lower-case first letter, for use inside a sentence.
        /// </summary>
        public string NiceTypeNameLCFrist
        {
            get
            {
                string lc = Attribute<OzA_NiceTypeName>()?.LCFrist;
                if (!string.IsNullOrEmpty(lc))
                    return lc;
                string name = NiceTypeName ?? "";
                return name.Length == 0 ? name : char.ToLowerInvariant(name[0]) + name.Substring(1);
            }
        }

        private string _description;

        public string Description
        {
            get { return _description ?? Attribute<OzA_Description>()?.Description; }
            set { _description = value; }
        }
        public string Description100 => Attribute<OzA_Description>()?.Description100;

        public TAttribute Attribute<TAttribute>() where TAttribute : System.Attribute
        {
            return GetCustomAttribute(typeof(TAttribute)) as TAttribute;
        }

        public bool HasAttribute<TAttribute>() where TAttribute : System.Attribute
        {
            return Attribute<TAttribute>() != null;
        }

        public System.Attribute GetCustomAttribute(Type attributeType)
        {
            if (T == null || attributeType == null)
                return null;
            return T.GetCustomAttributes(attributeType, true).OfType<System.Attribute>().FirstOrDefault();
        }

        /// <summary>
        /// The public instance properties of the type.
        /// </summary>
        public List<OzPropertyDesc> Properties
        {
            get
            {
                if (_properties == null)
                    _properties = T.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.GetIndexParameters().Length == 0)
                        .Select(p => new OzPropertyDesc(p, T)).ToList();
                return _properties;
            }
        }

        /// <summary>
        /// The properties shown in lists, in their list order.
        /// </summary>
        public List<OzPropertyDesc> ListProperties => Properties.Where(p => p.ListAttr != null).OrderBy(p => p.ListAttr.Order).ToList();

        public List<OzFieldDescription> Fields
        {
            get
            {
                if (_fields == null)
                    _fields = T.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                        .Select(f => new OzFieldDescription(f)).ToList();
                return _fields;
            }
        }

        public List<OzPropertyDesc> GetPropertiesWithAttribute(Type attributeType)
        {
            return Properties.Where(p => p.HasAttribute(attributeType)).ToList();
        }

        /// <summary>
        /// The list property the items are ordered by by default: the first whose list
        /// attribute asks for an order column.
        /// </summary>
        public OzPropertyDesc OrderByProperty => ListProperties.FirstOrDefault(p => (p.ListAttr as OzA_ListHeader)?.OrderColumn == true);

        public bool OrderDefined => OrderByProperty != null;

        public OzOrderDirection OrderByDirection { get; set; } = OzOrderDirection.Ascending;

        /// <summary>
        /// A copy sharing nothing that can be changed with the original.
        /// </summary>
        public OzEntityDescription Fork()
        {
            var copy = (OzEntityDescription)MemberwiseClone();
            copy._properties = _properties?.Select(p => new OzPropertyDesc(p)).ToList();
            copy._fields = _fields?.ToList();
            return copy;
        }

        public override string ToString()
        {
            return NiceTypeName;
        }
    }
}
