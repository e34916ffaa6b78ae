/*
 * Describes one MMS part backed by a file path. The constructor strips angle brackets from the
 * path and runs parseFileName. That method adds an extension from the content type when the name
 * has none, sets the media flags from the extension, and fills the content type if it was empty.
 * getType, getID and getFileName read what that parsing produced. makeHeader turns the content
 * type and file name into an encoded part header, makeBody loads the file once into content and
 * caches it, and save writes content back out to the path.
 */
using System;
using System.IO;
using System.Text;
using CyneTra;

namespace quareZo
{
  public class MMSMessageAttachment
  {
    /// <summary>
    /// Kept as given unless empty, in which case parseFileName fills it from the extension;
    /// makeExtension and makeHeader both switch on it.
    /// </summary>
    public string contentType;
    /// <summary>
    /// parseFileName sets at most one media flag, chosen by the extension even when a content type
    /// was passed in; isPlainText is set only together with isText, for .txt and .text.
    /// </summary>
    public bool isImage = false;
    public bool isText = false;
    public bool isAudio = false;
    public bool isVideo = false;
    public bool isPlainText = false;

    public const int TYPE_UNKNOWN = 0;
    public const int TYPE_IMAGE = 1;
    public const int TYPE_AUDIO = 2;
    public const int TYPE_TEXT = 3;
    public const int TYPE_VIDEO = 4;

    /// <summary>
    /// Empty means not loaded yet: makeBody reads the file only while this is empty, and save
    /// writes whatever it holds.
    /// </summary>
    public string content = "";
    /// <summary>
    /// Full path after bracket stripping and, when the name had no dot, with the extension added by
    /// makeExtension.
    /// </summary>
    private string fFileName = "";
    private string fileExtension = "";
    /// <summary>
    /// Name without directory or extension; getID returns it as the attachment's ID.
    /// </summary>
    private string fileShortName = "";

    public MMSMessageAttachment(string fileNameWithFullPath, string contentTypeOfAttachment)
    {
      this.contentType = contentTypeOfAttachment;
      this.fFileName = fileNameWithFullPath;
      // Removes every angle bracket, so a value such as "<pic.gif>" becomes "pic.gif".
      this.fFileName = fFileName.Replace("<", "").Replace(">", "");
      // Must run after contentType is set, because makeExtension and the empty-type fallback both
      // read it.
      parseFileName();
    }

    /// <summary>
    /// SINGLE_LINE gives the base64 body on one line, for embedding in a text request.
    /// </summary>
    public enum BodyFormat { PLAIN, BASE64, SINGLE_LINE };

    // the values getType returns
    public static class AttachmentType
    {
      public const int Unknown = TYPE_UNKNOWN;
      public const int Image = TYPE_IMAGE;
      public const int Audio = TYPE_AUDIO;
      public const int Text = TYPE_TEXT;
      public const int Video = TYPE_VIDEO;
    }

    /// <summary>
    /// The checks run image, audio, text, video, so if a caller sets more than one public flag the
    /// earliest in that order wins; a .jar file sets no flag and gives TYPE_UNKNOWN.
    /// </summary>
    public int getType()
    {
      if (isImage)
        return TYPE_IMAGE;

      if (isAudio)
        return TYPE_AUDIO;

      if (isText)
        return TYPE_TEXT;

      if (isVideo)
        return TYPE_VIDEO;

      return TYPE_UNKNOWN;
    }

    public string getID()
    {
      return fileShortName;
    }

    public string getFileName()
    {
      // Rebuilds the name from its parsed parts, e.g. path C:\in\photo.png gives photo plus .png.
      return fileShortName + fileExtension;
    }

    public string getFullPath()
    {
      return fFileName;
    }

