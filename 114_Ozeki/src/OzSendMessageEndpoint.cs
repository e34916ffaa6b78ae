using System.Net;
using Ozeki.HttpApiV2.Models;

namespace Ozeki
{
	/// <summary>
	/// Handles single message send requests through POST /api/v2/messages.
	/// </summary>
	public sealed class OzSendMessageEndpoint : IOzHttpApiV2Endpoint
	{
		/// <summary>
		/// Never null after construction; Execute and the attachment resolvers both read DataDir
		/// from it.
		/// </summary>
		readonly OzMediaStorageService _mediaStorage;

		/// <summary>
		/// Creates a send endpoint with the default media storage service.
		/// </summary>
		public OzSendMessageEndpoint() : this(new OzMediaStorageService())
		{ }

		/// <summary>
		/// Creates a send endpoint with an optional media storage service for testing.
		/// </summary>
		/// <param name="mediaStorage">The media storage service.</param>
		public OzSendMessageEndpoint(OzMediaStorageService mediaStorage)
		{
			// Rejected here so that Execute never falls back to a fresh storage instance for this
			// endpoint.
			if (mediaStorage == null)
				throw new ArgumentNullException(nameof(mediaStorage));

			_mediaStorage = mediaStorage;
		}

		/// <summary>
		/// Executes the POST /api/v2/messages endpoint against the provided request context.
		/// </summary>
		/// <param name="context">The per-request API context.</param>
		/// <returns>The queued message response.</returns>
		public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			// The user is checked before the body is parsed, so an unauthenticated request gets
			// 401 even when its body is malformed.
			OzC user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");

			OzSendMessageRequest request = OzHttpApiV2Json.Deserialize<OzSendMessageRequest>(context.RawBody);
			// All validation, including media resolution, runs before the task exists, so any
			// rejection leaves nothing queued.
			OzValidatedDispatchSpec spec = ValidateAndBuildSpec(request, user, _mediaStorage);
			OzMessageDeliveryTask task = OzHttpApiV2MessageMapper.CreateDeliveryTask(spec);

			// The 201 response is built from the task and spec, whatever becomes of the task in Out.
			user.Msg.Out(new[] { task });

			OzMessageResponse responseBody = OzHttpApiV2MessageMapper.ToQueuedMessageResponse(
				task,
				spec,
				user,
				_mediaStorage.DataDir);

			// The Location path uses the queued message ID so the client can address this message
			// afterwards.
			var headers = new Dictionary<string, string>(1)
			{
				["Location"] = $"/api/v2/messages/{task.Message.ID}",
			};

			return new OzHttpApiV2EndpointResult(
				(int)HttpStatusCode.Created,
				OzHttpApiV2Json.Serialize(responseBody),
				headers);
		}

		/// <summary>
		/// Validates the request and prepares a complete dispatch specification for asynchronous execution.
		/// </summary>
		/// <param name="request">The client message request.</param>
		/// <param name="user">The authenticated API user making the request.</param>
		/// <param name="mediaStorage">The media storage service (may be null to create a default instance).</param>
		/// <returns>A complete dispatch specification containing the resolved delivery attributes.</returns>
		/// <exception cref="OzHttpApiV2Exception">Thrown when the request structure is invalid.</exception>
		public static OzValidatedDispatchSpec ValidateAndBuildSpec(
			OzSendMessageRequest request,
			OzC? user = null,
			OzMediaStorageService? mediaStorage = null)
		{
			ArgumentNullException.ThrowIfNull(request);

			// 1. Validate message discriminator type.
			string messageType = ValidateMessageType(request.Type, null);

			// 2. Single recipient resolution. Batch sends use the separate /messages:batchSend endpoint.
			string resolvedRecipient = ValidateRequiredRecipient(request.To);

			// 3. Validate type-specific payload discriminations.
			OzValidatedPayload validatedPayload = ValidatePayload(
				messageType,
				request.Subject,
				request.Content,
				request.HexContent,
				request.UserDataHeader,
				request.DataCoding,
				request.Media,
				itemRef: null,
				user: user,
				mediaStorage: mediaStorage);

			// 4. Resolve global fallbacks.
			string? resolvedSender = ResolveSender(request.From, null);
			// A single send has no batch-level default, so an absent 'webhook' object means no
			// notification.
			string? resolvedWebhookUrl = ResolveWebhookUrl(request.Webhook, null, null);

			// 5. Resolve service timestamps.
			DateTimeOffset createdAt = DateTimeOffset.Now;
			(DateTimeOffset scheduledAt, DateTimeOffset expiresAt) = ResolveScheduleTimestamps(
				request.ScheduledAt,
				request.ExpiresAt,
				createdAt,
				null);

			// 6. Assemble the fully immutable task execution specification.
			return new OzValidatedDispatchSpec(
				From: resolvedSender,
				To: resolvedRecipient,
				Type: messageType,
				Subject: validatedPayload.Subject,
				Content: validatedPayload.Content,
				HexContent: validatedPayload.HexContent,
				UserDataHeader: validatedPayload.UserDataHeader,
				DataCoding: validatedPayload.DataCoding,
				Media: validatedPayload.Media,
				CreatedAt: createdAt,
				ScheduledAt: scheduledAt,
				ExpiresAt: expiresAt,
				ClientReference: request.ClientReference,
				WebhookUrl: resolvedWebhookUrl);
		}

