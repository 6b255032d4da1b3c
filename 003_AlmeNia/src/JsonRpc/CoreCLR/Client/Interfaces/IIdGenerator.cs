namespace JsonRpc.CoreCLR.Client.Interfaces
{
    /// <summary>
    /// Represents a minimal IdGenerator contract.
    /// </summary>
    public interface IIdGenerator
    {
        /// <summary>
        /// Generates an Id which can be used for example to act as a reference between JSON-RPC request and response messages.
        /// </summary>
        /// <remarks>Collisions can of course occur.</remarks>
        string GenerateId();
    }
}
