using System;

namespace CyneTra
{
    /// <summary>
    /// Carries the error a translator met, for its error event.
    /// </summary>
    public class OzTranslatorErrorEventArgs : EventArgs
    {
        public string ErrorMessage;
        public Exception Exception;

        public OzTranslatorErrorEventArgs(string errorMessage, Exception exception = null)
        {
            ErrorMessage = errorMessage;
            Exception = exception;
        }
    }
}
