/*
 * Declares a store of submit registrations found and removed by submit reference string, where
 * TryAdd also returns the registration already held and an error message.
 */
using Ozeki.Base;

namespace Ozeki
{
    public interface IOzRouterDeliveryReport_DataSet
    {
        void RegisterForCleanup();

        void StartLoad();

        void WaitForLoadToComplete();

        bool TryAdd(OzSubmitRegistration regToAdd, out OzSubmitRegistration regInDataSet, out string errorMessage);

        OzSubmitRegistration Find(string submitReference);

        void Remove(string submitReference);

        /// <summary>
        /// The registrations held, for the submit references page.
        /// </summary>
        OzGPC GUI();
    }
}
