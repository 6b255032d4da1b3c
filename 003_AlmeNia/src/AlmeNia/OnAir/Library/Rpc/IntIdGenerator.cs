/*
 * Produces request ids "1", "2", and so on from one static counter that all instances share.
 * Interlocked keeps ids distinct under concurrent calls.
 */
using JsonRpc.CoreCLR.Client.Interfaces;
using System.Threading;

namespace AlmeNia.OnAir.Library.Rpc
{
    public class IntIdGenerator : IIdGenerator
    {
        private static int counterId = 0;

        public string GenerateId()
        {
            return Interlocked.Increment(ref counterId).ToString();
        }
    }
}
