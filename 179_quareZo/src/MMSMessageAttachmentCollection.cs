/*
 * Holds a message's attachments in an ArrayList tied to one folder. The constructor normalises the
 * folder path to end in exactly one separator. addSMIL and addText write their text into that
 * folder before wrapping the file as an attachment.
 */
using System;
using System.Collections;
using CyneTra;

namespace quareZo
{
  public class MMSMessageAttachmentCollection : System.Collections.ArrayList
  {
    public String attachmentPath;
    public String presentationID;

    public MMSMessageAttachmentCollection(String AttachmentPath)
    {
      attachmentPath = AttachmentPath;
      // Trimming and then re-adding the separator leaves exactly one at the end, so file names can
      // be appended directly.
      if (attachmentPath.EndsWith(CyneTraStrings.FileSep))
      {
        attachmentPath = attachmentPath.Substring(0, attachmentPath.Length - 1);
      }
      CyneTraWindows.OzCreateDirIfNe(attachmentPath);
      attachmentPath = attachmentPath + CyneTraStrings.FileSep;
    }

    public void addSMIL(String smilText)
    {
      presentationID = "AAAA.smil";
      CyneTraStrings.OzSaveFile(attachmentPath + "AAAA.smil", smilText);

      MMSMessageAttachment att = new MMSMessageAttachment(attachmentPath + "AAAA.smil", "application/smil");
      // Inserted at index 0 so the SMIL part comes before every other attachment; presentationID
      // keeps the value from whichever of addSMIL or addText ran last.
      this.Insert(0, att);
    }

    public void addText(String text)
    {
      presentationID = "msgdata.txt";
      CyneTraStrings.OzSaveFile(attachmentPath + "msgdata.txt", text);

      MMSMessageAttachment att = new MMSMessageAttachment(attachmentPath + "msgdata.txt", "text/plain");
      this.Add(att);
    }

    public Boolean hasSMIL()
    {
      for (int i = 0; i < this.Count; i++)
      {
        if (((MMSMessageAttachment)this[i]).contentType == "application/smil")
        {
          return true;
        }
      }
      return false;
    }
  }
}
