/*
 * Enumerations of configuration choices, most members tagged with OzA_NiceTypeName to give
 * readable text such as "One hour" or "application/json". Members without explicit numbers take
 * their declaration position from 0. In those enums an unset field holds the first member, and
 * inserting a member anywhere but the end renumbers every member after it. The byte-backed enums
 * set every value explicitly instead.
 */
using Ozeki.Common;

namespace Ozeki
{
    /// <summary>
    /// Byte-backed with explicit values, so Remove (0) is what an unset field holds.
    /// </summary>
    public enum CleanupPolicyType : byte
    {
        [OzA_NiceTypeName("Remove")]
        Remove = 0,
        [OzA_NiceTypeName("Forward")]
        Forward = 1,
    }

    /// <summary>
    /// Each value is the span's length in hours: One_day is 24, Three_days is 72 = 3 × 24 and
    /// One_week is 168 = 7 × 24. No member has value 0, so a zeroed field matches none of them.
    /// </summary>
    public enum CleanupType : byte
    {
        [OzA_NiceTypeName("One hour")]
        One_hour = 1,
        [OzA_NiceTypeName("Two hours")]
        Two_hours = 2,
        [OzA_NiceTypeName("Four hours")]
        Four_hours = 4,
        [OzA_NiceTypeName("One day")]
        One_day = 24,
        [OzA_NiceTypeName("Three days")]
        Three_days = 72,
        [OzA_NiceTypeName("One week")]
        One_week = 168
    }
    public enum OzAddressbookType
    {
        [OzA_NiceTypeName("File Addressbook")]
        File,
        [OzA_NiceTypeName("LDAP Addressbook")]
        Ldap,
        [OzA_NiceTypeName("SQL Addressbook")]
        Sql
    }

    public enum DatabaseProviderType
    {
        [OzA_NiceTypeName("ODBC")]
        Odbc,
        [OzA_NiceTypeName("OleDB")]
        OleDb,
        [OzA_NiceTypeName("Oracle")]
        Oracle,
        [OzA_NiceTypeName("SQLServer")]
        SQLServer
    }

    public enum OzCharsetMode
    {
        [OzA_NiceTypeName("Best match")]
        BestMatch,
        [OzA_NiceTypeName("Transform")]
        Transform,
        [OzA_NiceTypeName("Enforce")]
        Enforce
    }

    public enum OzConf_Ucp_OzTimeOutConsider
    {
        [OzA_NiceTypeName("Sent")]
        Sent,
        [OzA_NiceTypeName("Not sent")]
        NotSent
    }

    public enum OzConf_Ucp_SMTIdentification
    {
        [OzA_NiceTypeName("Leave (N)PID and (N)AdC empty")]
        Empty,
        [OzA_NiceTypeName("Use 0639 and OAdC")]
        OAdC,
        [OzA_NiceTypeName("Use 0539 and client source IP and port")]
        ClientAdC,
        [OzA_NiceTypeName("Use 0539 and custom (N)AdC type")]
        CustomAdC
    }

    /// <summary>
    /// Custom is pinned to 0 and the rest count on from it: Recipient 1, Originator 2, MessageId 3,
    /// ReceivedTime 4, SentTime 5, MessageData 6.
    /// </summary>
    public enum OzDataFieldEnum
    {
        Custom = 0,
        /// <summary>
        /// Only Recipient and Custom lack a display name attribute here.
        /// </summary>
        Recipient,
        [OzA_NiceTypeName("Sender ID")]
        Originator,
        [OzA_NiceTypeName("Message ID")]
        MessageId,
        [OzA_NiceTypeName("Received time")]
        ReceivedTime,
        [OzA_NiceTypeName("Sent time")]
        SentTime,
        [OzA_NiceTypeName("Message text")]
        MessageData
    }
    /// <summary>
    /// The display names are the media type strings themselves rather than labels.
    /// </summary>
    public enum OzHttpContentType
    {
        [OzA_NiceTypeName("application/json")]
        Json,
        [OzA_NiceTypeName("application/x-www-form-urlencoded")]
        UrlEncoded
    }

