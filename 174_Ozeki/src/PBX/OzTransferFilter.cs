/*
 * Approves or refuses call transfers. Blind transfers are always allowed. An attended transfer is
 * refused when both the transferee and the target are outside lines. It is also refused when the
 * target is the transferee's or the transferor's own extension.
 */
using Ozeki.VoIP;

namespace Ozeki.PBX
{
	/// <summary>
	/// Implementation for call transfer filter.
	/// </summary>
	public class OzTransferFilter : ITransferFilter
	{
		/// <summary>
		/// Checks the call transfer.
		/// </summary>
		/// <param name="transferringSession">The transferring session.</param>
		/// <param name="transferInfo">The transfer information.</param>
		public bool IsAttendedTransferAllowed(ISession transferringSession, SessionAttendedTransferEventArgs transferInfo)
		{
			var transferor = transferInfo.Transferor;
			var transferee = transferInfo.Transferee;
			var target = transferInfo.Target.Owner;
			if (!isOutsideLineTransferAllowed(transferee, target))
			{
				return false;
			}
			if (!isSelfTransferAllowed(transferor.Owner, transferee.Owner, target))
			{
				return false;
			}
			return true;
		}

		public bool IsBlindTransferAllowed(ISession transferringSession, SessionBlindTransferEventArgs transferInfo)
		{
			return true;
		}

		/// <summary>
		/// Only a line-to-line bridge is blocked. A transfer that has an outside line on one side
		/// only is allowed.
		/// </summary>
		private bool isOutsideLineTransferAllowed(ISessionCall transferee, IExtensionBase target)
		{
			var isTransfereeOutsideLine = transferee.Owner is IOzOutsideLineExtension;
			var isTargetOutsideLine = target is IOzOutsideLineExtension;
			if (isTransfereeOutsideLine && isTargetOutsideLine)
			{
				return false;
			}
			return true;
		}

		private bool isSelfTransferAllowed(IExtensionBase transferor, IExtensionBase transferee, IExtensionBase target)
		{
			// Extensions are compared by ExtensionID, so the same extension is caught even through
			// different object instances.
			if (transferee.ExtensionID == target.ExtensionID || transferor.ExtensionID == target.ExtensionID)
			{
				return false;
			}
			return true;
		}
	}
}
