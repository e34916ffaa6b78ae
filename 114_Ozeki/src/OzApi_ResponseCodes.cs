using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The numbers are grouped by hundreds: 200 is the only success code, 3xx covers request
    /// parsing, parameters, authentication and permission, 4xx covers extension availability, call
    /// connection and unknown or out-of-context commands, 5xx covers delivery destinations and the
    /// sending queue, 6xx covers call lookup and call state, 7xx covers configuration, and 8xx
    /// covers call setup. Although the summaries call them HTTP status codes, the meaning of each
    /// number comes from its member here, not from the standard HTTP status with the same number:
    /// 300 is a parse error and 503 means the sending queue is full. Each value is assigned
    /// explicitly, so adding or reordering members leaves existing numbers unchanged, while editing
    /// a value changes what any integer cast to or from this enum means. Casting an integer with no
    /// matching member still succeeds and yields an unnamed value, so check it with Enum.IsDefined
    /// before trusting it.
    /// </summary>
    public enum OzApi_ResponseCodes : int
    {
        /// <summary>
        /// HTTP status code "200 Ok". The operation is performed successfully.
        /// Check the request_id to know what was its unique id.
        /// </summary>
        Ok = 200,

        /// <summary>
        /// HTTP status code "300 XML Parse Error". The server could not parse the request,
        /// probably because it's not a valid XMPP xml.
        /// </summary>
        ParseError = 300,

        /// <summary>
        /// HTTP status code "301 Not Implemented Command". 
        /// The requested XMPP tag/message is not supported by the server.
        /// </summary>
        NotImplementedCommand = 301,

        /// <summary>
        /// HTTP status code "302 Invalid Parameter". The request contains a missing or
        /// invalid parameter.
        /// </summary>
        InvalidParameter = 302,

        /// <summary>
        /// HTTP status code "303 Inappropriate Command". The sent command isn't good in this context.
        /// </summary>
        InappropriateCommand = 303,

        /// <summary>
        /// HTTP status code "304 Authentication Required". Authentication failed because username or
        /// password missing from request.
        /// </summary>
        AuthRequired = 304,

        /// <summary>
        /// HTTP status code "305 Authentication Failed". Server authentication failed. Check username
        /// and password, it must be configured in Ozeki SMS Gateway.
        /// </summary>
        AuthFailed = 305,

        /// <summary>
        /// HTTP status code "306 Forbidden User". The caller user isn't enough privileged to execute the
        /// command. Please be assured that its user has the enough privileges.
        /// </summary>
        ForbiddenUser = 306,

        /// <summary>
        /// HTTP status code "307 Forbidden Email Address". The caller's source address (IP:port) has no permission
        /// to send email. Check the allowed IP-s in Ozeki Configuration, Email Interface.
        /// </summary>
        ForbiddenAddress = 307,

        /// <summary>
        /// HTTP status code "401 Api Extension Unavailable". Gateway is still initializing Api Extension.
        /// </summary>
        ApiExtensionUnavailable = 401,

        /// <summary>
        /// HTTP status code "402 Call Connect Failed". Call was rejected.
        /// </summary>
        CallConnectFailed = 402,

        /// <summary>
        /// HTTP status code "404 Command Not Found". The requested command isn't exists on the server.
        /// </summary>
        CommandNotFound = 404,

        /// <summary>
        /// HTTP status code "405 Invalid Context". The requested command isn't available in the
        /// current context. Check the command after authentication.
        /// </summary>
        InvalidContext = 405,

        /// <summary>
        /// HTTP status code "501 SMS Destination Not Found". SMS could not be sent because
        /// destination is unreachable.
        /// </summary>
        SmsDestinationNotFound = 501,

        /// <summary>
        /// HTTP status code "502 Email Destination Not Found". Email could not be sent because
        /// destination is unreachable.
        /// </summary>
        EmailDestinationNotFound = 502,

        /// <summary>
        /// HTTP status code "503 Message Queue Full". The message could not place in the
        /// sending queue due to the sending queue is full. Try again later.
        /// </summary>
        MessageQueueFull = 503,

        /// <summary>
        /// HTTP status code "504 Message Throttled". The message could not place in the
        /// sending queue because sending is throttled. Try again later.
        /// </summary>
        MessageThrottled = 504,

        /// <summary>
        /// HTTP status code "505 Message Queue Error". The message could not place in the
        /// sending queue due to an unrecognized error. Try again later.
        /// </summary>
        MessageQueueError = 505,

        /// <summary>
        /// HTTP status code "601 Call Not Found". Operation failed because call_id was not
        /// found on the server. Check call_id and try again.
        /// </summary>
        CallNotFound = 601,

        /// <summary>
        /// HTTP status code "602 Invalid Call State". Cannot execute the requested command
        /// because wrong call state. Check the current state of the call and try again.
        /// </summary>
        InvalidCallState = 602,

        /// <summary>
        /// HTTP status code "701 Config Not Found". Requested config part is missing from the configuration.
        /// </summary>
        ConfigNotFound = 701,

        /// <summary>
        /// HTTP status code "702 Invalid Config". Configuration could not be saved because request have missing or
        /// wrong formatting.
        /// </summary>
        InvalidConfig = 702,

        /// <summary>
        /// HTTP status code "703 Config Already Exists". This particular config part
        /// already exists and adding it again would lead to an error.
        /// </summary>
        ConfigAlreadyExists = 703,

        /// <summary>
        /// HTTP status code "801 Call Could Not Setup". Gateway could not setup the call properly.
        /// </summary>
        CallSetupFailed = 801,
    }
}
