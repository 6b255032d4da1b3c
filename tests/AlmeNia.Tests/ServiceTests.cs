/*
 * Calls the service that Setup starts in this process, both through the client library over its
 * pipe and straight through a JsonRpcDispatcher built here. The calls cover hello, the info and
 * priority of a process, fast boot, errors and long replies, and the rejection of bad requests.
 * Hiberboot reads HiberbootEnabled and gives null if the Power key is missing. Tests compare it as
 * a boxed value, so 0 means fast boot has been turned off and 1 means it has been restored.
 */
using AlmeNia.OnAir.Library;
using AlmeNia.OnAir.Library.Optimizers;
using Jayrock.JsonRpc;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace AlmeNia.Tests
{
    public class ServiceTests
    {
        internal static object Hiberboot() =>
            Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Power")?.GetValue("HiberbootEnabled");

        [Fact]
        public async Task HelloA5IsAnswered()
        {
            Assert.True(Setup.Client.IsPipeConnected());
            Assert.True(await Locator.A5ClientService.HelloA5("tests"));
        }

        [Fact]
        public async Task ProcessInfoAndPriorityOfAStartedProcess()
        {
            _ = Setup.Client;
            // A real process that lives long enough is needed as a target. The finally block kills
            // it even when an assertion fails.
            using (var process = Process.Start("sleep", "30"))
            {
                try
                {
                    var info = await Locator.A5ClientService.GetElevatedAppInfo(0, (uint)process.Id);
                    Assert.True(info.Success);
                    Assert.Equal("sleep", info.ProcessName);

                    // Priority is set by image name with its extension, while ProcessName above
                    // has none.
                    Assert.True(await Locator.A5ClientService.SetProcessHighPriority("sleep.exe"));
                    process.Refresh();
                    Assert.Equal(ProcessPriorityClass.High, process.PriorityClass);
                    // The test expects the revert to return the process to Normal, its class at
                    // start.
                    Assert.True(await Locator.A5ClientService.RevertAllProcessessPriority());
                    process.Refresh();
                    Assert.Equal(ProcessPriorityClass.Normal, process.PriorityClass);
                }
                finally
                {
                    process.Kill();
                }
            }
        }

        [Fact]
        public async Task FastBootChangesHiberbootDirectlyAndThroughTheOptimizer()
        {
            _ = Setup.Client;
            Assert.True(await Locator.A5ClientService.ActivateFastBoot());
            Assert.Equal(0, Hiberboot());
            Assert.True(await Locator.A5ClientService.DeactivateFastBoot());
            Assert.Equal(1, Hiberboot());

            var fastBoot = Locator.OptViewModel.ListOptimizers.OfType<FastBoot>().Single();
            // Going through the optimizer also records a FastBoot entry, and both Deactivate and
            // ResetDefault remove it and set the value back to 1.
            Assert.True(fastBoot.Activate());
            Assert.Equal(0, Hiberboot());
            Assert.NotNull(Setup.Persistence.ReadEntry("FastBoot"));
            Assert.True(fastBoot.Deactivate());
            Assert.Equal(1, Hiberboot());
            Assert.Null(Setup.Persistence.ReadEntry("FastBoot"));

            Assert.True(fastBoot.Activate());
            Assert.True(fastBoot.ResetDefault());
            Assert.Equal(1, Hiberboot());
            Assert.Null(Setup.Persistence.ReadEntry("FastBoot"));
        }

        [Fact]
        public async Task UnknownMethodGetsAnErrorReply()
        {
            var response = await Setup.Client.InvokeAsync<bool>("NoSuchMethod", new object[0]);
            // -32601 is the dispatcher's code for a method that isn't found.
            Assert.Equal(-32601, response.Error.Code);
            // A reply longer than one 512-byte read is read whole, and the next reply is its own.
            var name = "NoSuchMethod" + new string('x', 600);
            response = await Setup.Client.InvokeAsync<bool>(name, new object[0]);
            Assert.EndsWith(name, response.Error.Message);
            Assert.True(await Locator.A5ClientService.HelloA5("after the error"));
        }

        [Fact]
        public void DispatcherRejectsBadRequestsAndEchoesTheId()
        {
            // LocalExecution must be true, or the dispatcher refuses every call with -32603.
            var dispatcher = new JsonRpcDispatcher(new A5Service.A5RpcService()) { LocalExecution = true };
            JObject Call(string request) => JObject.Parse(dispatcher.Process(request));

            // Text that isn't JSON fails to parse, so the reply carries -32700 and a null id.
            Assert.Equal(-32700, (int)Call("not json")["error"]["code"]);
            // HelloA5 takes one parameter, so an empty params array fails the count check with
            // -32602. The string id "7" is echoed back as a string.
            var badParams = Call("{\"jsonrpc\":\"2.0\",\"method\":\"HelloA5\",\"params\":[],\"id\":\"7\"}");
            Assert.Equal(-32602, (int)badParams["error"]["code"]);
            Assert.Equal("7", (string)badParams["id"]);
            // Converting "x" to the method's parameter type fails here, which gives -32602 again.
            var wrongType = Call("{\"jsonrpc\":\"2.0\",\"method\":\"DeactivateProcessSchedule\",\"params\":[\"x\"],\"id\":8}");
            Assert.Equal(-32602, (int)wrongType["error"]["code"]);
            var ok = Call("{\"jsonrpc\":\"2.0\",\"method\":\"HelloA5\",\"params\":[\"t\"],\"id\":9}");
            Assert.True((bool)ok["result"]);
            // A numeric id comes back as a number.
            Assert.Equal(9, (int)ok["id"]);

            dispatcher.LocalExecution = false;
            Assert.NotNull(Call("{\"jsonrpc\":\"2.0\",\"method\":\"HelloA5\",\"params\":[\"t\"],\"id\":10}")["error"]);
        }
    }
}
