/*
 * Carries a user-to-user protocol data unit between peers and converts it to and from a flat JSON
 * object of strings. Encode walks the runtime type's public properties and fields marked
 * DataMember, keeps those of type string or string[], flattens arrays into numbered keys and
 * serializes the resulting dictionary. Decode reads such a dictionary and picks the concrete type
 * whose CommandID constant matches the "Command" entry. It then creates that type through its
 * parameterless constructor and writes the entries back by reflection. Each derived PDU declares
 * its own CommandID and overrides Command to return it, and may shorten the validity window that
 * the constructor stamps into CreateDate and ValidUntil.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Globalization;
namespace Ozeki
{
    [DataContract(
        Name = "OzPDU_U2U",
        Namespace = "Ozeki"
    ), OzA_NiceTypeName("PDU_U2U")]
    [KnownType(
        "GetKnownTypes"
    )]
    public class OzPDU_U2U
    {
        /// <summary>
        /// Identifies the base type on the wire; getPDUType compares constants like this one
        /// against the decoded "Command" value, and a value that matches no known type also lands
        /// on this base type.
        /// </summary>
        public const string CommandID = "884fdaf7-8db5-4dd1-8bdc-5f7150bf7d66";

        /// <summary>
        /// Stays null until the first read of ID, so each instance gets its own GUID lazily; a
        /// decoded or assigned value replaces it.
        /// </summary>
        private string _id;

        [DataMember]
        public string ID
        {
            // Reading ID, including through Encode's reflection, creates a GUID when none is set,
            // so Encode always emits a non-empty ID and a null assignment is replaced by a fresh
            // GUID on the next read.
            get
            {
                if ( _id == null )
                {
                    _id = Guid.NewGuid().ToString();
                }
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        [DataMember]
        public string FromConnectionAndStation;

        [DataMember]
        public string ToConnectionAndStation;

        /// <summary>
        /// The getter returns the type's constant and the setter discards its value, so when Decode
        /// writes the "Command" entry back, the property still reports the runtime type's own
        /// command. Derived types override only the getter with their own CommandID.
        /// </summary>
        [DataMember]
        public virtual string Command
        {
            get
            {
                return CommandID;
            }
            set
            {
            }
        }

        /// <summary>
        /// CreateDate and ValidUntil are kept as invariant "yyyy-MM-dd HH:mm:ss" strings with no
        /// zone marker; the constructor fills them from OzDateTime.UtcNow.
        /// </summary>
        [DataMember]
        public string CreateDate;

        [DataMember]
        public string ValidUntil;

        /// <summary>
        /// Returns true when either date string fails to parse, so a PDU with missing or malformed
        /// dates is never treated as expired; CreateDate is only checked for parseability and the
        /// decision rests on ValidUntil alone.
        /// </summary>
        public bool IsValid()
        {
            DateTime createDate;
            bool createOk = DateTime.TryParse( CreateDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out createDate );
            if ( !createOk )
            {
                return true;
            }
            DateTime validUntil;
            bool validOk = DateTime.TryParse( ValidUntil, CultureInfo.InvariantCulture, DateTimeStyles.None, out validUntil );
            if ( !validOk )
            {
                return true;
            }
            // The parsed value carries no zone and is compared by its clock value against
            // OzDateTime.UtcNow, matching how the constructor wrote it; because the test is
            // strict, a ValidUntil equal to now already counts as expired.
            if( validUntil > OzDateTime.UtcNow )
            {
                 return true;
            }
            return false;
        }

        /// <summary>
        /// Runs before any derived constructor body and calls the virtual
        /// getValidityPeriodInSeconds, so a derived override already sets the window here. Example:
        /// the base period of 604800 seconds puts ValidUntil seven days after CreateDate at the
        /// same clock time, while an override returning 300 puts it five minutes later. Decode's
        /// Activator call also runs this, and decoded entries then overwrite both dates when
        /// present.
        /// </summary>
        public OzPDU_U2U()
        {
            DateTime now = OzDateTime.UtcNow;
            this.CreateDate = now.ToString( "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture );
            this.ValidUntil = now.AddSeconds( getValidityPeriodInSeconds() ).ToString( "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture );
        }
        /// <summary>
        /// Default lifetime of seven days in seconds (7 * 24 * 3600 = 604800); derived types
        /// override it for shorter-lived messages.
        /// </summary>
        protected virtual int getValidityPeriodInSeconds()
        {
            return 7 * 24 * 3600;
        }
        /// <summary>
        /// Reports the type's configured lifetime, not the remaining time of this instance; the
        /// instance's own stored dates play no part.
        /// </summary>
        public TimeSpan GetValidityTimeSpan()
        {
            return
                TimeSpan.FromSeconds( getValidityPeriodInSeconds() );
        }
        /// <summary>
        /// Treats the stored ValidUntil as UTC and converts it to local time; when the string does
        /// not parse, it returns the current local time instead.
        /// </summary>
        public DateTime GetValidityDate()
        {
            DateTime dt;
            if ( !DateTime.TryParse( ValidUntil, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt ) )
            {
                return DateTime.Now;
            }
            return DateTime.SpecifyKind( dt, DateTimeKind.Utc ).ToLocalTime();
        }

        /// <summary>
        /// Collects properties first and fields second, then copies them into a dictionary whose
        /// Add throws on a repeated key, so two members producing the same name make Encode fail.
        /// Example: a field Tags holding {"a","b"} becomes {"Tags.0":"a","Tags.1":"b"}, and a null
        /// string member becomes a JSON null.
        /// </summary>
        public string Encode()
        {
            List<KeyValuePair<string, string>> kvps =
                    new List<KeyValuePair<string, string>>();
            encodeProperties( kvps );
            encodeFields( kvps );
            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach ( var kvp in kvps )
            {
                dict.Add( kvp.Key, kvp.Value );
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject( dict ); ;
        }
        /// <summary>
        /// Only public properties are visited; each one that encodeProperty rejects contributes
        /// nothing to the list.
        /// </summary>
        private void encodeProperties(List<KeyValuePair<string, string>> kvps)
        {
            PropertyInfo[] pis =
                GetType().GetProperties();
            foreach (
                PropertyInfo pi
                in pis
            )
            {
                List<KeyValuePair<string, string>> kvpl;
                bool ok =
                    encodeProperty(pi, out kvpl);
                if ( ok )
                {
                    kvps.AddRange( kvpl );
                }
            }
        }
        /// <summary>
        /// Accepts only properties marked DataMember whose type is exactly string or string[]; any
        /// other type returns false and is left out of the JSON. Arrays expand to one entry per
        /// element keyed "Name.index".
        /// </summary>
        private bool encodeProperty(
            PropertyInfo prop,
            out List<KeyValuePair<string, string>> kvpl
        )
        {
            kvpl =
                new List<KeyValuePair<string, string>>();
            // With inherit false the attribute must sit on the member's own declaration, so an
            // override needs its own [DataMember] to stay encoded, as every derived Command has.
            Object[] attrs = prop.GetCustomAttributes( typeof( DataMemberAttribute ), false );
            if ( attrs.Length == 0 )
            {
                return false;
            }
            string key = prop.Name;
            object value = prop.GetValue( this );
            if ( prop.PropertyType == typeof( string ) )
            {
                KeyValuePair<string, string> kvp =
                    new KeyValuePair<string, string>( key, (string)value );
                kvpl.Add( kvp );
                return true;
            }
            else if( prop.PropertyType == typeof( string[] ) )
            {
                string[] strings = (string[])value;
                for( int i = 0; i < strings.Length; i++)
                {
                    KeyValuePair<string, string> kvp =
                        new KeyValuePair<string, string>( key + "." + i.ToString(), strings[i] );
                    kvpl.Add( kvp );
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// GetFields returns public fields only, so the private _id is skipped; it also returns the
        /// public CommandID constants, which drop out because they lack DataMember.
        /// </summary>
        private void encodeFields( List<KeyValuePair<string, string>> kvps )
        {
            FieldInfo[] fis =
                GetType().GetFields();
            foreach(
                FieldInfo fi
                in fis
            )
            {
                List<KeyValuePair<string, string>> kvpl;
                bool ok =
                    encodeField( fi, out kvpl );
                if ( ok )
                {
                    kvps.AddRange( kvpl );
                }
            }
        }
        private bool encodeField(
            FieldInfo field,
            out List<KeyValuePair<string, string>> kvpl
        )
        {
            kvpl =
                new List<KeyValuePair<string, string>>();
            Object[] attrs = field.GetCustomAttributes( typeof( DataMemberAttribute ), false );
            if ( attrs.Length == 0 )
            {
                return false;
            }
            string key = field.Name;
            object value = field.GetValue( this );
            if ( field.FieldType == typeof( string ) )
            {
                KeyValuePair<string, string> kvp =
                    new KeyValuePair<string, string>( key, (string)value );
                kvpl.Add( kvp );
                return true;
            }
            else if ( field.FieldType == typeof(string[]) )
            {
                string[] strings = (string[])value;
                // A null string[] field contributes no entries, and on decode it comes back as an
                // empty array rather than null.
                if ( strings == null )
                {
                    return true;
                }
                for ( int i = 0; i < strings.Length; i++ )
                {
                    KeyValuePair<string, string> kvp =
                        new KeyValuePair<string, string>( key + "." + i.ToString(), strings[i] );
                    kvpl.Add( kvp );
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null with the exception message on any failure, including malformed JSON, a
        /// missing "Command" entry or a failing reflection call; on success errorMessage is the
        /// empty string.
        /// </summary>
        public static OzPDU_U2U Decode( string v, out string errorMessage )
        { 
            try
            {
                Dictionary<string,string> attributes =
                    Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>( v );
                OzPDU_U2U result =
                    Activator.CreateInstance( getPDUType( attributes[ "Command" ] ) ) as OzPDU_U2U;
                fillAttributes( result, attributes );
                errorMessage = "";
                return result;
            }
            catch( Exception ex )
            {
                errorMessage = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Returns the first known type whose static CommandID string equals the given value, and
        /// the base type when none matches. Each known type needs its own public CommandID, since
        /// GetField without FlattenHierarchy does not return an inherited static field, and a null
        /// result makes this lookup throw, which Decode reports as an error.
        /// </summary>
        private static Type getPDUType( string commandID )
        {
            foreach ( Type t in GetKnownTypes() )
            {
                if ( t.GetField( "CommandID" ).GetValue( null ).ToString() == commandID )
                {
                    return t;
                }
            }
            return typeof( OzPDU_U2U );
        }
        private static void fillAttributes(
            OzPDU_U2U i,
            Dictionary<string, string> attributes
        )
        {
            fillProperties( i, attributes );
            fillFields( i, attributes );
        }
        /// <summary>
        /// Properties are written before fields, the same order Encode uses.
        /// </summary>
        private static void fillProperties( OzPDU_U2U i, Dictionary<string, string> data )
        {
            PropertyInfo[] pis =
                i.GetType().GetProperties();
            foreach (
                PropertyInfo pi
                in
                pis
            )
            {
                fillProperty( i, pi, data );
            }
        }
        /// <summary>
        /// A missing string key leaves the current value untouched, and string properties without a
        /// setter are skipped through the SetMethod check.
        /// </summary>
        private static void fillProperty( OzPDU_U2U i, PropertyInfo prop, Dictionary<string, string> data )
        {
            Object[] attrs = prop.GetCustomAttributes( typeof( DataMemberAttribute ), false );
            if ( attrs.Length == 0 )
            {
                return;
            }
            string key = prop.Name;
            if ( prop.PropertyType == typeof( string ) )
            {
                if ( !data.ContainsKey( key ) )
                {
                    return;
                }
                if ( prop.SetMethod != null )
                {
                    prop.SetValue( i, data[key] );
                }
            }
            else if ( prop.PropertyType == typeof( string[] ) )
            {
                List<string> strings = new List<string>();
                // Reads "Name.0", "Name.1", and so on, stopping at the first gap, so entries after
                // a missing index are ignored. Example: {"Tags.0":"a","Tags.1":"b","Tags.3":"d"}
                // yields {"a","b"}, and no numbered entries at all yields an empty array.
                for( int index = 0; data.ContainsKey( key + "." + index.ToString() ); index++ )
                {
                    strings.Add( data[key + "." + index.ToString()] );
                }
                string[] arr = strings.ToArray();
                if ( prop.SetMethod != null )
                {
                    prop.SetValue( i, arr );
                }
            }
        }
        private static void fillFields( OzPDU_U2U i, Dictionary<string, string> data )
        {
            FieldInfo[] fis =
                i.GetType().GetFields();
            foreach (
                FieldInfo fi
                in
                fis
            )
            {
                fillField( i, fi, data );
            }
        }
        /// <summary>
        /// Follows the same rules as fillProperty but without a setter check; a string[] field is
        /// always overwritten, with an empty array when the JSON has no numbered entries.
        /// </summary>
        private static void fillField( OzPDU_U2U i, FieldInfo field, Dictionary<string, string> data )
        {
            Object[] attrs = field.GetCustomAttributes( typeof( DataMemberAttribute ), false );
            if ( attrs.Length == 0 )
            {
                return;
            }
            string key = field.Name;
            if ( field.FieldType == typeof( string ) )
            {
                if ( !data.ContainsKey( key ) )
                {
                    return;
                }
                field.SetValue( i, data[key] );
            }
            else if( field.FieldType == typeof( string[] ) )
            {
                List<string> strings = new List<string>();
                for ( int index = 0; data.ContainsKey( key + "." + index.ToString() ); index++ )
                {
                    strings.Add( data[key + "." + index.ToString()] );
                }
                string[] arr = strings.ToArray();
                field.SetValue( i, arr );
            }
        }

        /// <summary>
        /// Copies the PDU by encoding and decoding it, so only string and string[] DataMember
        /// members survive and the result's type is chosen again from Command; a failure returns
        /// null and the error message is dropped.
        /// </summary>
        public virtual OzPDU_U2U Fork()
        { 
            string invalidReason;
            return
                Decode( Encode(), out invalidReason );
        }

        /// <summary>
        /// Returns the display name that OzA_NiceTypeName gives for the runtime type, so derived
        /// types report their own name.
        /// </summary>
        public override string ToString()
        {
            return OzA_NiceTypeName.GetName( GetType() );
        }

        /// <summary>
        /// Computed once when the type is initialized and shared by getPDUType and, through the
        /// KnownType attribute, by data contract serialization.
        /// </summary>
        private static readonly Type[] _knownTypes =
                OzReflection.FindDerivedTypesInAllAssemblies( typeof( OzPDU_U2U ), false );
        /// <summary>
        /// The KnownType attribute on the class names this method by its string name, so it must
        /// keep this name and stay static.
        /// </summary>
        [OzA_DoNotObfuscate]
        private static Type[] GetKnownTypes()
        {
            return _knownTypes;
        }

    }
}
