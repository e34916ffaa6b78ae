/*
 * Supplies fixed branding texts, contact details and the application type for the AI Studio app,
 * which returns it from DefaultLabel. One shared object is created lazily, and the private
 * constructor keeps other code from making more.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ozeki
{
	[DataContract(Name = "OzAppLabeling_AI", Namespace = "Ozeki")]
	public class OzAppLabeling_AIStudio : OzAppLabeling
	{
		public override string BrandName
		{
			get
			{
				return "OZEKI";
			}
		}
		public override string ProductName
		{
			get
			{
				return "AI Studio";
			}
		}

		public override Type AppType 
		{
			get 
			{
				// Links the labeling back to OzAppAIStudio, the app that uses this object as its
				// default label.
				return typeof(OzAppAIStudio);
			}
		} 

		public override string Website
		{
			get
			{
				return "www.vendor.example";
			}
		}
		public override string Email
		{
			get
			{
				return "info@vendor.example";
			}
		}
		public override string ProductDescription
		{
			get
			{
				return "Ozeki AI studio allows you to create AI chat bots, that can respond to users's chat messages. You can run AI models on your local system or you may use AI models hosted in the cloud through APIs.";
			}
		}

        private static readonly object _sync = new object();
        private static OzAppLabeling_AIStudio _instance;
        public static OzAppLabeling_AIStudio Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The lock with a second null check lets only one of several racing threads
                    // create the object.
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppLabeling_AIStudio();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzAppLabeling_AIStudio()
        {
        }
    }
}
