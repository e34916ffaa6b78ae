/*
 * Class-only attribute that records one Type, set in the constructor and not settable from outside
 * afterwards.
 */
using System;

namespace Ozeki
{
   [AttributeUsage(AttributeTargets.Class)]
   public class OzA_Api_CommandResponseType : Attribute
   {
      public Type CommandResponseType { get; private set; }

      public OzA_Api_CommandResponseType(Type commandResponseType)
      {
         CommandResponseType = commandResponseType;
      }
   }
}
