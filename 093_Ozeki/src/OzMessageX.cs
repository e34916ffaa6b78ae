/*
 * Adapts the OzMessage type to the IOzxMessage interface so that OZX library code can read and
 * fill messages. Each interface member is implemented explicitly and forwards to the inherited
 * member of the same name, so both views get and set the same property. The attributes give the
 * type a data-contract name and namespace, a table name and a display name, and KnownType lets
 * OzContent appear in serialized messages.
 */
using OZX;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Message")]
    [DataContract(Name = "OzMessageX", Namespace = "Ozeki")]
    [KnownType(typeof(OzContent))]
    [OzA_SQLTable("ozmessage")]
    public class OzMessageX : OzMessage, IOzxMessage
    {
        /// <summary>
        /// OzMessageFactory.Create relies on this parameterless constructor.
        /// </summary>
        public OzMessageX()
        {
        }

        /// <summary>
        /// Explicit implementations keep these members off the public surface of OzMessageX, so
        /// code holding the class uses the inherited members directly.
        /// </summary>
        string IOzxMessage.FromConnection { get => FromConnection; set => FromConnection = value; }
        string IOzxMessage.FromAddress { get => FromAddress; set => FromAddress = value; }
        string IOzxMessage.FromStation { get => FromStation; set => FromStation = value; }
        string IOzxMessage.ToConnection { get => ToConnection; set => ToConnection = value; }
        string IOzxMessage.ToAddress { get => ToAddress; set => ToAddress = value; }
        string IOzxMessage.ToStation { get => ToStation; set => ToStation = value; }
        string IOzxMessage.Text { get => Text; set => Text = value; }
        DateTime IOzxMessage.CreateDate { get => CreateDate; set => CreateDate = value; }
        DateTime IOzxMessage.ValidUntil { get => ValidUntil; set => ValidUntil = value; }
        DateTime IOzxMessage.TimeToSend { get => TimeToSend; set => TimeToSend = value; }
        bool IOzxMessage.IsSubmitReportRequested { get => IsSubmitReportRequested; set => IsSubmitReportRequested = value; }
        bool IOzxMessage.IsDeliveryReportRequested { get => IsDeliveryReportRequested; set => IsDeliveryReportRequested = value; }
        bool IOzxMessage.IsViewReportRequested { get => IsViewReportRequested; set => IsViewReportRequested = value; }

        Dictionary<string, string> IOzxMessage.GetTags()
        {
            return GetTags();
        }

        void IOzxMessage.AddTag(string key, string value)
        {
            AddTag(key, value);
        }
    }
}
