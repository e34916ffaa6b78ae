using System.Linq;
using Ozeki.VoIP;
using Connection = Ozeki.OzC;

namespace Ozeki.PBX;

/// <summary>
/// Finds the connection behind an extension by scanning OzConnectionManager. The first match wins,
/// and later duplicates are ignored.
/// </summary>
public static class OzPbxExtensionEx
{
    /// <summary>
    /// Get the corresponding log source for the provided extension.
    /// </summary>
    /// <param name="extension">Extension from which the log source is determined.</param>
    /// <returns><see cref="OzLogSource"/>The corresponding log source of the connection. If the corresponding connection doesn't exist, a log source named after the extension ID is created.</returns>
    public static OzLogSource GetLogsource(this IExtensionBase extension)
    {
        var conn = getConnection(extension);

        if (conn == null)
        {
            // A new log source named after the extension ID is created on every call that finds no
            // connection.
            return OzLogSource.Create(extension.ExtensionID);
        }

        return conn.LogSource;
    }

    /// <summary>
    /// Get the connection ID for the provided extension.
    /// </summary>
    /// <param name="extension">Extension from which the connection ID is determined.</param>
    /// <returns>The corresponding connection ID for the provided extension. If the corresponding connection doesn't exist the result is an empty string.</returns>
    public static string GetConnectionID(this IExtensionBase extension)
    {
        Connection conn = getConnection(extension);

        if (conn == null)
        {
            // An empty string is returned rather than null, so callers can concatenate or compare
            // it without a null check.
            return string.Empty;
        }

        return conn.ID;
    }

    /// <summary>
    /// Get the connection for the provided extension.
    /// </summary>
    /// <param name="extension">Extension from which the conection is determined.</param>
    /// <returns>The corresponding connection for the provided extension. If the corresponding connection doesn't exist the result is null.</returns>
    private static Connection getConnection(IExtensionBase extension)
    {
        // Outside lines match an IOzPbxOutsideLine connection whose ID equals LineId. All other
        // extensions match by ExtensionID on an IOzPbxExtensionWithNumber connection.
        if (extension is IOzOutsideLineExtension)
        {
            IOzOutsideLineExtension outsideLine = extension as IOzOutsideLineExtension;
            return OzConnectionManager.Instance.FirstOrDefault(x =>
                x is IOzPbxOutsideLine && x.ID == outsideLine.LineId);
        }
        else
        {
            return OzConnectionManager.Instance.FirstOrDefault(x =>
                (x is IOzPbxExtensionWithNumber) && (x as IOzPbxExtensionWithNumber).ExtensionID == extension.ExtensionID);
        }
    }
}
