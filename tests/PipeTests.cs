/*
 * Covers the pipe messaging between HTTPDownloader and the process named by its -ppid option. The
 * cases are message args surviving serialization, a send to a process with no pipe server, a 403
 * answer refreshed with an address sent back by the test process, and -synch ending the downloader
 * once that process is gone. In the 403 test the test process registers a dispatch function for
 * the child's id, replies to the request, and sends the new address from another thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    public class PipeTests
    {
        [Fact]
        public void MessageArgsRoundTripKeepsEveryField()
        {
            ProcessPipeMessageArgs sent = new ProcessPipeMessageArgs(null, true)
            {
                CmdName = "Web403Forbidden_Sync",
                Args = new[] { "http://127.0.0.1/a b?c=\"d\",[e]&f=\\中文\r\n", "", null }
            };

            ProcessPipeMessageArgs read = new ProcessPipeMessageArgs(sent.ToStringEx2());

            Assert.Equal(Environment.ProcessId, read.ProcessId);
            Assert.Equal(sent.ThreadId, read.ThreadId);
            Assert.Equal(sent.CmdName, read.CmdName);
            Assert.Equal(sent.Args, read.Args);
            // Args left unset reads back as null rather than as an empty array.
            Assert.Null(new ProcessPipeMessageArgs(new ProcessPipeMessageArgs().ToStringEx2()).Args);
        }

        [Fact]
        public void SendPipeMessageToProcessWithoutServerReturnsFalse()
        {
            int processId;
            // The id of a process that has already exited, so no pipe server should be listening
            // under it.
            using (Process gone = Process.Start("true")) { gone.WaitForExit(); processId = gone.Id; }

            Assert.False(ProcessPipeMessageHelper.SendPipeMessage(processId, new ProcessPipeMessageArgs(null, true), out string backMsg));
            Assert.Null(backMsg);
        }

        /// <summary>
        /// The test process plays the parent: the address answers 403, the child asks for a fresh
        /// one over the pipe, and the parent sends it back a moment after its reply.
        /// </summary>
        [Fact]
        public void Forbidden403IsFinishedFromParentsFreshAddress()
        {
            byte[] body = Downloader.Body(100000);
            string path = Downloader.TempFile();
            ProcessPipeMessageArgs asked = null;
            bool isSent = false;
            Assert.True(ProcessPipeMessageHelper.IsEnabled);
            TestServer server = null;
            using (server = new TestServer((stream, index) =>
            {
                if (server.Requests[index].Contains("/old")) { TestServer.Write(stream, "HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n", body, 0, 0); }
                else { server.Serve(stream, index, body); }
            }))
            using (Process child = Downloader.Start("-url", server.Prefix + "old", "-path", path, "-ppid", Environment.ProcessId.ToString()))
            {
                ProcessPipeMessageHelper.AddMessageDispatchFunc(child.Id, msg =>
                {
                    asked = msg;
                    // The reply has to reach the child before the address is sent, so it goes from
                    // a new thread after a short wait instead of from inside the dispatch
                    // function.
                    new Thread(() =>
                    {
                        Thread.Sleep(200);
                        ProcessPipeMessageArgs fresh = new ProcessPipeMessageArgs(null, true) { CmdName = "Web403Forbidden_Sync", Args = new[] { server.Prefix + "new" } };
                        isSent = ProcessPipeMessageHelper.SendPipeMessage(child.Id, fresh, out _);
                    }).Start();
                    return "OK";
                });
                // Reading all output before waiting keeps the child from blocking on a full output
                // pipe.
                string output = child.StandardOutput.ReadToEnd();
                child.WaitForExit();
                ProcessPipeMessageHelper.RemoveMessageDispatchFunc(child.Id);

                Assert.Contains("(403) Forbidden", output);
                Assert.Equal("Web403Forbidden_Sync", asked.CmdName);
                Assert.Equal(child.Id, asked.ProcessId);
                Assert.True(isSent);
                // The last request went to the fresh address, and the saved file matches the whole
                // body.
                Assert.Contains("/new", server.Requests[^1]);
                Assert.Equal(body, File.ReadAllBytes(path));
            }
        }

        [Fact]
        public void SynchEndsDownloaderWhenParentEnds()
        {
            // A listener that never accepts, so the download gets no answer.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                using (Process parent = Process.Start("sleep", "60"))
                using (Process child = Downloader.Start("-url", string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)silent.LocalEndpoint).Port),
                    "-path", Downloader.TempFile(), "-ft", "1", "-ppid", parent.Id.ToString(), "-synch"))
                {
                    // The child is still running after two seconds, so its later exit comes from
                    // the parent ending.
                    Assert.False(child.WaitForExit(2000));
                    parent.Kill();
                    parent.WaitForExit();

                    Assert.True(child.WaitForExit(10000));
                }
            }
            finally
            {
                silent.Stop();
            }
        }
    }
}
