/*
 * Asynchronous RPC contract for the service: a connection test, a state query, and paired activate
 * and deactivate calls for each system change.
 */
using System;
using System.Threading.Tasks;

namespace AlmeNia.OnAir.Library.Rpc
{
    interface IA5Service
    {
        //For testing the connection RPC connection to the Service
        Task<bool> HelloA5(string message);

        //Action handlers
        Task<bool> GetDisableTicksActivationState();
        Task<bool> ActivateDisableTicks();
        Task<bool> DeactivateDisableTicks();
        Task<Int32> ActivateProcessSchedule();
        /// <summary>
        /// DeactivateProcessSchedule takes a previous priority value, and the network adapter calls
        /// return an int instead of a bool.
        /// </summary>
        Task<bool> DeactivateProcessSchedule(int previousPriorityValue);
        Task<bool> ActivateFastBoot();
        Task<bool> DeactivateFastBoot();
        Task<Int32> EnableNetworkAdapter(string interfaceName);
        Task<Int32> DisableNetworkAdapter(string interfaceName);
        Task<bool> ActivateUsbPower();
        Task<bool> DeactivateUsbPower();

    }
}
