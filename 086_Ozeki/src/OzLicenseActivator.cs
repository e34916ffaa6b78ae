/*
 * Fetches activation codes from an online activation service over HTTP GET and stores them through
 * the license code manager. ActivateSerialNumber activates one serial for this machine's hardware
 * ID. DownloadSerialAndActivationCodes takes a given or freshly fetched response, splits it into
 * CRLF-separated lines and parses each line as a serial and activation code pair. Each stored code
 * raises the licensing update notification, and trial licenses are removed afterwards.
 */
using Ozeki;
using System;
using System.Text.RegularExpressions;

namespace Ozeki;

public static class OzLicenseActivator
{
	public static bool DownloadActivationCode(string serialNumber, string hardwareID, out string response, out string errorMessage)
	{
		// The version is formatted with three components, and only the OS version is URL-encoded
		// before it is appended.
		string url = "https://activation.example/index.php?api=activation&srv=products&&serial=" + serialNumber + "&version=v" + OzFeatureMyComputer.MasterVersion.ToString(3) + "&hw=" + hardwareID + "&os=" + OzHttpUtility.UrlEncode(CyneTraWindows.OsVersion);
		return OzHttpClient.HttpDownload(url, HTTPRequestMethod.GET, out response, out errorMessage, null);
	}

	public static void ActivateSerialNumber(string serialNumber)
	{
		// The record is found or created before the download, so it still exists when the download
		// fails.
		OzLicenseCode ozLicenseCode = OzLicenseCodeManager.Instance.FindOrCreateSerialNumber(serialNumber);
		// A failed download returns silently, and the error message is discarded.
		if(!DownloadActivationCode(serialNumber, OzFeatureMyComputer.Instance.Hardware.ID, out string response, out string errorMessage)) {
			return;
		}
		ozLicenseCode.ActivationCode = response;
		OzLicenseCodeManager.Instance.UpdateItem(ozLicenseCode);
		OzFeatureLicensing.Instance.CallOnLicenseCodesUpdated();
		// Only a non-trial code removes the trial licenses, and the new code is passed along with
		// the call.
		if(!ozLicenseCode.IsTrial) {
			OzLicenseCodeManager.Instance.RemoveTrialLicenses(ozLicenseCode);
		}
	}

	public static void DownloadSerialAndActivationCodes(string response, OzLogSource logSource)
	{
		// A non-null response skips the download, and a fixed serial string is sent only when
		// nothing is supplied.
		if(response == null && !DownloadActivationCode("OZEKI10LOSTSERIAL", OzFeatureMyComputer.Instance.Hardware.ID, out response, out string errorMessage)) {
			OzLogger.Log(logSource, LogLevel.Error, "Could not download license codes. " + errorMessage);
			return;
		}
		if(string.IsNullOrEmpty(response)) {
			OzLogger.Log(logSource, LogLevel.Error, "Could not download license codes. Empty response received.");
			return;
		}
		// A "Serial:." response ends processing early, without a log entry or any trial license
		// removal.
		if(response.Contains("Serial:.")) {
			return;
		}
		string[] array;
		// Splitting happens only when CRLF remains after trimming; otherwise the whole response
		// counts as one entry.
		if(response.Trim().Contains("\r\n")) {
			array = response.Split(new string[1] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
		} else {
			array = new string[1] { response };
		}

		if(array.Length == 0) {
			OzLogger.Log(logSource, LogLevel.Info, "There aren't any purchased license codes for this host.");
		} else if(array.Length == 1) {
			OzLogger.Log(logSource, LogLevel.Info, "A license code has been downloaded.");
		} else {
			OzLogger.Log(logSource, LogLevel.Info, array.Length + " license codes have been downloaded.");
		}
		// The try surrounds the whole loop, so an exception stops the lines that follow but still
		// reaches the trial removal below.
		try {
			string[] array2 = array;
			foreach(string text in array2) {
				parseSerialAndActivationCodeFromResponse(text, logSource);
			}
		} catch(Exception ex) {
			OzLogger.Log(logSource, LogLevel.Error, "The received license code information seems to be invalid. " + ex.Message + " Received:" + response);
		}
		OzLicenseCodeManager.Instance.RemoveTrialLicenses();
	}

	private static void parseSerialAndActivationCodeFromResponse(string response, OzLogSource logSource)
	{
		// The check is case-insensitive, so a line containing "Invalid" or "DISABLED" is logged
		// and skipped.
		if(response.ToLower().Contains("disabled") || response.ToLower().Contains("invalid")) {
			OzLogger.Log(logSource, LogLevel.Info, "License request response:" + response);
			return;
		}
		// The regex is unanchored. For example, "Serial:ABC. Result:XYZ" gives serial "ABC"
		// (everything up to the first dot) and activation code "XYZ" (the rest of the line).
		string pattern = "Serial.([^.]*)[.] Result.(.*)";
		Match match = Regex.Match(response, pattern);
		if(!match.Success) {
			OzLogger.Log(logSource, LogLevel.Error, "Invalid license repsonse received:" + response);
			return;
		}
		GroupCollection groups = match.Groups;
		string value = groups[1].Value;
		string value2 = groups[2].Value;
		OzLicenseCode ozLicenseCode = OzLicenseCodeManager.Instance.FindOrCreateSerialNumber(value);
		ozLicenseCode.ActivationCode = value2;
		OzLicenseCodeManager.Instance.UpdateItem(ozLicenseCode);
		OzFeatureLicensing.Instance.CallOnLicenseCodesUpdated();
	}
}
