/*
 * Declares the contract that each HTTP API v2 endpoint implements and the numeric result codes
 * endpoints can report. An endpoint is handed an OzHttpApiV2Context through Execute and returns an
 * OzHttpApiV2EndpointResult. The code enum gives each numeric value one primary name, then adds
 * many alias names that share those same values.
 */
using Ozeki.HttpApiV2.Domain;
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

public interface IOzHttpApiV2Endpoint
{
    /// <summary>
    /// This is the only member, so an endpoint's whole behavior lies in how it maps the context to
    /// a result.
    /// </summary>
    OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context);
}

/// <summary>
/// Codes are grouped by hundreds, with 200 as the only success value. Aliases share numeric values,
/// so Enum.ToString or Enum.GetName on a shared value may return any of its names, and checks
/// should compare values rather than names.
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
    CallSetupFailed = 801,
    // Other names the phone system's OzML commands (174) give these codes.
    Unknown_error = 900,
    /// <summary>
    /// Every name on this line and the next equals 200, so a check against Ok also matches each of
    /// them.
    /// </summary>
    OK = Ok, Success = Ok, Ok_200 = Ok, Execution_succesfully = Ok, Recording_started_successfully = Ok,
    UpdateSucceded = Ok, The_extension_configuration_removed_successfully = Ok,
    ParsingError = ParseError,
    Unknow_command = NotImplementedCommand, Command_DoesNot_Exist = NotImplementedCommand,
    NotImplemented = NotImplementedCommand, NotSupportedReservedForFutureUse = NotImplementedCommand,
    MissingOrInvalidParameter = InvalidParameter, MissingOrInvalidParamter = InvalidParameter,
    Missing_or_invalid_parameter = InvalidParameter, MissingOrIllegalParameter = InvalidParameter,
    BadRequest_302 = InvalidParameter, ParameterRequired = InvalidParameter, Method_Parameter_Mismatch = InvalidParameter,
    InvalidInputFormat = InvalidParameter, PlayFileMissingOrInvalid = InvalidParameter,
    CommandUsedInWrongContext = InappropriateCommand, NotAllowedHere = InappropriateCommand,
    InvalidCommandUsage = InappropriateCommand, CommandContextError = InappropriateCommand,
    InvalidSituation = InappropriateCommand, Unknow_command_for_current_state_machine = InappropriateCommand,
    APIUnavailable = ApiExtensionUnavailable,
    CallDidNotConnect = CallConnectFailed, ConnectionIssue = CallConnectFailed,
    NotImplemented_404 = CommandNotFound, NotFound = CommandNotFound, ResourceNotFound = CommandNotFound,
    EmailNotSent = EmailDestinationNotFound,
    ExtensionNotRegistered_601 = CallNotFound,
    FailedToTransferCall = InvalidCallState, BlindTransferFailed = InvalidCallState,
    ExtensionNotFound_701 = ConfigNotFound, ExtensionNotFound = ConfigNotFound,
    ConfigTypeNotRecognized = InvalidConfig, InvalidConfiguration_702 = InvalidConfig, AddConfigFailed = InvalidConfig,
    CallCouldNotStart = CallSetupFailed,
    /// <summary>
    /// These three aliases carry 900, the same value as Unknown_error.
    /// </summary>
    GenericError = Unknown_error, GeneralProcessingError = Unknown_error, CommandNotExecuted = Unknown_error
}
