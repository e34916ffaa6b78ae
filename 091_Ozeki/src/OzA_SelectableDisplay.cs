/*
 * Class-only marker attribute, not inherited by subclasses, with no data.
 */
using System;

namespace Ozeki
{
   [Serializable]
   [AttributeUsage(AttributeTargets.Class, Inherited = false)]
   public class OzA_SelectableDisplay : Attribute
   {
      public OzA_SelectableDisplay()
      {
      }
   }
}