		/// <summary>
		/// Enforces the mandatory single recipient field.
		/// </summary>
		/// <param name="to">The recipients list.</param>
		/// <returns>The resolved and validated recipient phone number.</returns>
		/// <exception cref="OzHttpApiV2Exception">Thrown if the recipient field is missing, empty, or contains multiple addresses.</exception>
		static string ValidateRequiredRecipient(IReadOnlyList<string>? to)
		{
			// A null list and an empty list are treated alike.
			if (to == null || to.Count == 0)
				throw OzHttpApiV2Exception.ValidationError("The 'to' field is required.", "Provide a valid recipient phone number in the 'to' field.");

			// More than one entry is refused rather than truncated to the first.
			if (to.Count > 1)
				throw OzHttpApiV2Exception.ValidationError(
					"The 'to' field on single-message send accepts only a single recipient.",
					"Provide a single phone number in 'to', or use '/api/v2/messages:batchSend' for multiple recipients.");

			string raw = to[0];
			if (string.IsNullOrWhiteSpace(raw))
				throw OzHttpApiV2Exception.ValidationError("The 'to' field cannot be empty or whitespace.", "Provide a valid non-empty recipient phone number in the 'to' field.");

			// Only surrounding whitespace is removed; the number's format is not checked here.
			return raw.Trim();
		}

		/// <summary>
		/// Resolves the effective webhook notification URL for a message based on its item-level configuration.
		/// </summary>
		/// <param name="itemWebhook">The item-level webhook configuration.</param>
		/// <param name="globalWebhook">The global batch-level webhook configuration.</param>
		/// <param name="itemRef">Optional diagnostic reference context for validation error messages.</param>
		/// <returns>The resolved target webhook URL, or null if notification is disabled.</returns>
		internal static string? ResolveWebhookUrl(OzWebhookConfig? itemWebhook, OzWebhookConfig? globalWebhook, string? itemRef)
		{
			// Neither level configured means no notification at all.
			if (itemWebhook == null && globalWebhook == null)
				return null;

			bool notify = itemWebhook?.Notify ?? globalWebhook?.Notify ?? true;
			if (!notify)
				return null;

			// With notification enabled, a missing URL at both levels is a validation error, not a
			// silent opt-out.
			string? rawUrl = itemWebhook?.Url ?? globalWebhook?.Url;
			return ValidateWebhookUrl(rawUrl, itemRef);
		}

