using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Provider factory that produce ExportImport object by format. You can register at the start the producable exports and imports.
    /// This is a thread safe singleton class.
    /// </summary>
    public class OzExportImportProviderFactory
    {
        private static readonly object _sync = new object();
        private static OzExportImportProviderFactory _instance;

        /// <summary>
        /// Producable ExportImport format with their type. The type must be OzExportImport&lt;T&gt;
        /// </summary>
        public ConcurrentDictionary<string, Type> FormatProviders;
        /// <summary>
        /// Produce the OzExportImport&lt;T>
        /// </summary>
        /// <typeparam name="T">Managed item</typeparam>
        /// <param name="format">Export/Import format</param>
        /// <param name="header">Export/Import header</param>
        /// <returns></returns>
        public OzExportImport<T> CreateProvider<T>(string format, string[] header = null) where T : OzManagedItem
        {
            // An unknown format returns null, and callers must check for it.
            if (FormatProviders == null || !FormatProviders.TryGetValue(format, out Type type))
                return null;
            try
            {
                // The registered open generic type is closed over T. It must have a constructor
                // that takes a string[] header; otherwise the call fails, the error is logged and
                // null is returned.
                return Activator.CreateInstance(type.MakeGenericType(typeof(T)), new object[] { header }) as OzExportImport<T>;
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(ex, "An error occured ");
                return null;
            }
        }

        /// <summary>
        /// Register an Export/Import type.
        /// </summary>
        /// <param name="name">name of the format</param>
        /// <param name="type">Type - Must be OzExportImport&lt;T></param>
        public void RegisterFormatProvider(string name, Type type)
        {
            // The first registration for a name wins, and later ones are ignored.
            if (FormatProviders.ContainsKey(name))
                return;

            FormatProviders.TryAdd(name, type);
        }

        private void RegisterBaseProviders()
        {
            if (FormatProviders == null)
                FormatProviders = new ConcurrentDictionary<string, Type>();

            // Keys are the enum names, such as "CSV".
            RegisterFormatProvider(OzExportImportTypes.OZEKI.ToString(), typeof(OzExportImportOzeki<>));
            RegisterFormatProvider(OzExportImportTypes.CSV.ToString(), typeof(OzCsv<>));
            RegisterFormatProvider(OzExportImportTypes.XML.ToString(), typeof(OzXML<>));
            RegisterFormatProvider(OzExportImportTypes.JSON.ToString(), typeof(OzJson<>));
            RegisterFormatProvider(OzExportImportTypes.TXT.ToString(), typeof(OzTXT<>));
            RegisterFormatProvider(OzExportImportTypes.XLSX.ToString(), typeof(OzExcel<>));
        }

        /// <summary>
        /// Get all registered export-import type
        /// </summary>
        /// <returns></returns>
        public List<string> GetRegisteredExportImportTypes()
        {
            return FormatProviders.Keys.ToList();
        }

        public static OzExportImportProviderFactory Instance
        {
            get
            {
                // Double-checked lock, so only one instance is ever created.
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;
                    _instance = new OzExportImportProviderFactory();
                    return _instance;
                }
            }
        }

        private OzExportImportProviderFactory()
        {
            RegisterBaseProviders();
        }
    }
}
