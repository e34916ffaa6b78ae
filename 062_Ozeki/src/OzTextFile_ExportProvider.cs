/*
 * Keeps a static registry of text-file export formats and of the types that implement each format,
 * shared by all callers. Both register methods check the collection first without a lock, then
 * take the lock and check again before adding, so a duplicate registration is ignored and the
 * first type registered for a format is kept. GetFormatProvider creates a new instance of the
 * registered type on each call. It returns null when nothing is registered for the format, when
 * the type is not an IOzTextFile_Export, or when creation throws.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzTextFile_ExportProvider
    {
        private static readonly object _sync = new object();
        /// <summary>
        /// Starts with nine built-in formats, and RegisterExportType appends any further ones.
        /// </summary>
        public static List<OzTextFile_ExportFormat> ExportTypes = new List<OzTextFile_ExportFormat>()
                {
                    OzTextFile_ExportFormat.Simple,
                    OzTextFile_ExportFormat.Verbose,
                    OzTextFile_ExportFormat.List,
                    OzTextFile_ExportFormat.Csv,
                    OzTextFile_ExportFormat.Xml,
                    OzTextFile_ExportFormat.Sap,
                    OzTextFile_ExportFormat.Atf,
                    OzTextFile_ExportFormat.Kal,
                    OzTextFile_ExportFormat.Text
                };

        private static Dictionary<OzTextFile_ExportFormat, Type> _formatProviders = new Dictionary<OzTextFile_ExportFormat, Type>();

        /// <summary>
        /// Register an Export/Import type.
        /// </summary>
        public static void RegisterExportType(OzTextFile_ExportFormat format)
        {
            if (ExportTypes.Contains(format))
                return;
            else
                lock (_sync)
                {
                    if (ExportTypes.Contains(format))
                        return;
                    ExportTypes.Add(format);
                }
        }

        /// <summary>
        /// Register an Export/Import type.
        /// </summary>
        public static void RegisterFormatProvider(OzTextFile_ExportFormat format, Type type)
        {
            if (_formatProviders.ContainsKey(format))
                return;
            lock (_sync)
            {
                if (_formatProviders.ContainsKey(format))
                    return;

                _formatProviders.Add(format, type);
            }
        }

        public static IOzTextFile_Export GetFormatProvider(OzTextFile_ExportFormat format)
        {
            if (_formatProviders == null)
                return null;
            try
            {
                Type type = null;
                if (!_formatProviders.TryGetValue(format, out type))
                    return null;

                // The type needs a public parameterless constructor; if creation fails, the error
                // is logged and null is returned.
                return Activator.CreateInstance(type) as IOzTextFile_Export;
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(ex, "An error occured ");
                return null;
            }
        }
    }

}
