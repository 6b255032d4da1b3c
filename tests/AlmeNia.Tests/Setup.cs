using AlmeNia.OnAir.Library;
using AlmeNia.OnAir.Library.Persist;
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
    }
}
