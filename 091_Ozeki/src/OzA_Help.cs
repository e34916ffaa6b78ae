/*
 * Attribute carrying either a help description or a help type; each constructor fills one and
 * leaves the other null.
 */
using System;
namespace Ozeki
{
   [Serializable]
   public class OzA_Help : Attribute
   {
      public string Description { get; set; }
      public Type Type { get; private set; }

      public OzA_Help(string description)
      {
         Description = description;
      }

      public OzA_Help(Type type)
      {
         Type = type;
      }

      public OzA_Help()
      {
      }
   }
}
