using System;
using System.Runtime.Serialization;

namespace Ozeki
{
  /// <summary>
  /// General type of all units.
  /// </summary>
  [DataContract(Name = nameof(OzUnit), Namespace = "Ozeki")]
  [Serializable]
  public class OzUnit 
  {
      /// <summary>
      /// The base type holds no data; derived units carry their own fields.
      /// </summary>
      public OzUnit() { }
  }

}
