/*
 * Maps a SOAP fault to a known error entry by searching the fault's detail text for a code and
 * subcode from a fixed table of `TDCError` rows, held in `AllError`. Each row pairs a fault code
 * such as "SVC0001" or "POL0001" with an optional subcode and a readable explanation. Both lookup
 * methods scan that same table in declaration order and stop at the first row whose code and
 * subcode both occur anywhere in the detail text, so the order of rows decides which explanation
 * wins. `getErrorMessageFromException` formats the hit as one string, while
 * `getErrorFromException` returns it as a `TDCError` value. Neither method changes the table, so
 * one instance can serve any number of lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Services.Protocols;

namespace elroDex.CPS
{
    /// <summary>
    /// Retrieve SOAP error
    /// Based on SoapException message will match  list of MDSP error and will return the detail based on code and sub-code
    /// </summary>
    public class TDCSOAPError
    {

        /// <summary>
        /// One table row, or one lookup result. `CODE` and `SUBCODE` are the search keys, and
        /// `DETAIL` is the text handed back. A default-constructed value has all three fields null,
        /// which the lookup loops would not cope with, because `string.Contains(null)` throws
        /// `ArgumentNullException`. For that reason every table row is built through the
        /// constructor with non-null strings.
        /// </summary>
        public struct TDCError
        {
            /// <summary>
            /// Fault code looked for as a plain substring of the fault detail text, for example
            /// "SVC0001" for service errors or "POL0001" for policy errors. It must be non-empty to
            /// narrow a match at all, since an empty code would be contained in any text.
            /// </summary>
            public string CODE;
            /// <summary>
            /// Subcode looked for as a second, independent substring of the same text. When it is
            /// the empty string, as in the "SVC0002" or "POL0002" rows, `Contains("")` is always
            /// true, so that row matches on `CODE` alone. It must therefore sit after any row with
            /// the same code that carries a real subcode, or it would hide those rows.
            /// </summary>
            public string SUBCODE;
            /// <summary>
            /// Readable explanation returned to the caller. It plays no part in matching, so
            /// editing its wording never changes which row is chosen.
            /// </summary>
            public string DETAIL;

            /// <summary>
            /// Arguments are positional: `m` becomes `CODE`, `c` becomes `SUBCODE` and `d` becomes
            /// `DETAIL`. Swapping the first two in a table row would not fail to compile, but the
            /// row would then look for the subcode text in the `CODE` slot and vice versa. Since
            /// both are checked with `Contains`, such a row would still match the same text, yet it
            /// would print the two parts in reverse order.
            /// </summary>
            public TDCError(string m, string c, string d)
            {
                // Every field is assigned here because, in C# versions before 11, a struct
                // constructor has to assign all fields before it returns. Assigning only some of
                // them would not compile.
                CODE = m;
                SUBCODE = c;
                DETAIL = d;
            }
        }

        /// <summary>
        /// use for message sent error logging. This is a list of all MDSP SOAP client faults
        /// as in http://www.parlay.org/parlayxwiki/InterfaceImplementation
        /// </summary>
        private readonly TDCError[] AllError = {
	        new TDCError("SVC0001","INT-001","An unclassified exception was caught: A ServiceException may be thrown to indicate that a service-related error has occurred as a result of a client invocation on the service. An undefined error has occurred. Contact the support team via your SLA Request page."),
	        new TDCError("SVC0001","INT-002","Service error occurred: The TWS activity timed out while waiting for a response from the Gateway There was a timeout, please try again."),
	        new TDCError("SVC0001","INT-003","Service error occurred: The Default Servant delegate was not found The endpoint URL is invalid, i.e. the application has accessed the web but the URL used is incorrect.Check that the delegate id portion of your URL is correct."),
	        new TDCError("SVC0001","INT-016","Service error occurred: An exception was detected on an adapter call An issue has occurred accessing one of the remote carrier services. More information on the exact issue will be provided in the description of the exception. For example, during a location request an error such as Mobility: Position method failure indicates that the location platform was unable to get a location fix for the subscriber. Re-submit your request or contact support for more information."),
	        new TDCError("SVC0001","VAL-002","Service error occurred: Invalid format for URI. The format of the address (URI) is incorrect. Update and re-submit the request."),
	        new TDCError("SVC0001","VAL-004","Service error occurred: Subscriber details not found. The subscriber was not found during the number portability lookup, i.e. the subscriber number is not a Bell, Rogers or Telus subscriber. Re-submit the request with a different number."),
	        new TDCError("SVC0001","VAL-011","Service error occurred: Invalid ParlayX request. Invalid request, please check the method and parameters and re-submit."),
	        new TDCError("SVC0001","UNR-007","Service error occurred: Error Integrating with external system. The remote system is unavailable. This may be only temporary. Re-submit your request, or contact support."),
	        new TDCError("SVC0001","PAR-CS_005","Service error occurred: Charging: Credit limit reached. The credit limit for a prepaid subscriber has been reached."),
	        new TDCError("SVC0001","PAR-CS_006","Service error occurred: Charging: Request for credit denied. A credit request has been denied."),
	        new TDCError("SVC0001","PAR-CS_007","Service error occurred: Charging: Runtime or configuration error with charging backend service. A problem has occurred communication with the downstream billing system. Re-submit your request, or contact support."),
	        new TDCError("SVC0001","PAR-CS_008","Service error occurred: Charging: The reservation identifier was not found or the reservation has expired; The reservation identifier is no longer valid. Re-submit a new reservation."),
	        new TDCError("SVC0001","PAR-CS_009","Service error occurred: Charging: The currency used is not valid; The currency specified is not valid. Change the currency (see your SLA for the default) and re-submit your request."),
	        new TDCError("SVC0001","PAR-CS_010","Service error occurred: Charging: The amount used is not valid; The amount specified is not valid. Change the amount to one of the pre-defined price points and re-submit your request."),
	        new TDCError("SVC0001","PAR-MM_001","Service error occurred: Mobility: Requested accuracy cannot be delivered; The accuracy requested cannot be delivered by the carrier location platform. Change the requested accuracy parameter and re-submit your request."),
	        new TDCError("SVC0001","PAR-MM_002","Service error occurred: Mobility: Requested response time cannot be delivered; The response time requested cannot be delivered by the carrier location platform. Change the requested response time parameter and re-submit your request."),
	        new TDCError("SVC0001","PAR-MM_005","Service error occurred: Mobility: System failure; There has been a failure at the carrier location platform. Please re-submit your request."),
	        new TDCError("SVC0001","PAR-MM_006","Service error occurred: Mobility: Unauthorized network; There has been an authorization problem at the carrier location platform. Please check the subscriber number and re-submit your request."),
	        new TDCError("SVC0001","PAR-MM_007","Service error occurred: Mobility: Unauthorized application; The application contacting the carrier location platform is unauthorized. Contact the support team via your SLA Request page."),
	        new TDCError("SVC0001","PAR-MM_008","Service error occurred: Mobility: Absent subscriber; The subscriber number is not available on the carriers location platform. Please check the subscriber number and re-submit your request."),
	        new TDCError("SVC0001","PAR-MM_009","Service error occurred: Mobility: Position method failure; There has been a problem retrieving the location at the carriers location plaform. Please re-submit your request."),
	        new TDCError("SVC0001","PAR-MM_010","Service error occurred: Mobility: Unknown subscriber; The subscriber number is not known on the carriers location platform. Please check the subscriber number and re-submit your request."),
	        new TDCError("SVC0002","","Invalid input value; This is thrown if any of the input parameters values are not of the expected type. Check the parameter types and re-submit your request."),
	        new TDCError("SVC0004","","No valid address(es); The requested terminal device address does not exist. Use an address that exists."),
	        new TDCError("SVC0007","","Invalid charging information; The charging information provided is invalid. Update your request and re-submit."),
	        new TDCError("SVC0270","","Charge failed; The charge failed due to, for example, the transaction not being found or payment not allowed. Contact the support team via your SLA Request page."),
	        new TDCError("POL0001","INT-001","Policy error occurred: An unclassified exception was caught; A PolicyException may be thrown to indicate a fault relating to a policy associated with the service. An undefined error has occurred. Contact the support team via your SLA Request page."),
	        new TDCError("POL0001","POL-003","Policy error occurred: TPA profile not found; The third party application cannot be found. Contact the support team via your SLA Request page."),
	        new TDCError("POL0001","POL-004","Policy error occurred: TPA not subscribed to service; The third party application is not subscribed to the service they are trying to access. Contact the support team via your SLA Request page."),
	        new TDCError("POL0001","POL-005","Policy error occurred: TPA not subscribed to any service; The third party application is not subscribed to any of the services they are trying to access. Contact the support team via your SLA Request page."),
	        new TDCError("POL0001","POL-006","Policy error occurred: TPA exceeded its maximum allowed rate of transactions; The maximum rate of transactions is exceeded. Ensure the rate of your requests is within the limits set in your SLA, for example 10 TPS (Transactions Per Second)."),
	        new TDCError("POL0001","POL-008","Policy error occurred: TPA is invalid and HTTP/1.1 401 Unauthorized; The third party application authentication details are incorrect. Check your basic authentication username/password are correct and re-submit your request."),
	        new TDCError("POL0001","POL-010","Policy error occurred: Subscriber target not authorized.;The subscriber number is not authorized for this request. Re-submit your request without an authorized number."),
	        new TDCError("POL0001","POL-011","Policy error occurred: Charging not supported; Inline charging is not supported for this operator. Re-submit your request without charging information."),
	        new TDCError("POL0001","POL-014","Policy error occurred: White List is enforced, and address is not in White List; A white list is enforced and the number is not in the white list. Check your SLA details."),
	        new TDCError("POL0001","POL-015","Policy error occurred: Black List is enforced, and address is in Black List; A black list is enforced and the number is in the black list. Check you SLA details."),
	        new TDCError("POL0001","POL-016","Policy error occurred: Max Requests is enforced, and max requests has been exceeded; The maximum number of requests for this service is exceeded. Contact support via your SLA Request page."),
	        new TDCError("POL0001","POL-017","Policy error occurred: Operation is not allowed; The method/operation is not supported in your current SLA. Check your SLA and use a method that is supported."),
	        new TDCError("POL0001","POL-018","Policy error occurred: All targets were rejected for MDN access and authorization failure; A white or black list is enforced on the destination number and the destination number is not in the white list or is in the black list. Check your SLA and if necessary request the number is added to the white list or removed from the black list."),
	        new TDCError("POL0001","POL-020","Policy error occurred: Max Message Length is enforced, and max message length has been exceeded; A maximum message length policy is in place and you have exceeded this. Check you SLA for the maximum message length, update your message and re-submit your request."),
	        new TDCError("POL0001","POL-021","Policy error occurred: Min Message Length is enforced, and message length is less than min allowed; A minimum message length policy is in place and you a message length which is less than this minimum. Check you SLA for the maximum message length, update your message and re-submit your request."),
	        new TDCError("POL0001","POL-022","Policy error occurred: Receipting is enforced, and receipting has not been enabled; A receipt has been requested but it is not enabled for this service. Remove the receipt request and re-submit you request."),
	        new TDCError("POL0001","POL-038","Policy error occurred: Max Charge Amount is enforced and maximum charge amount has been exceeded; A maximum charge amount is enforced and has been exceeded. Check your SLA for this limit and re-submit your request with the correct amount."),
	        new TDCError("POL0001","POL-039","Policy error occurred: Min Charge Amount is enforced and charge amount is less than minimum value; A minimum charge amount is enforced and a value less than this has been used. Check your SLA for this limit and re-submit your request with the correct amount."),
	        new TDCError("POL0001","POL-040","Policy error occurred: Max Destination Addresses is enforced and maximum destination addresses has been exceeded; A maximum destination address limit is enforced and it has been exceeded. Check your SLA for the limit and re-submit your request."),
	        new TDCError("POL0001","POL-042","Policy error occurred: The requested accuracy is less than the allowable value; The accuracy requested is too high. Re-submit the request with a lower accuracy, i.e. a value of 5000m or more."),
	        new TDCError("POL0002",""," - Privacy Error; There was a problem using the Privacy service. Check your method use and re-submit your request."),
	        new TDCError("SVC0001","INT-004","TDC specific Service error occurred: Call Already Connected Exception."),
	        new TDCError("SVC0001","INT-005","TDC specific Service error occurred: Call Already Terminated Exception."),
	        new TDCError("SVC0001","INT-006","TDC specific Service error occurred: Illegal State. The platform entered an illegal state while handling the request. The client should try to resubmit the request and contact TDC Support if the issue persists."),
	        new TDCError("SVC0001","INT-007","TDC specific Service error occurred: Invalid Character Encoding. The request contains one or more invalid characters. The client should remove the offending character(s) before attempting to resubmit the request."),
	        new TDCError("SVC0001","INT-008","TDC specific Service error occurred: Unknown Correlator. The correlator indicated by the client in the request is not registered on the platform."),
	        new TDCError("SVC0001","INT-009","TDC specific Service error occurred: Database Failure. The platform encountered a database error while handling the request. The client may resubmit the request; please contact TDC Support, if the issue persists."),
	        new TDCError("SVC0001","INT-010","TDC specific Service error occurred: CDR Exception. The platform failed to generate a CDR for the request. The client may attempt to resubmit the request. Please contact TDC Support if the problem persists."),
	        new TDCError("SVC0001","INT-011","TDC specific Service error occurred: Bulk Messaging Resource Unavailable. The platform bulk messaging resource is unavailable. The client should resubmit the requests for individual users."),
	        new TDCError("SVC0001","INT-012","TDC specific Service error occurred: LDAP Failure."),
	        new TDCError("SVC0001","INT-013","TDC specific Service error occurred: CORBA Transport Exception."),
	        new TDCError("SVC0001","INT-014","TDC specific Service error occurred: Billing Failure. The platform failed to communicate with the billing system. The client may attempt to resubmit the request. Please contact TDC Support, if the problem persists."),
	        new TDCError("SVC0001","INT-015","TDC specific Service error occurred: Multiple Subscribers."),
	        new TDCError("SVC0001","VAL-001","TDC specific Service error occurred: Null URI Detected. One or more of the specified URI elements is null. The client must correct the problem before resubmitting the request."),
	        new TDCError("SVC0001","VAL-005","TDC specific Service error occurred: SOAP Header Details Not Found. The TDC SOAP headers required for the request was not found."),
	        new TDCError("SVC0001","VAL-003","TDC specific Service error occurred: LDAP URI Not Found. One or more of the URIs in the request was not found in the LDAP service."),
	        new TDCError("SVC0001","VAL-006","TDC specific Service error occurred: SOAP Attachment Handler Failed. The SOAP attachment handler failed to handle one or more attachments."),
	        new TDCError("SVC0001","VAL-007","TDC specific Service error occurred: Invalid Parlay Data."),
	        new TDCError("SVC0001","VAL-008","TDC specific Service error occurred: Invalid Terminal Location."),
	        new TDCError("SVC0001","VAL-010","TDC specific Service error occurred: Service does not support Standard push message type."),
	        new TDCError("POL0001","POL-001","TDC specific Policy error occurred: Operation Not Supported. The requested operation is not supported by the platform."),
	        new TDCError("POL0001","POL-002","TDC specific Policy error occurred: Check Immediate Value Not Supported."),
	        new TDCError("POL0001","POL-007","TDC specific Policy error occurred: TPA Maximum Number of Subscribers Exceeded. The client has exceeded the maximum number of subscribers per request. The client must split the request into multiple requests with fewer subscribers."),
	        new TDCError("POL0001","POL-011","TDC specific Policy error occurred: Charging Not Supported."),
	        new TDCError("POL0001","POL-012","TDC specific Policy error occurred: Voice XML URI Scheme Not Allowed."),
	        new TDCError("POL0001","POL-013","TDC specific Policy error occurred: Terminal Address URI Scheme Not Allowed."),
	        new TDCError("POL0001","POL-014","TDC specific Policy error occurred: Destination Address Not In White List. One or more of the destination addresses specified is not in the client’s destination white list. The client must remove the offending addresses before attempting to resubmit the message."),
	        new TDCError("POL0001","POL-015","TDC specific Policy error occurred: Origination Address Not In White List. The origination address specified by the client is not in the client’s white list. The client must change the originating address before attempting to resubmit the message."),
	        new TDCError("POL0001","POL-016","TDC specific Policy error occurred: Maximum Number Of Requests Exceeded. The client has exceeded the maximum number of requests per day. The client must wait before attempting to resubmit the request. Contact TDC Support to increase the maximum number of requests."),
	        new TDCError("POL0001","POL-017","TDC specific Policy error occurred: Operation Not Allow. The client is not allowed to perform the requested action."),
	        new TDCError("POL0001","POL-018","TDC specific Policy error occurred: TPA All Targets Rejected. All targeted subscribers for the request where rejected."),
	        new TDCError("POL0001","POL-019","TDC specific Policy error occurred: TPA LDAP Communication Error."),
	        new TDCError("POL0001","POL-020","TDC specific Policy error occurred: Maximum Message Length Exceeded. The request exceeded the maximum message length. The client must shorten the message before attempting to resubmit the request."),
	        new TDCError("POL0001","POL-021","TDC specific Policy error occurred: Message Length Less Than Minimum. Message length is less than minimum value. The client must make the message longer before attempting to resubmit the request."),
	        new TDCError("POL0001","POL-022","TDC specific Policy error occurred: Receipting Not Enabled. Receipting is enforced and receipting has not been enabled."),
	        new TDCError("POL0001","POL-023","TDC specific Policy error occurred: Announcements Not Allowed."),
	        new TDCError("POL0001","POL-024","TDC specific Policy error occurred: Affiliate Identifier Restricted."),
	        new TDCError("POL0001","POL-025","TDC specific Policy error occurred: Sender Restricted."),
	        new TDCError("POL0001","POL-026","TDC specific Policy error occurred: Invalid Sub-Address."),
	        new TDCError("POL0001","POL-027","TDC specific Policy error occurred: Maximum Groups Allowed Exceeded."),
	        new TDCError("POL0001","POL-028","TDC specific Policy error occurred: Destination Address in Black List. The CPS account is barred from one or more of the destination addresses. The client must change the destination address before attempting to resubmit the request."),
	        new TDCError("POL0001","POL-029","TDC specific Policy error occurred: Originating Address in Black List. The specified originator address is blacklisted. The client must change the originator address before resubmitting the request."),
	        new TDCError("POL0001","POL-030","TDC specific Policy error occurred: Sender In Black List. The sender name specified by the client is black listed. The client must change the sender name before attempting to resubmit the request."),
	        new TDCError("POL0001","POL-031","TDC specific Policy error occurred: Sender Not In White List. The sender name specified by the client is not in the list of allowed sender names. The client should change the sender name before attempting to resubmit the request."),
	        new TDCError("POL0001","POL-032","TDC specific Policy error occurred: Maximum Attachment Size Exceeded. One or more of the request attachments exceed the maximum size allowed for attachments. The client must remove or reduce the attachment(s) before attempting to resubmit the message."),
	        new TDCError("POL0001","POL-033","TDC specific Policy error occurred: All Subscribers Barred. All targeted subscribers are barred. The client should not try to resubmit the request."),
	        new TDCError("POL0001","POL-034","TDC specific Policy error occurred: TPA Not Tax Exempt. The client is not allowed to perform tax exempted charging. The client must set exemptedFromVat to false or contact TDC Support to have the account configuration changed."),
	        new TDCError("POL0001","POL-035","TDC specific Policy error occurred: Invalid Service Category Code. The specified service category code is invalid. The client must ensure that the service category code is valid (see listed service category codes)"),
	        new TDCError("POL0001","POL-036","TDC specific Policy error occurred: Invalid Content Vendor Code. The content vendor code specified by the client is invalid. The client should revert to a legal content vendor code or contact TDC Support to register a new content vendor code."),
	        new TDCError("POL0001","POL-037","TDC specific Policy error occurred: Maximum Daily Usage Exceeded. The client has exceeded the maximum number of daily requests. The client cannot send further requests that day."),
	        new TDCError("POL0001","POL-038","TDC specific Policy error occurred: Maximum Charge Amount Exceeded. The charge indicated in the request exceeds the maximum chargeable amount configured for the client. The client must reduce the amount before attempting to resubmit the request."),
	        new TDCError("POL0001","POL-039","TDC specific Policy error occurred: Charge Amount Less Than Minimum. The charge is less than the minimum chargeable amount configured for the client. The client should increase the amount before attempting to resubmit the request."),
	        new TDCError("POL0001","POL-040","TDC specific Policy error occurred: Maximum Destination Addresses. The maximum number of destination addresses per request has been exceeded. The client must reduce the number of destinations before attempting to resubmit the request."),
	        new TDCError("POL0001","POL-041","TDC specific Policy error occurred: Maximum Validity Time Exceeded. The specified validity time exceeds the maximum validity time supported by the platform. The client must decrease the requested validity time before attempting to resubmit the request."),
	        new TDCError("SVC0001","UNR-004","TDC specific Service error occurred: Invalid configuration property."),
	        new TDCError("SVC0001","UNR-005","TDC specific Service error occurred: Invalid configuration property type."),
	        new TDCError("SVC0001","UNR-006","TDC specific Service error occurred: Configuration property not found."),
	        new TDCError("SVC0001","UNR-007","TDC specific Service error occurred: Error integrating with external system."),
	        new TDCError("SVC0001","PAR-999","TDC specific Service error occurred: Unknown TpCommonExceptions error."),
	        new TDCError("SVC0001","PAR-001","TDC specific Service error occurred: Parlay method not supported."),
	        new TDCError("SVC0001","PAR-002","TDC specific Service error occurred: Parlay resources unavailable."),
	        new TDCError("SVC0001","PAR-003","TDC specific Service error occurred: Parlay task refused."),
	        new TDCError("SVC0001","PAR-004","TDC specific Service error occurred: Parlay task cancelled."),
	        new TDCError("SVC0001","PAR-005","TDC specific Service error occurred: No Parlay callback address set."),
	        new TDCError("SVC0001","PAR-006","TDC specific Service error occurred: Invalid Parlay state."),
	        new TDCError("SVC0001","PAR-007","TDC specific Service error occurred: Parlay application not received."),
	        new TDCError("SVC0001","PAR-008","TDC specific Service error occurred: Parlay information not available."),
	        new TDCError("SVC0001","PAR-009","TDC specific Service error occurred: Invalid Parlay address."),
	        new TDCError("SVC0001","PAR-010","TDC specific Service error occurred: Invalid Parlay amount."),
	        new TDCError("SVC0001","PAR-011","TDC specific Service error occurred: Invalid Parlay assignment."),
	        new TDCError("SVC0001","PAR-012","TDC specific Service error occurred: Invalid Parlay criteria."),
	        new TDCError("SVC0001","PAR-013","TDC specific Service error occurred: Invalid Parlay currency."),
	        new TDCError("SVC0001","PAR-014","TDC specific Service error occurred: Invalid Parlay event type."),
	        new TDCError("SVC0001","PAR-015","TDC specific Service error occurred: Invalid Parlay interface type."),
	        new TDCError("SVC0001","PAR-016","TDC specific Service error occurred: Invalid Parlay network state."),
	        new TDCError("SVC0001","PAR-017","TDC specific Service error occurred: Invalid Parlay session identifier."),
	        new TDCError("SVC0001","PAR-018","TDC specific Service error occurred: Unknown Parlay subscriber."),
	        new TDCError("SVC0001","PAR-019","TDC specific Service error occurred: Unsupported Parlay address plan."),
	        new TDCError("SVC0001","PAR-MM-998","TDC specific Service error occurred: Unknown Mobility error."),
	        new TDCError("SVC0001","PAR-MMM-001","TDC specific Service error occurred: Invalid Delivery Type."),
	        new TDCError("SVC0001","PAR-MMM-002","TDC specific Service error occurred: Exceeded Maximum Message Size."),
	        new TDCError("SVC0001","PAR-MMM-003","TDC specific Service error occurred: Delivery Type/Address Type Mismatch."),
	        new TDCError("SVC0001","PAR-MMM-004","TDC specific Service error occurred: Delivery Type/Message Type Mismatch."),
	        new TDCError("SVC0001","PAR-MMM-005","TDC specific Service error occurred: Invalid Delivery Time."),
	        new TDCError("SVC0001","PAR-MMM-006","TDC specific Service error occurred: Invalid Validity Time."),
	        new TDCError("SVC0001","PAR-MMM-007","TDC specific Service error occurred: Exceeded Maximum Subject Size."),
	        new TDCError("SVC0001","PAR-MMM-008","TDC specific Service error occurred: Invalid Header."),
	        new TDCError("SVC0001","PAR-MMM-009","TDC specific Service error occurred: Invalid Authentication Information."),
	        new TDCError("SVC0001","PAR-MMM-010","TDC specific Service error occurred: Invalid Mailbox."),
	        new TDCError("SVC0001","PAR-MMM-011","TDC specific Service error occurred: Invalid Folder Identifier."),
	        new TDCError("SVC0001","PAR-MMM-012","TDC specific Service error occurred: Invalid Message Identifier."),
	        new TDCError("SVC0001","PAR-MMM-013","TDC specific Service error occurred: Invalid Part Identifier."),
	        new TDCError("SVC0001","PAR-MMM-014","TDC specific Service error occurred: Invalid Property."),
	        new TDCError("SVC0001","PAR-MMM-015","TDC specific Service error occurred: Information Unavailable."),
	        new TDCError("SVC0001","PAR-MMM-016","TDC specific Service error occurred: Cannot Cancel."),
	        new TDCError("SVC0001","PAR-MMM-017","TDC specific Service error occurred: Message Missing. The specified message is no longer available on the platform. The client should not attempt to resubmit the request."),
	        new TDCError("SVC0001","PAR-CS-001","TDC specific Service error occurred: Invalid Account."),
	        new TDCError("SVC0001","PAR-CS-002","TDC specific Service error occurred: Invalid Request Number."),
	        new TDCError("SVC0001","PAR-CS-003","TDC specific Service error occurred: Invalid User. The specified end-user is invalid and cannot be charged. The client must specify a valid end-user identifier before attempting to resubmit the request."),
	        new TDCError("SVC0001","PAR-CS-004","TDC specific Service error occurred: Invalid Volume. The specified volume is invalid. Volume is specified in bytes and must be a non-negative integer. The client must specify a valid volume before resubmitting the request."),
	        new TDCError("SVC0001","PAR-CS-005","TDC specific Service error occurred: Credit Limit Reached. The credit limit for the specified account has been reached. The client may reduce the amount or attempt to resubmit the reservation request at a later stage."),
	        new TDCError("SVC0001","PAR-CS-006","TDC specific Service error occurred: Request for Credit Denied. The requested credit cannot be reserved against the specified subscriber account. The client may attempt to reserve a smaller amount or resubmit the credit request at a later point in time."),
	        new TDCError("SVC0001","PAR-CS-007","TDC specific Service error occurred: Backend Error. The charging operation failed due to a backend error. The client may attempt to resubmit the request; please contact TDC Support if the problem persists."),
	        new TDCError("SVC0001","PAR-CS-008","TDC specific Service error occurred: Unknown Reservation Identifier. The reservation associated with the specified identifier was not found or expired. The client must send a new charge reservation request."),
	        new TDCError("SVC0001","PAR-CS-009","TDC specific Service error occurred: Invalid Currency. The charge currency specified is invalid. The client must correct the currency before attempting to resubmit the request. Currently the platform only supports Danish Kroner (DKK)."),
	        new TDCError("SVC0001","PAR-CS-010","TDC specific Service error occurred: Invalid Amount. The charge amount specified is invalid. The client must correct the amount before attempting to resubmit the request.")

        };

        /// <summary>
        /// Method to get Detail of error code for message not sent, based on SoapException message
        /// </summary>
        /// <param name="soap">SoapException</param>
        /// <returns>error code and detail if found otherwise an empty string</returns>
        public string getErrorMessageFromException(SoapException soap)
        {
            // `Detail` is the `XmlNode` carrying the fault's detail element, and it is null when
            // the fault has none. This case returns fixed text instead of the empty string, so a
            // caller can tell "no detail at all" apart from "detail present but not in the table".
            // The `soap` argument itself must not be null, because reading `Detail` from a null
            // reference throws `NullReferenceException`.
            if (soap.Detail == null)
                return "Unknown SOAP Exception.";
            // `InnerText` joins the text of every descendant node into one string without
            // separators, so a code and a subcode held in separate child elements still both
            // appear in it. For example, elements holding "POL0001" and "POL-006" give
            // "POL0001POL-006", and both substrings are found. Matching therefore ignores the XML
            // structure entirely.
            string ex = soap.Detail.InnerText;
            // Linear scan in the order the rows are declared; the first row that satisfies both
            // tests is returned, and later rows are never examined. Several (code, subcode) pairs
            // occur more than once: "SVC0001"/"UNR-007" does, as do many "POL0001" subcodes such
            // as "POL-011", "POL-014" and "POL-038". For each of those, the earlier row's detail
            // is the one returned. Cost grows with table size, roughly 150 rows, times the length
            // of the detail text.
            foreach (TDCError alr in AllError)
            {
                // Both tests are ordinal, case-sensitive substring checks and are independent of
                // each other. The code and the subcode may appear anywhere in the text, in either
                // order, and need not be next to each other. Trace for text "SVC0001 VAL-002
                // Invalid format": rows "INT-001" to "INT-016" fail the subcode test, then
                // "SVC0001"/"VAL-002" passes both tests and is returned. If the text held both
                // "INT-001" and "VAL-002", the "INT-001" row would win, because it comes first.
                if (ex.Contains(alr.SUBCODE) && ex.Contains(alr.CODE))
                {
                    // Builds "CODE: SUBCODE: DETAIL" with ": " between the parts. For a row with
                    // an empty subcode the middle part is blank. For example, text containing
                    // "SVC0004" yields "SVC0004: : No valid address(es); The requested terminal
                    // device address does not exist. Use an address that exists."
                    return alr.CODE + ": " + alr.SUBCODE + ": " + alr.DETAIL;
                }
            }
            // No row matched, which includes the case where `InnerText` is the empty string: a
            // real code can never be contained in empty text, so even the rows with an empty
            // subcode fail. The empty string signals "not recognised", in contrast to the fixed
            // text returned when `Detail` is null.
            return "";
        }

        /// <summary>
        /// Same lookup as `getErrorMessageFromException`, but it returns the matched row as a
        /// `TDCError` instead of a formatted string. The two loops apply identical tests to the
        /// same table, so any change to the matching rule has to be made in both methods, or they
        /// will disagree on the same fault. A struct is always returned, never null; the miss cases
        /// are marked with "UNKNOWN" in `CODE` and `SUBCODE`.
        /// </summary>
        public TDCError getErrorFromException(SoapException soap)
        {
            // Missing detail gives `CODE` and `SUBCODE` "UNKNOWN" with the `DETAIL` text "Unknown
            // SOAP Exception.". That `DETAIL` text is the only thing that separates this case from
            // the no-match result at the end of the method, whose `DETAIL` is "UNKNOWN".
            if (soap.Detail == null)
                return new TDCError("UNKNOWN", "UNKNOWN", "Unknown SOAP Exception.");
            // Same flattened text as in the string variant: the text of all descendant nodes
            // joined, so codes held in nested elements are all searched together.
            string ex = soap.Detail.InnerText;
            // First match in table order wins here too. Rows with an empty `SUBCODE` match on
            // `CODE` alone, and for duplicated (code, subcode) pairs the earlier row is the one
            // returned.
            foreach (TDCError alr in AllError)
            {
                // Ordinal, case-sensitive substring tests; both must hold, and `Contains("")` is
                // always true for rows whose subcode is empty. Trace for text "POL0001 POL-006":
                // every "SVC…" row fails the code test, "POL0001"/"INT-001" fails the subcode
                // test, and "POL0001"/"POL-006" is the first row to pass both.
                if (ex.Contains(alr.SUBCODE) && ex.Contains(alr.CODE))
                {
                    // A new struct is built from the matched row's three fields. Because
                    // `TDCError` is a value type, the caller gets its own copy, and changing the
                    // returned fields leaves the table row as it was.
                    return new TDCError(alr.CODE, alr.SUBCODE, alr.DETAIL);
                }
            }
            // No row matched, which includes empty detail text. All three fields are "UNKNOWN",
            // and callers can spot this case by testing `CODE` for that value.
            return new TDCError("UNKNOWN", "UNKNOWN", "UNKNOWN");

        }

    }

}
