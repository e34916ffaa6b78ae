/*
 * Builds HTML tables from attributes placed on members: OzTableFactory reads every attribute of
 * type T on a member and turns each one into rows. In AllMembers mode, each attribute's public
 * properties become columns, with the header row taken from the first attribute. In Properties
 * mode, a decorated property becomes one column whose header text comes from the attribute and
 * whose cell is that property's value on the given object.
 */
using System;
using System.Reflection;

namespace Ozeki
{
  /// <summary>
  /// Marker with no data, allowed several times on any target; attribute types derived from it are
  /// matched too, because lookup is by type.
  /// </summary>
  [Serializable]
  [AttributeUsage( AttributeTargets.All, AllowMultiple = true )]
  public class OzA_TableRow : Attribute
  {
    public OzA_TableRow() { }
  }


  public class OzTableFactory
  {
    private static BindingFlags bindFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    /// <summary>
    /// Uses the object's runtime type and Properties mode, producing a table for each member that
    /// carries an OzA_TableRow.
    /// </summary>
    public OzGPC_List CreateTables( object obj )
    {
      return CreateTables<OzA_TableRow>( obj, TableCreationMode.Properties );
    }

    public OzGPC_List CreateTables<T>( object obj, TableCreationMode mode, string propertyName = "Name" ) where T : Attribute
    {
      var type = obj.GetType();
      return CreateTables<T>( type, obj, mode, propertyName );
    }

    private OzGPC_List CreateTables<T>( Type type, object obj = null, TableCreationMode mode = TableCreationMode.AllMembers, string propertyName = "Name" ) where T : Attribute
    {
      var contentContainers = new OzGPC_List();
      contentContainers.ItemDistance = "1em";

      foreach( var memberInfo in type.GetMembers( bindFlags ) )
      {
        var t = CreateTable<T>( memberInfo, obj, mode, propertyName );
        if( t != null )
          contentContainers.Add( t );
      }
      return contentContainers;
    }

    public OzGPC_TableAlternatingColor CreateTable( MemberInfo memberInfo )
    {
      // Used for methods in OzC_DeviceSerial. A method is not a property, so in this mode no cells
      // are added and each attribute yields an empty row.
      return CreateTable<OzA_TableRow>( memberInfo, null, TableCreationMode.Properties );
    }

    private OzGPC_TableAlternatingColor CreateTable<T>( MemberInfo memberInfo, object obj = null, TableCreationMode mode = TableCreationMode.AllMembers, string propertyName = "Name" ) where T : Attribute
    {
      var attributes = memberInfo.GetCustomAttributes( typeof(T), true );
      
      // No matching attribute gives null, which callers use to skip the member.
      if( attributes == null || attributes.Length == 0 )
        return null;

      var table = new OzGPC_TableAlternatingColor();

      var generateHeaders = true;

      var split = new[] {' '};
      
      foreach( var attribute in attributes )
      {
        var curProps = attribute.GetType().GetProperties();

        var headRow = new OzGPC_TableHeaderRow();
        var tr = new OzGPC_TableRow();

        var propertyToProcess = false;
        var propertyValue = "";
        
        foreach (var property in curProps)
        {
          string name = string.Empty;

          var has = (OzA_NiceTypeName[])property.GetCustomAttributes(typeof(OzA_NiceTypeName), true);
          // Without OzA_NiceTypeName, the name is the second word of the property signature; for
          // example, "System.String Command" gives "Command".
          if (has == null || has.Length == 0 )
            name = property.ToString().Split( split )[1];
          else
            name = has[0].Name; //Set table column name using the NiceName decorator

          // TypeId, which every Attribute has, is left out.
          if (!string.IsNullOrEmpty(name) && !name.Contains("TypeId"))
          {
            if ( mode == TableCreationMode.AllMembers )
            {
              var th = new OzGPC_TableColumnHeader(new OzGPC_HtmlRaw(name));
              // Headers come only from the first attribute; later attributes add value rows under
              // them.
              if (generateHeaders)
                headRow.AddHead(th);

              var td = new OzGPC_TableData(new OzGPC_HtmlRaw(property.GetValue(attribute, null)));
              tr.AddTableData(td);
            }
            else if( memberInfo.MemberType == MemberTypes.Property )
            {
              // The property named propertyName always sets the header text. Failing that, the
              // first non-empty value of a property whose name contains Name is kept.
              if ( name == propertyName )
                propertyValue = property.GetValue(attribute, null).ToString();
              else if ( !propertyToProcess && name.Contains("Name") )
                propertyValue = property.GetValue(attribute, null).ToString();
              if( !string.IsNullOrEmpty( propertyValue ) )
                propertyToProcess = true;
            }
          }
        }

        if (propertyToProcess)
        {
          var th = new OzGPC_TableColumnHeader(new OzGPC_HtmlRaw(propertyValue));
          headRow.AddHead(th);
          var td = new OzGPC_TableData(new OzGPC_HtmlRaw(((PropertyInfo)memberInfo).GetValue(obj, null)));
          tr.AddTableData(td);
        }

        generateHeaders = false;

        // A header row with no cells is not added.
        if (headRow.Model.Data.Count > 0)
          table.AddRow(headRow);
        table.AddRow(tr);
      }

      return table;
    }
  }
  
}
