using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace Ozeki.OzML.ContentProvider;

/// <summary>
/// A file downloaded from a URL for OzML (a sound to play): where it is stored in the dynamic
/// content folder and until when it may be used. Its ID is the URL.
/// </summary>
[DataContract]
public class ContentFileMetaData : OzManagedItem
{
    [DataMember]
    public string Url { get; set; }

    [DataMember]
    public DateTime ExpireAt { get; set; }

    public ContentFileMetaData()
    {
    }

    public ContentFileMetaData(string url)
    {
        Url = url;
        ExpireAt = DateTime.Now;
    }

    protected override string GetID()
    {
        return Url;
    }

    /// <summary>The file name is the URL's hash, with the URL's extension kept for the players.</summary>
    public string GetFullPath()
    {
        string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Url ?? ""))).ToLowerInvariant();
        string extension = "";
        try
        {
            extension = Path.GetExtension(new Uri(Url).AbsolutePath);
        }
        catch (UriFormatException)
        {
        }
        return Path.Combine(ContentManager.DynamicContentDir, hash + extension);
    }

    public bool FileExists()
    {
        return File.Exists(GetFullPath());
    }

    public bool FileExpired()
    {
        return ExpireAt <= DateTime.Now;
    }

    public FileStream GetStream()
    {
        return File.OpenRead(GetFullPath());
    }
}

/// <summary>The downloaded content files, kept across restarts.</summary>
public class ContentMetaDataStore : OzItemManager<ContentFileMetaData>
{
    static readonly object _sync = new object();
    static ContentMetaDataStore _instance;

    public static ContentMetaDataStore Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        _instance = new ContentMetaDataStore();
                    }
                }
            }
            return _instance;
        }
    }

    private ContentMetaDataStore()
    {
        MakePersistent("AppData", "PBX", "ContentStorage", "contentMeta_");
    }

    public ContentFileMetaData Get(string url)
    {
        return FindItem(url);
    }
}
