/*
 * Base for typed RPC proxies: derived classes pass their own member name and arguments to
 * CallMethod, which runs the call on the shared JsonRpcClient and unwraps the result.
 */
using JsonRpc.CoreCLR.Client.Models;
using NLog;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace AlmeNia.OnAir.Library.Rpc
{
    public abstract class ClientRpc
    {
        protected ClientRpc()
        {}

        protected JsonRpcClient JsonClient { get; set; }

        protected async Task<T> CallMethod<T>(string methodName, params object[] pms)
        {
            try
            {
                JsonRpcResponse<T> response = await JsonClient.InvokeAsync<T>(methodName, pms).ConfigureAwait(false);
                return response.Result;
            }
            catch (InvalidOperationException e)
            {
                // An InvalidOperationException, such as an unparsable reply or an unconnected
                // pipe, disposes the pipe through Stop before it is rethrown. Other exceptions
                // pass through and leave the pipe open.
                Log.Error("CallMethod exception:"+e.Message);
                JsonClient.Stop();
                throw e;
            }
        }
        protected static string GetCurrentMethod([CallerMemberName] string callerName = "")
        {
            return callerName;
        }
    }
}
