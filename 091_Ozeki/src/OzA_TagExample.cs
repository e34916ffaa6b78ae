/*
 * Example attribute adding a name, types and example text; only Name is set on construction.
 */
using System;
using Ozeki;

namespace Ozeki
{
   public class OzA_TagExample : OzA_Example
   {
      public string Name;
      public Type[] Types;
      public string Example;

      public OzA_TagExample(string name)
      {
         Name = name;
      }
   }
}