    /// <summary>
    /// None is 0, so an unset field means no authentication.
    /// </summary>
    public enum OzWebAuthMethod
    {
        /// <summary>
        /// No authentication required for sending requests to HTTP message center
        /// </summary>
        [OzA_NiceTypeName("None")]
        None,
        /// <summary>
        /// Basic access authentication required for sending requests to HTTP message center
        /// </summary>
        [OzA_NiceTypeName("Basic")]
        Basic,
        /// <summary>
        /// Digest access authentication required for sending requests to HTTP message center
        /// </summary>
        [OzA_NiceTypeName("Digest")]
        Digest
    }
    
    /// <summary>
    /// Get is 0 and so the value of an unset field; None comes last with value 2, not 0.
    /// </summary>
    public enum OzWebRequestMethod
    {
        /// <summary>
        /// Sends data with GET method to HTTP SMSC using URL encoded query string 
        /// </summary>
        [OzA_NiceTypeName("GET")]
        Get,
        /// <summary>
        /// Sends data with POST method to HTTP SMSC using URL encoded or JSON formatted data in request body
        /// </summary>
        [OzA_NiceTypeName("POST")]
        Post,
        /// <summary>
        /// No method chosen: a request with a body goes with POST
        /// </summary>
        [OzA_NiceTypeName("None")]
        None
    }

    /// <summary>
    /// Values are positional, so REL_5_MM7_1_0 is 0 and Provident is 19. Variants sit among the
    /// releases (REL_6_MM7_1_0_MtnYemen is 7, REL_5_MM7_1_2_Sabafon is 13), so numeric order does
    /// not follow release order. Append new schemas to keep existing numbers.
    /// </summary>
    public enum OzMm7Schema
    {
        [OzA_NiceTypeName("REL-5-MM7-1-0")]
        REL_5_MM7_1_0,
        [OzA_NiceTypeName("REL-5-MM7-1-1")]
        REL_5_MM7_1_1,
        [OzA_NiceTypeName("REL-5-MM7-1-2")]
        REL_5_MM7_1_2,
        [OzA_NiceTypeName("REL-5-MM7-1-3")]
        REL_5_MM7_1_3,
        [OzA_NiceTypeName("REL-5-MM7-1-4")]
        REL_5_MM7_1_4,
        [OzA_NiceTypeName("REL-5-MM7-1-5")]
        REL_5_MM7_1_5,
        [OzA_NiceTypeName("REL-6-MM7-1-0")]
        REL_6_MM7_1_0,
        [OzA_NiceTypeName("REL-6-MM7-1-0_MTN_Yemen")]
        REL_6_MM7_1_0_MtnYemen,
        [OzA_NiceTypeName("REL-6-MM7-1-1")]
        REL_6_MM7_1_1,
        [OzA_NiceTypeName("REL-6-MM7-1-2")]
        REL_6_MM7_1_2,
        [OzA_NiceTypeName("REL-6-MM7-1-3")]
        REL_6_MM7_1_3,
        [OzA_NiceTypeName("REL-6-MM7-1-4")]
        REL_6_MM7_1_4,
        [OzA_NiceTypeName("Kuwait_Wataniya")]
        KuwaitWataniya,
        [OzA_NiceTypeName("REL-5-MM7-1-2_SABAFON")]
        REL_5_MM7_1_2_Sabafon,
        [OzA_NiceTypeName("REL-5-MM7-1-2_MAXIS")]
        REL_5_MM7_1_2_Maxis,
        [OzA_NiceTypeName("Ericcson")]
        Ericcson,
        [OzA_NiceTypeName("MCEL_Mozambique")]
		McelMozambique,
		[OzA_NiceTypeName("Starhub")]
		Starhub,
        [OzA_NiceTypeName("REL-5-MM7-1-2_DeliverReq")]
        REL_5_MM7_1_2_DeliverReq,
        [OzA_NiceTypeName("Provident")]
        Provident
    }

