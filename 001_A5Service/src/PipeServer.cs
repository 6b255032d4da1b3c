using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace A5Service
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public string Message { get; set; }

        /// <summary>
        /// Writes the reply back to the client that sent the message.
        /// </summary>
        public Action<string> Callback { get; set; }
    }

    /// <summary>
    /// Serves one client at a time on a named pipe. Each read is one request, raised as
    /// MessageReceivedEvent; when the client goes, the server waits for the next one.
    /// </summary>
    public class PipeServer
    {
        private readonly string pipeName;
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();
        private NamedPipeServerStream pipe;
        private Thread thread;

        public event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;

        public PipeServer(string name)
        {
            pipeName = name;
        }

        public void Start()
        {
            thread = new Thread(Serve) { IsBackground = true, Name = pipeName };
            thread.Start();
        }

        public void Stop()
        {
            stopping.Cancel();
            pipe?.Dispose();
            thread?.Join(2000);
        }

        private void Serve()
        {
            var buffer = new byte[65536];
            while (!stopping.IsCancellationRequested)
            {
                try
                {
                    using (pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        pipe.WaitForConnectionAsync(stopping.Token).Wait();
                        var connection = pipe;
                        int count;
                        while ((count = connection.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            MessageReceivedEvent?.Invoke(this, new MessageReceivedEventArgs
                            {
                                Message = Encoding.UTF8.GetString(buffer, 0, count),
                                Callback = reply =>
                                {
                                    var data = Encoding.UTF8.GetBytes(reply);
                                    connection.Write(data, 0, data.Length);
                                    connection.Flush();
                                }
                            });
                        }
                    }
                }
                catch (Exception e)
                {
                    if (!stopping.IsCancellationRequested)
                    {
                        Log.Error("PipeServer: " + e.Message);
                        stopping.Token.WaitHandle.WaitOne(250);
                    }
                }
            }
        }
    }
}
