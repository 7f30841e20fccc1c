using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using log4net;

namespace MellaLor.Utilities.Helpers
{
    /// <summary>
    /// Hands a large text from one process to another outside the bus: the sender serves the
    /// text on a named pipe called after a fresh id and sends only the id; the receiver connects
    /// with that id and reads the text to its end. Each pipe serves one reader, then closes.
    /// </summary>
    public static class NamedPipeManager
    {
        private const int ConnectTimeoutMilliseconds = 60000;
        private const int ChunkSize = 64 * 1024;
        private static readonly Encoding TextEncoding = new UTF8Encoding(false);

        /// <summary>Serves the text on the pipe in the background and returns at once.</summary>
        public static Task NamedPipeServerSendMessage(string pipeId, string message, ILog logger)
        {
            return Serve(pipeId, logger, stream =>
            {
                var bytes = TextEncoding.GetBytes(message ?? string.Empty);
                stream.Write(bytes, 0, bytes.Length);
            });
        }

        /// <summary>As NamedPipeServerSendMessage, but serves the content of a stream (the agent's
        /// calendar cache hands one over), copied piece by piece and then closed.</summary>
        public static Task NamedPipeServerSendMessageStream(string pipeId, Stream message, ILog logger)
        {
            return Serve(pipeId, logger, stream =>
            {
                if (message != null)
                {
                    using (message)
                    {
                        message.CopyTo(stream, ChunkSize);
                    }
                }
            });
        }

        /// <summary>Connects to the pipe with this id and reads its whole text.</summary>
        public static string NamedPipeClientRecieveMessage(string pipeId, ILog logger)
        {
            using (var client = new NamedPipeClientStream(".", pipeId, PipeDirection.In))
            {
                client.Connect(ConnectTimeoutMilliseconds);
                using (var reader = new StreamReader(client, TextEncoding))
                {
                    var text = reader.ReadToEnd();
                    if (logger != null)
                        logger.DebugFormat("Received {0} characters from pipe {1}.", text.Length, pipeId);
                    return text;
                }
            }
        }

        private static Task Serve(string pipeId, ILog logger, Action<Stream> write)
        {
            // The pipe exists before this returns, so a reader told the id right after finds it.
            var server = new NamedPipeServerStream(pipeId, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            return Task.Run(() =>
            {
                using (server)
                {
                    try
                    {
                        if (!server.WaitForConnectionAsync().Wait(ConnectTimeoutMilliseconds))
                        {
                            if (logger != null)
                                logger.WarnFormat("No reader connected to pipe {0}.", pipeId);
                            return;
                        }
                        write(server);
                        server.Flush();
                        // Windows drops unread pipe data at close; elsewhere the data stays readable.
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                            server.WaitForPipeDrain();
                    }
                    catch (Exception ex)
                    {
                        if (logger != null)
                            logger.Error(string.Format("Sending on pipe {0} failed.", pipeId), ex);
                    }
                }
            });
        }
    }
}
