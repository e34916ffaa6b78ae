namespace garviNia.TemplateDir
{
    /// <summary>
    /// The status codes of the REST template's answer ("code:text") that mean the message was
    /// taken: 0 accepted, 3 accepted and stored for later delivery.
    /// </summary>
    enum RestResponseCode
    {
        Success = 0,
        AlreadySent = 3
    }
}
