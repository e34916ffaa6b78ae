/*
 * Builds a SMIL presentation document as a string from the attachments of an MMS message.
 * buildFromMMS stores the message in a field and opens a smil root element. It then writes a fixed
 * head layout and a body that holds one media element per recognised attachment, and returns the
 * text gathered in a StringWriter. The head has to be written before the body, because buildBody
 * only adds its body element under the same open root and reads the stored message.
 */
using System.Xml;
using System.IO;


namespace quareZo
    {
    public class SMIL
        {
        /// <summary>
        /// Set by buildFromMMS before buildBody runs; buildBody reads the attachments from here, so
        /// calling buildBody on its own would dereference a null message.
        /// </summary>
        MMSMessage myMMS;

        public SMIL() { }

        /// <summary>
        /// Writes a 640x480 white root layout and two full-width regions, "Image" over the top half
        /// and "Text" over the bottom half; these ids must match the region attributes that
        /// buildBody writes.
        /// </summary>
        void buildHead(XmlTextWriter smil)
            {
            smil.WriteStartElement("head");

            smil.WriteStartElement("layout");
            smil.WriteStartElement("root-layout");
            smil.WriteAttributeString("width", "640px");
            smil.WriteAttributeString("background-color", "#FFFFFF");
            // The background colour is written under both attribute spellings.
            smil.WriteAttributeString("backgroundColor", "#FFFFFF");
            smil.WriteAttributeString("height", "480px");
            smil.WriteEndElement(); // root-layout
            
            smil.WriteStartElement("region");           
            smil.WriteAttributeString("width", "100%");
            smil.WriteAttributeString("height", "50%");
            smil.WriteAttributeString("left", "0");
            smil.WriteAttributeString("fit", "meet");
            smil.WriteAttributeString("id", "Image");
            smil.WriteAttributeString("top", "0");
            smil.WriteEndElement(); // region

            smil.WriteStartElement("region");
            smil.WriteAttributeString("width", "100%");
            smil.WriteAttributeString("height", "50%");
            smil.WriteAttributeString("left", "0");
            smil.WriteAttributeString("fit", "meet");
            smil.WriteAttributeString("id", "Text");
            smil.WriteAttributeString("top", "50%");
            smil.WriteEndElement(); // region

            smil.WriteEndElement(); // layout
           smil.WriteEndElement(); // head
            }

        void buildBody(XmlTextWriter smil)
            {
            smil.WriteStartElement("body");
            // A single par holds every media element, so they are all shown together for one 15000
            // ms span instead of as separate slides.
            smil.WriteStartElement("par");
            smil.WriteAttributeString("dur", "15000ms");


            for (int i = 0; i < myMMS.attachments.Count; i++)
                {
                // The cast throws InvalidCastException if the list holds anything other than an
                // MMSMessageAttachment.
                MMSMessageAttachment att = (MMSMessageAttachment)myMMS.attachments[i];
                switch (att.getType())
                    {
                    // Unknown attachments write nothing, so they do not appear in the
                    // presentation.
                    case MMSMessageAttachment.AttachmentType.Unknown :
                        break;
                    case MMSMessageAttachment.AttachmentType.Image :
                        smil.WriteStartElement("img");
                        smil.WriteAttributeString("region", "Image");
                        smil.WriteAttributeString("src", att.getFileName());
                        smil.WriteEndElement();
                        break;
                    // Audio gets no region attribute because it has no visual placement.
                    case MMSMessageAttachment.AttachmentType.Audio :
                        smil.WriteStartElement("audio");
                        smil.WriteAttributeString("src", att.getFileName());
                        smil.WriteEndElement();
                        break;
                    case MMSMessageAttachment.AttachmentType.Text :
                        smil.WriteStartElement("text");
                        smil.WriteAttributeString("region", "Text");
                        smil.WriteAttributeString("src", att.getFileName());
                        smil.WriteEndElement();
                        break;
                    // Video uses the "Image" region, so an image and a video in one message are
                    // both placed in the top half.
                    case MMSMessageAttachment.AttachmentType.Video :
                        smil.WriteStartElement("video");
                        smil.WriteAttributeString("region", "Image");
                        smil.WriteAttributeString("src", att.getFileName());
                        smil.WriteEndElement();
                        break;
                    }
                }


            smil.WriteEndElement(); // par
            smil.WriteEndElement(); // body
            }

        public string buildFromMMS(MMSMessage mms)
            {
            this.myMMS = mms;
            StringWriter smil_sw = new StringWriter();
            // No XML declaration is written because WriteStartDocument is never called.
            XmlTextWriter smil = new XmlTextWriter(smil_sw);
            smil.WriteStartElement("smil");
            buildHead(smil);
            buildBody(smil);
            smil.WriteEndElement();
             return smil_sw.ToString();
            }
        }
     }
