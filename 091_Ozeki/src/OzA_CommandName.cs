/*
 * Repeatable attribute holding a command name, with a subclass supplying a default welcome command
 * name.
 */
using System;

namespace Ozeki
{
   [Serializable]
   [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
   public class OzA_CommandName : Attribute
   {
      public string Command { get; protected set; }
      public OzA_CommandName(string command)
      {
         Command = command;
      }

      /// <summary>
      /// Leaves Command null; only subclasses can set it through the protected setter.
      /// </summary>
      public OzA_CommandName()
      {
      }
   }


   public class OzA_CommandName_Welcome : OzA_CommandName
   {
      public OzA_CommandName_Welcome(string command = "Welcome event from microcontroller")
      {
         Command = command;
      }
   }
}
