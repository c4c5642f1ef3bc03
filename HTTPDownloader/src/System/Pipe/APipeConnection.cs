using System.IO;
using System.IO.Pipes;
using System.Text;

namespace System.Pipe
{
    /// <summary>
    /// State of a connection, kept in PipeHandle.State.
    /// </summary>
    public enum InterProcessConnectionState
    {
        NotSet,
        Connected,
        Disconnected,
        Closed,
        Error
    }

    /// <summary>
    /// Base of the client and server ends of a named pipe, built on System.IO.Pipes. A message goes
    /// over the pipe as its byte length in four bytes (-1 for null) followed by its UTF-8 bytes.
    /// </summary>
    public abstract class APipeConnection
    {
        protected PipeStream Stream;
        protected PipeHandle Handle = new PipeHandle();
        protected string Name;
        /// <summary>
        /// The longest message that one Read accepts.
        /// </summary>
        protected int MaxReadBytes = int.MaxValue;

        public abstract void Connect();
        public abstract void Close();

        public string Read()
        {
            int length = BitConverter.ToInt32(ReadBytes(4), 0);
            if (length < 0) { return null; }
            if (length > MaxReadBytes)
            {
                throw Fail(string.Format("Pipe {0}: a message of {1} bytes is over the limit of {2}", Name, length, MaxReadBytes), null, true);
            }
            return Encoding.UTF8.GetString(ReadBytes(length));
        }

        public void Write(string text)
        {
            byte[] body = text == null ? new byte[0] : Encoding.UTF8.GetBytes(text);
            try
            {
                Stream.Write(BitConverter.GetBytes(text == null ? -1 : body.Length), 0, 4);
                Stream.Write(body, 0, body.Length);
                Stream.Flush();
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
            {
                throw Fail(string.Format("Pipe {0}: write failed", Name), ex, true);
            }
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            try
            {
                Stream.ReadExactly(buffer, 0, count);
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
            {
                throw Fail(string.Format("Pipe {0}: read failed", Name), ex, true);
            }
            return buffer;
        }

        protected NamedPipeIOException Fail(string message, Exception inner, bool isServerAvailable)
        {
            Handle.State = InterProcessConnectionState.Error;
            return new NamedPipeIOException(message, inner) { IsServerAvailable = isServerAvailable, ErrorCode = (uint)(inner == null ? 0 : inner.HResult) };
        }
    }
}
