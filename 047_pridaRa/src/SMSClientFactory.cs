/*
 * Abstract remotable factory whose subclasses create and return SMSClient instances.
 */
using System;

namespace pridaRa
{
	public abstract class SMSClientFactory : MarshalByRefObject
	{
		public abstract SMSClient CreateSMSClient();
	}
}
