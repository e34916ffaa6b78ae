/*
 * Attribute with two public fields: an ExtraInfo flag and an Order number.
 */
using System;

namespace Ozeki
{
   [Serializable]
   public class OzA_ComboOption : Attribute
   {
      public bool ExtraInfo;
      public int Order;
   }

}
