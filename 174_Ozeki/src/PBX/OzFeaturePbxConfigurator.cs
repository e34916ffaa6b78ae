using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.PBX;

/// <summary>
/// This feature encapsulates an <see cref="Ozeki.VoIP.IConfigurator"/> object; it passively receives an IConfigurator object (SetCurrentPbxConfigurator), it forwards all configuration call (eg. EnableCodec) to the received IConfigurator object.
/// </summary>
[OzA_NiceTypeName("PBX configurator")]
public class OzFeaturePbxConfigurator : OzFeature
{
    /// <summary>
    /// This object stores the received IConfigurator object 
    /// </summary>
    private IConfigurator _pbxConfigurator;

    /// <summary>
    /// Owned by this feature. It is disposed by Unconfigure, and every Configure replaces it when
    /// TLS is enabled.
    /// </summary>
    private OzCertificate _certificate;

    #region Constructor

    private static readonly object _sync = new();

    private static OzFeaturePbxConfigurator _instance;

    /// <summary>
    /// Gets the singleton instance of the OzFeaturePbxConfigurator class.
    /// Uses double-checked locking pattern for thread-safe lazy initialization.
    /// </summary>
    public static OzFeaturePbxConfigurator Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        _instance = new OzFeaturePbxConfigurator();
                    }
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Private constructor to enforce singleton pattern.
    /// Prevents external instantiation of this class.
    /// </summary>
    private OzFeaturePbxConfigurator()
    {
    }

    #endregion

    /// <summary>
    /// The old configurator is unsubscribed before the field is replaced, so it can no longer raise
    /// PropertyChanged through this feature. Passing null detaches the feature: every forwarding
    /// member then returns its local fallback and every setter drops its value.
    /// </summary>
    public void SetCurrentPbxConfigurator(IConfigurator configurator)
    {
        unsubscribeEvent();
        _pbxConfigurator = configurator;
        // Casting to object forces a plain reference check and bypasses any overloaded == on the
        // configurator type.
        if (_pbxConfigurator == null)
        {
            return;
        }

        subscribeEvent();
    }

    /// <summary>
    /// Configures the current PBX configurator using the specified call and VoIP settings.
    /// </summary>
    /// <remarks>This method resets any previous configuration before applying the new settings.</remarks>
    /// <param name="callSettings">The call configuration settings to apply to the PBX configurator. Cannot be null.</param>
    /// <param name="voipSettings">The VoIP configuration settings to apply to the PBX configurator. Cannot be null.</param>
    public void Configure(OzConf_Pbx_CallSettings callSettings, OzConf_Pbx_VoIP voipSettings)
    {
        // Runs first so that a certificate loaded by a previous Configure is disposed before a new
        // one is loaded. The old certificate is released even when TLS is now off.
        Unconfigure();
        configureCodecs(callSettings);
        configureTls(voipSettings);
        configureSrtpMode(callSettings);
        // The NAT settings are replaced as a whole object on every call. AutoDetect is always set
        // to true, whatever the stored settings say.
        var natTraversalMethodType = OzNatTraversalMethodConverter.AsTraversalMethod(voipSettings.NatTraversalMethod);
        NatConfiguration = new NatConfiguration()
        {
            TraversalMethodType = natTraversalMethodType,
            StaticPublicAddress = voipSettings.PublicIpAddress,
            StunServerAddress = voipSettings.STUNServerAddress,
            AutoDetect = true
        };
    }

    /// <summary>
    /// Releases the certificate that was loaded by the Configure method.
    /// </summary>
    public void Unconfigure()
    {
        _certificate?.Dispose();
        _certificate = null;
    }

    #region Types

    /// <summary>
    /// Walks the codecs the configurator knows and enables only those whose payload type appears in
    /// the selected audio or video list. For example, audio {0, 8}, video {96} and video calls off
    /// give: 0 and 8 enabled, 96 disabled, everything else disabled. With no configurator attached,
    /// Codecs is empty and nothing changes.
    /// </summary>
    private void configureCodecs(OzConf_Pbx_CallSettings config)
    {
        // Matching uses the payload type alone, so a selected audio payload type also enables a
        // video codec with the same number. Duplicates in the lists make no difference.
        List<int> validCodecs = new();
        validCodecs.AddRange(config.AudioCodecs.Select(x => x.PayloadType));
        validCodecs.AddRange(config.VideoCodecs.Select(x => x.PayloadType));

        foreach (var codec in Codecs)
        {
            // disable video codecs if video disabled
            if (codec.MediaType == CodecMediaType.Video && !config.EnableVideoCalls)
            {
                DisableCodec(codec.PayloadType);
                continue;
            }

            // enable selected codecs
            if (validCodecs.Contains(codec.PayloadType))
            {
                EnableCodec(codec.PayloadType);
            }
            else
            {
                DisableCodec(codec.PayloadType);
            }
        }
    }

    /// <summary>
    /// Loads and configures the TLS certificate for PBX communication based on the provided configuration settings.
    ///
    /// CONFIGURED CERTIFICATE:
    /// - Configure TlsCertificatePath and TlsCertificatePassword
    /// - The certificate will be loaded from the specified PFX/PKCS12 file
    ///
    /// FALLBACK BEHAVIOR:
    /// - If no certificate path is configured, or if loading from file fails,
    ///   the method automatically falls back to the default certificate
    /// - The default certificate is created using CA-based configuration
    ///   (see createDefaultCert)
    ///
    /// CERTIFICATE REQUIREMENTS:
    /// - Must be in PFX/PKCS12 format
    /// - Must contain a private key (required for TLS authentication)
    /// </summary>
    /// <param name="config">The PBX TLS configuration settings.</param>
    private void configureTls(OzConf_Pbx_VoIP config)
    {
        // With TLS off, the configurator's Certificates list is left as it was.
        if (!config.UseTlsTransportType)
        {
            return;
        }

        var cert = loadOrCreateCert(config);
        // Kept so that the next Unconfigure can dispose it.
        _certificate = cert;

        var certInfo = new CertificateInfo(null, cert.X509Cert);

        // The list is replaced, so only this one certificate is offered.
        Certificates = new List<CertificateInfo>
        {
            certInfo
        };
    }

    private void configureSrtpMode(OzConf_Pbx_CallSettings config)
    {
        // An out-of-range SrtpMode value, for example an integer cast from stored config, leaves
        // the current SRTP mode unchanged instead of being passed on.
        if (!Enum.IsDefined(config.SrtpMode))
        {
            return;
        }

        SRTPMode = config.SrtpMode;
    }

    /// <summary>
    /// Loads or creates the TLS certificate used by the PBX transport layer.
    /// This method determines the certificate source based on the PBX configuration:
    /// 
    /// - If a certificate path is configured, the certificate is loaded from the specified PFX (PKCS#12) file.
    /// - If no path is configured, or if loading from file fails, the default certificate
    ///   is used as a fallback to ensure TLS operation can continue.
    /// 
    /// The certificate must contain a private key to be usable for TLS authentication.
    /// </summary>
    /// <param name="config">The PBX TLS configuration settings.</param>
    /// <returns>
    /// A valid <see cref="OzCertificate"/> instance containing the public certificate and private key
    /// for TLS usage. This may be either the configured certificate or the default certificate.
    /// </returns>
    private OzCertificate loadOrCreateCert(OzConf_Pbx_VoIP config)
    {
        // Only a null or empty path goes straight to the default certificate. A whitespace path is
        // tried as a file and falls back when loading fails.
        if (string.IsNullOrEmpty(config.TlsCertificatePath))
        {
            return loadOrCreateDefaultCert();
        }

        // A failed load is logged and never thrown, so TLS still starts, but with the default
        // certificate.
        if (!OzCertIO.TryLoadOzCertFromPkcs12File(
                config.TlsCertificatePath,
                config.TlsCertificatePassword,
                out var cert))
        {
            OzLogger.Log(LogSource,
                LogLevel.Error,
                "Failed to load certificate from file '" + config.TlsCertificatePath +
                "'. Ensure the file exists and the password is correct. Falling back to default certificate.");
            return loadOrCreateDefaultCert();
        }

        // TLS server authentication needs the private key, so a public-only certificate is
        // rejected in favour of the default one.
        if (!cert.PrivateKey)
        {
            OzLogger.Log(LogSource,
                LogLevel.Error,
                "The certificate loaded from '" + config.TlsCertificatePath +
                "' does not contain a private key. TLS authentication requires a private key. Falling back to default certificate.");
            return loadOrCreateDefaultCert();
        }

        return cert;
    }

    private OzCertificate loadOrCreateDefaultCert()
    {
        var ozCert = createDefaultCert();
        // The file name and password come from ZaltaVel's hardware-ID values. While those stay the
        // same, every call works with the same PFX file path.
        var pfxFilePath = Path.Combine(OzCertificate.Dir, ozCert.FileName);
        var localCert = OzCertIO.LoadOrCreate(
            pfxFilePath,
            ozCert.PfxPassword,
            ozCert);
        return localCert; //OzCertificate
    }

    private OzCertificateCA createDefaultCert()
    {
        // The default certificate is self-issued and has KeyCertSign set. Clients that verify the
        // server certificate have to import it before they accept it.
        var cert = new OzCertificateCA();
        cert.Name = "Sample.PhoneSystem";
        cert.UsageFlags.DigitalSignature = true;
        cert.UsageFlags.KeyEncipherment = true;
        cert.UsageFlags.DataEncipherment = true;
        cert.UsageFlags.KeyCertSign = true;
        cert.C = "HU";
        cert.S = "Sample County";
        cert.L = "Sample City";
        cert.O = "Sample Company";
        cert.OU = "Software development";
        cert.CN = "sample.phonesystem";
        cert.E = "info@sample.example";
        cert.FileName = "sample.phonesystem." + ZaltaVel.FileHashFromHardwareId + ".pfx";
        cert.PfxPassword = ZaltaVel.PasswordFromHardwareID;
        return cert;
    }

    #endregion

    #region Override methods

    /// <summary>
    /// This feature registers no types.
    /// </summary>
    protected override void DoRegisterTypes()
    {
    }

    #endregion

    #region External methods

    /// <summary>
    /// Occurs when a property of the underlying configurator changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    private void subscribeEvent()
    {
        if (_pbxConfigurator == null)
        {
            return;
        }

        _pbxConfigurator.PropertyChanged += _pbxConfigurator_PropertyChanged;
    }

    private void unsubscribeEvent()
    {
        if (_pbxConfigurator == null)
        {
            return;
        }

        _pbxConfigurator.PropertyChanged -= _pbxConfigurator_PropertyChanged;
    }

    /// <summary>
    /// Every change is reported twice: through the OzFeature notification and through this class's
    /// own PropertyChanged event, with this feature as the sender instead of the configurator.
    /// </summary>
    private void _pbxConfigurator_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        CallOnPropertyChanged(e.PropertyName);

        // The handler is read once, so a subscriber removed between the check and the call cannot
        // cause a null invoke.
        var propertyChanged = PropertyChanged;
        propertyChanged?.Invoke(this, e);
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.Codecs"/>
    /// </summary>
    public IEnumerable<CodecInfo> Codecs
    {
        get
        {
            // This getter shows the pattern every forwarding member follows. Without a
            // configurator, getters return a local fallback and setters are no-ops. The fallback
            // collections are new on every call, so changes made to them are lost.
            if (_pbxConfigurator == null)
            {
                return new List<CodecInfo>();
            }

            return _pbxConfigurator.Codecs;
        }
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.VideoEncoderQuality"/>
    /// </summary>
    public VideoQuality VideoEncoderQuality
    {
        get
        {
            if (_pbxConfigurator == null)
            {
                return VideoQuality.DefaultQuality;
            }

            return _pbxConfigurator.VideoEncoderQuality;
        }
        set
        {
            if (_pbxConfigurator == null)
            {
                return;
            }

            _pbxConfigurator.VideoEncoderQuality = value;
        }
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.SRTPMode"/>
    /// </summary>
    public SRTPMode SRTPMode
    {
        get
        {
            if (_pbxConfigurator == null)
            {
                return SRTPMode.Security_None;
            }

            return _pbxConfigurator.SRTPMode;
        }
        set
        {
            if (_pbxConfigurator == null)
            {
                return;
            }

            _pbxConfigurator.SRTPMode = value;
        }
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.EnableCodec"/>
    /// </summary>
    /// <param name="payloadType"></param>
    public void EnableCodec(int payloadType)
    {
        if (_pbxConfigurator == null)
        {
            return;
        }

        _pbxConfigurator.EnableCodec(payloadType);
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.DisableCodec"/>
    /// </summary>
    /// <param name="payloadType"></param>
    public void DisableCodec(int payloadType)
    {
        if (_pbxConfigurator == null)
        {
            return;
        }

        _pbxConfigurator.DisableCodec(payloadType);
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.ListenedEndpoints"/>
    /// </summary>
    public IEnumerable<Endpoint> ListenedEndpoints
    {
        get
        {
            if (_pbxConfigurator == null)
            {
                return new List<Endpoint>();
            }

            return _pbxConfigurator.ListenedEndpoints;
        }
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.NatConfiguration"/>
    /// </summary>
    public NatConfiguration NatConfiguration
    {
        get
        {
            if (_pbxConfigurator == null)
            {
                // A fresh object on each call, so editing it while detached has no effect.
                return new NatConfiguration();
            }

            return _pbxConfigurator.NatConfiguration;
        }
        set
        {
            if (_pbxConfigurator == null)
            {
                return;
            }

            _pbxConfigurator.NatConfiguration = value;
        }
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.NatQueryInterval"/>
    /// </summary>
    public int NatQueryInterval
    {
        get
        {
            if (_pbxConfigurator == null)
            {
                return 1200;
            }

            return _pbxConfigurator.NatQueryInterval;
        }
        set
        {
            if (_pbxConfigurator == null)
            {
                return;
            }

            _pbxConfigurator.NatQueryInterval = value;
        }
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.Certificates"/>
    /// </summary>
    public List<CertificateInfo> Certificates
    {
        get
        {
            if (_pbxConfigurator == null)
            {
                // A new empty list each time. Adding to it while detached has no effect.
                return new List<CertificateInfo>();
            }

            return _pbxConfigurator.Certificates;
        }
        set
        {
            if (_pbxConfigurator == null)
            {
                return;
            }

            _pbxConfigurator.Certificates = value;
        }
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.Server_UserAgentName"/>
    /// </summary>
    public string Server_UserAgentName
    {
        get
        {
            if (_pbxConfigurator == null)
            {
                return string.Empty;
            }

            return _pbxConfigurator.Server_UserAgentName;
        }
        set
        {
            if (_pbxConfigurator == null)
            {
                return;
            }

            _pbxConfigurator.Server_UserAgentName = value;
        }
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.Registration_DefaultExpireTime"/>
    /// </summary>
    public int Registration_DefaultExpireTime
    {
        get
        {
            if (_pbxConfigurator == null)
            {
                return 60;
            }

            return _pbxConfigurator.Registration_DefaultExpireTime;
        }
        set
        {
            if (_pbxConfigurator == null)
            {
                return;
            }

            _pbxConfigurator.Registration_DefaultExpireTime = value;
        }
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.SDP_SessionName"/>
    /// </summary>
    public string SDP_SessionName
    {
        get
        {
            if (_pbxConfigurator == null)
            {
                return "SDP_SessionName";
            }

            return _pbxConfigurator.SDP_SessionName;
        }
        set
        {
            if (_pbxConfigurator == null)
            {
                return;
            }

            _pbxConfigurator.SDP_SessionName = value;
        }
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.SessionTimerInterval"/>
    /// </summary>
    public int SessionTimerInterval
    {
        get
        {
            if (_pbxConfigurator == null)
            {
                return 30;
            }

            return _pbxConfigurator.SessionTimerInterval;
        }
        set
        {
            if (_pbxConfigurator == null)
            {
                return;
            }

            _pbxConfigurator.SessionTimerInterval = value;
        }
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.Authentication_NonceExpirationTime"/>
    /// </summary>
    public int Authentication_NonceExpirationTime
    {
        get
        {
            if (_pbxConfigurator == null)
            {
                return 30;
            }

            return _pbxConfigurator.Authentication_NonceExpirationTime;
        }
        set
        {
            if (_pbxConfigurator == null)
            {
                return;
            }

            _pbxConfigurator.Authentication_NonceExpirationTime = value;
        }
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.Authentication_Realm"/>
    /// </summary>
    public string Authentication_Realm
    {
        get
        {
            if (_pbxConfigurator == null)
            {
                return "Realm";
            }

            return _pbxConfigurator.Authentication_Realm;
        }
        set
        {
            if (_pbxConfigurator == null)
            {
                return;
            }

            _pbxConfigurator.Authentication_Realm = value;
        }
    }

    /// <summary>
    /// See:<see cref="Ozeki.VoIP.IConfigurator.Authentication_UnauthWarningMessage"/>
    /// </summary>
    public string Authentication_UnauthWarningMessage
    {
        get
        {
            if (_pbxConfigurator == null)
            {
                return "Warn";
            }

            return _pbxConfigurator.Authentication_UnauthWarningMessage;
        }
        set
        {
            if (_pbxConfigurator == null)
            {
                return;
            }

            _pbxConfigurator.Authentication_UnauthWarningMessage = value;
        }
    }

    #endregion
}
