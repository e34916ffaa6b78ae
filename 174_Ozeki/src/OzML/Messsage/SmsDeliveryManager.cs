/*
 * Keeps each sent SMS together with its delivery URL, keyed by message ID, until a delivery report
 * for that ID takes it back out.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using Ozeki.Common;
using OzPBXPluginAPI.Message.SMS;

namespace Ozeki.OzML.Messsage;

[Export(typeof(ISmsDeliveryManager))]
class SmsDeliveryManager : ISmsDeliveryManager
{
    private ConcurrentDictionaryEx<string, SmsWithDeliveryUrl> _messages = new ConcurrentDictionaryEx<string, SmsWithDeliveryUrl>();

    /// <summary>
    /// Removes the entry as it returns it, so each ID is answered once. An unknown ID yields null.
    /// </summary>
    public SmsWithDeliveryUrl DeliveryReceived(string id)
    {
        SmsWithDeliveryUrl sms;
        _messages.TryRemove(id, out sms);
        return sms;
    }

    public void SmsSent(SmsWithDeliveryUrl msg)
    {
        // A second message with an existing ID is not stored, and the first entry stays.
        _messages.TryAdd(msg.message.ID, msg);
    }
}

class SmsWithDeliveryUrl
{
    public SmsMessage message;
    public string url;

    public SmsWithDeliveryUrl(SmsMessage message, string url)
    {
        this.message = message;
        this.url = url;
    }
}
