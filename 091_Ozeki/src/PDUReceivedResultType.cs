/*
 * Signed-byte outcome codes after a PDU arrives: DoNothing is 0, SendToLayerAbove 1,
 * InvalidDataReceived 2.
 */
namespace Ozeki;

public enum PDUReceivedResultType : sbyte {
    DoNothing,
    SendToLayerAbove,
    InvalidDataReceived
}
