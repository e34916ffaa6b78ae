/*
 * Clickatell's counterpart of the other REST SMS clients. The default config is created with a
 * fixed telephone number. Connecting builds a one-layer protocol stack around OzP_Clickatell,
 * using the HttpRestSMS settings held inside OzConf_C_ClickatellRestClient. The stack takes this
 * client's identity, events are attached, and then the stack connects. The stack must exist before
 * Connect runs, so PerformConnect2 keeps that order.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Ozeki.Common;
using Ozeki.Ext.Api.Http;

namespace Ozeki
{
    [OzA_NiceTypeName("Clickatell client", ShortName = "Clickatell client")]
    [OzA_Icon("TypeIcon_Clickatell.svg")]
    [DataContract(Name = "OzC_ClickatellRestClient", Namespace = nameof(Ozeki))]
    [OzA_FormHeader(DescriptionLabel = "Please enter your API credentials of your Clickatell account to start sending messages.")]
    [OzA_Description(Order = 110000, Description = "The Clickatell client allows you to send text messages (SMS) using Clickatell SMS API.", DescriptionTitle = "IP SMS connections, service provider specific (SMS)")]
    internal class OzC_ClickatellRestClient : OzC_SMSClientProviderRest
    {
        /// <summary>
        /// Typed view of Config; the cast fails with InvalidCastException if Config was set to
        /// another configuration type.
        /// </summary>
        public OzConf_C_ClickatellRestClient Conf_C_ClickatellRestClient => (OzConf_C_ClickatellRestClient)Config;


        protected override void CreateDefaultConfig()
        {
            //Default config
            Config = new OzConf_C_ClickatellRestClient
            {
                TelephoneNumber = "+0000000"
            };
        }


        protected override void PerformConnect2()
        {
            //Create stack
            createProtocolStack();

            //Connect
            ProtocolStack.Connect();
        }


        private void createProtocolStack()
        {
            // Rebuilt on every connect instead of reused, so edited settings take effect at the
            // next connection.
            ProtocolStack = new OzProtocolStack();
            ProtocolStack.Push(typeof(OzP_Clickatell), Conf_C_ClickatellRestClient.HttpRestSMSConfig);

            // Set ID and LogSource of protocol stack.
            ProtocolStack.ID = ID;
            // Sharing ID and LogSource ties the stack's log output to this client.
            ProtocolStack.LogSource = LogSource;

            //Attach events
            subscribeEvents();
        }
    }
}