    /// <summary>
    /// Declaration order matches version order, so values rise with the version: v5_1_0 is 0,
    /// v5_9_0 is 8, v5_10_0 is 9, v6_1_0 is 11 and v6_8_0 is 18. Comparing these values puts 5.10.0
    /// after 5.9.0, which comparing the display strings would not.
    /// </summary>
    public enum QuareZoVersion
    {
        [OzA_NiceTypeName("5.1.0")]
        v5_1_0,
        [OzA_NiceTypeName("5.2.0")]
        v5_2_0,
        [OzA_NiceTypeName("5.3.0")]
        v5_3_0,
        [OzA_NiceTypeName("5.4.0")]
        v5_4_0,
        [OzA_NiceTypeName("5.5.0")]
        v5_5_0,
        [OzA_NiceTypeName("5.6.0")]
        v5_6_0,
        [OzA_NiceTypeName("5.7.0")]
        v5_7_0,
        [OzA_NiceTypeName("5.8.0")]
        v5_8_0,
        [OzA_NiceTypeName("5.9.0")]
        v5_9_0,
        [OzA_NiceTypeName("5.10.0")]
        v5_10_0,
        [OzA_NiceTypeName("5.11.0")]
        v5_11_0,
        [OzA_NiceTypeName("6.1.0")]
        v6_1_0,
        [OzA_NiceTypeName("6.2.0")]
        v6_2_0,
        [OzA_NiceTypeName("6.3.0")]
        v6_3_0,
        [OzA_NiceTypeName("6.4.0")]
        v6_4_0,
        [OzA_NiceTypeName("6.5.0")]
        v6_5_0,
        [OzA_NiceTypeName("6.6.0")]
        v6_6_0,
        [OzA_NiceTypeName("6.7.0")]
        v6_7_0,
        [OzA_NiceTypeName("6.8.0")]
        v6_8_0,
    }

    public enum OzPhoneNumberManagement
    {
        [OzA_NiceTypeName("Keep original address")]
        KeepOriginalAddress,
        [OzA_NiceTypeName("Change + sign to 00")]
        ChangePlusSignToZeroZero,
        [OzA_NiceTypeName("Change 00 to + sign")]
        ChangeZeroZeroToPlusSign,
        [OzA_NiceTypeName("Remove international prefix (00 and + sign)")]
        RemoveInternationalPrefix
    }
    
    public enum OzSMS_SarReferenceNumberingMode : byte
    {
        [OzA_NiceTypeName("Ref 8 bit")]
        Ref_8Bit = 0,
        [OzA_NiceTypeName("Ref 16 bit")]
        Ref_16Bit = 1,
    }

    /// <summary>
    /// None is last (value 1), so an unset field holds XonXoff rather than None.
    /// </summary>
    public enum OzSwHandshake
    {
        [OzA_NiceTypeName("XON/XOFF")]
        XonXoff,
        [OzA_NiceTypeName("None")]
        None
    }

    /// <summary>
    /// None is last (value 1), so an unset field holds RtsCts rather than None.
    /// </summary>
    public enum OzHwHandshake
    {
        [OzA_NiceTypeName("Rts/Cts")]
        RtsCts,
        [OzA_NiceTypeName("None")]
        None
    }

    /// <summary>
    /// Per the display names, the values form a bit pattern. Bit 0 set (1, 3) ignores the message's
    /// sender address, and bit 0 clear (0, 2) uses it when present. Bit 1 set (2, 3) picks the
    /// Sender ID over the phone number (0, 1).
    /// </summary>
    public enum SenderAddressPolicyType : byte
    {
        [OzA_NiceTypeName("Use phone number in General tab, if there is no sender address in the message")]
        UseProvidedPhoneNumber = 0,
        [OzA_NiceTypeName("Use phone number in General tab, ignore sender address in the message")]
        EnforceProvidedPhoneNumberID = 1,
        [OzA_NiceTypeName("Use the above Sender ID, if there is no sender address in the message")]
        UseProvidedSenderID = 2,
        [OzA_NiceTypeName("Use the above Sender ID, ignore sender address in the message")]
        EnforceProvidedSenderID = 3
    }
}
