// Part of the stand-in for the Tropo WebAPI C# library (see Tropo.cs).
using System.IO;

namespace ozDrvTropo.Tropo
{
    public static class TropoUtilities
    {
        /// <summary>
        /// The JSON text of a request Tropo posted.
        /// </summary>
        public static string parseJSON( StreamReader reader )
        {
            return reader.ReadToEnd();
        }

        public static string removeQuotes( string value )
        {
            return value == null ? null : value.Replace( "\"", "" );
        }
    }
}
