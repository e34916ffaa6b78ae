/*
 * Provides a page section that decodes a hex SMPP PDU typed into a form and shows the result as
 * text. The constructor adds a title, the form, a subtitle and then the output area. The form
 * holds a text area prefilled with a sample PDU and a Decode button. On click, Submit_OnSubmit
 * reads the input from the request parameters and passes it to decodePDU. decodePDU decodes the
 * header, then decodes the remaining bytes as a body chosen by the header's command id. The text
 * is written into the output area and refreshed.
 */
using System;
using System.Linq;
using System.Text;
using Ozeki.Smpp;
using Ozeki.Common;

namespace Ozeki
{
  public class OzGPC_Smpp_Test_PduDecoder : OzGPC_List
  {
    /// <summary>
    /// This name is used both for the input field and for the request-parameter lookup, so the two
    /// must stay the same.
    /// </summary>
    const string pduToDecode = "PduToDecode";

    OzGPC_TextArea textarea;

    public OzGPC_Smpp_Test_PduDecoder()
    {
      Add(new OzGPC_SectionTitle("Please enter the SMPP PDU you wish to decode"));

      createForm();

      Add(new OzGPC_SectionSubTitle("Decoded PDU"));

      createDecodedTextBox();
    }

    void createForm()
    {
      Add(new OzGPC_FormOpen());

      OzGPC_TextArea field = new OzGPC_TextArea(pduToDecode, "", "", 6, 35, 340, true);
      field.Value = "00000035000000090000000000000001736D7074657374007465737470617373005359535444D35003401012B303030303030303000".Replace("5359535444D35", "53595354D435");
      field.Class = "";
      field.CSS.Box.Height = "60px";
      field.CSS.Box.Width = "1000px";
      field.CSS.Text.WordWrap = TextWordWrap.Normal;
      field.CSSUpdate();

      Add(field);
      Add(new OzGPC_HR("100%", "1px"));
      OzGPC_Submit submit = new OzGPC_Submit("Decode");
      // The handler writes to textarea, which exists once the constructor has finished creating
      // the output box.
      submit.JS.OnClick += Submit_OnSubmit;
      Add(submit);
      Add(new OzGPC_FormClose());
    }

    void createDecodedTextBox()
    {
      textarea = new OzGPC_TextArea();

      textarea.Class = "";
      textarea.CSS.Box.Height = "400px";
      textarea.CSS.Box.Width = "1000px";
      textarea.CSS.Text.WordWrap = TextWordWrap.Normal;
      textarea.CSSUpdate();

      Add(textarea);
    }

    void Submit_OnSubmit(object sender, OzAjaxUpdateArgs e)
    {
      // If the parameter is missing, the output area is left unchanged.
      if (!e.RequestParameters.ContainsKey(pduToDecode))
        return;
      string valueStr = e.RequestParameters[pduToDecode];

      string resultStr = decodePDU(valueStr);

      textarea.Value = resultStr;
      textarea.Refresh();
    }

    string decodePDU(string pdu)
    {
      // decoding
      try
      {
        // Any exception from here on, whether from bad hex or from header or body decoding, ends
        // in the catch below. So a valid hex string whose body fails to decode is also reported as
        // "Invalid hex string."
        pdu = CyneTraStrings.Trim(pdu);
        byte[] decodeBinary = CyneTraStrings.FromHexStringToBytes(pdu);
        OzSmpp_PDUHeader header = new OzSmpp_PDUHeader();
        int decodePosition = 0;
        string errorMessage = "";
        // Decode advances decodePosition past the header bytes. The errorMessage it fills is not
        // shown; only a false result is reported.
        bool result = header.Decode(decodeBinary, ref decodePosition, ref errorMessage);
        if (!result)
        {
          return "Invalid SMPP PDU header.";
        }
        StringBuilder sb = new StringBuilder(header.ToString());
        sb.AppendLine("------------------------------");

        // The body is every byte after the header. If decodePosition ends at 16, a 53-byte input
        // gives a 37-byte body.
        byte[] bodyBinary = new byte[decodeBinary.Length - decodePosition];
        Buffer.BlockCopy(decodeBinary, decodePosition, bodyBinary, 0, bodyBinary.Length);

        // The body decoder is chosen by the command id taken from the header.
        OzSmpp_PDUSegment decodeSeg = OzPDU_Smpp.DecodeBody(header.CommandId.EValue, bodyBinary);
        sb.Append(decodeSeg.ToString());

        return sb.ToString();
      }
      catch
      {
        return "Invalid hex string.";
      }

    }



  }
}
