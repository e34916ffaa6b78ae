namespace bradeRex
{
    public class ozEmailBodyPart
    {
        public string contentType;
        /// <summary>
        /// The parsed component this part came from, with its remaining header values.
        /// </summary>
        public string rawData; // The original content of the body. For encoded messages this is encoded.
        public string decodedData; // Decoded content of the body. For encoded messages this is decoded.
        public ozPop3Component details;
    }
}
