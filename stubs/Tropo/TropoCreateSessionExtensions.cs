// Part of the stand-in for the Tropo WebAPI C# library (see Tropo.cs).
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace ozDrvTropo.Tropo
{
    public static class TropoCreateSessionExtensions
    {
        /// <summary>
        /// Returns the URL that starts a session with the given token; the parameters are added
        /// as they are (the caller encodes the values it needs encoded).
        /// </summary>
        public static string CreateSession( this Tropo tropo, string token, IDictionary<string, string> parameters )
        {
            var url = new StringBuilder( tropo.SessionUrl );
            url.Append( "?action=create&token=" ).Append( HttpUtility.UrlEncode( token ) );
            if ( parameters != null )
            {
                foreach ( var pair in parameters )
                    url.Append( '&' ).Append( pair.Key ).Append( '=' ).Append( pair.Value );
            }
            return url.ToString();
        }
    }
}
