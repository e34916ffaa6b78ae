/*
 * Holds the Contact ID messages that can be sent and seeds the list with three defaults. Seeding
 * runs under a lock on the manager and only while the list is empty, so repeated or concurrent
 * calls add the defaults once. Each default pairs keyword "1", "2" or "3" with an alarm whose
 * account, zone and partition numbers follow the same digit.
 */
using Ozeki;
using Ozeki.VoIP;

namespace Ozeki
{
public class OzContactIDAlarmsToSendManager : OzItemManager<OzContactIDMessage_ToSend>
{
    public OzContactIDAlarmsToSendManager()
    {
    }

    public void CreateDefaultMessages()
    {
        lock (this)
        {
            // Any existing item stops seeding, so defaults a user has deleted are not restored
            // while other items remain.
            if (Count > 0)
                return;
            
            createDefaultMessage1();
            createDefaultMessage2();
            createDefaultMessage3();
        }
    }

    /// <summary>
    /// The three builders differ only in account, event code, zone, partition and keyword values;
    /// all are new-signal alarms.
    /// </summary>
    private void createDefaultMessage1()
    {
        var alarm = new ContactIdAlarm()
        {
            AccountNumber = "1111",
            MessageType = ContactIdMessageType.Alarm,
            EventCode = "120",
            EventQualifier = ContactIdEventQualifier.NewSignal,
            ZoneNumber = "001",
            PartitionNumber = "01"
        };
        var message = new OzContactIDMessage_ToSend() { AlarmMessage = alarm, Keyword = "1" };
        base.Add(message);
    }

    private void createDefaultMessage2()
    {
        var alarm = new ContactIdAlarm()
        {
            AccountNumber = "1112",
            MessageType = ContactIdMessageType.Alarm,
            EventCode = "122",
            EventQualifier = ContactIdEventQualifier.NewSignal,
            ZoneNumber = "002",
            PartitionNumber = "02"
        };
        var message = new OzContactIDMessage_ToSend() { AlarmMessage = alarm, Keyword = "2" };
        base.Add(message);
    }

    private void createDefaultMessage3()
    {
        var alarm = new ContactIdAlarm()
        {
            AccountNumber = "1113",
            MessageType = ContactIdMessageType.Alarm,
            EventCode = "123",
            EventQualifier = ContactIdEventQualifier.NewSignal,
            ZoneNumber = "003",
            PartitionNumber = "03"
        };
        var message = new OzContactIDMessage_ToSend() { AlarmMessage = alarm, Keyword = "3" };
        base.Add(message);
    }
}
}
