/*
 * Speaks JSON-RPC to the local service over the named pipe "onairpipe". Start connects with
 * retries. Each InvokeAsync then checks the method name, assigns an id, writes the serialized
 * request and reads one reply into a typed response. The single pipe stream is created once in the
 * constructor and carries every request; Stop disposes it.
 */
using JsonRpc.CoreCLR.Client.Interfaces;
using JsonRpc.CoreCLR.Client.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using NLog;
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AlmeNia.OnAir.Library.Rpc
{
    public class JsonRpcClient
    {
        private const string A5_PIPE_NAME = "onairpipe";
        private NamedPipeClientStream npClient;
        private readonly IIdGenerator _idGenerator;
        private bool pipeIsConnected = false;
        public JsonRpcClient()
        {
            _idGenerator = new IntIdGenerator();
            // "." names the local machine, and InOut lets one stream carry both requests and
            // replies.
            npClient = new NamedPipeClientStream(".", A5_PIPE_NAME, PipeDirection.InOut);
            
        }
        public void Start()
        {
            // The loop runs until the pipe connects or ten attempts have failed. Each failure
            // costs up to 50 ms of connect wait plus a 250 ms sleep, so giving up takes about
            // three seconds.
            int trials_count= 10;
            int count_try = 0;
            do
            {
                try
                {
                    npClient.Connect(50);

                    pipeIsConnected = npClient.IsConnected;

                }
                catch (Exception e)
                {
                    Log.Error("JsonRcpClient:Start:" + e.ToString());
                    count_try++;
                    Thread.Sleep(250);
                }

            } while (count_try < trials_count && !pipeIsConnected);
            // Start never throws when it cannot connect, and this line is logged either way;
            // callers learn the outcome from IsPipeConnected.
            Log.Info("JsonRcpClient:Start");
        }

        public bool IsPipeConnected()
        {
            return pipeIsConnected;
        }

        public void Stop()
        {
            npClient.Dispose();
        }

        public static bool IsSystemMethod(string method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // True for names that start with "rpc." in any letter case, such as "RPC.ping", which
            // JSON-RPC 2.0 reserves for system methods. "rpc" alone is false because at least four
            // characters are needed.
            return method.Length >= 4 &&
                   method[3] == '.' &&
                 (method[0] == 'r' || method[0] == 'R') &&
                 (method[1] == 'p' || method[1] == 'P') &&
                 (method[2] == 'c' || method[2] == 'C');
        }

        /// <summary>
        /// Wraps a single object as Params. CallMethod passes an object[], so its calls reach the
        /// array overload instead.
        /// </summary>
        public async Task<JsonRpcResponse<T>> InvokeAsync<T>(string method, object arg)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (arg == null)
            {
                throw new ArgumentNullException("arg");
            }

            if (IsSystemMethod(method))
            {
                throw new ArgumentException("Invalid method was invoked ", "method");
            }

            JsonRpcRequest request = new JsonRpcRequest() { Method = method, Params = arg };
            return await this.InvokeAsync<T>(request).ConfigureAwait(false);
        }

        public async Task<JsonRpcResponse<T>> InvokeAsync<T>(string method, object[] args)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            if (IsSystemMethod(method))
            {
                throw new ArgumentException("Invalid method was invoked ", "method");
            }

            // The array serializes as positional params; for example, two arguments become ["x",
            // 3].
            JsonRpcRequest request = new JsonRpcRequest() { Method = method, Params = args };
            return await this.InvokeAsync<T>(request).ConfigureAwait(false);
        }

        public async Task<JsonRpcResponse<T>> InvokeAsync<T>(JsonRpcRequest jsonRpc)
        {
            JsonRpcResponse<T> jsonRpcResponse = null;

            // A null request sends nothing and returns a null response.
            if (jsonRpc != null)
            {
                this.GenerateRequestId(jsonRpc);

                jsonRpcResponse = await SendJsonRpcRequestAsync<T>(jsonRpc).ConfigureAwait(false);
            }

            return jsonRpcResponse;
        }

        private async Task<JsonRpcResponse<T>> SendJsonRpcRequestAsync<T>(JsonRpcRequest request)
        {
            JsonRpcResponse<T> jsonRpcResponse = null;

            string responseMsg = string.Empty;
            try
            {
                string json = JsonConvert.SerializeObject(request);
                Byte[] tData = Encoding.UTF8.GetBytes(json);

                // Write and Read block, so this method finishes synchronously and only wraps its
                // result in a task.
                npClient.Write(tData, 0, tData.Length);

                // The reply is read as one whole JSON value, however many reads of the pipe it
                // takes, and nothing past it. Zero bytes, as when the pipe is closed, leaves the
                // response null.
                var reader = new JsonTextReader(new StreamReader(npClient, Encoding.UTF8, false, 512, true)) { DateParseHandling = DateParseHandling.None };
                if (reader.Read())
                {
                    responseMsg = JToken.ReadFrom(reader).ToString(Formatting.None);
                    if (!string.IsNullOrEmpty(responseMsg))
                    {
                        jsonRpcResponse = DeserializeResponse<T>(request.Method, responseMsg);
                    }
                }
            }
            catch(Exception e)
            {
                Log.Error("SendJsonRpcRequestAsync" + e.ToString());
                // The error is logged and rethrown; an InvalidOperationException reaches
                // CallMethod's handler, which stops the client.
                throw e;
            }
            return await Task.FromResult(jsonRpcResponse);
        }

        private static JsonRpcResponse<T> DeserializeResponse<T>(string rpcMethod, string rpcStringResponse)
        {
            var response = JsonConvert.DeserializeObject<JsonRpcResponse<T>>(rpcStringResponse);
            // DeserializeObject returns null for input such as "null". That case becomes an
            // InvalidOperationException naming the method and the reply.
            if (response == null)
            {
                throw new InvalidOperationException("Invalid response:" + rpcMethod +"<-"+rpcStringResponse);
            }

            return response;
        }

        private void GenerateRequestId(JsonRpcRequest jsonRpc)
        {
            // Notifications get no id and an id the caller set is kept; otherwise the next counter
            // value is used.
            if (!jsonRpc.IsNotification && jsonRpc.Id == null && _idGenerator != null)
            {
                jsonRpc.Id = _idGenerator.GenerateId();
            }
        }
    }
}
