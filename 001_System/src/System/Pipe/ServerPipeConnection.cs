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
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Close()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Connect()
        {
        }

        /// <summary>
        /// Forwards to the full constructor with secure set to true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ServerPipeConnection(string name, uint outBuffer, uint inBuffer, int maxReadBytes):this(name, outBuffer, inBuffer, maxReadBytes, true)
        {
        }

        /// <summary>
        /// The buffer sizes are unsigned, while maxReadBytes is a signed int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ServerPipeConnection(string name, uint outBuffer, uint inBuffer, int maxReadBytes, bool secure)
        {
        }
    }
}
