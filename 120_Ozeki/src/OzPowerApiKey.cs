/*
 * Issues and checks API keys shaped as three base64url parts, header.payload.signature, prefixed
 * with "ozk-". Each new key is signed with a freshly generated 2048-bit RSA key using SHA-384.
 * Only the public key PEM, the random key id and a short display chunk are written to PowerData,
 * so the full key is returned just once, by GenerateNew. Verify accepts a key only if its header
 * cid equals this connection's ID, alg is RS384, payload kid equals the stored id, and the
 * signature checks against the stored public key. TryGetConnectionId reads cid without any check,
 * so its result is only the key's own claim.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace Ozeki
{
  [OzA_NiceTypeName("API key")]
  [OzA_Icon("OzIcon_manufacturing/018-laser.svg")]
  [DataContract(Name = "OzPowerApiKey", Namespace = "Ozeki")]
  public class OzPowerApiKey : OzPowerOfC
  {
    /// <summary>
    /// GenerateNew prepends the prefix to the returned key and ApiKeyChunk to the chunk.
    /// removePrefix strips it ignoring case, so "OZK-" is accepted as well.
    /// </summary>
    public const string PREFIX = "ozk-";
    public const string ALGORITHM = "RS384";
    public const string KEY_KEY_ID = "ApiKeyKeyId";
    public const string KEY_RSA_PUBLIC_KEY_PEM = "ApiKeyRsaPublicKeyPem";
    public const string KEY_API_KEY_CHUNK = "ApiKeyApiKeyChunk";

    public string ApiKeyChunk
    {
      get
      {
        string str;

        // Returns "" when no key is stored. A stored chunk such as "eyJ...x9Qk" is returned as
        // "ozk-eyJ...x9Qk".
        if (!this.PowerHost.PowerData.TryGetValue("ApiKeyApiKeyChunk", out str))
          return "";
        return "ozk-" + str;
      }
    }

    public string GenerateNew()
    {
      // The header carries the algorithm and this connection's ID, and the payload carries a
      // 32-character random key id and the issue time in Unix seconds. Verify later checks cid and
      // kid.
      var header = new { alg = "RS384", cid = ((OzIDItem) this.C).ID };
      var payload = new { kid = CyneTraStrings.RandomString(32, false), iat = OzDateTime.UnixNow };
      string text1 = OzSerialize.SerializeNJSON(header);
      string text2 = OzSerialize.SerializeNJSON(payload);
      string str1 = OzPowerApiKey.convertStrToB64UrlSafe(text1);
      string str2 = OzPowerApiKey.convertStrToB64UrlSafe(text2);
      OzRSAKeys ozrsaKeys = new OzRSAKeys(true, 2048);
      OzRSASign ozrsaSign = new OzRSASign(ozrsaKeys);
      // The signature covers the two base64url parts joined by a dot, exactly the string Verify
      // rebuilds. The signer returns standard base64, which is converted to the URL-safe form.
      string str3 = OzPowerApiKey.convertB64ToB64UrlSafe(ozrsaSign.Sign(str1 + "." + str2, "SHA384WithRSAEncryption"));
      string str4 = str1 + "." + str2 + "." + str3;
      string publicKeyPem = ozrsaKeys.ExportPublicKeyAsPEM();
      // Keeps the first 3 and last 4 characters of the unprefixed token; for a token "abcdefghijk"
      // the chunk is "abc...hijk".
      string jwtChunk = $"{str4.Substring(0, 3)}...{str4.Substring(str4.Length - 4, 4)}";
      // AddOrUpdate overwrites earlier values, so a new key replaces the old kid and public key
      // and the old key no longer verifies.
      this.PowerHost.PowerData.AddOrUpdate("ApiKeyKeyId", payload.kid, (key, old) => payload.kid);
      this.PowerHost.PowerData.AddOrUpdate("ApiKeyRsaPublicKeyPem", publicKeyPem, (key, old) => publicKeyPem);
      this.PowerHost.PowerData.AddOrUpdate("ApiKeyApiKeyChunk", jwtChunk, (key, old) => jwtChunk);
      this.PowerHost.SavePowerData();
      return "ozk-" + str4;
    }

    public bool Verify(string apiKey)
    {
      string str1;
      // With no stored public key or key id, nothing can verify and false is returned before any
      // parsing.
      if (!this.PowerHost.PowerData.TryGetValue("ApiKeyRsaPublicKeyPem", out str1))
        return false;
      string str2;
      if (!this.PowerHost.PowerData.TryGetValue("ApiKeyKeyId", out str2))
        return false;
      // Any exception from decoding, JSON parsing or signature checking is caught and reported as
      // false, so malformed keys never throw.
      try
      {
        apiKey = OzPowerApiKey.removePrefix(apiKey);
        string[] strArray = apiKey.Split('.');
        if (strArray.Length != 3)
          return false;
        string str3 = OzPowerApiKey.convertB64UrlSafeToStr(strArray[0]);
        string str4 = OzPowerApiKey.convertB64UrlSafeToStr(strArray[1]);
        JObject ozJson1 = OzSerialize.DeserializeNJSON<JObject>(str3);
        if (((JToken) ozJson1).Value<string>((object) "cid") != ((OzIDItem) this.C).ID)
          return false;
        string str5 = ((JToken) ozJson1).Value<string>((object) "alg");
        if (str5 != "RS384")
          return false;
        JObject ozJson2 = OzSerialize.DeserializeNJSON<JObject>(str4);
        if (((JToken) ozJson2).Value<string>((object) "kid") != str2)
          return false;
        string base64UrlSafe = strArray[2];
        // The stored signature part is URL-safe and unpadded, so it is turned back into standard
        // padded base64 before verification.
        string str6 = OzPowerApiKey.convertB64UrlSafeToB64(base64UrlSafe);
        OzRSAKeys ozrsaKeys = OzRSAKeys.CreateFromPEM(str1, null);
        OzRSASign ozrsaSign = new OzRSASign(ozrsaKeys);
        string data = strArray[0] + "." + strArray[1];
        return ozrsaSign.Verify(data, str6, "SHA384WithRSAEncryption");
      }
      catch (Exception ex)
      {
        return false;
      }
    }

    public void Delete()
    {
      string str;
      // TryRemove ignores missing entries, so Delete works when no key exists. The data is still
      // saved each time.
      this.PowerHost.PowerData.TryRemove("ApiKeyKeyId", out str);
      this.PowerHost.PowerData.TryRemove("ApiKeyRsaPublicKeyPem", out str);
      this.PowerHost.PowerData.TryRemove("ApiKeyApiKeyChunk", out str);
      this.PowerHost.SavePowerData();
    }

    public static bool TryGetConnectionId(string? apiKey, out string? connectionId)
    {
      connectionId = (string) null;
      try
      {
        // A null key fails inside removePrefix, and the exception is caught below, so the method
        // returns false with connectionId null.
        apiKey = OzPowerApiKey.removePrefix(apiKey);
        string[] strArray = apiKey.Split('.');
        if (strArray.Length != 3)
          return false;
        string str = OzPowerApiKey.convertB64UrlSafeToStr(strArray[0]);
        JObject ozJson = OzSerialize.DeserializeNJSON<JObject>(str);
        connectionId = ((JToken) ozJson).Value<string>((object) "cid");
        return true;
      }
      catch (Exception ex)
      {
        return false;
      }
    }

    private static string convertStrToB64UrlSafe(string text) => OzPowerApiKey.convertB64ToB64UrlSafe(CyneTraStrings.EncodeToBase64String(text));

    private static string convertB64UrlSafeToStr(string base64UrlSafe) => CyneTraStrings.DecodeFromBase64String(OzPowerApiKey.convertB64UrlSafeToB64(base64UrlSafe));

    /// <summary>
    /// Drops padding and swaps + and / for - and _. For example, "ab+/==" becomes "ab-_".
    /// </summary>
    private static string convertB64ToB64UrlSafe(string base64) => base64.TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static string convertB64UrlSafeToB64(string base64UrlSafe)
    {
      string str = base64UrlSafe.Replace('_', '/').Replace('-', '+');
      // Restores padding to a multiple of four. A 6-character input has remainder 2 and gets "==",
      // and a 7-character input gets "=".
      int num = base64UrlSafe.Length % 4;
      if (num > 0)
        str = str.PadRight(str.Length + 4 - num, '=');
      return str;
    }

    private static string? removePrefix(string? apiKey) => apiKey!.StartsWith("ozk-", StringComparison.OrdinalIgnoreCase) ? apiKey.Substring("ozk-".Length) : apiKey;
  }
}