		/// <summary>
		/// Validates that the provided webhook URL is a valid absolute HTTP or HTTPS URI.
		/// </summary>
		/// <param name="rawUrl">The raw webhook URL string.</param>
		/// <param name="itemRef">The item reference context for validation error messages.</param>
		/// <returns>The validated and trimmed webhook URL.</returns>
		/// <exception cref="OzHttpApiV2Exception">Thrown if the URL is null, empty, or invalid.</exception>
		static string ValidateWebhookUrl(string? rawUrl, string? itemRef)
		{
			string prefix = FormatItemPrefix(itemRef);
			if (string.IsNullOrWhiteSpace(rawUrl))
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}The 'webhook.url' field is required when webhook notification is enabled.",
					"Provide a valid HTTP or HTTPS URL in 'webhook.url' or set 'webhook.notify' to false.");

			// Surrounding whitespace is accepted and stripped, and the trimmed form is what gets
			// stored.
			string trimmed = rawUrl.Trim();
			if (!OzHttpApiV2UrlRules.IsValidHttpUrl(trimmed))
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}The 'webhook.url' field '{trimmed}' is not a valid absolute HTTP or HTTPS URL.",
					"Ensure 'webhook.url' is a valid absolute HTTP or HTTPS URL.");

			return trimmed;
		}

		/// <summary>
		/// Validates the discriminator message type field and normalizes it to canonical casing.
		/// </summary>
		/// <param name="rawType">The raw message type string.</param>
		/// <param name="itemRef">Optional item reference for batch validation diagnostics.</param>
		/// <returns>The normalized lowercase message type.</returns>
		/// <exception cref="OzHttpApiV2Exception">Thrown if the message type field is unsupported.</exception>
		internal static string ValidateMessageType(string? rawType, string? itemRef)
		{
			string prefix = FormatItemPrefix(itemRef);
			// An omitted or blank type defaults to text.
			if (string.IsNullOrWhiteSpace(rawType))
				return "text";

			// Matching ignores case and padding, and the canonical lowercase name is returned,
			// e.g. " Binary " -> "binary".
			string normalized = rawType.Trim();
			if (string.Equals(normalized, "text", StringComparison.OrdinalIgnoreCase))
				return "text";

			if (string.Equals(normalized, "binary", StringComparison.OrdinalIgnoreCase))
				return "binary";

			if (string.Equals(normalized, "media", StringComparison.OrdinalIgnoreCase))
				return "media";

			throw OzHttpApiV2Exception.ValidationError(
				$"{prefix}Message type '{normalized}' is not supported.",
				"Set 'type' to 'text', 'binary', or 'media'.");
		}

		/// <summary>
		/// Resolves and validates the messaging payload format constraints based on the type discriminator.
		/// </summary>
		/// <param name="messageType">The validated lowercase message type.</param>
		/// <param name="subject">The raw subject field.</param>
		/// <param name="content">The raw plain text content field.</param>
		/// <param name="hexContent">The raw hexadecimal content field.</param>
		/// <param name="userDataHeader">The raw binary header field.</param>
		/// <param name="dataCoding">The raw integer data coding value.</param>
		/// <param name="media">The list of media attachments for media messages.</param>
		/// <param name="itemRef">Optional diagnostic reference context for validation error messages.</param>
		/// <param name="user">The authenticated API user making the request (used for media resolution).</param>
		/// <param name="mediaStorage">The media storage service (used for media resolution).</param>
		/// <returns>A validated payload containing the resolved content and binary attributes.</returns>
		/// <exception cref="OzHttpApiV2Exception">Thrown if the payload structure contains conflicting or missing fields.</exception>
		internal static OzValidatedPayload ValidatePayload(
			string messageType,
			string? subject,
			string? content,
			string? hexContent,
			string? userDataHeader,
			int? dataCoding,
			IReadOnlyList<OzMediaAttachment>? media,
			string? itemRef,
			OzC? user = null,
			OzMediaStorageService? mediaStorage = null)
		{
			// Any type other than binary or media takes the text rules. Callers must pass the
			// value through ValidateMessageType first, or an unsupported type would be accepted as
			// text.
			if (string.Equals(messageType, "binary", StringComparison.OrdinalIgnoreCase))
			{
				return ValidateBinaryPayload(subject, content, hexContent, userDataHeader, dataCoding, media, itemRef);
			}

			if (string.Equals(messageType, "media", StringComparison.OrdinalIgnoreCase))
			{
				return ValidateMediaPayload(subject, content, hexContent, userDataHeader, dataCoding, media, itemRef, user, mediaStorage);
			}

			return ValidateTextPayload(subject, content, hexContent, userDataHeader, dataCoding, media, itemRef);
		}

		/// <summary>
		/// Validates the payload fields for a text message.
		/// </summary>
		static OzValidatedPayload ValidateTextPayload(
			string? subject,
			string? content,
			string? hexContent,
			string? userDataHeader,
			int? dataCoding,
			IReadOnlyList<OzMediaAttachment>? media,
			string? itemRef)
		{
			string prefix = FormatItemPrefix(itemRef);
			// Whitespace-only content counts as missing. Accepted content is kept untrimmed.
			if (string.IsNullOrWhiteSpace(content))
			{
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}The 'content' field is required for 'text' messages.",
					"Provide non-empty text content in the 'content' field.");
			}

			if (!string.IsNullOrWhiteSpace(hexContent)
				|| !string.IsNullOrWhiteSpace(userDataHeader)
				|| dataCoding.HasValue)
			{
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}Binary payload fields ('hexContent', 'userDataHeader', 'dataCoding') are not permitted for 'text' messages.",
					"Omit binary payload fields when sending 'text', or set 'type' to 'binary'.");
			}

			// A whitespace-only subject or an empty media array passes, because both count as
			// absent.
			EnsureNoMediaFields(subject, media, "text", prefix);

			return new OzValidatedPayload(
				Subject: null,
				Content: content,
				HexContent: null,
				UserDataHeader: null,
				DataCoding: null,
				Media: null);
		}

		/// <summary>
		/// Validates the payload fields for a binary (hexadecimal-content) message.
		/// </summary>
		static OzValidatedPayload ValidateBinaryPayload(
			string? subject,
			string? content,
			string? hexContent,
			string? userDataHeader,
			int? dataCoding,
			IReadOnlyList<OzMediaAttachment>? media,
			string? itemRef)
		{
			string prefix = FormatItemPrefix(itemRef);
			// Content is rejected before hexContent is required, so a request sending only
			// 'content' is told to drop it.
			if (!string.IsNullOrWhiteSpace(content))
			{
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}The 'content' field is not permitted for 'binary' messages.",
					"Omit the 'content' field for 'binary' messages and provide 'hexContent' instead.");
			}

			EnsureNoMediaFields(subject, media, "binary", prefix);

			if (string.IsNullOrWhiteSpace(hexContent))
			{
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}The 'hexContent' field is required for 'binary' messages.",
					"Provide an even-length hexadecimal string in 'hexContent'.");
			}

			// The stored hex is the trimmed, uppercased form.
			string normalizedHex = ValidateHexString(hexContent, "hexContent", prefix);

			string? normalizedHeader = null;
			// userDataHeader is optional; when present it must meet the same hex rules as
			// hexContent.
			if (!string.IsNullOrWhiteSpace(userDataHeader))
				normalizedHeader = ValidateHexString(userDataHeader, "userDataHeader", prefix);

			// A missing dataCoding becomes the default, so a binary payload always carries one.
			int dc = ValidateDataCoding(dataCoding, prefix);

			return new OzValidatedPayload(
				Subject: null,
				Content: null,
				HexContent: normalizedHex,
				UserDataHeader: normalizedHeader,
				DataCoding: dc,
				Media: null);
		}

		/// <summary>
		/// Validates the payload fields for a media message and resolves every media attachment up front.
		/// </summary>
		static OzValidatedPayload ValidateMediaPayload(
			string? subject,
			string? content,
			string? hexContent,
			string? userDataHeader,
			int? dataCoding,
			IReadOnlyList<OzMediaAttachment>? media,
			string? itemRef,
			OzC? user,
			OzMediaStorageService? mediaStorage)
		{
			string prefix = FormatItemPrefix(itemRef);
			if (!string.IsNullOrWhiteSpace(hexContent)
				|| !string.IsNullOrWhiteSpace(userDataHeader)
				|| dataCoding.HasValue)
			{
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}Binary payload fields ('hexContent', 'userDataHeader', 'dataCoding') are not permitted for 'media' messages.",
					"Omit binary payload fields when sending 'media', or set 'type' to 'binary'.");
			}

			// Every attachment is resolved here, so one bad item rejects the whole message.
			IReadOnlyList<OzMediaAttachment> validatedMedia = ValidateMediaList(media, prefix, user, mediaStorage);

			// The subject is trimmed, but content is kept verbatim below.
			string? normalizedSubject = NormalizeOptionalString(subject);

			// Content is optional and may be blank for a pure media message.
			string? normalizedContent = string.IsNullOrWhiteSpace(content) ? null : content;

			return new OzValidatedPayload(
				Subject: normalizedSubject,
				Content: normalizedContent,
				HexContent: null,
				UserDataHeader: null,
				DataCoding: null,
				Media: validatedMedia);
		}

		/// <summary>
		/// Ensures a non-media message does not carry media payload fields.
		/// </summary>
		static void EnsureNoMediaFields(
			string? subject,
			IReadOnlyList<OzMediaAttachment>? media,
			string messageType,
			string prefix)
		{
			// Whitespace-only subject and an empty media list count as absent and are accepted.
			if (!string.IsNullOrWhiteSpace(subject) || (media != null && media.Count > 0))
			{
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}Media payload fields ('subject', 'media') are not permitted for '{messageType}' messages.",
					$"Omit 'subject' and 'media' when sending '{messageType}', or set 'type' to 'media'.");
			}
		}

		/// <summary>
		/// Validates the media array of a media message and returns the resolved media attachments.
		/// </summary>
		static IReadOnlyList<OzMediaAttachment> ValidateMediaList(
			IReadOnlyList<OzMediaAttachment>? media,
			string prefix,
			OzC? user,
			OzMediaStorageService? mediaStorage)
		{
			// A media message needs at least one attachment even when it has content.
			if (media == null || media.Count == 0)
			{
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}The 'media' array is required and must contain at least one item for 'media' messages.",
					"Provide at least one media object with a valid 'url' or 'mediaId' in the 'media' array.");
			}

			// The output keeps input order and count, one resolved attachment per input item.
			var resolved = new List<OzMediaAttachment>(media.Count);
			for (int i = 0; i < media.Count; i++)
			{
				resolved.Add(ValidateMediaItem(media[i], i, prefix, user, mediaStorage));
			}

			return resolved;
		}

		/// <summary>
		/// Validates a single media item and resolves its canonical file URL.
		/// </summary>
		static OzMediaAttachment ValidateMediaItem(
			OzMediaAttachment item,
			int index,
			string prefix,
			OzC? user,
			OzMediaStorageService? mediaStorage)
		{
			// Catches JSON null elements inside the array. The index in the message points the
			// client at the element.
			if (item == null)
			{
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}The 'media[{index}]' item cannot be null.",
					"Ensure every element in 'media' is a valid media object containing 'url' or 'mediaId'.");
			}

			bool hasUrl = !string.IsNullOrWhiteSpace(item.Url);
			bool hasMediaId = !string.IsNullOrWhiteSpace(item.MediaId);

			// Both set and both blank are rejected alike; whitespace-only values count as not set.
			if (hasUrl == hasMediaId)
			{
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}The 'media[{index}]' item must specify exactly one of 'url' or 'mediaId'.",
					"Provide either a valid 'url' or an uploaded 'mediaId', but not both.");
			}

			if (hasMediaId)
			{
				return ResolveMediaIdAttachment(item, index, prefix, user, mediaStorage);
			}

			return ValidateUrlAttachment(item, index, prefix, user, mediaStorage);
		}

		/// <summary>
		/// Resolves a media attachment whose url references previously uploaded media via a mediaId and enforces ownership.
		/// </summary>
		static OzMediaAttachment ResolveMediaIdAttachment(
			OzMediaAttachment item,
			int index,
			string prefix,
			OzC? user,
			OzMediaStorageService? mediaStorage)
		{
			// The lookup is scoped to the owning user, so no mediaId can be resolved without one.
			if (user == null)
			{
				throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
			}

			string mediaId = item.MediaId!.Trim();
			OzMediaStorageService storage = mediaStorage ?? new OzMediaStorageService();
			OzResolvedUserMedia? resolved = storage.ResolveActiveUserMedia(user, mediaId);

			// A null result covers both an unknown ID and an expired upload; the client cannot
			// tell them apart.
			if (resolved == null)
			{
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}The 'media[{index}].mediaId' value '{mediaId}' was not found or has expired.",
					"Upload the media file via POST /api/v2/media and provide a valid non-expired 'mediaId'.");
			}

			string canonicalUrl = new Uri(resolved.Value.FullFilePath).AbsoluteUri;
			// Client-supplied filename and content type override the stored metadata. Blank values
			// fall back to it.
			string? filename = NormalizeOptionalString(item.Filename)
				?? resolved.Value.Metadata.DisplayFileName;
			string? contentType = NormalizeOptionalString(item.ContentType)
				?? resolved.Value.Metadata.ContentType;

			return new OzMediaAttachment(
				Url: canonicalUrl,
				Filename: filename,
				Caption: NormalizeOptionalString(item.Caption),
				ContentType: contentType,
				MediaId: resolved.Value.MediaId);
		}

		/// <summary>
		/// Validates a direct-url media reference and enforces local file access rules.
		/// </summary>
		static OzMediaAttachment ValidateUrlAttachment(
			OzMediaAttachment item,
			int index,
			string prefix,
			OzC? user,
			OzMediaStorageService? mediaStorage)
		{
			// The URL is trimmed before parsing, and for http/https the trimmed text is stored as
			// given.
			string rawUrl = item.Url!.Trim();

			// Relative input yields 400 BadRequest rather than the validation error used for
			// unsupported schemes.
			if (!Uri.TryCreate(rawUrl, UriKind.Absolute, out Uri? uri))
			{
				throw OzHttpApiV2Exception.BadRequest(
					$"{prefix}Relative URLs and paths are not permitted in 'media[{index}].url'.",
					"Use 'mediaId' for uploaded media, or provide an absolute http://, https://, or file:// URI in 'url'.");
			}

			// http and https URLs are passed through without any reachability check.
			if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
			{
				return BuildUrlAttachment(rawUrl, item);
			}

			if (uri.IsFile && rawUrl.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				return ResolveAndAuthorizeFileUri(rawUrl, uri, item, index, prefix, user, mediaStorage);
			}

			// Bare file system paths (Windows drive letters, UNC paths, Unix absolute paths) must be rejected as 400 Bad Request
			// Because Uri.TryCreate succeeds on them with IsFile = true (e.g. 'C:' scheme), we must explicitly test for bare path formats.
			if (uri.IsFile)
			{
				throw OzHttpApiV2Exception.BadRequest(
					$"{prefix}Bare filesystem paths are not permitted in 'media[{index}].url'.",
					"Use 'mediaId' for uploaded media, or provide an absolute file:// URI in 'url'.");
			}

			// Absolute URIs with any other scheme, e.g. ftp, end here.
			throw OzHttpApiV2Exception.ValidationError(
				$"{prefix}The 'media[{index}].url' value '{rawUrl}' is not a valid absolute http://, https://, or file:// URI.",
				"Provide a valid absolute http://, https://, or file:// URI in 'url'.");
		}

		/// <summary>
		/// Resolves a local file:// URI and verifies its file-system and access authorizations.
		/// </summary>
		static OzMediaAttachment ResolveAndAuthorizeFileUri(
			string rawUrl,
			Uri fileUri,
			OzMediaAttachment item,
			int index,
			string prefix,
			OzC? user,
			OzMediaStorageService? mediaStorage)
		{
			if (user == null)
			{
				throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
			}

			// Checked on the raw text because GetFullPath collapses ".." segments, which would
			// hide them from the checks below.
			if (ContainsTraversalSegment(rawUrl))
			{
				throw OzHttpApiV2Exception.BadRequest(
					$"{prefix}The 'media[{index}].url' contains invalid path traversal segments.",
					"Provide a normalized file:// URI without '..' segments.");
			}

			// Authorization compares this normalized path, not the client's spelling of it.
			string fullPath = Path.GetFullPath(fileUri.LocalPath);
			OzMediaStorageService storage = mediaStorage ?? new OzMediaStorageService();
			string dataDir = storage.DataDir;

			// Authorization runs before the existence check, so a forbidden path gets 403 whether
			// or not the file exists.
			AuthorizeLocalFileAccess(fullPath, user, dataDir, index, prefix);

			// A directory path is rejected like a missing file; only an existing regular file is
			// accepted.
			if (Directory.Exists(fullPath) || !File.Exists(fullPath))
			{
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}The target file specified in 'media[{index}].url' was not found.",
					"Ensure the referenced file exists within an accessible directory.");
			}

			// The stored URL is rebuilt from the normalized path rather than the client's raw
			// text.
			return BuildUrlAttachment(new Uri(fullPath).AbsoluteUri, item);
		}

		/// <summary>
		/// Authorizes a resolved local device file path against gateway data directory limits and allowed user paths.
		/// </summary>
		static void AuthorizeLocalFileAccess(
			string fullPath,
			OzC user,
			string dataDir,
			int index,
			string prefix)
		{
			// This is the outer bound. Even a user allowed the full data directory cannot reach
			// beyond it.
			if (!OzMediaPathResolver.IsPathUnderDirectory(fullPath, dataDir))
			{
				throw OzHttpApiV2Exception.Forbidden(
					$"{prefix}Access to the file in 'media[{index}].url' is forbidden (outside the gateway data directory).",
					"Use 'mediaId' for uploaded media or reference a file within an authorized directory.");
			}

			OzConf_C_HttpUser userConfig = OzMediaStorageService.ResolveMediaConfig(user);

			// The per-user allowance is checked only after the data-directory bound has passed.
			if (!OzMediaPathResolver.IsAuthorizedForDataDirFile(fullPath, dataDir, user, userConfig))
			{
				throw OzHttpApiV2Exception.Forbidden(
					$"{prefix}Access to files outside the authenticated user's permitted directories is forbidden in 'media[{index}].url'.",
					"Use 'mediaId' for your uploaded media, add the directory to 'Allowed relative paths', or enable 'Allow full data directory access' on the HTTP user configuration.");
			}
		}

		/// <summary>
		/// Checks whether a raw URI path contains any path traversal sequence segment decoded from URL-encoded forms.
		/// </summary>
		static bool ContainsTraversalSegment(string rawUrl)
		{
			// Backslashes are folded to slashes so Windows-style separators split as well. Empty
			// segments from "//" are dropped.
			string[] segments = rawUrl.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);

			foreach (string segment in segments)
			{
				if (IsTraversalSegment(segment))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Decodes a raw URI segment and verifies if it equals traversal sequence '..' or contains invalid path markers.
		/// </summary>
		static bool IsTraversalSegment(string rawSegment)
		{
			try
			{
				// Each segment is decoded on its own, e.g. "%2E%2E" -> "..", so encoded traversal
				// is still caught.
				string decoded = Uri.UnescapeDataString(rawSegment);

				// A decoded NUL character also rejects the URL, as does an exact ".." segment.
				return decoded == ".." || decoded.Contains('\0');
			}
			catch (UriFormatException)
			{
				// A segment that fails to decode counts as traversal, so the URL is rejected.
				return true;
			}
		}

		/// <summary>
		/// Constructs a URL-based media attachment, preserving user-provided metadata overrides.
		/// </summary>
		static OzMediaAttachment BuildUrlAttachment(string url, OzMediaAttachment item)
		{
			// A URL attachment never carries a MediaId. Blank metadata becomes null.
			return new OzMediaAttachment(
				Url: url,
				Filename: NormalizeOptionalString(item.Filename),
				Caption: NormalizeOptionalString(item.Caption),
				ContentType: NormalizeOptionalString(item.ContentType),
				MediaId: null);
		}

		/// <summary>
		/// Returns the trimmed string when it carries content, or null otherwise.
		/// </summary>
		static string? NormalizeOptionalString(string? value)
		{
			return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
		}

		/// <summary>
		/// Validates and normalizes a hexadecimal payload string.
		/// </summary>
		/// <param name="raw">The raw hexadecimal string.</param>
		/// <param name="fieldName">The field name context for errors.</param>
		/// <param name="prefix">The item reference context for errors.</param>
		/// <returns>A formatted uppercase hex string.</returns>
		/// <exception cref="OzHttpApiV2Exception">Thrown if the hex string is null, contains odd character lengths, or invalid characters.</exception>
		static string ValidateHexString(string raw, string fieldName, string prefix)
		{
			// Normalized first, so "0a1b" is accepted and stored as "0A1B". Odd length is
			// rejected, e.g. "ABC".
			string normalized = raw.Trim().ToUpperInvariant();
			if (normalized.Length % 2 != 0 || !CyneTraStrings.IsHexString(normalized))
			{
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}The '{fieldName}' field must be a valid hexadecimal string with an even number of characters.",
					$"Provide a valid hexadecimal string (0-9, A-F) with even length for '{fieldName}'.");
			}

			return normalized;
		}

		/// <summary>
		/// Validates the messaging data coding integer range.
		/// </summary>
		/// <param name="dataCoding">The raw data coding value.</param>
		/// <param name="prefix">The item reference context for errors.</param>
		/// <returns>The validated integer data coding.</returns>
		/// <exception cref="OzHttpApiV2Exception">Thrown if the value falls outside 0-255.</exception>
		static int ValidateDataCoding(int? dataCoding, string prefix)
		{
			// An omitted value gets the default rather than an error.
			if (!dataCoding.HasValue)
			{
				return 4;
			}

			int val = dataCoding.Value;
			// Both bounds are inclusive, so 0 and 255 pass and 256 or -1 are rejected.
			if (val < byte.MinValue || val > byte.MaxValue)
			{
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}The 'dataCoding' value {dataCoding.Value} is out of range.",
					"Provide a 'dataCoding' integer value between 0 and 255.");
			}

			return dataCoding.Value;
		}

		/// <summary>
		/// Resolves the effective sender identification credentials for transmission.
		/// </summary>
		/// <param name="itemFrom">The item-level sender override.</param>
		/// <param name="globalFrom">The global batch-level default sender.</param>
		/// <returns>The resolved sender phone number, or null if none was provided.</returns>
		internal static string? ResolveSender(string? itemFrom, string? globalFrom)
		{
			// A blank item sender falls back to the global one. A null result means the request
			// names no sender.
			if (!string.IsNullOrWhiteSpace(itemFrom))
				return itemFrom.Trim();

			if (!string.IsNullOrWhiteSpace(globalFrom))
				return globalFrom.Trim();

			return null;
		}

		/// <summary>
		/// Resolves scheduling and expiration deadlines relative to the request creation timestamp.
		/// </summary>
		/// <param name="scheduledAt">The scheduled dispatch timestamp.</param>
		/// <param name="expiresAt">The message expiration timestamp.</param>
		/// <param name="createdAt">The server timestamp when request processing started.</param>
		/// <param name="itemRef">The item reference context for errors.</param>
		/// <returns>A tuple containing scheduled and expiration deadlines.</returns>
		/// <exception cref="OzHttpApiV2Exception">Thrown if expiration date precedes or equals scheduled date.</exception>
		internal static (DateTimeOffset ScheduledAt, DateTimeOffset ExpiresAt) ResolveScheduleTimestamps(
			DateTimeOffset? scheduledAt,
			DateTimeOffset? expiresAt,
			DateTimeOffset createdAt,
			string? itemRef)
		{
			string prefix = FormatItemPrefix(itemRef);

			// A missing schedule means immediate dispatch at createdAt.
			DateTimeOffset sched = scheduledAt ?? createdAt;
			// Expiry defaults to seven days after the schedule, e.g. scheduled 10:00 on day 1
			// expires 10:00 on day 8.
			DateTimeOffset exp = expiresAt ?? sched.AddDays(7);

			// Equal instants are rejected. The comparison uses the UTC instant, so 10:00+02:00
			// counts as equal to 08:00Z.
			if (exp <= sched)
			{
				throw OzHttpApiV2Exception.ValidationError(
					$"{prefix}'expiresAt' ({exp:O}) must be strictly later than 'scheduledAt' ({sched:O}).",
					"Ensure the expiration timestamp is later than the scheduled dispatch timestamp.");
			}

			return (sched, exp);
		}

		/// <summary>
		/// Prepends a bracketed item identification label to diagnostic validation messages.
		/// </summary>
		internal static string FormatItemPrefix(string? itemRef)
		{
			// Example: "item-3" gives "[item-3] ". A blank ref gives an empty prefix, so
			// single-send messages start directly.
			return string.IsNullOrWhiteSpace(itemRef) ? string.Empty : $"[{itemRef}] ";
		}
	}
}
