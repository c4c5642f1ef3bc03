/*
 * Serves one named pipe on a single stream that is reused for every client. A caller loops:
 * Connect blocks until a client arrives, then reads and writes, then Disconnect frees the one
 * instance for the next client. Waiting again on a stream that is still connected fails with
 * InvalidOperationException, so Disconnect must come between clients. Close disposes the stream
 * for good. Each failure is rethrown as the exception Fail builds.
 */
using System.IO;
using System.IO.Pipes;

namespace System.Pipe
{
    /// <summary>
    /// Server end of a named pipe. It adds Disconnect alongside Close and Connect.
    /// </summary>
    public sealed class ServerPipeConnection:APipeConnection
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Disconnect()
        {
            // Disconnect ends the current client's session but keeps the server stream, so Connect
            // can wait on it again.
            try
            {
                ((NamedPipeServerStream)Stream).Disconnect();
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
            {
                throw Fail(string.Format("Pipe {0}: disconnect failed", Name), ex, true);
            }
            // The state changes only when the disconnect succeeded.
            Handle.State = InterProcessConnectionState.Disconnected;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Close()
        {
            // There is no null check, since a constructed object always has Stream set: the
            // constructor throws instead of finishing when creation fails.
            Stream.Dispose();
            Handle.State = InterProcessConnectionState.Closed;
        }

        /// <summary>
        /// Waits for a client.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Connect()
        {
            // ObjectDisposedException covers waiting after Close has disposed the stream.
            try
            {
                ((NamedPipeServerStream)Stream).WaitForConnection();
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is ObjectDisposedException)
            {
                throw Fail(string.Format("Pipe {0}: waiting for a client failed", Name), ex, true);
            }
            Handle.State = InterProcessConnectionState.Connected;
        }

        /// <summary>
        /// Forwards to the full constructor with secure set to true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ServerPipeConnection(string name, uint outBuffer, uint inBuffer, int maxReadBytes):this(name, outBuffer, inBuffer, maxReadBytes, true)
        {
        }

        /// <summary>
        /// The buffer sizes are unsigned, while maxReadBytes is a signed int. secure keeps the pipe to
        /// the current user.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ServerPipeConnection(string name, uint outBuffer, uint inBuffer, int maxReadBytes, bool secure)
        {
            Name = name;
            MaxReadBytes = maxReadBytes;
            try
            {
                // One allowed instance means a second server on the same name fails with
                // IOException. The unsigned sizes are cast to int: 4096 stays 4096, while a value
                // above int.MaxValue turns negative. CurrentUserOnly limits clients to the current
                // user's account.
                Stream = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte,
                    secure ? PipeOptions.CurrentUserOnly : PipeOptions.None, (int)inBuffer, (int)outBuffer);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Name was set before the attempt, so the message can include it.
                throw Fail(string.Format("Pipe {0}: cannot be created", Name), ex, false);
            }
        }
    }
}
