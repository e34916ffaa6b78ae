/*
 * Attribute naming an SQL table with a default order text and an id-reading flag; the
 * parameterless constructor leaves Name null.
 */
using System;
namespace Ozeki
{
   [AttributeUsage(AttributeTargets.All)]
   public class OzA_SQLTable : Attribute
   {
      public string Name;
      public string DefaultOrder;
      public bool ReadIDFromDatabase;

      public OzA_SQLTable() : this(null)
      {
      }

      public OzA_SQLTable(string name)
      {
         Name = name;
      }
   }
}
