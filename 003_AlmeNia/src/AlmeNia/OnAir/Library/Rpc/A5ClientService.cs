/*
 * Exposes each service operation as a typed async method that sends its own name and arguments
 * through the inherited CallMethod to the client set by SetJsonRpcClient. Every method except
 * GetElevatedAppInfo returns the service's result unchanged; that one turns a pipe-delimited
 * string into a ProcessRecMarshall. SetJsonRpcClient must run before any call, because JsonClient
 * starts out null. All awaits use ConfigureAwait(false), so continuations do not resume on the
 * caller's synchronization context.
 */
using AlmeNia.OnAir.Library.Optimizers.Models;
using NLog;
using System;
using System.Threading.Tasks;
using static NLog.LogManager;

namespace AlmeNia.OnAir.Library.Rpc
{
    public class A5ClientService : ClientRpc, IA5Service
    {
        public A5ClientService(){}

        /// <summary>
        /// This client is shared by every call. If its pipe is not connected, the first write
        /// fails, and CallMethod then stops the client and rethrows.
        /// </summary>
        public void SetJsonRpcClient(JsonRpcClient client)
        {
            this.JsonClient = client;
        }

        public async Task<bool> HelloA5(string message)
        {
            // GetCurrentMethod resolves to "HelloA5" here, so the method name sent is this
            // method's own name, and renaming a method changes what the service is asked to run.
            return await CallMethod<bool>(GetCurrentMethod(), message).ConfigureAwait(false);
        }

        public async Task<bool> GetDisableTicksActivationState()
        {
            return await CallMethod<bool>(GetCurrentMethod()).ConfigureAwait(false);
        }

        public async Task<bool> ActivateDisableTicks()
        {
            return await CallMethod<bool>(GetCurrentMethod()).ConfigureAwait(false);
        }

        public async Task<bool> DeactivateDisableTicks()
        {
            return await CallMethod<bool>(GetCurrentMethod()).ConfigureAwait(false);
        }

        public async Task<int> ActivateProcessSchedule()
        {
            return await CallMethod<int>(GetCurrentMethod()).ConfigureAwait(false);
        }

        public async Task<bool> DeactivateProcessSchedule(int previousPriorityValue)
        {
            return await CallMethod<bool>(GetCurrentMethod(),previousPriorityValue).ConfigureAwait(false);
        }
        public async Task<bool> ActivateFastBoot()
        {
            return await CallMethod<bool>(GetCurrentMethod()).ConfigureAwait(false);
        }

        public async Task<bool> DeactivateFastBoot()
        {
            return await CallMethod<bool>(GetCurrentMethod()).ConfigureAwait(false);
        }

        /// <summary>
        /// The interface name is sent as the only positional parameter, and the service's int comes
        /// back uninterpreted.
        /// </summary>
        public async Task<int> EnableNetworkAdapter(string interfaceName)
        {
            return await CallMethod<int>(GetCurrentMethod(), interfaceName).ConfigureAwait(false);
        }

        public async Task<int> DisableNetworkAdapter(string interfaceName)
        {
            return await CallMethod<int>(GetCurrentMethod(), interfaceName).ConfigureAwait(false);
        }

        public async Task<bool> ActivateUsbPower()
        {
            return await CallMethod<bool>(GetCurrentMethod()).ConfigureAwait(false);
        }

        public async Task<bool> DeactivateUsbPower()
        {
            return await CallMethod<bool>(GetCurrentMethod()).ConfigureAwait(false);
        }

        public async Task<ProcessRecMarshall> GetElevatedAppInfo(long hWnd, uint procId)
        {
            // The arguments go as positional params [hWnd, procId], and the reply is a single
            // string rather than an object.
            string elevatedProcessInfo = await CallMethod<string>(GetCurrentMethod(), hWnd, procId).ConfigureAwait(false);

            bool isSuccess = false;
            string processName = string.Empty;
            string fullPath = string.Empty;
            string friendlyName = string.Empty;
            bool isUwp= false;
            // A null or empty reply, or one without exactly five fields, keeps the defaults, so
            // the result reports Success false with empty strings.
            if(!string.IsNullOrEmpty(elevatedProcessInfo))
            {
                // For example, "True|app.exe|path|App|False" gives Success true, ProcessName
                // "app.exe", FullPath "path", FriendlyName "App" and IsUwp false. A '|' inside any
                // field changes the count and drops the whole reply.
                string[] values = elevatedProcessInfo.Split('|');
                if(values.Length==5)
                {
                    // Convert.ToBoolean accepts only true or false text, in any case, and
                    // otherwise throws FormatException, which nothing here catches.
                    isSuccess=Convert.ToBoolean(values[0]);
                    processName=values[1];
                    fullPath=values[2];
                    friendlyName = values[3];
                    isUwp = Convert.ToBoolean(values[4]);
                }
            }

            return new ProcessRecMarshall() { Success = isSuccess, ProcessName = processName, FullPath = fullPath, FriendlyName=friendlyName, IsUwp= isUwp };
        }

        public async Task<bool> CloseElevatedWindow(long hWnd)
        {
            return await CallMethod<bool>(GetCurrentMethod(), hWnd).ConfigureAwait(false);
        }

        public async Task<bool> SetProcessHighPriority(string processName)
        {
            return await CallMethod<bool>(GetCurrentMethod(), processName).ConfigureAwait(false);
        }

        public async Task<bool> RevertAllProcessessPriority()
        {
            return await CallMethod<bool>(GetCurrentMethod()).ConfigureAwait(false);
        }
    }
}
