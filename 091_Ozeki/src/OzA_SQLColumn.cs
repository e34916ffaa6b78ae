/*
 * Attribute describing one SQL column and building its definition text. Setting DataType also sets
 * DataTypeString from a fixed switch, and ToString joins the name, that type text, a DEFAULT or
 * NOT NULL clause and any extra constraints. Equals compares exactly the fields that go into that
 * text, so two columns with the same definition compare equal.
 */
using System;

namespace Ozeki
{
   [AttributeUsage(AttributeTargets.All)]
   public class OzA_SQLColumn : Attribute
   {
      public string Name { get; set; }
      /// <summary>
      /// Has a public setter, so it can be set directly and then differ from DataType; the next
      /// DataType assignment overwrites it.
      /// </summary>
      public string DataTypeString { get; set; }

      private OzDataType _dataType;
      public OzDataType DataType
      {
         get { return _dataType; }
         set
         {
            _dataType = value;
            // A DataType value not listed here leaves DataTypeString as it was.
            switch (_dataType)
            {
               case OzDataType.Varchar40:
                  DataTypeString = "VARCHAR(40)";
                  break;
               case OzDataType.Varchar255:
                  DataTypeString = "VARCHAR(255)";
                  break;
               case OzDataType.Varchar1024:
                  DataTypeString = "VARCHAR(1024)";
                  break;
               case OzDataType.Varchar4096:
                  DataTypeString = "VARCHAR(4096)";
                  break;
               case OzDataType.Text:
                  DataTypeString = "Text";
                  break;
               case OzDataType.Double:
                  DataTypeString = "DOUBLE";
                  break;
               case OzDataType.Date:
                  DataTypeString = "DATE";
                  break;
               case OzDataType.DateTime:
                  DataTypeString = "DATETIME";
                  break;
               case OzDataType.Int:
                  DataTypeString = "INT(11)";
                  break;
               case OzDataType.Bool:
                  DataTypeString = "TINYINT(1)";
                  break;
               case OzDataType.Binary:
                  DataTypeString = "BLOB";
                  break;
            }
         }
      }

      public string Default { get; set; }
      public bool NotNull { get; set; }
      public string Constraints { get; set; }

      /// <summary>
      /// Indicates whether a property should be explicitly included in an INSERT statement.
      /// </summary>
      public virtual bool IncludeInInsert { get; set; }


      /// <summary>
      /// Setting DataType after Name also sets DataTypeString to VARCHAR(255), so new
      /// OzA_SQLColumn("name").ToString() gives "name VARCHAR(255)".
      /// </summary>
      public OzA_SQLColumn(string name)
      {
         Name = name;
         NotNull = false;
         Default = string.Empty;
         DataType = OzDataType.Varchar255;
         Constraints = string.Empty;
         IncludeInInsert = true;
      }

      public OzA_SQLColumn() : this(null)
      {
      }

      /// <summary>
      /// Applies the default type first and then the given one, so DataTypeString follows dataType.
      /// </summary>
      public OzA_SQLColumn(string name, OzDataType dataType) : this(name)
      {
         DataType = dataType;
      }

      /// <summary>
      /// The default or NOT NULL clause always comes before Constraints, e.g. Name "port", Int,
      /// NotNull true and Constraints "UNIQUE" give "port INT(11) NOT NULL UNIQUE".
      /// </summary>
      public override string ToString()
      {
         string value = Name + " " + DataTypeString;
         appendDefaultValue(ref value);
         appendConstraints(ref value);
         return value;
      }

      /// <summary>
      /// Returns either the default value of NOTNULL constraint if no explicit default value
      /// weare set.
      /// </summary>
      private string appendDefaultValue(ref string query)
      {
         // A default value wins over NotNull, so with both set only DEFAULT appears; single quotes
         // are doubled, e.g. Default it's gives DEFAULT 'it''s'.
         string constraints = string.Empty;
         if (!string.IsNullOrEmpty(Default))
            constraints = "DEFAULT '" + Default.Replace("'", "''") + "'";
         else if (NotNull)
            constraints = "NOT NULL";

         if (!string.IsNullOrEmpty(constraints))
            query += " " + constraints;

         return query;
      }

      /// <summary>
      /// Appends extra constraint definitions to the generated SQL command.
      /// </summary>
      private string appendConstraints(ref string query)
      {
         if (!string.IsNullOrEmpty(Constraints))
            query += " " + Constraints;

         return query;
      }

      /// <summary>
      /// Evaluates if two OzA_SQLColumns are equal or not
      /// </summary>
      public override bool Equals(object obj)
      {
         // Null or any other type gives false; a subclass such as OzA_SQLPrimaryColumn can equal a
         // plain column with the same values.
         var other = obj as OzA_SQLColumn;
         if (other == null)
            return false;

         return Name == other.Name &&
                 DataTypeString == other.DataTypeString &&
                 Default == other.Default &&
                 NotNull == other.NotNull &&
                 Constraints == other.Constraints;
      }
   }
}
