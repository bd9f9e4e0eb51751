/*
 * Accepts clients on a named pipe on one background listener thread. It reads each client's whole
 * stream as UTF-8 text and passes it to StringMessageReceived on that thread. Start creates the
 * cancellation source and the thread. Close cancels, waits for the thread to end, and makes Start
 * usable again. PipeName must be set before Start, because the thread name and every pipe instance
 * read it. Clients are served one after another, so a client that keeps its end open delays the
 * next.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace MediaSuite.Core
{
    /// <summary>
    /// Listens on a named pipe on a background thread, one client after another, and raises
    /// StringMessageReceived on that thread with all the text each client sent.
    /// </summary>
    public class NamedPipesServer
    {
        private const string PIPE_PREFIX = @"\\.\pipe\";

        public delegate void StringMessageReceivedHandler(NamedPipesServer.Client client, string message);

        public event StringMessageReceivedHandler StringMessageReceived;

        /// <summary>
        /// One connected sender.
        /// </summary>
        public class Client
        {
        }

        private string m_pipeName;
        private Thread m_thread;
        private CancellationTokenSource m_cancel;

        /// <summary>
        /// Takes the bare name or the Win32 form \\.\pipe\name.
        /// </summary>
        public string PipeName
        {
            get
            {
                return this.m_pipeName;
            }
            set
            {
                // For example, "\\.\pipe\media" is stored as "media". The prefix test ignores
                // case, and null passes through unchanged.
                this.m_pipeName = (value != null && value.StartsWith(PIPE_PREFIX, StringComparison.OrdinalIgnoreCase)) ? value.Substring(PIPE_PREFIX.Length) : value;
            }
        }

        public void Start()
        {
            // A second Start while the listener is running does nothing.
            if (this.m_thread != null)
            {
                return;
            }
            this.m_cancel = new CancellationTokenSource();
            this.m_thread = new Thread(this.Listen) { IsBackground = true, Name = "NamedPipesServer " + this.m_pipeName };
            this.m_thread.Start(this.m_cancel.Token);
        }

        public void Close()
        {
            if (this.m_thread == null)
            {
                return;
            }
            this.m_cancel.Cancel();
            // Cancelling aborts the pending wait or read, which ends Listen through
            // OperationCanceledException. Join then returns, and the source can be disposed.
            this.m_thread.Join();
            this.m_thread = null;
            this.m_cancel.Dispose();
        }

        private NamedPipeServerStream CreatePipe()
        {
            // The pipe is in-only and byte-mode, allows as many server instances as the system
            // does, and is asynchronous so the waits can be cancelled.
            return new NamedPipeServerStream(this.m_pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        private void Listen(object state)
        {
            CancellationToken token = (CancellationToken)state;
            // The next instance is made before a client is served, so a client that connects
            // meanwhile waits for it rather than being dropped with the served one.
            NamedPipeServerStream next = this.CreatePipe();
            try
            {
                while (!token.IsCancellationRequested)
                {
                    using (NamedPipeServerStream pipe = next)
                    {
                        pipe.WaitForConnectionAsync(token).GetAwaiter().GetResult();
                        // Reassigning next here means the using block disposes the served pipe
                        // while the finally disposes only the fresh one.
                        next = this.CreatePipe();
                        string message;
                        try
                        {
                            using (StreamReader reader = new StreamReader(pipe, Encoding.UTF8))
                            {
                                // The read runs until the client closes its end, so one message is
                                // everything one connection sent.
                                message = reader.ReadToEndAsync(token).GetAwaiter().GetResult();
                            }
                        }
                        catch (IOException ex)
                        {
                            Logger.WriteLine(ex);
                            // A read failure drops only that client. The loop goes on with the
                            // instance already created.
                            continue;
                        }
                        // The handler is copied to a local so an unsubscribe between the check and
                        // the call cannot leave it null. Each message gets a new Client, which
                        // carries no data.
                        StringMessageReceivedHandler handler = this.StringMessageReceived;
                        if (handler != null)
                        {
                            handler(new Client(), message);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (IOException ex)
            {
                // A pipe error outside a read, for example while waiting or creating an instance,
                // ends listening. Start will not restart it, because m_thread stays set until
                // Close.
                Logger.WriteLine(ex);
            }
            finally
            {
                // This disposes the instance that was pending when the loop ended.
                next.Dispose();
            }
        }
    }
}
