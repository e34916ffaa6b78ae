/*
 * Sends and fetches MMS messages through a WAP gateway over WSP. Each call builds a fresh WSP
 * object for the stored gateway, copies the onGatewayChanged callback onto it, and connects before
 * posting or getting. send encodes the message, rejects it by size and posts it to the MMSC.
 * receive fetches a PDU from a URL, saves raw and hex copies, decodes it and acknowledges it.
 */
using System;
using CyneTra;

namespace quareZo
{
  public class MMSTransport
  {
    private String fMMSC;
    private String fWAPGateway;
    private int fWAPGatewayPort;
    private OzLogger fLogger;
    public onNewGatewayType onGatewayChanged = null;

    public MMSTransport(OzLogger logger, String MMSC, String WAPGateway, int WAPGatewayPort)
    {
      fMMSC = MMSC;
      fWAPGateway = WAPGateway;
      fLogger = logger;
      fWAPGatewayPort = WAPGatewayPort;
    }

    public Boolean send(MMSMessage mms, out String errorMessage)
    {
      errorMessage = "";
      WSP wsp = new WSP(fLogger, fWAPGateway, fWAPGatewayPort);
      // The delegate is assigned per call, so a callback set on this transport later does not
      // reach a WSP already created.
      wsp.onGatewayChanged = this.onGatewayChanged;

      String postStr;
      if (!mms.encode(out postStr, out errorMessage))
      {
        return false;
      }

      // maximum MMS message is about 300Kbyte. 
      // We will determine it a if <= 340000
      // to compensate for headers, etc
      if (postStr.Length > 340000)
      {
        errorMessage = "Maximum MMS message size is 340000 bytes";
        return false;
      }

      if (!wsp.connect(out errorMessage))
      {
        return false;
      }

      String responseBody;
      // The response body is discarded; success means only that post returned true.
      if (!wsp.post(fMMSC, "application/vnd.wap.mms-message", postStr, out responseBody, out errorMessage))
      {
        return false;
      }

      return true;
    }

    public Boolean receive(String url, String attachmentDir, out MMSMessage mms, out String errorMessage)
    {
      errorMessage = "";
      mms = null;
      String responseBody = "";
      WSP wsp = null;

      // Receive from Network
      wsp = new WSP(fLogger, fWAPGateway, fWAPGatewayPort);
      wsp.onGatewayChanged = this.onGatewayChanged;
      if (!wsp.connect(out errorMessage))
      {
        return false;
      }

      if (!wsp.get(url, out responseBody, out errorMessage))
      {
        return false;
      }

      // Log response to file
      try
      {
        // attachmentDir is joined to file names with no separator added, so it must already end in
        // one.
        CyneTraWindows.OzCreateDirIfNe(attachmentDir, out errorMessage);
        if (errorMessage.Length == 0)
        {

          // CreateNew throws if mmspdu.raw or mmspdu.hex already exists, and the catch turns that
          // into a false return, so reusing a folder fails before decoding.
          System.IO.FileStream fileStream = new System.IO.FileStream(attachmentDir + "mmspdu.raw", System.IO.FileMode.CreateNew);
          Byte[] bytes = CyneTraStrings.StringToByteArray(responseBody);
          fileStream.Write(bytes, 0, bytes.Length);
          fileStream.Close();

          fileStream = new System.IO.FileStream(attachmentDir + "mmspdu.hex", System.IO.FileMode.CreateNew);
          System.IO.StreamWriter fileWriter = new System.IO.StreamWriter(fileStream);
          fileWriter.Write(CyneTraStrings.ToHexString(responseBody));
          fileWriter.Close();
          fileStream.Close();
        }
        else
        {
          // cannot create attachment directory
          String msg = "Cannot create Directory " + attachmentDir + ": " + errorMessage + ".";
          errorMessage = msg;
          return false;
        }
      }//try
      catch (Exception e)
      {
        // cannot save MMSPDU file
        errorMessage = "Cannot save MMS PDU to " + attachmentDir + ": " + e.Message + ".";
        return false;
      }//catch

      // Decoding happens only after both log files are written.
      mms = new MMSMessage(attachmentDir);
      mms.decode(responseBody);

      // send ACK for retrieved message
      if ((mms.hTransactionId != null) &&
           (mms.hTransactionId.Length > 0))
      {
        // The ack's result is not checked: receive returns true once decoding is reached, and
        // errorMessage keeps whatever ack wrote into it.
        wsp.ack(fMMSC, mms.hTransactionId, out responseBody, out errorMessage);
      }

      return true;
    }
  }
}
