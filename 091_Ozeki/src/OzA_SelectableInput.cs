/*
 * Class-only attribute, not inherited by subclasses, that stores the constructor's type argument
 * in field T.
 */
using System;

namespace Ozeki
{
   [Serializable]
   [AttributeUsage(AttributeTargets.Class, Inherited = false)]
   public class OzA_SelectableInput : Attribute
   {
      public Type T;
      public OzA_SelectableInput(Type type)
      {
         T = type;
      }
   }
}
