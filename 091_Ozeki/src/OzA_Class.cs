/*
 * Attribute with a Singleton flag, plus a helper reading it from an item.
 */
using System;
using Ozeki;

namespace Ozeki
{
   [Serializable]
   public class OzA_Class : Attribute
   {
      public bool Singleton;

      /// <summary>
      /// Gives false when HasAttribute reports no OzA_Class, so only an explicit Singleton = true
      /// yields true.
      /// </summary>
      public static bool IsSingleTon(OzManagedItem o)
      {
         if (!o.EntityDescription.HasAttribute<OzA_Class>())
            return false;

         return (o.EntityDescription.GetCustomAttribute(typeof(OzA_Class)) as OzA_Class).Singleton;
      }
   }
}
