/*
 * Configures delivery throttling for a connection: a cap on simultaneous delivery tasks and an
 * optional pause between message submissions, given in milliseconds.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("Flow control")]
    [DataContract(Name = "OzFlowControl_Config", Namespace = "Ozeki")]
    public class OzFlowControl_Config
    {
        [OzA_Validator(typeof(OzValidator_MaxDelivering))]
        [DataMember]
        [OzA_Form("MaxConcurrent", Label = "Simultaneous delivery", Description = "Please specify the maximum number of delivery tasks that can take place on this connection at the same time.")]
        [OzA_List("Concurrent")]
        public int MaxConcurrentDelivery { get; set; }

        [DataMember]
        [OzA_Form("IsDelay", Label =  "Enabled", Description = "Add a delay between message submissions. Specify the delay in milliseconds to adjust delivery speed.")]
        public bool Enabled { get; set; }

        [DataMember]        
        [OzA_Validator(typeof(OzValidator_IntNonNegative))]
        [OzA_Form("Delay", Label = "Delay", After = "ms.", Popup = "Millisecons")]
        public int Delay { get; set; }

        /// <summary>
        /// Defaults allow one delivery at a time, with the delay switched off and a 1000 ms value
        /// ready if it is enabled.
        /// </summary>
        public OzFlowControl_Config()
        {
            MaxConcurrentDelivery = 1;
            Enabled = false;
            Delay = 1000;
        }
    }
}
