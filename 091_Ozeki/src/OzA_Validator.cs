/*
 * Attribute naming a validator type with optional parameters; the type is fixed at construction,
 * while Parameters can be set afterwards.
 */
using System;
using Ozeki;

namespace Ozeki
{
   [Serializable]
   public class OzA_Validator : Attribute
   {
      public Type Type { get; private set; }
      public object[] Parameters { get; set; }

      public OzA_Validator(Type type)
      {
         Type = type;
         Parameters = null;
      }

      public OzA_Validator()
      {
      }

      /// <summary>
      /// Returns the validator type's short name without its namespace.
      /// </summary>
      public override string ToString()
      {
         return Type.Name;
      }
   }
}
