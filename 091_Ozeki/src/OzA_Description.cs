/*
 * Attribute of plain public fields for several description texts, a title, an order and a help
 * link; only Description has a constructor argument.
 */
using System;

namespace Ozeki
{
   [Serializable]
   public class OzA_Description : Attribute
   {
      public string Description;
      public string Description100;
      public string Description1000;
      public string DescriptionTitle;
      public int Order;
      public string HelpURL;

      public OzA_Description(string description)
      {
         Description = description;
      }

      public OzA_Description()
      {
      }
   }
}
