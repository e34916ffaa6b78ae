/*
 * Attribute with one settable BaseType flag, false unless set.
 */
using System;

namespace Ozeki
{
   [Serializable]
   public class OzA_TypeDescription : Attribute
   {
      public bool BaseType { get; set; }
   }
}
