using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Pipe;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;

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
        /// True once the static constructor has started this process's server; false when that
        /// failed.
        /// </summary>
        internal static bool IsEnabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => isEnabled;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { isEnabled = value; }
        }

        #region Process Pipe Message
        /// <summary>
        /// This process's server, listening on the pipe named from its process id.
        /// </summary>
        private static ProcessPipeMessageSHelper _ProcessPipeServer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => processPipeServer;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { processPipeServer = value; }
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
            _ProcessPipeServer.AddMessageDispatchFunc(processId, dispatchFunc);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RemoveMessageDispatchFunc(int processId)
        {
            _ProcessPipeServer.RemoveMessageDispatchFunc(processId);
        }

        /// <summary>
        /// Sends the message to the server of the process processId and gives back its answer.
        /// Returns false when no server answers there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool SendPipeMessage(int processId, ProcessPipeMessageArgs sendDatas, out string backMsg)
        {
            return new ProcessPipeMessageCHelper(GetPipeSid(processId)).SendData(sendDatas.ToStringEx2(), out backMsg);
        }

        /// <summary>
        /// The name of the pipe that the process processId listens on.
        /// </summary>
        internal static string GetPipeSid(int processId)
        {
            return "ProcessPipeMessage_" + processId;
        }
        #endregion
    }

    /// <summary>
    /// Server-side helper. Its handler dictionary is keyed by process id.
    /// </summary>
    internal class ProcessPipeMessageSHelper
    {
        /// <summary>
        /// The longest request that the server reads.
        /// </summary>
        private const int MaxRequestBytes = 1024 * 1024;
        private string pipeSid;
        internal string PipeSid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => pipeSid;
        }
        private Dictionary<int, Func<ProcessPipeMessageArgs, string>> dicProcessPipeMessageHandlers;
        private ServerPipeConnection server;

        /// <summary>
        /// pipeSid is optional. The static helper constructs this with none, and the pipe is named
        /// from this process's id. The server answers one client at a time on a background thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ProcessPipeMessageSHelper(string pipeSid = null)
        {
            this.pipeSid = pipeSid ?? ProcessPipeMessageHelper.GetPipeSid(Environment.ProcessId);
            dicProcessPipeMessageHandlers = new Dictionary<int, Func<ProcessPipeMessageArgs, string>>();
            server = new ServerPipeConnection(this.pipeSid, 4096, 4096, MaxRequestBytes);
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (true)
            {
                try
                {
                    server.Connect();
                }
                catch (InterProcessIOException ex)
                {
                    ServiceStateView(ex.Message);
                    return;
                }
                try
                {
                    server.Write(MessageDispatch(server.Read()));
                }
                catch (Exception ex)
                {
                    ServiceStateView(ex.Message);
                }
                try
                {
                    server.Disconnect();
                }
                catch (InterProcessIOException ex)
                {
                    ServiceStateView(ex.Message);
                }
            }
        }

        /// <summary>
        /// Standard output is the downloader's channel to its parent, so this goes to debug output
        /// only.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ServiceStateView(string msg)
        {
            Debug.WriteLine(string.Format("{0}: {1}", pipeSid, msg));
        }

        #region Handlers
        /// <summary>
        /// Returns what the function registered for the request's ProcessId returns, or null when
        /// none is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string MessageDispatch(string request)
        {
            ProcessPipeMessageArgs msgArgs = new ProcessPipeMessageArgs(request);
            Func<ProcessPipeMessageArgs, string> dispatchFunc;
            lock (dicProcessPipeMessageHandlers)
            {
                if (!dicProcessPipeMessageHandlers.TryGetValue(msgArgs.ProcessId, out dispatchFunc)) { return null; }
            }
            return dispatchFunc(msgArgs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void AddMessageDispatchFunc(int processId, Func<ProcessPipeMessageArgs, string> dispatchFunc)
        {
            lock (dicProcessPipeMessageHandlers) { dicProcessPipeMessageHandlers[processId] = dispatchFunc; }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void RemoveMessageDispatchFunc(int processId)
        {
            lock (dicProcessPipeMessageHandlers) { dicProcessPipeMessageHandlers.Remove(processId); }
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
            get => pipeSid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ProcessPipeMessageCHelper(string pipeSid)
        {
            this.pipeSid = pipeSid;
        }

        /// <summary>
        /// Connects, writes msgStr and reads the answer into backMsg. Returns false, with backMsg
        /// null, when no server answers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool SendData(string msgStr, out string backMsg)
        {
            backMsg = null;
            ClientPipeConnection client = new ClientPipeConnection(pipeSid);
            if (!client.TryConnect()) { return false; }
            try
            {
                client.Write(msgStr);
                backMsg = client.Read();
                return true;
            }
            finally
            {
                client.Close();
            }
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
        internal int ProcessId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => processId;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { processId = value; }
        }
        internal int ThreadId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => threadId;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { threadId = value; }
        }
        internal string CmdName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => cmdName;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { cmdName = value; }
        }
        internal string[] Args
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => args;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { args = value; }
        }
        #endregion

        /// <summary>
        /// Both parameters are optional, so the parameterless form is valid. argsStr is read from the
        /// form that ToStringEx2 writes; isAutoFill sets the calling process and thread ids.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ProcessPipeMessageArgs(string argsStr = null, bool isAutoFill = false)
        {
            if (argsStr != null)
            {
                using (JsonDocument doc = JsonDocument.Parse(argsStr))
                {
                    JsonElement root = doc.RootElement;
                    processId = root[0].GetInt32();
                    threadId = root[1].GetInt32();
                    cmdName = root[2].GetString();
                    args = root[3].ValueKind == JsonValueKind.Null ? null : root[3].EnumerateArray().Select(e => e.GetString()).ToArray();
                }
            }
            if (isAutoFill)
            {
                processId = Environment.ProcessId;
                threadId = Environment.CurrentManagedThreadId;
            }
        }

        /// <summary>
        /// Writes the four fields as one JSON array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string ToStringEx2()
        {
            return JsonSerializer.Serialize(new object[] { processId, threadId, cmdName, args });
        }
    }
}
