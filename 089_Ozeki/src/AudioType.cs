/*
 * Byte-sized audio format choices, each labeled through OzA_NiceTypeName.
 */
namespace Ozeki;

public enum AudioType : byte
{
    [OzA_NiceTypeName("Mp3")]
    MP3 = 0,
    [OzA_NiceTypeName("Wav")]
    WAV,
    [OzA_NiceTypeName("Ogg")]
    OGG
}
