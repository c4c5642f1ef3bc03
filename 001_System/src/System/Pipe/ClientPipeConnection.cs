namespace System.Pipe
{
    public sealed class ClientPipeConnection:APipeConnection
    {
        string Server;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Close()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Connect()
        {
        }

        /// <summary>
        /// Always returns true, whereas Connect returns nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryConnect()
        {
            return true;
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
        }
    }
}
