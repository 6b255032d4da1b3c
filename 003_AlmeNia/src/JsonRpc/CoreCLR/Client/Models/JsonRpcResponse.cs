using System;
using Newtonsoft.Json;

namespace JsonRpc.CoreCLR.Client.Models
{
    /// <summary>
    /// JSON-RPC response object.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonRpcResponse
    {
        /// <summary>
        /// Gets the JSON-RPC version string. It's always "2.0".
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore,
                      PropertyName = "jsonrpc")]
        public String JsonRpc
        {
            get { return "2.0"; }
        }

        /// <summary>
        /// Gets or sets the result of the method execitution.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore,
                      PropertyName = "result")]
        public Object Result
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the error instance if the JSON-RPC service returned with one.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore,
                      PropertyName = "error")]
        public JsonRpcException Error
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the response identifier. This must be the same that was associated
        /// with the original JSON-RPC request.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public Object Id
        {
            get;
            set;
        }
    }

    /// <summary>
    /// JSON-RPC response object with response data type.
    /// </summary>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonRpcResponse<T>
    {
        /// <summary>
        /// Gets the JSON-RPC version string. It's always "2.0".
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore,
                      PropertyName = "jsonrpc")]
        public String JsonRpc
        {
            get { return "2.0"; }
        }

        /// <summary>
        /// Gets or sets the result of the method execitution.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore,
                      PropertyName = "result")]
        public T Result
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the error instance if the JSON-RPC service returned with one.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore,
                      PropertyName = "error")]
        public JsonRpcException Error
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the response identifier. This must be the same that was associated
        /// with the original JSON-RPC request.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public Object Id
        {
            get;
            set;
        }
    }
}
