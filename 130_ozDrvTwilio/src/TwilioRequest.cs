namespace ozDrvTwilio
{
    /// <summary>
    /// The fields of an incoming SMS callback that Twilio posts to the driver's webserver.
    /// </summary>
    class TwilioRequest
    {
        public string SmsSid { get; set; }
        public string AccountSid { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Body { get; set; }
    }
}
