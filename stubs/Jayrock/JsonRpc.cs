/*
 * Stand-in for the Jayrock JSON-RPC library, which no registry serves: just what A5Service uses.
 * A service class marks its methods with JsonRpcMethod; the dispatcher takes one JSON-RPC 2.0
 * request text, calls the method by reflection with its positional params converted to the
 * parameter types, and answers with "result" or an "error" object (code and message), echoing the
 * request's id. JSON is read and written with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Jayrock.JsonRpc
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class JsonRpcServiceAttribute : Attribute
    {
        public JsonRpcServiceAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Marks a method that a request may call, under the name given or else its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JsonRpcMethodAttribute : Attribute
    {
        public JsonRpcMethodAttribute(string name = null)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class JsonRpcService
    {
        [JsonRpcMethod("system.listMethods")]
        public string[] SystemListMethods()
        {
            return JsonRpcServices.GetMethods(this).Keys.OrderBy(n => n).ToArray();
        }
    }

    public static class JsonRpcServices
    {
        public static string GetServiceName(JsonRpcService service)
        {
            var type = service.GetType();
            return type.GetCustomAttribute<JsonRpcServiceAttribute>()?.Name ?? type.Name;
        }

        internal static Dictionary<string, MethodInfo> GetMethods(JsonRpcService service)
        {
            return (from m in service.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    let a = m.GetCustomAttribute<JsonRpcMethodAttribute>()
                    where a != null
                    select new { Name = a.Name ?? m.Name, Method = m }).ToDictionary(x => x.Name, x => x.Method);
        }
    }

    public class JsonRpcDispatcher
    {
        private readonly JsonRpcService service;
        private readonly Dictionary<string, MethodInfo> methods;

        public JsonRpcDispatcher(JsonRpcService service)
        {
            this.service = service;
            methods = JsonRpcServices.GetMethods(service);
        }

        /// <summary>
        /// Only calls run in this process are supported: while this is false, every call is refused.
        /// </summary>
        public bool LocalExecution { get; set; }

        public string Process(string request)
        {
            JObject call;
            try
            {
                call = JObject.Parse(request);
            }
            catch (JsonReaderException e)
            {
                return Error(null, -32700, "Parse error: " + e.Message);
            }
            var id = call["id"];
            var name = call.Value<string>("method");
            if (name == null || !methods.TryGetValue(name, out var method))
            {
                return Error(id, -32601, "Method not found: " + name);
            }
            if (!LocalExecution)
            {
                return Error(id, -32603, "Execution is not local");
            }
            var parameters = method.GetParameters();
            var args = call["params"] ?? new JArray();
            if (!(args is JArray positional) || positional.Count != parameters.Length)
            {
                return Error(id, -32602, "Invalid params");
            }
            object[] values;
            try
            {
                values = parameters.Select((p, i) => positional[i].ToObject(p.ParameterType)).ToArray();
            }
            catch (Exception e) when (e is JsonException || e is ArgumentException || e is FormatException || e is OverflowException)
            {
                return Error(id, -32602, "Invalid params: " + e.Message);
            }
            object result;
            try
            {
                result = method.Invoke(service, values);
            }
            catch (TargetInvocationException e)
            {
                return Error(id, -32603, e.InnerException.Message);
            }
            return Reply(id, "result", result == null ? JValue.CreateNull() : JToken.FromObject(result));
        }

        private static string Error(JToken id, int code, string message)
        {
            return Reply(id, "error", new JObject { ["code"] = code, ["message"] = message });
        }

        private static string Reply(JToken id, string member, JToken value)
        {
            return new JObject { ["jsonrpc"] = "2.0", [member] = value, ["id"] = id ?? JValue.CreateNull() }.ToString(Formatting.None);
        }
    }
}
