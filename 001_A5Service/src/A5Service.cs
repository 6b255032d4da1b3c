/*
 * Exposes an A5RpcService as a JSON-RPC endpoint on a named pipe, run as a Windows service.
 * OnStart builds the dispatcher around the RPC object and logs the method names it lists, then
 * starts the pipe server with its message handler attached. Each received message goes through the
 * dispatcher, and the JSON it returns is passed to the message's callback. OnStop stops the pipe
 * and flushes the log. TestStartupAndStop runs the same start and stop sequence from a console.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using Jayrock.JsonRpc;
using Microsoft.Win32;

namespace A5Service
{
    public class A5Service : ServiceBase
    {
        
        PipeServer pipeServer;
        const string A5_PIPE_NAME = "onairpipe";
        A5RpcService _rpcService;
        JsonRpcDispatcher _rpcDispatcher;
        
        public A5Service()
        {
            InitializeComponent();
            new Log();
            Log.Info("A5Service ctor");

        }
        protected override void OnStart(string[] args)
        {
            Log.Info("A5Service OnStart");
            _rpcService = new A5RpcService();
            string serviceName = JsonRpcServices.GetServiceName(_rpcService);
            _rpcDispatcher = new JsonRpcDispatcher(_rpcService);
            _rpcDispatcher.LocalExecution = true;
            Log.Info("Registering service " + serviceName);
            Log.Info("-------");
            foreach (string d in _rpcService.SystemListMethods()) {
                Log.Info(d);
            }
            Log.Info("-------");
            pipeServer = new PipeServer(A5_PIPE_NAME);
            pipeServer.MessageReceivedEvent += PipeServer_MessageReceivedEvent;
            pipeServer.Start();


        }

        private void PipeServer_MessageReceivedEvent(object sender, MessageReceivedEventArgs e)
        {
            Log.Debug("Rcv:" + e.Message);
            // The dispatcher is built before the pipe server starts, so every message gets a reply.
            if (_rpcDispatcher!=null) {
                string response = _rpcDispatcher.Process(e.Message);
                // Without a callback the request still runs through the dispatcher, but no reply
                // is sent or logged.
                if (e.Callback!=null) {
                    e.Callback.Invoke(response);
                    Log.Debug("Reply:" + response);
                }
            }
        }

        protected override void OnStop()
        {
            pipeServer.Stop();
            Log.Flush();
           
        }
       
        public void TestStartupAndStop(string[] args)
        {
            Log.Debug(ServiceName + " starting...");
            this.OnStart(args);
            Log.Debug(ServiceName + " started. Press enter key to stop.");
            // Blocks the console thread until Enter is pressed, while pipe messages are handled
            // through the event.
            Console.ReadLine();
            Log.Debug(ServiceName + " stopping...");
            this.OnStop();
            Log.Debug(ServiceName + " stopped");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "A5Service";
        }

        #endregion
    }
}
