/*
 * Counts messages per recipient address within fixed time buckets and rejects those over
 * MaxAllowed. Each Process call divides the Unix time by the Interval's length in seconds to get a
 * bucket number. It builds a key from the address and that number, then increments the matching
 * OzPCI_MLBD_CountRec in Recordings, creating the record on first use. Recordings is not a data
 * member: Init creates an empty manager in the constructor and after deserialization, and
 * SafeDispose releases it.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[OzA_NiceTypeName("Limit by destination", ShortName = "Message limit")]
[OzA_Description("You can limit the number of messages sent to a certain destination in a time interval.")]
[OzA_FormHeader(DescriptionLabel = "You can limit the number of messages sent to a certain destination in a time interval.")]
[OzA_Icon("OzPCI_MessageLimitByDest.svg")]
[DataContract(Name = "OzRoutingModifier_MessageLimitByDest", Namespace = "Ozeki")]
public class OzRoutingModifier_MessageLimitByDest : OzRoutingModifier
{
	public const string PageName_SMS_PCI_MLBD = "Message limit by destinations";

	private const string SpeedLimitGroupBoxName = "Recipient protection";

	public const string IDname = "pci_id";

	/// <summary>
	/// Not serialized, so counts start again from zero whenever the modifier is deserialized.
	/// </summary>
	public OzPCI_MLBD_CountRec_Manager Recordings;

	[OzA_List("To", Order = 10)]
	[OzA_Form("To", Label = "To", GroupBox = "Recipient protection", TabPage = "General", Description = "Specify the recipient. Leave blank to match all recipients.", Popup = "This filter will take effect if the recipient of the message matches the condition specified here. If you leave this field empty, all messages will be handled.", Below = "Example destinations:<BR>&emsp;+36 20 123 4567 (a single phone number)<BR>&emsp;+36.* (all phone numbers in Hungary)<BR>")]
	[DataMember]
	public string To { get; set; }

	protected override string GetName()
	{
		return "To: " + To;
	}

	[OzA_Order(Direction = OzOrderDirection.Descending)]
	[OzA_List("Allowed", Order = 20)]
	[OzA_Form("MaxAllowed", Label = "Limit to", GroupBox = "Recipient protection", TabPage = "General", After = "messages to this destination.", Description = "If the above condition matches, limit the maximum number of messages sent to the destination.")]
	[DataMember]
	public int MaxAllowed { get; set; }

	[OzA_List(Name = "Interval", Type = typeof(OzGPC_LabelEnum))]
	[OzA_Form("Interval", Label = "Period", Type = typeof(OzGPC_ComboBox_Enum<OzEnum_TimeInterval>), GroupBox = "Recipient protection", TabPage = "General", Popup = "The limit above will apply to the period defined here")]
	[DataMember]
	public OzEnum_TimeInterval Interval { get; set; }

	[OzA_List(Name = "Action", Type = typeof(OzGPC_LabelEnum))]
	[OzA_Form("Action", Label = "Action", Type = typeof(OzGPC_ComboBox_Enum<OzEnum_PCI_MLBD>), GroupBox = "Recipient protection", Description = "If the message limit is reached, messages can be dropped or postponed.", After = "messages", TabPage = "General", Popup = "If the number of messages exceed the limit within the time window, the messages can be deleted or they can be postponed to the next time window")]
	[DataMember]
	public OzEnum_PCI_MLBD Action { get; set; }

	private string GetDestination()
	{
		// A blank To is shown as all destinations.
		if (string.IsNullOrEmpty(To))
		{
			return "All destinations";
		}
		return To;
	}

	public override bool Process(OzMessage message, out OzRoutingModifier_ResultType result)
	{
		// With a 3600-second interval at Unix time 7300 the bucket is 2. The key is the recipient
		// address followed by "2", and a new bucket number at the next period starts a fresh
		// count.
		long timeWindow = getCurrentTimeWindow();
		string key = message.ToAddress.ToString() + timeWindow;
		OzPCI_MLBD_CountRec crec;
		// The check-and-add is under the lock, so concurrent first messages for the same key share
		// one record.
		lock (Recordings)
		{
			if (!Recordings.ContainsKey(key))
			{
				Recordings.Add(new OzPCI_MLBD_CountRec(key, timeWindow));
			}
			crec = Recordings[key];
		}
		// The count includes the current message, so with MaxAllowed 3 the first three pass and
		// the fourth is rejected.
		crec.NumOfMessages++;
		Recordings.UpdateItem(crec);
		if (crec.NumOfMessages <= MaxAllowed)
		{
			result = OzRoutingModifier_ResultType.Accept;
			return true;
		}
		// Both branches end in Drop with false; Action only chooses which helper is called first.
		if (Action == OzEnum_PCI_MLBD.Drop)
		{
			dropEnvelope(message);
		}
		else
		{
			postponeEnvelope(message);
		}
		result = OzRoutingModifier_ResultType.Drop;
		return false;
	}

	private long getCurrentTimeWindow()
	{
		int secondsInPeriod = OzEnum_TimeInterval_Func.ToSeconds(Interval);
		// Integer division: every second inside the same period yields the same bucket number.
		return OzDateTime.UnixNow / secondsInPeriod;
	}

	private void dropEnvelope(OzMessage message)
	{
	}

	private void postponeEnvelope(OzMessage message)
	{
	}

	private void Init()
	{
		Recordings = new OzPCI_MLBD_CountRec_Manager();
	}

	public OzRoutingModifier_MessageLimitByDest()
	{
		Init();
		// Defaults: up to 1000 messages per recipient per day interval, with the excess dropped.
		Interval = OzEnum_TimeInterval.Day;
		MaxAllowed = 1000;
		Action = OzEnum_PCI_MLBD.Drop;
	}

	protected override void OnDeserialized()
	{
		base.OnDeserialized();
		Init();
	}

	/// <summary>
	/// A blank To applies the modifier, as the form text says blank matches all.
	/// </summary>
	public override bool ShouldApply()
	{
		return true;
	}

	protected override void SafeDispose()
	{
		// The null check and reset make a second disposal do nothing.
		if (!(Recordings == null))
		{
			Recordings.Dispose();
			Recordings = null;
		}
	}
}
