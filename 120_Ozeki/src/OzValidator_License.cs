/*
 * Handles license upkeep and a quick activation-code check. A background job, scheduled with a
 * fifteen-minute span, queries all stored license codes and marks newly expired ones. If any
 * changed, it raises the licensing update event once; unScheduleExpiredLicenseCheck removes the
 * job. QuickVerify checks that an activation code has five semicolon-separated parts. It also
 * checks that the fifth part is a valid RSA signature over the serial number, a fixed separator
 * and the code up to its last semicolon.
 */
using System;
using System.Collections.Generic;
using Ozeki;

namespace Ozeki
{
    public static class OzValidator_License
    {
        /// <summary>
        /// Holds the scheduled job so it can be removed; it is null when nothing is scheduled.
        /// </summary>
        static OzHeartBeatEntry expiredLicenseCheck = null;

        public static void ScheduleExpiredLicenseCheck()
        {
            expiredLicenseCheck = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzSystemManager/Memory", DoCleanup, TimeSpan.FromMinutes(15), false);
        }

        static void DoCleanup()
        {
            List<OzLicenseCode> licenses = OzLicenseCodeManager.Instance.Select().Query();

            bool licensesModified = false;
            foreach (OzLicenseCode lc in licenses)
            {
                // The |= keeps visiting every license instead of stopping at the first change.
                licensesModified |= DoCleanupExp(lc);
            }

            if (licensesModified)
            {
                OzFeatureLicensing.Instance.CallOnLicenseCodesUpdated();
            }
        }

        /// <summary>
        /// Returns true only when this call changes the state to Expired. A license already marked,
        /// or not yet expired, returns false, so later runs do not raise the update event again.
        /// </summary>
        static bool DoCleanupExp(OzLicenseCode lc)
        {
            // has already been set to expired, skip.
            if (lc.State == OzLicenseState.Expired)
                return false;
            if (lc.IsExpired == false)
                return false;
            // mark as expired
            lc.State = OzLicenseState.Expired;
            return true;
        }

        public static void unScheduleExpiredLicenseCheck()
        {
            if (expiredLicenseCheck == null)
                return;

            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(expiredLicenseCheck);
            expiredLicenseCheck = null;
        }

        public static bool QuickVerify(string productPublicKey, out string errorMessage, string serialNumber, string activationCode)
        {
            errorMessage = string.Empty;

            string textToVerify = string.Empty;
            try
            {
                // For serial ABC and code a;b;c;d;sig the signed text is ABCozka;b;c;d. With no
                // semicolon, LastIndexOf gives -1 and Substring throws, so the fallback text is
                // used. Such a code then fails the five-part check below.
                textToVerify = serialNumber + "ozk" + activationCode.Substring(0, activationCode.LastIndexOf(';'));
            }
            catch
            {
                textToVerify = OzLicenseStringEncryptor.FromMezesString("262@1/.(,8*,(%2/50201+.0,&*6$!6D522?0+.,-'&#)(6050.+0..<-)*()#6441.@");
            }

            string[] codeParts = activationCode.Split(new char[] { ';' });
            // Short-circuiting means the signature is only checked when there are exactly five
            // parts.
            if (codeParts.Length != 5 || !CheckDigitalSignature(textToVerify, codeParts[4], productPublicKey))
            {
                errorMessage = OzLicenseStringEncryptor.FromMezesString("312302/*(%*$($7346310*/+,.*9(62/402A0-.,(%+*(\"720-2@0?/+(%+&)&7/5-2>02.,,)&#(#780-0A1:.,,7*,$!4B512/,>+:,'+%$!2E1B1+0<.,,&+&(&2/402A0>/+,&*&)%2/2C3<0..9,.&#&47341.@,).(-)&#(*6D432A.).=-6*((3680B231.*<");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any exception, such as a malformed key or signature, becomes false, so callers only ever
        /// see a failed check.
        /// </summary>
        private static bool CheckDigitalSignature(string textToVerify, string signature, string pubkey)
        {
            try
            {
                OzRSAKeys rsaKeys = new OzRSAKeys(false, 2048);
                rsaKeys.PublicKey = pubkey;

                OzRSASign rsaSign = new OzRSASign(rsaKeys);

                return rsaSign.Verify(textToVerify, signature, OzLicenseStringEncryptor.FromMezesString("3003.**;)&+*(*73451-/,,("));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
