/*
 * Base for message processing steps. Subclasses override Process, ShouldApply and GetName, and
 * callers run a step through DoProcess. DoProcess times Process, logs success and records it in
 * the message's delivery history, and turns exceptions into a Drop. KnownType points the data
 * contract serializer at GetTypes, so derived modifiers found by reflection can be serialized
 * through this base type.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Ozeki;

[KnownType("GetTypes")]
[OzA_NiceTypeName("Modifier")]
[OzA_Icon("USBIcon.svg")]
[DataContract(Name = "OzRoutingModifier", Namespace = "Ozeki")]
public class OzRoutingModifier : OzManagedItem
{
	/// <summary>
	/// Filled on the first GetTypes call and reused afterwards.
	/// </summary>
	private static Type[] pciTypes;

	[OzA_DoNotObfuscate]
	private static Type[] GetTypes()
	{
		if (pciTypes == null)
		{
			pciTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzRoutingModifier), false);
		}
		return pciTypes;
	}

	public virtual bool ShouldApply()
	{
		// Base default: a plain modifier is not applied.
		return false;
	}

	[OzA_List("Name")]
	public string Name => GetName();

	protected virtual string GetName()
	{
		return null;
	}

	public virtual bool Process(OzMessage message, out OzRoutingModifier_ResultType result)
	{
		result = OzRoutingModifier_ResultType.Accept;
		return true;
	}

	public bool DoProcess(OzMessageDeliveryTask? routedEnvelope, out OzRoutingModifier_ResultType result)
	{
		try
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();
			bool res = Process(routedEnvelope.Message, out result);
			sw.Stop();
			if (res)
			{
				TimeSpan ts = sw.Elapsed;
				// Shows the seconds component and hundredths of a second; an elapsed 1.234 s
				// prints "01:23".
				string elapsedTime = $"{ts.Seconds:00}:{ts.Milliseconds / 10:00}";
				string msg = "Processed by " + ToString() + " (" + elapsedTime + " sec)";
				OzLogger.Log(routedEnvelope.RoutingResult.From.M.LogSource, LogLevel.Debug, msg);
				routedEnvelope.Message.AddToDeliveryHistory(msg);
				return true;
			}
			// A false return with Reschedule or Drop is passed through unchanged. Any other result
			// on a false return falls through and is turned into Drop below.
			if (result == OzRoutingModifier_ResultType.Reschedule || result == OzRoutingModifier_ResultType.Drop)
			{
				return false;
			}
		}
		catch (Exception ex)
		{
			// Exceptions from Process are logged at Error level and written to the delivery
			// history, then end as Drop.
			string msg2 = "Error while executing processing chain item. " + ToString() + ". " + ex.Message;
			OzLogger.Log(routedEnvelope.RoutingResult.From.M.LogSource, LogLevel.Error, msg2);
			routedEnvelope.Message.AddToDeliveryHistory(msg2);
		}
		result = OzRoutingModifier_ResultType.Drop;
		return false;
	}

	public override string ToString()
	{
		// The type's display name, which DoProcess puts into its log and history lines.
		return base.M.EntityDescription.NiceTypeName;
	}
}
