namespace Ozeki
{
    /// <summary>
    /// How to split a model
    /// </summary>
    public enum OzEnum_AIModelSplitMode
    {
        /// <summary>
        /// No split.
        /// </summary>
        [OzA_NiceTypeName("None")]
        None,
        /// <summary>
        /// Split by layer: spread layers evenly across multiple GPUs if main_gpu is left unspecified, or keeping the model on a single GPU if main_gpu is specified.
        /// </summary>
        [OzA_NiceTypeName("Layers")]
        Layers,
        /// <summary>
        /// Split by rows across multiple GPUs.
        /// </summary>
        [OzA_NiceTypeName("Rows")]
        Rows,
    }
}
