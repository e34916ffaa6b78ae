/*
 * Attribute pairing an export name with an order number, both required by its only constructor.
 */
using System;
using Ozeki;

namespace Ozeki
{
   [Serializable]
   public class OzA_Export : Attribute
   {
      public string Name;
      public int Order;

      public OzA_Export(string name, int order)
      {
         Name  = name;
         Order = order;
      }
   }
}
