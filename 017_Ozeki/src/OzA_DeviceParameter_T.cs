/*
 * Fixed table row that documents the "t" transaction counter parameter, with all four columns set
 * in the constructor.
 */
namespace Ozeki
{
	public class OzA_DeviceParameter_T : OzA_DeviceParameter
	{
        public OzA_DeviceParameter_T()
        {
            this.Parameter = "t";
            this.Type = "Byte";
            // The 0-255 range matches a byte counter that wraps to 0 after 255, as
            // OzP_LineTransport's TransactionIDOut does.
            this.Value = "0-255";
            this.Functionality = @"It is a counter to identify the command sequence plus the response and event sequence too.
                            Two 't'-s are increased parallely. The first 't' counts the commands
                            while the second 't' counts the responses and events. The 't'-s are increased from 0 to 255 then from 0 again.";
        }
	}
}
