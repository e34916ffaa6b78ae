/*
 * Supplies the fixed branding and description texts for the SMS messenger app as one process-wide
 * instance, which the app object returns as its default label. The instance is created lazily on
 * first access to Instance, and each property returns a constant string or type.
 */
using System;



namespace Ozeki
{
	[System.Runtime.Serialization.DataContract(Name = "OzAppLabeling_SMSMessenger", Namespace = "Ozeki")]
	public class OzAppLabeling_SMSMessenger : OzAppLabeling
	{
        #region Singleton pattern
        private static readonly object _sync = new object();

        private static OzAppLabeling_SMSMessenger _instance;

        /// <summary>
        /// Double-checked locking: the unlocked null test avoids taking the lock once the instance
        /// exists, and the second test inside the lock stops two threads that both saw null from
        /// building two instances.
        /// </summary>
        public static OzAppLabeling_SMSMessenger Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppLabeling_SMSMessenger();
                        }
                    }
                }

                return _instance;
            }
        }


        private OzAppLabeling_SMSMessenger()
        { }
        #endregion Singleton pattern


        public override string BrandName { get { return "EXAMPLESOFT"; } }
        public override string ProductName { get { return "SMS Messenger"; } }
        public override Type AppType { get { return typeof(OzAppSMSMessenger); } }
        public override string Website { get { return "www.examplesoft.example"; } }

        public override string Email { get { return "info@examplesoft.example"; } }
        public override string ProductDescription { get { return "This app allows you to send and receive SMS messages, and keep track of the status of each message sent. You can see wether an SMS has been delivered to the mobile network, and whether it has been received by the recipient."; } }
        public override string ToolbarImage { get { return "OzAppDialer_image.svg"; } }
    }
}
