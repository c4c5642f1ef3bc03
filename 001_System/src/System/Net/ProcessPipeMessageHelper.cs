using System.Collections.Generic;
using System.Pipe;
using System.Runtime.CompilerServices;

namespace System.Net
{
    /// <summary>
    /// Static entry point for the process. The static constructor creates the server helper before
    /// any member here is used.
    /// </summary>
    internal static class ProcessPipeMessageHelper
    {
        private static bool isEnabled;
        private static ProcessPipeMessageSHelper processPipeServer;

        /// <summary>
        /// The getter always returns true and the setter discards its value, so a failure in the
        /// static constructor does not show here.
        /// </summary>
        internal static bool IsEnabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => true;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { }
        }

        #region Process Pipe Message
        /// <summary>
        /// The getter always yields null and the setter discards the value assigned to it.
        /// </summary>
        private static ProcessPipeMessageSHelper _ProcessPipeServer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => null;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ProcessPipeMessageHelper()
        {
            // Any exception from creating the server is swallowed, so it never makes type
            // initialization fail.
            try
            {
                _ProcessPipeServer = new ProcessPipeMessageSHelper();
                IsEnabled = true;
            }
            catch { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddMessageDispatchFunc(int processId, Func<ProcessPipeMessageArgs, string> dispatchFunc)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RemoveMessageDispatchFunc(int processId)
        {
        }

        /// <summary>
        /// Always sets backMsg to null and returns true. Neither the process id nor the message is
        /// consulted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool SendPipeMessage(int processId, ProcessPipeMessageArgs sendDatas, out string backMsg)
        {
            backMsg = null;
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Server-side helper. Its handler dictionary is keyed by process id.
    /// </summary>
    internal class ProcessPipeMessageSHelper
    {
        private string pipeSid;
        internal string PipeSid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => null;
        }
        private Dictionary<int, Func<ProcessPipeMessageArgs, string>> dicProcessPipeMessageHandlers;

        /// <summary>
        /// pipeSid is optional. The static helper constructs this with none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ProcessPipeMessageSHelper(string pipeSid = null)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ServiceStateView(string msg)
        {
        }

        #region Handlers
        /// <summary>
        /// Returns null for any request.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string MessageDispatch(string request)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void AddMessageDispatchFunc(int processId, Func<ProcessPipeMessageArgs, string> dispatchFunc)
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void RemoveMessageDispatchFunc(int processId)
        {
        }
        #endregion
    }

    /// <summary>
    /// Client-side counterpart. Unlike the server helper, its constructor requires a pipe sid.
    /// </summary>
    internal class ProcessPipeMessageCHelper
    {
        private string pipeSid;
        internal string PipeSid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ProcessPipeMessageCHelper(string pipeSid)
        {
        }

        /// <summary>
        /// Always sets backMsg to null and returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool SendData(string msgStr, out string backMsg)
        {
            backMsg = null;
            return true;
        }
    }

    /// <summary>
    /// Command message made of process and thread ids, a command name and its argument list.
    /// </summary>
    internal class ProcessPipeMessageArgs
    {
        private int processId, threadId;
        private string cmdName;
        private string[] args;

        #region Properties
        /// <summary>
        /// In all four properties, getters yield 0 or null and setters discard the value.
        /// </summary>
        internal int ProcessId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 0;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }
        internal int ThreadId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 0;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }
        internal string CmdName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => null;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }
        internal string[] Args
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => null;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { }
        }
        #endregion

        /// <summary>
        /// Both parameters are optional, so the parameterless form is valid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ProcessPipeMessageArgs(string argsStr = null, bool isAutoFill = false)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string ToStringEx2()
        {
            return null;
        }
    }
}
