/*
 * A protocol layer that limits how many incoming PDUs pass upward per minute, using a list of
 * recent receive times from Environment.TickCount. Handlers of OnThrottlingRelevant can exclude a
 * PDU from counting. Handlers of OnThrottlingError can let an over-limit PDU through. A PDU that
 * is rejected is answered with DoNothing and goes no further. With LimitSpeed off, every PDU
 * passes and no times are recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki;

namespace Ozeki
{
	[System.Runtime.Serialization.DataContract(Name = "OzP_Throttling", Namespace = "Ozeki")]
	public class OzP_Throttling : OzP
	{
        public OzConf_P_Throttling ConfigOfThrottling;

		public OzP_Throttling() : base("P:PduThrottling")
		{
		}

		// Summary:
		//     Creates a new PDU throttling object and stores the configuration.
		//
		// Parameters:
		//   acc:
		//     Configuration of the PDU throttling object
		public OzP_Throttling(OzConf_P acc)
			: base(acc, "P:PduThrottling (" + acc.Name + ")")
		{
            // Only the configured constructor sets the throttling settings and allocates the tick
            // list that CanAddPduToBuffer depends on.
            ConfigOfThrottling = (OzConf_P_Throttling) this.Config;
            _ticks = new List<int>();
		}

		protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data) 
		{
			// A rejected PDU is dropped here instead of being passed to the layer above.
			if (!CanAddPduToBuffer(data)) 
            {
				return PDUReceivedResultType.DoNothing;
			}
			return PDUReceivedResultType.SendToLayerAbove;
		}

        public event EventHandler<OzPDUArgsThrottlingRelevant> OnThrottlingRelevant;
        public event EventHandler<OzPDUArgsThrottlingError> OnThrottlingError;
 
		/// <summary>
		/// Receive times in milliseconds, oldest first. Appending keeps the list sorted, which is
		/// why pruning only looks at the front.
		/// </summary>
		private List<Int32> _ticks;
		private const Int32 oneminute = 60000; // 1 minute = 60 000 msec

		public bool CanAddPduToBuffer(Object pdu)
		{
			if (!ConfigOfThrottling.LimitSpeed) {
				return true;
			}
			Int32 nowTick = Environment.TickCount;
			// True here means fewer than MaxSpeed times are stored, so the PDU passes and, if
			// relevant, is recorded without pruning.
			if (canAddBasedOntimeStampsBuffer(nowTick))
			{
			    if (canAddTick(pdu))
			        _ticks.Add(nowTick);
			    return true;
			}
			else
			{
			    if (!canAddTick(pdu))
			        return true;
			    // The time is stored before the limit check, so rejected PDUs also count toward
			    // the window.
			    _ticks.Add(nowTick);
				if (throttlingDetected(pdu)) {
				    return false;
				}
				return true;
			}
		}
		/// <summary>
		/// Returns true when no check is needed: the window start wrapped past int.MinValue, the
		/// limit is below 1, or fewer than MaxSpeed times are stored. Otherwise it drops times at
		/// the front that are not strictly between the window start and now, and returns false.
		/// Example: with MaxSpeed 3, times [1000, 2000, 3000] and now 70000, the window start is
		/// 10000, so all three are removed.
		/// </summary>
		private bool canAddBasedOntimeStampsBuffer(Int32 currentTick)
		{
			Int32 notbefore = currentTick - oneminute;
            if (notbefore > currentTick)
                return true;
			if (ConfigOfThrottling.MaxSpeed < 1){
				return true;
			}
			if (ConfigOfThrottling.MaxSpeed > _ticks.Count){
			    return true;
			}
			while (_ticks.Count > 0)
			{
				if (isValidTick(_ticks[0], currentTick, notbefore)) {
				    break;
				}
				_ticks.RemoveAt(0);
			}
			return false;
		}
		private bool isValidTick(Int32 tick, Int32 currentTick, Int32 notbefore)
		{
			if (tick < currentTick && tick > notbefore) {
			    return true;
			}
			return false;
		}
		/// <summary>
		/// Only a count strictly above MaxSpeed triggers the error event. Example: with MaxSpeed 3
		/// and a fourth time stored inside the minute, the event fires and the PDU is blocked
		/// unless a handler sets LetThrough.
		/// </summary>
		public bool throttlingDetected(Object pdu)
		{
			if (_ticks.Count <= ConfigOfThrottling.MaxSpeed) {
				return false;
			}
			OzPDUArgsThrottlingError callArgs = new OzPDUArgsThrottlingError(pdu);
			OnThrottlingError.Raise(this, callArgs);
			if (callArgs.LetThrough) {
				return false;
			}
			return true;
		}
		public bool canAddTick(Object pdu)
		{
			OzPDUArgsThrottlingRelevant callArgs = new OzPDUArgsThrottlingRelevant(pdu);
			OnThrottlingRelevant.Raise(this, callArgs);
            return callArgs.IsRelevant;
		}


		public override string ToString() {
			return "Throttling";
		}





    }


}
