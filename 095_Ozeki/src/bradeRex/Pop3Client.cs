/*
 * Declares a string callback delegate and the states a POP3 connection can be in.
 */
using System.Security.Cryptography;


namespace bradeRex;

/// <exclude />
public delegate void infoTransferType(string data);

/// <exclude />
public enum Pop3ConnectionStateEnum
{
    None,
    Disconnected,
    Authorization,
    Connected,
    Closed
}
