using System;
using System.Collections.Generic;

namespace Ozeki;

/// <summary>
/// Simpligfied checkbox table for flag type enumerations that translates it to enum value onLoad, and form data onPost
/// </summary>
public class OzGPC_CheckBoxCollection : OzGPC_Table
{
    private List<string> Checkboxes;
    public Type EnumType { get; private set; }

    /// <summary>
    /// Constructor that generates a table of checkboxes from a flag type enum
    /// </summary>
    /// <param name="type">Any enum of flag type, generates checkboxes for the values</param>
    public OzGPC_CheckBoxCollection( Type type )
    {
        // A type that is not an enum is rejected up front, because GetEnumValues and Enum.Parse
        // need an enum type.
        if ( !type.IsEnum )
        {
            throw new ArgumentException( "The given type is not an enumeration" );
        }

        EnumType = type;

        Array val = type.GetEnumValues();
        Checkboxes = new List<string>( val.Length );

        foreach ( var value in val )
        {
            AddRow();

            OzGPC label = new OzGPC_Label( value.ToString() );
            // The checkbox name encodes the enum member name after the first underscore. Parse
            // relies on this to recover the flag.
            OzGPC_CheckBox cb = new OzGPC_CheckBox( "GeneratedFormCb_" + value );

            Checkboxes.Add( cb.Name );

            AddItem( label , "auto" , "auto" );
            AddItem( cb , "auto" , "auto" );
        }
    }

    public object Parse( Dictionary<string , string> filtered , object record , string name )
    {
        List<string> names = new List<string>();

        foreach ( KeyValuePair<string , string> kv in filtered )
        {
            string id = Checkboxes.Find( cbName => cbName.Equals( kv.Key ) );
            // Only form keys that match a generated checkbox and carry the value "true" count. A
            // value that is not a boolean makes bool.Parse throw.
            if ( id != null && bool.Parse( kv.Value ) )
            {
                // Takes the text after the first underscore. For example, "GeneratedFormCb_Read"
                // yields "Read".
                string singleFlag = id.Substring( id.IndexOf( '_' ) + 1 );
                names.Add( singleFlag );
            }

        }

        // Joining with a comma and a space produces the flag-list form that Enum.Parse accepts.
        // For example, "Read, Write" combines both flags.
        string out_name = string.Join( ", " , names );

        if ( out_name.Equals( "" ) )
        {
            // When nothing is checked, the result is the enum's zero value, which is parsed from
            // "0" even if no member has that value.
            return Enum.Parse( EnumType , "0" );
        }

        return Enum.Parse( EnumType , out_name );
    }
}
