/*
 * Attribute naming a model type and an HTML name; both have private setters filled only by the
 * constructor, whose HTML name defaults to an empty string.
 */
using System;

namespace Ozeki
{
   [Serializable]
   public class OzA_Model : Attribute
   {
      public Type Type { get; private set; }
      public string Html { get; private set; }
      public string _HTML { get; set; }

      public OzA_Model(Type type, string htmlName = "")
      {
         Type = type;
         Html = htmlName;
      }

      public OzA_Model()
      {
      }
   }
}
