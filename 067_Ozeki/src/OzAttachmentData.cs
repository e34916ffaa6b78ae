/*
 * Data contract for one message attachment, which OzMessageEx builds from and turns back into
 * FILE_MESSAGE control parameters.
 */
namespace Ozeki;

[System.Runtime.Serialization.DataContract]
internal class OzAttachmentData {
    [System.Runtime.Serialization.DataMember]
    public string? NiceName;

    [System.Runtime.Serialization.DataMember]
    public string? StoredName;

    [System.Runtime.Serialization.DataMember]
    public string? EncryptionKey;

    [System.Runtime.Serialization.DataMember]
    public long Size;
}
