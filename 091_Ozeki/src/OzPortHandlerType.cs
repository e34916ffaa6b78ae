/*
 * Port handler role, Client (0) or Server (1), each with its display name.
 */
namespace Ozeki;

public enum OzPortHandlerType : byte {

    [OzA_NiceTypeName("Client")] Client,

    [OzA_NiceTypeName("Server")] Server

}
