namespace System.Pipe
{
    /// <summary>
    /// Records whether the server was available and a numeric error code.
    /// </summary>
    public class InterProcessIOException : Exception
    {
        public bool IsServerAvailable;
        public uint ErrorCode;

        public InterProcessIOException(string message, Exception innerException) : base(message, innerException) { }
    }
    /// <summary>
    /// Adds only its constructor. It lets callers catch named-pipe errors separately.
    /// </summary>
    public class NamedPipeIOException : InterProcessIOException
    {
        public NamedPipeIOException(string message, Exception innerException) : base(message, innerException) { }
    }
}
