using System;
using Newtonsoft.Json;

namespace JsonRpc.CoreCLR.Client.Models
{
    /// <summary>
    /// Underlying exception in case of the JSON-RPC communication went wrong.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonRpcException
    {
        /// <summary>
        /// Error code.
        /// </summary>
        [JsonProperty(PropertyName = "code")]
        public Int32 Code
        {
            get;
            set;
        }

        /// <summary>
        /// Error message.
        /// </summary>
        [JsonProperty(PropertyName = "message")]
        public String Message
        {
            get;
            set;
        }

        /// <summary>
        /// Extended error data.
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public Object Data
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonRpc.CoreCLR.Client.Models.JsonRpcException"/> class.
        /// </summary>
        /// <param name="code">The error code that has occurred.</param>
        /// <param name="message">The error message text.</param>
        /// <param name="data">The extended error data.</param>
        public JsonRpcException(Int32 code, String message, Object data)
        {
            Code = code;
            Message = message;
            Data = data;
        }
    }
}
