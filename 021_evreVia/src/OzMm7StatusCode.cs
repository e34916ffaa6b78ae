namespace evreVia
{
    /// <summary>
    /// MM7 request status codes (3GPP TS 23.140): 1xxx success, 2xxx client errors, 3xxx server
    /// errors, 4xxx service errors.
    /// </summary>
    public enum OzMm7StatusCode
    {
        OK = 1000,
        PartialSuccess = 1100,
        ClientError = 2000,
        OperationRestricted = 2001,
        AddressError = 2002,
        AddressNotFound = 2003,
        MultimediaContentRefused = 2004,
        MessageIdNotFound = 2005,
        LinkedIdNotFound = 2006,
        MessageFormatCorrupt = 2007,
        ServerError = 3000,
        NotPossible = 3001,
        MessageRejected = 3002,
        MultipleAddressesNotSupported = 3003,
        GeneralServiceError = 4000,
        ImproperIdentification = 4001,
        UnsupportedVersion = 4002,
        UnsupportedOperation = 4003,
        ValidationError = 4004,
        ServiceError = 4005,
        ServiceUnavailable = 4006,
        ServiceDenied = 4007
    }
}