    private void parseFileName()
    {
      fileShortName = System.IO.Path.GetFileName(fFileName);

      // A name with no dot first gets an extension from the content type, e.g. C:\in\photo with
      // image/png becomes C:\in\photo.png; the short name taken above is replaced further down.
      if (!fileShortName.Contains("."))
      {
        makeExtension();
      }

      try
      {
        // If GetExtension throws on the path, the extension falls back to empty, which leaves
        // every flag false and cType empty.
        fileExtension = System.IO.Path.GetExtension(fFileName);
      }
      catch
      {
        fileExtension = "";
      }

      // Recomputed from the possibly extended path, so C:\in\photo.png yields photo.
      fileShortName = System.IO.Path.GetFileNameWithoutExtension(fFileName);

      // try to guess the content type from file extension
      String cType = "";
      // Matching is case-insensitive, so PHOTO.JPG is treated as .jpg; an extension not listed
      // leaves cType empty and no flag set.
      switch (fileExtension.ToLower())
      {
      // video
      case ".mp4":
        cType = "video/mp4";
        isVideo = true;
        break;
      case ".mpeg4":
        cType = "video/mp4";
        isVideo = true;
        break;
      case ".mov":
        cType = "video/mov";
        isVideo = true;
        break;
      case ".avi":
        cType = "video/avi";
        isVideo = true;
        break;
      case ".mpg":
        cType = "video/mpg";
        isVideo = true;
        break;
      case ".mpeg":
        cType = "video/mpeg";
        isVideo = true;
        break;
      case ".flv":
        cType = "video/x-flv";
        isVideo = true;
        break;
      case ".divx":
        cType = "video/divx";
        isVideo = true;
        break;
      case ".movie":
        cType = "video/movie";
        isVideo = true;
        break;
      case ".qti":
        cType = "video/qti";
        isVideo = true;
        break;
      case ".qtif":
        cType = "video/qtif";
        isVideo = true;
        break;
      case ".r1m":
        cType = "video/rlm";
        isVideo = true;
        break;
      case ".rlm":
        cType = "video/rlm";
        isVideo = true;
        break;
      case ".r3t":
        cType = "video/r3t";
        isVideo = true;
        break;
      case ".rec":
        cType = "video/rec";
        isVideo = true;
        break;
      case ".rpm":
        cType = "video/rpm";
        isVideo = true;
        break;
      case ".ogm":
        cType = "video/x-ogm";
        isVideo = true;
        break;

      // audio
      case ".3gp":
        cType = "audio/3gp";
        isAudio = true;
        break;
      case ".aac":
        cType = "audio/aac";
        isAudio = true;
        break;

      // image
      case ".gif":
        cType = "image/gif";
        isImage = true;
        break;
      case ".jpg":
        cType = "image/jpeg";
        isImage = true;
        break;
      case ".png":
        cType = "image/png";
        isImage = true;
        break;
      case ".tif":
        cType = "image/tiff";
        isImage = true;
        break;
      case ".bmp":
        cType = "image/bmp";
        isImage = true;
        break;
      case ".tiff":
        cType = "image/tiff";
        isImage = true;
        break;
      case ".wbmp":
        cType = "image/vnd.wap.wbmp";
        isImage = true;
        break;
      case ".wbm":
        cType = "image/vnd.wap.wbmp";
        isImage = true;
        break;
      case ".jpeg":
        isImage = true;
        cType = "image/jpeg";
        break;

      // audio
      case ".wav":
        isAudio = true;
        cType = "audio/wav";
        break;
      case ".mp3":
        cType = "audio/mp3";
        isAudio = true;
        break;
      case ".amr":
        cType = "audio/amr";
        isAudio = true;
        break;
      case ".mid":
        cType = "audio/mid";
        isAudio = true;
        break;

      // text
      case ".text":
        cType = "text/plain";
        isText = true;
        isPlainText = true;
        break;
      case ".txt":
        cType = "text/plain";
        isText = true;
        isPlainText = true;
        break;
      // .jar gets a content type but no media flag.
      case ".jar":
        cType = "application/x-java-archive";
        break;
      case ".htm":
        cType = "text/html";
        isText = true;
        break;
      case ".html":
        cType = "text/html";
        isText = true;
        break;
      case ".wml":
        cType = "text/vnd.wap.wml";
        isText = true;
        break;
      // .pdf counts as text for getType while its content type is application/pdf.
      case ".pdf":
        cType = "application/pdf";
        isText = true;
        break;
      }

      // A content type passed to the constructor always wins over the guessed one; only an empty
      // one is replaced.
      if (this.contentType == "")
      {
        this.contentType = cType;
      }
    }

    private void makeExtension()
    {
      String extension = "";

      // The match is exact and case-sensitive; a type not listed yields an empty extension, so the
      // path stays without one and GetExtension later returns empty.
      switch (contentType)
      {
      case "application/smil":
        extension = ".smil";
        break;
      case "application/x-java-archive":
        extension = ".jar";
        break;
      case "video/mp4":
        extension = ".mp4";
        break;
      case "video/mov":
        extension = ".mov";
        break;
      case "video/avi":
        extension = ".avi";
        break;
      case "video/mpg":
        extension = ".mpg";
        break;
      case "video/mpeg":
        extension = ".mpeg";
        break;
      case "video/x-flv":
        extension = ".flv";
        break;
      case "video/divx":
        extension = ".divx";
        break;
      case "video/movie":
        extension = ".movie";
        break;
      case "video/qti":
        extension = ".qti";
        break;
      case "video/qtif":
        extension = ".qtif";
        break;
      case "video/rlm":
        extension = ".rlm";
        break;
      case "video/r3t":
        extension = ".r3t";
        break;
      case "video/rec":
        extension = ".rec";
        break;
      case "video/rpm":
        extension = ".rpm";
        break;
      case "video/x-ogm":
        extension = ".ogm";
        break;
      case "audio/3gp":
        extension = ".3gp";
        break;
      case "audio/aac":
        extension = ".aac";
        break;
      case "image/gif":
        extension = ".gif";
        break;
      case "image/jpg":
        extension = ".jpg";
        break;
      case "image/png":
        extension = ".png";
        break;
      case "image/tif":
        extension = ".tif";
        break;
      case "image/bmp":
        extension = ".bmp";
        break;
      case "image/tiff":
        extension = ".tiff";
        break;
      case "image/vnd.wap.wbmp":
        extension = ".wbmp";
        break;
      case "image/jpeg":
        extension = ".jpeg";
        break;
      case "image/wav":
        extension = ".wav";
        break;
      case "audio/mp3":
        extension = ".mp3";
        break;
      case "audio/amr":
        extension = ".amr";
        break;
      case "audio/mid":
        extension = ".mid";
        break;
      case "text/plain":
        extension = ".txt";
        break;
      case "text/html":
        extension = ".html";
        break;
      case "text/vnd.wap.wml":
        extension = ".wml";
        break;
      case "application/pdf":
        extension = ".pdf";
        break;
      }

      fFileName += extension;
    }

