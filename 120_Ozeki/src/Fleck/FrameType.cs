/*
 * Opcode values of WebSocket frames, one byte each, as the WebSocket protocol defines them.
 */
namespace Fleck
{
    public enum FrameType : byte
    {
        Continuation = 0x0,
        Text = 0x1,
        Binary = 0x2,
        Close = 0x8,
        Ping = 0x9,
        Pong = 0xa
    }

}
