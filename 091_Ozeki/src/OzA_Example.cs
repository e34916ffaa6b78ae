/*
 * Repeatable attribute holding an example's title, description and code, all settable after
 * construction.
 */
using System;
namespace Ozeki;

[Serializable]
[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
public class OzA_Example : Attribute
{
   public string Title { get; set; }
   public string Description { get; set; }
   public string ExampleCode { get; set; }

   public OzA_Example()
   {
   }

   /// <summary>
   /// Only Description is filled; Title and ExampleCode stay null.
   /// </summary>
   public OzA_Example(string description)
   {
      Description = description;
   }
}
