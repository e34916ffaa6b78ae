/*
 * Runs an extension in Internal connection mode. Connecting builds the inner extension through
 * CreateExtension and adds it to OzPbxExtensionManager.Instance. It then calls the PerformConnect2
 * hook. Disconnecting removes that same stored object from the manager.
 */
using Ozeki.VoIP;
using System.Net.Sockets;

namespace Ozeki.PBX
{
	/// <summary>
	/// Represents a PBX extension which has a connection oriented inner extension.
    /// Inner extensions are for example WebinarExtension or SIPUAExtension.
	/// </summary>
    [System.Runtime.Serialization.DataContract(Name = "OzC_PbxExtension_ConnectionOriented", Namespace = "Ozeki.PBX")]
    public class OzC_PbxExtension_ConnectionOriented : OzC_PbxExtension
	{
        public OzC_PbxExtension_ConnectionOriented()
		{
		}

        public OzC_PbxExtension_ConnectionOriented(string phoneNumber) : base(phoneNumber)
		{
		}

        public override OzConnectionMode ConnectionMode
        {
            get
            {
                return OzConnectionMode.Internal;
            }
        }

        
        protected sealed override void PerformConnect()
        {
            // The result is kept in _extension so PerformDisconnect removes the same object that
            // was added.
            _extension = CreateExtension();
            if (_extension == null)
            {
                CallOnDisconnected();
                return;
            }
            // If no manager instance exists, the extension is reported disconnected and
            // PerformConnect2 is not called.
            if (OzPbxExtensionManager.Instance == null)
            {
                CallOnDisconnected();
                return;
            }
            OzPbxExtensionManager.Instance.TryAddExtension(_extension);
            PerformConnect2();
        }

		protected virtual void PerformConnect2()
		{
		}

        /// <summary>
        /// Override this method to create a concrete extension.
        /// </summary>
        protected virtual IExtensionBase CreateExtension()
        {
            // By default the extension object itself is the inner extension.
            if (this != null) return this;
            else return null;
        }

		protected sealed override void PerformDisconnect()
		{
            if (_extension != null )
			{
				OzPbxExtensionManager.Instance.TryRemoveExtension(_extension);
			}
			else
			{
				// No inner extension was created, so the disconnected state is reported directly.
				CallOnDisconnected();
			}
		}

        private IExtensionBase _extension;
    }
}
