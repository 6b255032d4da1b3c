using System;
using JsonRpc.CoreCLR.Client.Interfaces;

namespace JsonRpc.CoreCLR.Client.Helpers
{
    /// <summary>
    /// Generate ID based on a GUID string.
    /// </summary>
    public class GuidIdGenerator : IIdGenerator
    {
        /// <summary>
        /// Generates the ID for a request/response.
        /// </summary>
        /// <returns>The generate identifier.</returns>
        public String GenerateId()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
