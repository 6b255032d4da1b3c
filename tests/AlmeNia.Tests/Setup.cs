using AlmeNia.OnAir.Library;
using AlmeNia.OnAir.Library.Persist;
using AlmeNia.OnAir.Library.Rpc;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlmeNia.Tests
{
    /// <summary>
    /// Opens persistence as the App does, with APPDATA in a folder of the tests' own.
    /// </summary>
    public static class Setup
    {
        static Setup()
        {
            var appData = Path.Combine(Path.GetTempPath(), "AlmeNia.Tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(appData);
            Environment.SetEnvironmentVariable("APPDATA", appData);
            new Log();
            Locator.Persistence.Init();
        }

        public static Persistence Persistence => Locator.Persistence;

        private static readonly Lazy<JsonRpcClient> client = new Lazy<JsonRpcClient>(() =>
        {
            new ConsoleService().Start();
            var rpc = new JsonRpcClient();
            rpc.Start();
            Locator.A5ClientService.SetJsonRpcClient(rpc);
            return rpc;
        });

        /// <summary>
        /// The service started by its OnStart, and the library's client joined to it as the App joins them.
        /// </summary>
        public static JsonRpcClient Client => client.Value;

        private class ConsoleService : A5Service.A5Service
        {
            public void Start() => OnStart(new string[0]);
        }
    }
}
