/*
 * Signs and verifies text with the keys of an OzRSAKeys instance through BouncyCastle signers,
 * using SHA-384 with RSA by default. Signatures travel as Base64 strings, and the same algorithm
 * name has to be passed to both calls.
 */
using System;
using System.Text;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace Ozeki
{
    public class OzRSASign
    {
        OzRSAKeys Keys;

        public OzRSASign(OzRSAKeys keys)
        {
            Keys = keys;
        }

        public string Sign(string TextToSign, string signeralg = "SHA384WithRSAEncryption")
        {
            // Text is encoded as ASCII, so non-ASCII characters become '?'; for example, "é" and
            // "?" sign the same bytes.
            var bytesToSign = new ASCIIEncoding().GetBytes(TextToSign);
            ISigner signer = SignerUtilities.GetSigner(signeralg);
            signer.Init(true, Keys.PrivateKeyParameters);
            signer.BlockUpdate(bytesToSign, 0, bytesToSign.Length);
            byte[] sig = signer.GenerateSignature();
            return Convert.ToBase64String(sig);
        }

        public bool Verify(string TextToVerify, string signature, string signeralg = "SHA384WithRSAEncryption")
        {
            var bytesToVerify = new ASCIIEncoding().GetBytes(TextToVerify);
            ISigner signer = SignerUtilities.GetSigner(signeralg);
            signer.Init(false, Keys.PublicKeyParameters);
            signer.BlockUpdate(bytesToVerify, 0, bytesToVerify.Length);
            var sig = Convert.FromBase64String(signature);
            return signer.VerifySignature(sig);
        }
    }
}
