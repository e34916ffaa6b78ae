namespace Ozeki
{
    public class OzHardwareIDVideoCardBase : OzHardwareID
    {
        /// <summary>
        /// Sealed with an empty setter, so this family always reports letter V.
        /// </summary>
        public override sealed OzHardwareIDLetter BetuKod { get { return OzHardwareIDLetter.V; } protected set { } }
    }
}
