/*
 * Repeatable attribute holding an info text, with a subclass whose default text describes the
 * welcome event.
 */
using System;

namespace Ozeki
{
   [Serializable]
   [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
   public class OzA_CommandInfo : Attribute
   {
      public string Info { get; protected set; }

      public OzA_CommandInfo(string info)
      {
         Info = info;
      }

      /// <summary>
      /// Leaves Info null; its setter is protected, so only subclasses can fill it later.
      /// </summary>
      public OzA_CommandInfo()
      {
      }
   }

   public class OzA_CommandInfo_Welcome : OzA_CommandInfo
   {
      /// <summary>
      /// The verbatim default spans two lines, so its line break and leading spaces become part of
      /// Info.
      /// </summary>
      public OzA_CommandInfo_Welcome(string info = @"The welcome message is the first event the device sends
                                                            to notify the computer about it's presence.")
      {
         Info = info;
      }
   }
}
