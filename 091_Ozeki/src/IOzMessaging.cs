namespace Ozeki
{
    /// <summary>
    /// Interface for messaging.
    /// </summary>
    public interface IOzMessaging
    {
        /// <summary>
        /// The method for sending data.
        /// </summary>
        /// <param name="data">Byte array data.</param>
        /// <param name="transferReferenceIDorErrorMessage">Return the transfer reference or error message,</param>
        /// <returns>Returns the result of the sending.</returns>
        OzProcResult SendData(object data, out string transferReferenceIDorErrorMessage);

        /// <summary>
        /// On event "Sending Data.
        /// </summary>
        event EventHandler<OzPDUTransferEventArgs> OnSubmittingData;

        /// <summary>
        /// On event "Sending Successful".
        /// </summary>
        event EventHandler<OzPDUTransferEventArgs> OnSubmitSuccessful;

        /// <summary>
        /// On event "Sending failed".
        /// </summary>
        event EventHandler<OzPDUTransferEventArgs> OnSubmitFailed;

        /// <summary>
        /// On event "Delivery succesful."
        /// </summary>
        event EventHandler<OzPDUTransferEventArgs> OnDeliverySuccessful;

        /// <summary>
        /// On event "Delivery failed."
        /// </summary>
        event EventHandler<OzPDUTransferEventArgs> OnDeliveryFailed;

        /// <summary>
        /// On event "Data received."
        /// </summary>
        event EventHandler<OzPDUTransferEventArgs> OnDataReceived;
    }
}
