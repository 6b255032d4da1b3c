using System.Threading.Tasks;
using JsonRpc.CoreCLR.Client.Models;

namespace JsonRpc.CoreCLR.Client.Interfaces
{
    /// <summary>
    /// Represents a minimal JSON-RPC client allowing for JSON-RPC request messages to be sent. The client assumes the handling of JSON-RPC response messages.
    /// </summary>
    public interface IJsonRpcClient
    {
        /// <summary>
        /// Invokes an object based on the provided method and the provided arguments are going to be passed as the args parameter in the JSON-RPC request message.
        /// </summary>
        /// <typeparam name="T">Type of result.</typeparam>
        /// <param name="method">Method to invoke.</param>
        /// <param name="args">Arguments.</param>
        /// <returns>Task - JsonRpcResponse.</returns>
        Task<JsonRpcResponse<T>> InvokeAsync<T>(string method, object args);

        /// <summary>
        /// Invokes an object based on the provided method and the provided arguments are going to be passed as the args parameter in the JSON-RPC request message.
        /// </summary>
        /// <typeparam name="T">Type of result.</typeparam>
        /// <param name="method">Method to invoke.</param>
        /// <param name="args">Arguments.</param>
        /// <returns>Task - JsonRpcResponse.</returns>
        Task<JsonRpcResponse<T>> InvokeAsync<T>(string method, object[] args);

        /// <summary>
        /// Invokes an object based on a provided JSON-RPC request object.
        /// </summary>
        /// <typeparam name="T">Type of result.</typeparam>
        /// <param name="jsonRpc">JSON-RPC Request object.</param>
        /// <returns>Task - JsonRpcResponse.</returns>
        Task<JsonRpcResponse<T>> InvokeAsync<T>(JsonRpcRequest jsonRpc);
    }    
}
