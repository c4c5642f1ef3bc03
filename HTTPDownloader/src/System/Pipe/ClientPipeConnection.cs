/*
 * Opens the client end of a named pipe, given by pipe name and server machine, and waits at most
 * one second for a server to accept. Connect turns timeout, I/O and access errors into the
 * exception that Fail builds. TryConnect turns an InterProcessIOException from it into false.
 * Close disposes whatever stream was stored and marks the handle Closed.
 */
using System.IO;
using System.IO.Pipes;

namespace System.Pipe
{
    public sealed class ClientPipeConnection:APipeConnection
    {
        string Server;
        /// <summary>
        /// How long Connect waits for a server to answer, in milliseconds.
        /// </summary>
        const int ConnectTimeout = 1000;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Close()
        {
            // Stream is still null if Connect never succeeded, so the check lets Close run either
            // way.
            if (Stream != null) { Stream.Dispose(); }
            Handle.State = InterProcessConnectionState.Closed;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Connect()
        {
            NamedPipeClientStream client = new NamedPipeClientStream(Server, Name, PipeDirection.InOut);
            try
            {
                client.Connect(ConnectTimeout);
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException || ex is UnauthorizedAccessException)
            {
                // The failed stream was never stored in Stream, so it is disposed here because
                // Close would not reach it.
                client.Dispose();
                throw Fail(string.Format("Pipe {0}: no server answers", Name), ex, false);
            }
            // Stream and state are set only after the connection succeeds.
            Stream = client;
            Handle.State = InterProcessConnectionState.Connected;
        }

        /// <summary>
        /// Returns false where Connect would throw because no server answers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryConnect()
        {
            try
            {
                Connect();
                return true;
            }
            catch (InterProcessIOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Uses "." as the server, which is the local machine in Windows pipe naming.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ClientPipeConnection(string name):this(name, ".")
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ClientPipeConnection(string name, string server)
        {
            Name = name;
            Server = server;
        }
    }
}
