/*
 * Pairs a raw pipe handle with its connection state; the int constructors set the handle, and the
 * one-argument form sets State to NotSet.
 */
namespace System.Pipe
{
    public sealed class PipeHandle
    {
        public IntPtr Handle;
        public InterProcessConnectionState State;

        /// <summary>
        /// 管道句柄
        /// </summary>
        /// <param name="hnd">管道句柄</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PipeHandle(int hnd) : this(hnd, InterProcessConnectionState.NotSet) { }

        /// <summary>
        /// 管道句柄
        /// </summary>
        /// <param name="hnd">管道句柄</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PipeHandle(int hnd, InterProcessConnectionState state)
        {
            // On a 64-bit process the int is sign-extended to pointer width.
            Handle = (IntPtr)hnd;
            State = state;
        }

        /// <summary>
        /// Leaves Handle zero and State at its enum's default value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PipeHandle() {}
    }
}
