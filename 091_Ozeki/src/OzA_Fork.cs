/*
 * Attribute choosing one of four fork modes for its target; without an argument the mode is
 * CopySerialized.
 */
using System;

namespace Ozeki
{
   [Serializable]
   public class OzA_Fork : Attribute
   {
      public enum ForkMode : byte { CopySerialized, CopyReference, SetNull, Ignore}
      public ForkMode Mode {get;set;}

      public OzA_Fork(ForkMode mode = ForkMode.CopySerialized)
      {
         Mode = mode;
      }    
   }
}
