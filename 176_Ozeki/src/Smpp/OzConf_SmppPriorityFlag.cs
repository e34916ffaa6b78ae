/*
 * Keeps the SMPP priority flag as a single stored byte, which is 1 unless changed, and converts it
 * to and from OzSmpp_PriorityFlag for the OzGPC_SmppPriorityFlag form control.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.Common;
using Ozeki.Libs.Rest;

namespace Ozeki.Smpp
{
  [Serializable]
  [DataContract(Name = "OzConf_SmppPriorityFlag", Namespace = "Ozeki.Smpp")]
  public class OzConf_SmppPriorityFlag
  {
    [DataMember]
    byte _flagValue;
    [OzA_Form("", Type = typeof(OzGPC_SmppPriorityFlag), Order = 1000,
        Description = "The priority flag parameter allows the originating SME to assign a priority level to the short message.")]
    public OzSmpp_PriorityFlag PriorityFlag
    {
      // Each read builds a new object from the byte. Changes to the returned object are kept only
      // if it is assigned back.
      get { return new OzSmpp_PriorityFlag(_flagValue); }
      set { _flagValue = value.Value; }
    }

    public OzConf_SmppPriorityFlag()
    {
      _flagValue = 1;
    }
  }
}
