/*
 * Builds the text of a FILE_MESSAGE system message that describes a file. Create wraps
 * CreateMessageText for a local file and stores the result in a new OzMessage. CreateMessageText
 * defaults the transport path and display name from the source path. createFileMessage then puts
 * the conversation ID, AES key, stored, hash and nice names, encryption flag and content name into
 * the parameters. The message's string form becomes the text.
 */
using System;
using System.IO;

namespace Ozeki;

public class OzMessageSystemFile
{
    public static OzMessage Create(string fullFilePath, string conversationID)
    {
        OzMessage lMessage = new OzMessage();
        string messageText;
        // CreateMessageText always returns true, so the text is always set.
        if (OzMessageSystemFile.CreateMessageText(out messageText, fullFilePath, null,
            conversationID))
        {
            lMessage.Text= messageText;
        }
        return lMessage;
    }

    public static bool CreateMessageText(out string messageText, string fullSourcePath, string fullTransportPath=null, string conversationId=null, string fileNameOriginal=null,
        bool isContentEncrypted= false, string aesKey= null, long fileSize=-1)
    {
        if (string.IsNullOrEmpty(fullTransportPath))
        {
            // With no transport path given, HASHFILENAME ends up equal to the stored file name.
            fullTransportPath= fullSourcePath;
        }

        if (string.IsNullOrEmpty(fileNameOriginal))
        {
            fileNameOriginal= Path.GetFileName(fullSourcePath);
        }
        string lfileName= Path.GetFileName(fullSourcePath);
        string hashFile= Path.GetFileName(fullTransportPath);
        OzMessageSystem sysMessage= createFileMessage(conversationId, lfileName, hashFile, fileNameOriginal, isContentEncrypted, aesKey);
        // The default of -1 means the size is unknown, so FileSize is omitted, while a size of 0
        // is still written.
        if (fileSize > -1) {
            sysMessage.Params.TryAdd("FileSize", fileSize.ToString());
        }
        messageText= sysMessage.ToString();
        return true;
    }

    private static OzMessageSystem createFileMessage(string conversationId, string fileNameStored, string fileNameHash, string fileNameNice,
        bool isContentEncrypted, string aesKey)
    {
        OzMessageSystem msg= new OzMessageSystem
        {
            Command= "FILE_MESSAGE",
        };
        if (conversationId != null)
        {
            msg.Params.TryAdd("CONVID", conversationId);
        }
        if (aesKey == null)
        {
            // A missing key is replaced by a newly generated 16-byte key, which is base64 encoded
            // to 24 characters.
            aesKey= generateSymmetricKey();
        }
        msg.Params.TryAdd("AESKey", aesKey);

        msg.Params.TryAdd("StoredName", fileNameStored);
        msg.Params.TryAdd("HASHFILENAME", fileNameHash);
        msg.Params.TryAdd("NiceName", fileNameNice);

        msg.Params.TryAdd("IsContentEncrypted", CyneTraStrings.BoolToStringTrueFalse(isContentEncrypted));
        msg.Params.TryAdd("CONTENT", getContentName(fileNameNice));

        return msg;
    }

    private static string generateSymmetricKey()
    {
        // AES key
        var key= OzAES.GenerateSymmetricKey(16);
        return Convert.ToBase64String(key);
    }

    private static string getContentName(string text)
    {
        // normal file message
        if (!isEncrypted(text) || text.Length < 130)
        {
            return text;
        }
        else
        {
            return "Unsupported encrypted file. Please upgrade your Ozeki 10 to the latest version.";
        }
    }

    private static bool isEncrypted(string text)
    {
        // Counts semicolons as the length lost by removing them. For example, a;b;c gives 5 - 3 =
        // 2, which counts as encrypted.
        if (text.Length - text.Replace(";", "").Length != 2)
        {
            // not encrypted (normal file message)
            return false;
        }
        else
        {
            return true;
        }
    }
}
