using System;
using Newtonsoft.Json;

namespace JsonRpc.CoreCLR.Client.Models
{
    /// <summary>
    /// JSON-RPC request object.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonRpcRequest
    {
        /// <summary>
        /// Gets or sets whether this request is just a notification, and 
        /// doesn't require a response from the remote end.
        /// </summary>
        /// <value><c>true</c> if this request is a notification request; otherwise, <c>false</c>.</value>
        public Boolean IsNotification
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the JSON-RPC version string. It's always "2.0".
        /// </summary>
        /// <value>The json rpc version string.</value>
        [JsonProperty(PropertyName = "jsonrpc")]
        public String JsonRpc
        {
            get { return "2.0"; }
        }

        /// <summary>
        /// Gets or sets the request method.
        /// </summary>
        [JsonProperty(PropertyName = "method")]
        public String Method
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the request parameters.
        /// </summary>
        [JsonProperty(PropertyName = "params")]
        public Object Params
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the request identifier.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public String Id
        {
            get;
            set;
        }
    }
}
