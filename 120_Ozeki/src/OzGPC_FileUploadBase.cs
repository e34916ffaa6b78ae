/*
 * Server-side file upload input whose settings live in an OzGPC_FileUploadBase_Model: the accept
 * list, the size limit, the "multiple" marker, the upload prefix and an upload button whose click
 * calls the client FileUpload function on this control's input. The control registers with the
 * OzHttpRequestFilterFileUpload singleton when it is built, re-registers when its ID changes, and
 * unregisters on Dispose. The Upload overloads wrap a stored file path in FileUploadEventArgs and
 * raise OnFileUploaded. IsAllowedFileName checks a name against a safe-name rule and the accept
 * policy. IsAllowedFileContent checks magic bytes with MagicBytesValidator, and flags in
 * OzConf_FileUploadValidation relax either check.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_FileUploadBase_Model), "FileUploadBase")]
    public class OzGPC_FileUploadBase : OzGPC_Input<string>
    {
        #region Properties

        /// <summary>
        /// Typed view of the base model; it yields null when the base model is of another type, and
        /// every model-backed property below dereferences it.
        /// </summary>
        private OzGPC_FileUploadBase_Model Model { get { return base.Model as OzGPC_FileUploadBase_Model; } }
        /// <summary>
        /// When true, name and content validation both accept encrypted input outright instead of
        /// checking extensions or magic bytes.
        /// </summary>
        public bool AllowEncryptedContent { get; set; }

        /// <summary>
        /// Folder passed as the constructor's second argument.
        /// </summary>
        public string PlaceToUpload { get; set; }
        /// <summary>
        /// Rendered as the input's upload-prefix attribute; it is set once in the constructor from
        /// the virtual GetUploadPrefix.
        /// </summary>
        public string UploadPrefix { get { return Model.UploadPrefix; } private set { Model.UploadPrefix = value; } }
        public int MaxSizeMB { get { return Model.MaxSizeMB; } set { Model.MaxSizeMB = value; } }
        public string Extension { get { return Model.Accept; } set { Model.Accept = value; } }
        /// <summary>
        /// The model stores the literal "multiple" or null rather than a bool, so the value can be
        /// appended straight into the input tag; any other model value reads back as false.
        /// </summary>
        public bool Multiple { get { return Model.Multiple == "multiple"; } set { Model.Multiple = value ? "multiple" : null; } }

        public OzGPC_Button UploadButton
        {
            get
            {
                // The getter tolerates a missing model by returning null, which lets the button
                // checks in the ID setter and Dispose run without one; the setter has no such
                // guard.
                if(Model == null) { return null; }
                return Model.UploadButton;
            }
            set
            {
                Model.UploadButton = value;
            }
        }

        #endregion

        /// <summary>
        /// Parses the posted value. A data URL such as "data:text/plain;base64,&lt;payload&gt;"
        /// splits at its comma, and the second part, the base64 payload, becomes the value; input
        /// without a comma is kept whole. Success is reported in both cases.
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            string[] values = from.Split(',');
            if (values.Length > 1)
            {
                to = values[1];// gets the base64 content from from
                return true;
            }
            to = from;
            return true;
        }


        /// <summary>
        /// Adds FileUploadBase.js on top of the inherited head elements; the derived controls
        /// extend this list the same way.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_Script("FileUploadBase.js"));
            return elements;
        }

        #region Constructors

        /// <summary>
        /// Order matters: the name and value are set first, the button is created before its click
        /// handler embeds this control's ID, and registration with the upload request filter comes
        /// last, once the control is configured.
        /// </summary>
        public OzGPC_FileUploadBase(string name = "", string to = "Uploads")
        {
            Model.Name = name;
            Value = string.Empty;
            PlaceToUpload = to;
            Required = false;
            // GetUploadPrefix is virtual, so a derived override runs here, before the derived
            // constructor body.
            UploadPrefix = GetUploadPrefix();
            UploadButton = new OzGPC_Button("Upload");
            UploadButton.CSS.Box.MarginLeft = "auto";
            UploadButton.CSSUpdate();
            // The handler passes the input element "<ID>_input", as the model renders it, to the
            // client FileUpload function; the ID setter rebuilds this string whenever the ID
            // changes.
            UploadButton.JS.Script.OnClick.Function = new OzJSFunction("FileUpload(" + ID + "_input);");

            RegisterInRequestFilter();
        }

        #endregion

        /// <summary>
        /// Unregistering happens while the old ID is still set, and re-registering and rebuilding
        /// the click handler happen after the new one is set. The button test skips both during
        /// construction, before the button exists, where the constructor registers on its own.
        /// </summary>
        public override string ID
        {
            get => base.ID;
            set
            {
                UnRegisterFromRequestFilter();

                base.ID = value;
                if (UploadButton != null)
                {
                    UploadButton.JS.Script.OnClick.Function = new OzJSFunction("FileUpload(" + ID + "_input);");
                    RegisterInRequestFilter();
                }
            }
        }

        /// <summary>
        /// Value for the rendered upload-prefix attribute; "/upload/" unless a subclass overrides
        /// it.
        /// </summary>
        protected virtual string GetUploadPrefix()
        {
            return "/upload/";
        }

        /// <summary>
        /// Both registration hooks are virtual, so subclasses can change how the control joins or
        /// leaves the filter; they are called from the constructor, the ID setter and Dispose.
        /// </summary>
        protected virtual void RegisterInRequestFilter()
        {
            OzHttpRequestFilterFileUpload.Instance.Register(this);
        }
        protected virtual void UnRegisterFromRequestFilter()
        {
            OzHttpRequestFilterFileUpload.Instance.UnRegister(this);
        }


        /// <summary>
        /// Raises OnFileUploaded for a file already stored at filePath; the arguments carry the
        /// stored name taken from the path, the client's original name and whether the content is
        /// encrypted.
        /// </summary>
        public void Upload(string filePath, string fileNameOriginal, bool isContentEncrypted, OzHttpRequestParams request)
        {
            string fileName = System.IO.Path.GetFileName(filePath);
            FileUploadEventArgs args = new FileUploadEventArgs(filePath, fileName, fileNameOriginal, isContentEncrypted, request);
            CallOnFileUploaded(args);
        }

        /// <summary>
        /// Shorter form for a caller with only a stored path: no original name or encryption flag
        /// is passed.
        /// </summary>
        public void Upload(string filePath, OzHttpRequestParams request)
        {
            string fileName = System.IO.Path.GetFileName(filePath);
            FileUploadEventArgs args = new FileUploadEventArgs(filePath, fileName, request);
            CallOnFileUploaded(args);
        }
        public event System.EventHandler<FileUploadEventArgs> OnFileUploaded;
        /// <summary>
        /// Exceptions that Raise reports to the callback are logged at error level with their
        /// message.
        /// </summary>
        protected void CallOnFileUploaded(FileUploadEventArgs args)
        {
            OnFileUploaded.Raise(this, args, (exception) =>
            {
                OzLogger.Log(LogSourceGPC, LogLevel.Error, "Could not handle OnFileUploaded event", exception.Message, true);
            });
        }

        /// <summary>
        /// IsDisposed is tested before taking the SYNC lock and again inside it. The button is
        /// disposed and detached first, the control then leaves the upload request filter, and
        /// base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }
                
                if (UploadButton != null)
                {
                    UploadButton.Dispose();
                    // Setting null goes through the model, so the model no longer renders or
                    // indexes the disposed button.
                    UploadButton = null;
                }


                UnRegisterFromRequestFilter(); 


                base.Dispose();
            }
        }

        #region Validation

        public virtual bool IsAllowedFileName(string fileName, bool isFileNameEncrypted, OzConf_FileUploadValidation conf, out string errorMessage)
        {
            errorMessage = null;

            // Security check: always force this, even if validation is disabled.
            if (!ZenbeNex.IsSafeClientFileName(fileName))
            {
                errorMessage = "File name is not safe.";
                return false;
            }

            // If no accept policy is set, skip the remaining validation.
            if (string.IsNullOrWhiteSpace(Extension))
            { 
                return true;
            }

            if (conf.DisableExtensionValidation)
            {
                return true;
            }

            if (isFileNameEncrypted)
            {
                if (AllowEncryptedContent)
                {
                    return true;
                }

                errorMessage = "Encrypted file name is not allowed for extension validation.";
                return false;
            }

            // GetExtension keeps the leading dot, e.g. ".png", which is the form the dot tokens
            // are compared against.
            string extension = System.IO.Path.GetExtension(fileName);

            if (string.IsNullOrWhiteSpace(extension))
            {
                errorMessage = "File name does not contain a valid extension.";
                return false;
            }

            // A policy made only of dot tokens still rejects an extension unknown to
            // OzHTTPContentType, because this check comes before the token loop.
            if (!OzHTTPContentType.IsKnownMediaType(extension))
            {
                errorMessage = $"File extension '{extension}' is not a known media type.";
                return false;
            }

            string detectedMimeType = OzHTTPContentType.GetMimeType(extension);

            if (string.IsNullOrWhiteSpace(detectedMimeType))
            {
                errorMessage = $"No MIME type found for file extension '{extension}'.";
                return false;
            }

            string[] allowedValues = Extension.Split(
                ',',
                System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries
            );

            foreach (string allowedValue in allowedValues)
            {
                if (string.IsNullOrWhiteSpace(allowedValue))
                {
                    continue;
                }

                // Exact file extension: .jpg, .jpeg, .png, .mp4
                if (allowedValue.StartsWith("."))
                {
                    // Case-insensitive, so ".JPG" matches a ".jpg" token.
                    if (string.Equals(
                        extension,
                        allowedValue,
                        System.StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    continue;
                }

                // Wildcard media type: image/*, video/*, audio/*
                if (allowedValue.EndsWith("/*"))
                {
                    int separatorIndex = allowedValue.IndexOf('/');
                    if (separatorIndex > 0)
                    {
                        string expectedMajorType = allowedValue.Substring(0, separatorIndex);

                        if (detectedMimeType.StartsWith(
                            expectedMajorType + "/",
                            System.StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }

                    continue;
                }

                // Exact media type: image/jpeg, image/png, video/mp4
                if (string.Equals(
                    detectedMimeType,
                    allowedValue,
                    System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            // Reached when no token matched; the message names both the extension and the MIME
            // type that were tried.
            errorMessage = $"File extension '{extension}' and MIME type '{detectedMimeType}' are not allowed.";
            return false;
        }

        /// <summary>
        /// Opens the file read-only with shared read access and passes the stream and bare file
        /// name to the stream overload; open or read exceptions become a false result carrying the
        /// exception message. The file is opened even when content validation is disabled, because
        /// that flag is checked in the overload.
        /// </summary>
        public virtual bool IsAllowedFileContent(string filePath, bool isContentEncrypted, OzConf_FileUploadValidation conf, out string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                errorMessage = "File path is empty.";
                return false;
            }

            if (!System.IO.File.Exists(filePath))
            {
                errorMessage = $"File does not exist: {filePath}";
                return false;
            }

            try
            {
                using (var stream = System.IO.File.Open(
                    filePath,
                    System.IO.FileMode.Open,
                    System.IO.FileAccess.Read,
                    System.IO.FileShare.Read))
                {
                    return IsAllowedFileContent(stream, isContentEncrypted, System.IO.Path.GetFileName(filePath), conf, out errorMessage);
                }
            }
            catch (System.Exception exception)
            {
                errorMessage = $"Failed to read file content. {exception.Message}";
                return false;
            }
        }

        /// <summary>
        /// After the guards (null stream, disabled validation, encrypted content, a stream that
        /// cannot read or seek), a name with an extension is checked against that extension, and a
        /// name without one falls back to the Extension accept tokens. Any exception becomes a
        /// false result, and the finally block puts the stream back at its starting position.
        /// </summary>
        public virtual bool IsAllowedFileContent(System.IO.Stream stream, bool isContentEncrypted, string fileName, OzConf_FileUploadValidation conf, out string errorMessage)
        {
            errorMessage = null;

            if (stream == null)
            {
                errorMessage = "File stream is null.";
                return false;
            }

            if (conf.DisableStrictFileContentValidation)
            {
                return true;
            }

            if (isContentEncrypted)
            {
                if (AllowEncryptedContent)
                {
                    return true;
                }

                errorMessage = "Encrypted file content is not allowed.";
                return false;
            }

            // Seeking is required because each check rewinds to position 0 and the original
            // position is restored afterwards.
            if (!stream.CanRead || !stream.CanSeek)
            {
                errorMessage = "File stream must support reading and seeking.";
                return false;
            }

            var validator = new MagicBytesValidator.Services.Validator(null);
            long originalPosition = stream.Position;

            try
            {
                bool hasExtension = !string.IsNullOrWhiteSpace(
                    System.IO.Path.GetExtension(fileName));

                if (hasExtension)
                {
                    return ValidateByFileExtension(stream, fileName, conf, validator, out errorMessage);
                }

                return ValidateByContentAcceptTokens(stream, conf, validator, out errorMessage);
            }
            catch (System.Exception exception)
            {
                errorMessage = $"File content validation failed. {exception.Message}";
                return false;
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }

        /// <summary>
        /// Used when the file name has an extension. The name must first pass IsAllowedFileName;
        /// then the extension without its dot, e.g. "png" from "a.png", is looked up in the
        /// validator mapping. An unmapped extension passes only with
        /// SkipUnsupportedFileContentValidation; a mapped one is checked from the start of the
        /// stream with FileByteType.Lazy and waited on synchronously.
        /// </summary>
        private bool ValidateByFileExtension(System.IO.Stream stream, string fileName, OzConf_FileUploadValidation conf, MagicBytesValidator.Services.Validator validator, out string errorMessage)
        {
            errorMessage = null;

            if (!IsAllowedFileName(
                fileName,
                isFileNameEncrypted: false,
                conf: conf,
                out errorMessage))
            {
                // The name check's own reason is kept after a common prefix.
                errorMessage = $"File name or extension is not allowed. {errorMessage}";
                return false;
            }

            string extension = System.IO.Path.GetExtension(fileName);
            string normalizedExtension = extension.TrimStart('.');

            var fileType = validator.Mapping.FindByExtension(normalizedExtension);

            if (fileType == null)
            {
                if(conf.SkipUnsupportedFileContentValidation)
                {
                    return true;
                }

                errorMessage = $"File extension '{extension}' is not supported for content validation.";
                return false;
            }

            // Rewound because the stream may already have been read; the caller's finally block
            // restores the original position.
            stream.Position = 0;

            bool isValid = validator.IsValidAsync(
                stream,
                fileType,
                System.Threading.CancellationToken.None,
                MagicBytesValidator.Models.FileByteType.Lazy).GetAwaiter().GetResult();

            if (!isValid)
            {
                errorMessage = $"File content does not match extension '{extension}'.";
            }

            return isValid;
        }

        /// <summary>
        /// Used when the file name has no extension, so the type must come from the accept policy,
        /// and the first matching token wins. hasSupportedAcceptToken separates two failures: no
        /// token maps to a validator file type, which SkipUnsupportedFileContentValidation may
        /// waive, and tokens map but none matches the content, which always fails.
        /// </summary>
        private bool ValidateByContentAcceptTokens(System.IO.Stream stream, OzConf_FileUploadValidation conf, MagicBytesValidator.Services.Validator validator, out string errorMessage)
        {
            errorMessage = null;

            // With no policy there is nothing to check against, so only the skip flag lets this
            // pass.
            if (string.IsNullOrWhiteSpace(Extension))
            {
                if (conf.SkipUnsupportedFileContentValidation)
                {
                    return true;
                }
                errorMessage = "No file extension or accept policy is available for content validation.";
                return false;
            }

            string[] tokens = Extension.Split(
                ',',
                System.StringSplitOptions.RemoveEmptyEntries |
                System.StringSplitOptions.TrimEntries
            );

            bool hasSupportedAcceptToken = false;

            foreach (string token in tokens)
            {
                // Each helper sets the flag as soon as its token maps to a known file type, even
                // if the content then fails, so the flag stays set through later failed tokens.
                if (TryValidateAcceptToken(stream, token, validator, ref hasSupportedAcceptToken))
                {
                    return true;
                }
            }

            if (!hasSupportedAcceptToken)
            {
                if (conf.SkipUnsupportedFileContentValidation)
                {
                    return true;
                }

                errorMessage = "No supported file content validator was found for the configured accept rules.";
                return false;
            }

            errorMessage = "File content does not match any allowed file type.";
            return false;
        }

        private bool TryValidateAcceptToken(System.IO.Stream stream, string token, MagicBytesValidator.Services.Validator validator, ref bool hasSupportedAcceptToken   )
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return false;
            }

            if (token.StartsWith("."))
            {
                return TryValidateExtensionToken(
                    stream,
                    token,
                    validator,
                    ref hasSupportedAcceptToken);
            }

            if (token.EndsWith("/*"))
            {
                return TryValidateWildcardMimeToken(
                    stream,
                    token,
                    validator,
                    ref hasSupportedAcceptToken);
            }

            return TryValidateMimeToken(
                stream,
                token,
                validator,
                ref hasSupportedAcceptToken);
        }

        /// <summary>
        /// Strips the dot, e.g. ".pdf" to "pdf", and checks the content with FileByteType.Strict,
        /// unlike the Lazy check used when the name itself has an extension.
        /// </summary>
        private bool TryValidateExtensionToken(System.IO.Stream stream, string token, MagicBytesValidator.Services.Validator validator, ref bool hasSupportedAcceptToken)
        {
            string extension = token.TrimStart('.');

            var fileType = validator.Mapping.FindByExtension(extension);

            if (fileType == null)
            {
                return false;
            }

            hasSupportedAcceptToken = true;
            stream.Position = 0;

            return validator.IsValidAsync(
                stream,
                fileType,
                System.Threading.CancellationToken.None,
                MagicBytesValidator.Models.FileByteType.Strict).GetAwaiter().GetResult();
        }
            
        private bool TryValidateWildcardMimeToken(System.IO.Stream stream, string token, MagicBytesValidator.Services.Validator validator, ref bool hasSupportedAcceptToken)
        {
            int separatorIndex = token.IndexOf('/');

            if (separatorIndex <= 0)
            {
                return false;
            }

            string majorType = token.Substring(0, separatorIndex);

            var candidates = validator.Mapping.FileTypes
                .Where(x => x.MimeTypes != null &&
                            x.MimeTypes.Any(m =>
                                m.StartsWith(
                                    majorType + "/",
                                    System.StringComparison.OrdinalIgnoreCase)))
                .ToList();

            if (candidates.Count == 0)
            {
                return false;
            }

            hasSupportedAcceptToken = true;

            foreach (var candidate in candidates)
            {
                stream.Position = 0;

                bool isValid = validator.IsValidAsync(
                    stream,
                    candidate,
                    System.Threading.CancellationToken.None,
                    MagicBytesValidator.Models.FileByteType.Strict).GetAwaiter().GetResult();

                if (isValid)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks the token up as an exact MIME type; an unmapped one leaves the flag unchanged and
        /// returns false.
        /// </summary>
        private bool TryValidateMimeToken(System.IO.Stream stream, string token, MagicBytesValidator.Services.Validator validator, ref bool hasSupportedAcceptToken   )
        {
            var fileType = validator.Mapping.FindByMimeType(token);

            if (fileType == null)
            {
                return false;
            }

            hasSupportedAcceptToken = true;
            stream.Position = 0;

            return validator.IsValidAsync(
                stream,
                fileType,
                System.Threading.CancellationToken.None,
                MagicBytesValidator.Models.FileByteType.Strict).GetAwaiter().GetResult();
        }
        #endregion
    }
}
