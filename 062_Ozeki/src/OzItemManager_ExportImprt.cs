using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Provide Import/Export methods to manage an Ozeki Item
    /// In a normal case the ability to import/export handles in a simple way.
    /// If you need more control you can create your own Export/Import tools.
    /// </summary>
    /// <typeparam name="T">Ozeki Item</typeparam>
    public class OzItemManager_ExportImprt<T> where T : OzManagedItem, new()
    {
        private string[] _exportHeader;
        private string[] _importHeader;
        private List<OzExportImportTypes> _exportTypes;
        private List<OzExportImportTypes> _importTypes;

        /// <summary>
        /// Gets the Export Header, if it is not set yet, default will be used.
        /// </summary>
        /// <returns></returns>
        protected virtual string[] GetExportHeader()
        {
            if (_exportHeader == null)
            {
                _exportHeader = getDefaultHeaders();
            }
            return _exportHeader;
        }

        /// <summary>
        /// Gets the Import Header.
        /// </summary>
        /// <returns></returns>
        protected virtual string[] GetImportHeader()
        {
            return _importHeader;
        }


        /// <summary>
        /// Get a list of the supported Export formats.
        /// </summary>
        /// <returns></returns>
        public virtual List<OzExportImportTypes> ExportSupportedTypes()
        {
            return _exportTypes;
        }

        /// <summary>
        /// Get a list of the supported Import formats.
        /// </summary>
        /// <returns></returns>
        public virtual List<OzExportImportTypes> ImportSupportedTypes()
        {
            return _importTypes;
        }

        public virtual OzExportImport<T> Export(OzExportImportTypes type)
        {
            // The key passed here comes from OzA_NiceTypeName.Get, while the factory registers
            // keys with the enum's ToString(). The two must produce the same text, or
            // CreateProvider returns null.
            return OzExportImportProviderFactory.Instance.CreateProvider<T>(OzA_NiceTypeName.Get(type), GetExportHeader());
        }
        public virtual OzExportImport<T> Import(OzExportImportTypes type)
        {
            // The import header is null unless EnbaleImport has been called.
            return OzExportImportProviderFactory.Instance.CreateProvider<T>(OzA_NiceTypeName.Get(type), GetImportHeader());
        }

        /// <summary>
        /// Enable the ability to export
        /// Enable it in the constructor if you support exportation
        /// </summary>
        /// <param name="exportTypes">Optional customized Export formats</param>
        public void EnableExport(List<OzExportImportTypes> exportTypes = null)
        {
            if (exportTypes == null)
                _exportTypes = getDefaultExportImportTypes();
            else _exportTypes = exportTypes;
            // The headers are rebuilt on every enable call.
            _exportHeader = getDefaultHeaders();
        }

        /// <summary>
        /// Enable the ability to import
        /// Enable it in the constructor if you support importation
        /// </summary>
        public void EnbaleImport(List<OzExportImportTypes> importTypes = null)
        {
            if (importTypes == null)
                _importTypes = getDefaultExportImportTypes();
            else _importTypes = importTypes;
            // The import header uses the same default columns as the export header.
            _importHeader = getDefaultHeaders();
        }

        private List<OzPropertyDesc> getExportProps(OzManagedItem item)
        {
            var props = item.EntityDescription.GetPropertiesWithAttribute(typeof(OzA_Export));
            var types = new List<OzPropertyDesc>();
            foreach (var prop in props.OrderBy(x => x.GetAttribute<OzA_Export>().Order).ToList())
            {
                try
                {
                    // A nested managed item is replaced by its own export properties, found
                    // recursively. The item is never added as a single column.
                    if (typeof(OzManagedItem).IsAssignableFrom(prop.PropertyType))
                    {
                        OzManagedItem itm = Activator.CreateInstance(prop.PropertyType) as OzManagedItem;
                        var typeChildren = getExportProps(itm);
                        types.AddRange(typeChildren);
                    }
                    else
                        types.Add(prop);
                }
                catch { }
            }
            // Sorting follows the Order value on each property's OzA_Export attribute, so nested
            // properties stay grouped at the position of their parent property.
            return types;
        }

        private string[] getDefaultHeaders()
        {
            T item;
            try
            {
                item = Activator.CreateInstance(typeof(T)) as T;
                return getExportProps(item).ConvertAll(x => x.GetAttribute<OzA_Export>().Name).ToArray();
            }
            catch { }
            // If T cannot be inspected, the header is null.
            return null;
        }

        private List<OzExportImportTypes> getDefaultExportImportTypes()
        {
            List<OzExportImportTypes> defaultTypes = new List<OzExportImportTypes>()
            {
                OzExportImportTypes.CSV,
                OzExportImportTypes.OZEKI,
                OzExportImportTypes.JSON,
                OzExportImportTypes.XML,
                OzExportImportTypes.TXT
            };
            // SQL and XLSX are offered only when a provider has been registered for them.
            var providers = OzExportImportProviderFactory.Instance.GetRegisteredExportImportTypes();
            if (providers.Contains(OzExportImportTypes.SQL.ToString()))
                defaultTypes.Add(OzExportImportTypes.SQL);
            if (providers.Contains(OzExportImportTypes.XLSX.ToString()))
                defaultTypes.Add(OzExportImportTypes.XLSX);

            return defaultTypes;
        }
    }
}
