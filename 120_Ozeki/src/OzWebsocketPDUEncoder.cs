/*
 * Frames and unframes single WebSocket text messages by hand, following the RFC 6455 layout.
 * Decode reads a masked client frame and returns its payload as UTF-8. Encode wraps bytes in an
 * unmasked final text frame, the form a server sends.
 */
using System.Linq;
using System.Text;

namespace Ozeki;

public static class OzWebSocketPDUEncoder
{
    public static string Decode(byte[] bytes)
    {
        // The low seven bits of byte 1 are the length code: 126 means a 16-bit length follows and
        // 127 a 64-bit one, which moves the 4-byte mask key to offset 4 or 10. For example, a
        // 5-byte payload gives code 5, the mask at 2 and the data at 6. Everything after the mask
        // is treated as payload.
        long msglen = bytes[1] & 127;
        int indexFirstMask = 2;
        if (msglen == 126)
        {
            indexFirstMask = 4;
        }
        else if (msglen == 127)
        {
            indexFirstMask = 10;
        }

        var keys = bytes.Skip(indexFirstMask).Take(4);
        int indexFirstDataByte = indexFirstMask + 4;

        byte[] decoded = new byte[bytes.Length - indexFirstDataByte];
        for (int i = indexFirstDataByte, j = 0; i < bytes.Length; i++, j++)
        {
            decoded[j] = (byte)(bytes[i] ^ keys.ElementAt(j % 4));
        }
        return Encoding.UTF8.GetString(decoded);
    }

    public static byte[] Encode(string message)
    {
        return Encode(Encoding.UTF8.GetBytes(message));
    }

    public static byte[] Encode(byte[] rawBytes)
    {
        byte[] frame = new byte[10];

        int indexStartRawData;
        long lenght = rawBytes.Length;

        // 0x81 sets the FIN bit and opcode 1, marking a complete text frame.
        frame[0] = 129;
        if (lenght <= 125)
        {
            frame[1] = (byte)lenght;
            indexStartRawData = 2;
        }
        else if (lenght >= 126 && lenght <= 65535)
        {
            // A 300-byte payload is written as 126, then 1 and 44 (1*256 + 44), and the data
            // starts at offset 4.
            frame[1] = 126;
            frame[2] = (byte)((lenght >> 8) & 255);
            frame[3] = (byte)(lenght & 255);
            indexStartRawData = 4;
        }
        else
        {
            frame[1] = 127;
            frame[2] = (byte)((lenght >> 56) & 255);
            frame[3] = (byte)((lenght >> 48) & 255);
            frame[4] = (byte)((lenght >> 40) & 255);
            frame[5] = (byte)((lenght >> 32) & 255);
            frame[6] = (byte)((lenght >> 24) & 255);
            frame[7] = (byte)((lenght >> 16) & 255);
            frame[8] = (byte)((lenght >> 8) & 255);
            frame[9] = (byte)(lenght & 255);

            indexStartRawData = 10;
        }

        byte[] response = new byte[indexStartRawData + lenght];

        int i;
        int reponseIdx = 0;

        //Add the frame bytes to the reponse
        for (i = 0; i < indexStartRawData; i++)
        {
            response[reponseIdx] = frame[i];
            reponseIdx++;
        }

        //Add the data bytes to the response
        for (i = 0; i < lenght; i++)
        {
            response[reponseIdx] = rawBytes[i];
            reponseIdx++;
        }

        return response;
    }
}
