namespace Ozeki
{
    public class OzHardwareIDVolumeSerialNumberBase : OzHardwareID
    {
        /// <summary>
        /// Sealed with an empty setter, so this family always reports letter K.
        /// </summary>
        public override sealed OzHardwareIDLetter BetuKod { get { return OzHardwareIDLetter.K; } protected set { } }
    }
}
