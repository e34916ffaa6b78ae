/*
 * Empty marker attribute without members; applying it is its only effect.
 */
using System;
namespace Ozeki;

[Serializable]
public class OzA_DoNotObfuscate : Attribute
{
   public OzA_DoNotObfuscate()
   {
   }
}
