using Ozeki.HttpApiV2.Domain;
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

/// <summary>
/// Each endpoint turns one request context into one result; the caller supplies the context and
/// handles the returned result.
/// </summary>
public interface IOzHttpApiV2Endpoint
{
    OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context);
}

/// <summary>
/// Values are explicit because they are numeric codes on the wire; keep existing numbers unchanged,
/// since only 200 means success.
/// </summary>
public enum OzApi_ResponseCodes
{
    Ok = 200,
    ParseError = 300,
    NotImplementedCommand = 301,
    InvalidParameter = 302,
    InappropriateCommand = 303,
    AuthRequired = 304,
    AuthFailed = 305,
    ForbiddenUser = 306,
    ForbiddenAddress = 307,
    ApiExtensionUnavailable = 401,
    CallConnectFailed = 402,
    CommandNotFound = 404,
    InvalidContext = 405,
    SmsDestinationNotFound = 501,
    EmailDestinationNotFound = 502,
    MessageQueueFull = 503,
    MessageThrottled = 504,
    MessageQueueError = 505,
    CallNotFound = 601,
    InvalidCallState = 602,
    ConfigNotFound = 701,
    InvalidConfig = 702,
    ConfigAlreadyExists = 703,
    CallSetupFailed = 801
}
