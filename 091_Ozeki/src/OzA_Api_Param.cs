/*
 * Attribute describing a named parameter with a description, an example value and mandatory and
 * XML flags, filled only through its constructors.
 */
using System;

namespace Ozeki
{
   [AttributeUsage(AttributeTargets.All)]
   public class OzA_Api_Param : Attribute
   {
      public string Name { get; private set; }
      public string Description { get; private set; }
      public bool Mandatory { get; private set; }
      public virtual string ExampleValue { get; private set; }
      public bool XmlValueParam { get; private set; }
      public OzVisibility Visibility;

      /// <summary>
      /// Only the name is set here; Visibility stays at the zero value of OzVisibility instead of
      /// being set to Visible as the fuller constructor does.
      /// </summary>
      public OzA_Api_Param(string name)
      {
         Name = name;
      }

      /// <summary>
      /// Mandatory and XmlValueParam are false when omitted.
      /// </summary>
      public OzA_Api_Param(string name, string description, string exampleValue, bool mandatory = false , bool xmlValueParam = false)
      {
         Name         = name;
         Description  = description;
         ExampleValue = exampleValue;
         Mandatory    = mandatory;
         XmlValueParam = xmlValueParam;
         Visibility = OzVisibility.Visible;
      }
   }
}