    public String makeHeader()
    {
      StringBuilder hdr = new StringBuilder();

      int hdrLen = 0;
      String typeContent = "";

      // Setting the high bit on each character of the table value gives the WSP short-integer form
      // of the content type code.
      Byte bits = 0x80;

      // A type listed in MMSConstants.contentType is written as a code; any other type is written
      // as a length-prefixed, NUL-terminated text string.
      if (MMSConstants.contentType.Contains(contentType))
      {
        String beginning = (String)MMSConstants.contentType[contentType];
        typeContent = "";
        for (int i = 0; i < beginning.Length; i++)
        {
          typeContent += (Char)(beginning[i] | bits);
        }//for

        if (contentType == "text/plain")
        {
          // The length 3 counts one type character plus the two characters from encode1. It
          // therefore holds only while the table value is a single character and each encode1 call
          // returns one.
          hdrLen = 3;
          typeContent = typeContent + MMSMessage.encode1((Char)1) + MMSMessage.encode1(0x6a);
          hdr.Append((Char)hdrLen);
          hdr.Append(typeContent);
        }
        else
        {
          // Other listed types are written as the bare code with no length prefix.
          hdr.Append(typeContent);
        }//else text/plain
      }
      else
      {
        // The +1 counts the NUL terminator. For application/smil, 16 characters give 17, and the
        // two parameter characters added below make 19.
        hdrLen = contentType.Length + 1;
        if (contentType == "application/smil")
        {
          hdrLen = hdrLen + 2;
        }

        hdr.Append((Char)hdrLen);
        hdr.Append(contentType + "\0");
        if (contentType == "application/smil")
        {
          hdr.Append(MMSMessage.encode1((Char)1));
          hdr.Append(MMSMessage.encode1(0x6a));
        }

      }//else

      // SMIL parts are named with header byte 0xC0 and a leading quote, all others with 0x8E; both
      // end the file name with NUL.
      if (contentType == "application/smil")
      {
        hdr.Append((Char)0xc0 + "\"" + getFileName() + "\0");
      }
      else
      {
        hdr.Append((Char)0x8E + getFileName() + "\0");
      }

      return hdr.ToString();
    }


    public String makeBody()
    {
      return makeBody(MMSMessageAttachment.BodyFormat.PLAIN);
    }

    /// <summary>
    /// Reads the whole file on the first call only. The format chosen then decides how content is
    /// stored, and later calls return the cached string whatever format they pass. If the file does
    /// not exist, content stays empty and an empty string is returned, so the next call tries
    /// again.
    /// </summary>
    public String makeBody(MMSMessageAttachment.BodyFormat format)
    {
      if (content == "")
      {
        FileInfo fileInfo = new System.IO.FileInfo(fFileName);
        if (fileInfo.Exists)
        {
          // The length is cast to Int32 and the whole file is read into one array of that size.
          int size = (Int32)fileInfo.Length;
          System.IO.FileStream fileStream = new System.IO.FileStream(fFileName, System.IO.FileMode.Open);
          Byte[] bytes = new Byte[size];
          fileStream.Read(bytes, 0, size);
          fileStream.Close();
          switch (format)
          {
          case BodyFormat.PLAIN:
            content = CyneTraStrings.ByteArrayToString(bytes);
            break;
          case BodyFormat.BASE64:
          // SINGLE_LINE takes the same path as BASE64, since Convert.ToBase64String emits no line
          // breaks.
          case BodyFormat.SINGLE_LINE:
            content = Convert.ToBase64String(bytes);
            break;
          }
        }
      }

      return content;
    }


    public void save()
    {
      try
      {
        // CreateNew throws an IOException if the file already exists, and the catch below rethrows
        // it unchanged, so save never overwrites a file.
        System.IO.FileStream f = new System.IO.FileStream(fFileName, System.IO.FileMode.CreateNew);
        Byte[] bytes = null;
        // The whole stored path is compared, so UTF-8 is used only when that path is exactly
        // msgdata.txt; every other path goes through StringToByteArray.
        if (fFileName.Equals("msgdata.txt"))
        {
          bytes = System.Text.Encoding.UTF8.GetBytes(content);
        }
        else
        {
          bytes = CyneTraStrings.StringToByteArray(content);
        }
        f.Write(bytes, 0, bytes.Length);
        f.Close();
      }
      catch
      {
        throw;
      }
    }


  }//class
}
