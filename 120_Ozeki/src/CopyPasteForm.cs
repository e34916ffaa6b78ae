/*
 * Lets a user act as the network between two SSL endpoints by moving their bytes by hand. Record
 * bytes the endpoint writes appear as hex in the encrypted-to-send area, and hex from the peer
 * lands in the encrypted-received area. The encrypted buttons pass that hex on to the peer or into
 * the local stream. The plain buttons write and read text through the SslStream, which exists only
 * after Authenticate has run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text;
using Ozeki;

namespace Ozeki
{
    public class CopyPasteForm : OzGPC_List
    {
        /// <summary>
        /// The plain areas hold application text, and the encrypted areas hold record bytes as hex
        /// text.
        /// </summary>
        private OzGPC_TextArea plainTextAreaToSend;
        private OzGPC_TextArea plainTextAreaForReceive;
        private OzGPC_TextArea encryptedTextAreaToSend;
        private OzGPC_TextArea encryptedTextAreaForReceive;
        private OzGPC_Button plainTextSendButton;
        private OzGPC_Button plainTextReceiveButton;
        private OzGPC_Button encryptedTextSendButton;
        private OzGPC_Button encryptedTextReceiveButton;
        private OzGPC_Button authenticateButton;
        private SslBase SSLClient;
        public CopyPasteForm(SslBase sslClient)
        {
            SSLClient = sslClient;
            // Both handlers are hooked before any button can be clicked, so handshake bytes
            // written as soon as Authenticate starts are already shown.
            SSLClient.DataReceived += SSLClient_DataReceived;
            SSLClient.Stream.OnWrite += Stream_OnWrite;

            plainTextAreaToSend = new OzGPC_TextArea("plainTextAreaToSend", "", "", 6, 35, 340, true);
            plainTextAreaForReceive = new OzGPC_TextArea("plainTextAreaForReceive", "", "", 6, 35, 340, true);
            encryptedTextAreaToSend = new OzGPC_TextArea("encryptedTextAreaToSend", "", "", 6, 35, 340, true);
            encryptedTextAreaForReceive = new OzGPC_TextArea("encryptedTextAreaForReceive", "", "", 6, 35, 340, true);

            plainTextSendButton = new OzGPC_Button("Send");
            plainTextReceiveButton = new OzGPC_Button("Receive");
            encryptedTextSendButton = new OzGPC_Button("Send");
            encryptedTextReceiveButton = new OzGPC_Button("Receive");
            authenticateButton = new OzGPC_Button("Authenticate");
            authenticateButton.JS.OnClick += AuthenticateButton_OnClick;
            plainTextSendButton.JS.OnClick += PlainTextSendButton_OnClick;
            plainTextReceiveButton.JS.OnClick += PlainTextReceiveButton_OnClick;
            encryptedTextSendButton.JS.OnClick += EncryptedTextSendButton_OnClick;
            encryptedTextReceiveButton.JS.OnClick += EncryptedTextReceiveButton_OnClick;

            ItemDistance = "10px";
            Add(authenticateButton);

            addCoponent("Plain message to send", new List<OzGPC> { plainTextAreaToSend, plainTextSendButton });
            addCoponent("Plain message received", new List<OzGPC> { plainTextAreaForReceive, plainTextReceiveButton });
            addCoponent("Encrypted message to send", new List<OzGPC> { encryptedTextAreaToSend, encryptedTextSendButton });
            addCoponent("Encrypted message received", new List<OzGPC> { encryptedTextAreaForReceive, encryptedTextReceiveButton });
        }

        /// <summary>
        /// Adds a caption with a horizontal row of the given controls below it; a null list still
        /// adds the caption and an empty row.
        /// </summary>
        private void addCoponent(string text, IEnumerable<OzGPC> items)
        {
            OzGPC_Label label = new OzGPC_Label(text);
            OzGPC_List list = new OzGPC_List();
            list.Orientation = OzListItemType.Horizontal;
            list.ItemDistance = "10px";

            if (items != null)
            {
                list.AddRange(items);
            }

            Add(label);
            Add(list);
        }

        private void Stream_OnWrite(object sender, OzByteArrayArgs e)
        {
            // BitConverter renders bytes as dashed pairs, so {0x16, 0x03} becomes "16-03".
            encryptedTextAreaToSend.Value = BitConverter.ToString(e.Bytes);
            encryptedTextAreaToSend.Refresh();
        }

        private void SSLClient_DataReceived(object sender, IOEventArgs e)
        {
            encryptedTextAreaForReceive.Value = e.Hex;
            encryptedTextAreaForReceive.Refresh();
        }

        private void EncryptedTextReceiveButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // The hex text, possibly edited by the user, is turned back into bytes and fed into
            // the endpoint's network stream as if it had arrived on the wire.
            byte[] bytes = CyneTraStrings.FromHexStringFast(encryptedTextAreaForReceive.Value);
            OzPDU pdu = new OzPDU(bytes);
            SSLClient.Receive(pdu);
        }

        private void EncryptedTextSendButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Page_SSL routes OnSend to the peer's DataReceived, which fills the peer form's
            // received area.
            SSLClient.Send(new IOEventArgs(encryptedTextAreaToSend.Value));
        }

        private void AuthenticateButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // The handshake blocks until the peer's replies are carried back through the Receive
            // buttons, so it runs on a separate task instead of inside this handler.
            Task.Factory.StartNew(() =>
            {
                SSLClient.Authenticate();
            });
        }

        private void PlainTextReceiveButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Waits on the SslStream and shows only what a single read returns.
            plainTextAreaForReceive.Value = SSLClient.ReadMessage();
            plainTextAreaForReceive.Refresh();
        }

        private void PlainTextSendButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Text goes out as UTF-8, and the resulting record reaches the inner stream, whose
            // OnWrite handler shows it as hex.
            byte[] byteArray = Encoding.UTF8.GetBytes(plainTextAreaToSend.Value);
            SSLClient.SslStream.Write(byteArray);
            SSLClient.SslStream.Flush();
        }
    }
}
