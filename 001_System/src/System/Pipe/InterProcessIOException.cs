namespace System.Pipe
{
    /// <summary>
    /// Records whether the server was available and a numeric error code.
    /// </summary>
    public class InterProcessIOException : Exception
    {
        public bool IsServerAvailable;
        public uint ErrorCode;
    }
    /// <summary>
    /// Adds no members. It lets callers catch named-pipe errors separately.
    /// </summary>
    public class NamedPipeIOException : InterProcessIOException
    { }
}
