/*
 * Stand-in for the parent program that starts HTTPDownloader; that program is not part of this
 * project. It starts HTTPDownloader with the options it is given plus -ppid of its own id, prints
 * the child's output, and answers the child's Web403Forbidden_Sync by sending back the fresh
 * address given on its own command line.
 * Usage: ParentProcess <HTTPDownloader> <fresh address> <HTTPDownloader options>
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;

ProcessStartInfo start = new ProcessStartInfo(args[0]) { RedirectStandardOutput = true };
for (int i = 2; i < args.Length; i++) { start.ArgumentList.Add(args[i]); }
start.ArgumentList.Add("-ppid");
start.ArgumentList.Add(Environment.ProcessId.ToString());
if (!ProcessPipeMessageHelper.IsEnabled) { Console.WriteLine("parent: the pipe server did not start"); }
using Process child = Process.Start(start);
ProcessPipeMessageHelper.AddMessageDispatchFunc(child.Id, msg =>
{
    if (msg.CmdName == "Web403Forbidden_Sync")
    {
        // The child marks the refresh pending only once this reply is in, so the address follows a moment later.
        new Thread(() =>
        {
            Thread.Sleep(200);
            ProcessPipeMessageArgs fresh = new ProcessPipeMessageArgs(null, true) { CmdName = "Web403Forbidden_Sync", Args = new[] { args[1] } };
            bool isSent = ProcessPipeMessageHelper.SendPipeMessage(child.Id, fresh, out _);
            Console.WriteLine("parent: fresh address {0}", isSent ? "sent" : "not taken");
        }).Start();
    }
    return "OK";
});
string line;
while ((line = child.StandardOutput.ReadLine()) != null) { Console.WriteLine(line); }
child.WaitForExit();
return child.ExitCode;
