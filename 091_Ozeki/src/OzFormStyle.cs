namespace Ozeki
{
    /// <summary>Form style.</summary>
    public enum OzFormStyle : byte
    {
        /// <summary>Full form.</summary>
        FullForm = 0,

        /// <summary>Partial form.</summary>
        PartialForm = 1,

        /// <summary>Full form without no header.</summary>
        FullFormWithoutHeader = 2
    }
}
