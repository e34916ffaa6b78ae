/*
 * Sends one HTTP request synchronously per call and returns the outcome as a string. Configure
 * supplies the timeout and the owning Main, whose SmsServer provides the product name for headers
 * and the communication logger. SendRequest first builds the request, with authentication, custom
 * headers, proxy and certificate, and any incomplete setting returns null with errorMessage. A
 * POST writes a UTF-8 body and returns the reply text, while any other method returns "OK" only
 * for status 200. Failures are reported as null plus a message rather than exceptions, except when
 * WebRequest.Create itself rejects the URI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace garviNia
{
  internal class HttpSyncSender
  {
    /// <summary>
    /// Set only by Configure. SendRequest reads _provider.SmsServer on both header branches, so
    /// Configure has to come first.
    /// </summary>
    private Main _provider;
    private int _defaultTimeout;

    public HttpSyncSender()
    {
      _defaultTimeout = 30000;
    }

    public void Configure(Main provider, int timeout)
    {
      _defaultTimeout = timeout;
      _provider = provider;
    }

    // ReSharper disable once FunctionComplexityOverflow
    public string SendRequest(string uri, string httpMethod, string contentType, string type, string username,
                              string password, string proxy, string proxyUsername, string proxyPassword,
                              int proxyPort, string certFile, string certPass,
                              List<String> customHeaders,
                              string body, string sessionId, out string errorMessage, bool isGalrotroWeb2Sms = false)
    {
      errorMessage = "";

      // Sits outside the try, so an invalid URI throws to the caller instead of setting
      // errorMessage.
      var request = (HttpWebRequest)WebRequest.Create(uri);

      try
      {
        request.Method = httpMethod;
        request.ContentType = contentType;
        request.Expect = null;
        request.Timeout = _defaultTimeout;

        // The gzip/deflate header is added by hand, with AutomaticDecompression set so a
        // compressed reply is decompressed before it is read.
        if (isGalrotroWeb2Sms)
        {
          request.Headers.Add("Accept-Encoding: gzip,deflate");
          request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
          request.UserAgent = _provider.SmsServer.ProductName + "/" + _provider.SmsServer.ProductVersion;
          request.Host = request.RequestUri.Host;
          request.KeepAlive = true;
        }
        else
        {
          request.KeepAlive = false;
          // Non-Galrotro requests identify the product through a Server request header instead of
          // the user agent.
          request.Headers.Add("Server", _provider.SmsServer.ProductName + "/" + _provider.SmsServer.ProductVersion);
        }

        if (!string.IsNullOrEmpty(sessionId))
          request.Headers.Add("sessionid", sessionId);
        if (type == AuthenticationType.Basic.Value)
        {
          if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
          {
            request.Credentials = new NetworkCredential(username, password);
            request.Headers.Add("Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
          }
          else
          {
            errorMessage = "No username or password given for Basic authentication";
            return null;
          }
        }
        if (customHeaders != null)
        {
          foreach (string header in customHeaders)
          {
            request.Headers.Add(header);
          }
        }
        if (!string.IsNullOrEmpty(proxy))
        {
          if (!string.IsNullOrEmpty(proxyUsername) && !string.IsNullOrEmpty(proxyPassword) && proxyPort > 0)
          {
            var proxyCredential = new NetworkCredential(proxyUsername, proxyPassword);
            var proxyServer = new WebProxy(proxy, proxyPort);
            proxyServer.BypassProxyOnLocal = true;
            proxyServer.Credentials = proxyCredential;
            request.Proxy = proxyServer;
          }
          else
          {
            errorMessage = "No username, password or port given for Proxy";
            return null;
          }
        }
        if (!string.IsNullOrEmpty(certFile))
        {
          var cert = certPass == "" ? new X509Certificate2(certFile) : new X509Certificate2(certFile, certPass);
          request.ClientCertificates.Add(cert);
        }

        if (uri.StartsWith("https:"))
        {
          // The callback is set on this request only, not on the process-wide ServicePointManager
          // hook.
          request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
          {
            // Only certificates that pass the default validation are accepted...
            return errors == SslPolicyErrors.None;
          };
        }
      }
      catch (Exception e)
      {
        errorMessage = "Error occured while building the http request: " + e.Message;
        return null;
      }

      if (httpMethod == "POST")
      {
        try
        {
          // A null body throws here and is reported through the generic catch as the exception
          // message.
          byte[] postData = Encoding.UTF8.GetBytes(body);
          request.ContentLength = postData.Length;

          // Logged before the body is written, with the Authorization value masked.
          LogLowLevel(request, body);

          string response;
          using (Stream stream = request.GetRequestStream())
          {
            stream.Write(postData, 0, postData.Length);
          }

          using (WebResponse webresponse = request.GetResponse())
          {
            // The reply is always decoded as Windows-1252, whatever charset the server declares.
            using (var reader = new StreamReader(webresponse.GetResponseStream(), Encoding.GetEncoding(1252)))
            {
              response = reader.ReadToEnd();
            }

            if (_provider.SmsServer.CanLogComm)
            {
              String tempMsg = request.Method + " " + webresponse.ResponseUri?.ToString() + " HTTP/" + request.ProtocolVersion + "\r\n";
              tempMsg += webresponse.Headers;
              tempMsg += response;
              _provider.SmsServer.Logwriter.Log("->", tempMsg);
            }
          }

          return response;
        }
        catch (WebException e)
        {
          // A timeout gets its own message so callers can tell it apart from other transport
          // errors.
          if (e.Status == WebExceptionStatus.Timeout)
          {
            errorMessage = "Request timeout is expired.";
          }
          else
          {
            errorMessage = "WebException: " + e.Message;
          }
          return null;
        }
        catch (Exception e)
        {
          errorMessage = e.Message;
          return null;
        }
      }
      else
        try
        {
          // For non-POST methods the body is ignored and only the status counts. Error statuses
          // throw WebException, so a reply such as 204 ends at "Server returned statuscode
          // NoContent".
          using (var response = (HttpWebResponse)request.GetResponse())
          {
            if (response.StatusCode == HttpStatusCode.OK)
            {
              return "OK";
            }
            errorMessage = "Server returned statuscode " + response.StatusCode;
            return null;
          }
        }
        catch (WebException e)
        {
          if (e.Status == WebExceptionStatus.Timeout)
          {
            errorMessage = "Request timeout is expired.";
          }
          else
          {
            errorMessage = "WebException: " + e.Message;
          }
          return null;
        }
        catch (Exception e)
        {
          errorMessage = e.Message;
          return null;
        }
    }

    private void LogLowLevel(HttpWebRequest request, string body)
    {
      if (_provider.SmsServer.CanLogComm)
      {
        var builder = new StringBuilder();
        builder.Append(request.Method).Append(" ").Append(request.RequestUri).Append(" HTTP").Append(request.ProtocolVersion).AppendLine();
        if (request.ContentLength > -1)
        {
          builder.AppendLine("Content-Length: " + request.ContentLength);
        }
        if (request.KeepAlive)
        {
          builder.AppendLine("Connection: Keep-Alive");
        }
        if (!string.IsNullOrEmpty(request.Host))
        {
          builder.AppendLine("Host: " + request.Host);
        }
        foreach (string key in request.Headers.AllKeys)
        {
          bool isSecret = string.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase);
          builder.Append(key).Append(": ").Append(isSecret ? "***" : request.Headers[key]).Append("\r\n");
        }
        builder.Append("\r\n");
        builder.Append(body);
        _provider.SmsServer.Logwriter.Log("<-", builder.ToString());
      }
    }
  }
}
