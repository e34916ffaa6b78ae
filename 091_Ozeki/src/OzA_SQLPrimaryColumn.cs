/*
 * Primary key column attribute, VARCHAR(255) and NOT NULL by default, with a query text for
 * reading the last inserted id.
 */
namespace Ozeki
{
   public class OzA_SQLPrimaryColumn : OzA_SQLColumn
   {
      public bool ImplicitPrimaryKeyDefinition;

      public OzA_SQLPrimaryColumn(string name) : base(name)
      {
         DataType = OzDataType.Varchar255;
         NotNull = true;
      }

      public string ReadIDFromDB()
      {
         return "SELECT LAST_INSERT_ID()";
      }
   }
}
