/*
 * Runs a command-line downloader that fetches one URL into a file, retrying on failure and
 * reporting progress as text lines on standard output. Main parses the arguments into
 * RunSettingsEntity, limits the process to some of the processors, installs certificate checking
 * and a pipe handler for a parent process, then calls WebDownEvritroCustom.DownloadFile in a retry
 * loop. Progress events pass through a one-second throttle before they are printed. When an
 * attempt fails with HTTP 403 and a parent is present, the loop asks the parent for a new address.
 * It then waits until ProcessPipeDispatcher stores the address in RunSettingsEntity.Url and clears
 * the shared DownUrlUpdateStatus flag. A background thread can end the process once the parent
 * exits.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace HTTPDownloader
{
    class Program
    {
        /// <summary>
        /// Shared by Main and ProcessPipeDispatcher: 1 means a new address was requested from the
        /// parent and the retry loop is waiting, and 0 means no request is pending. While it stays
        /// 1, further 403 failures send no new request.
        /// </summary>
        private static int DownUrlUpdateStatus = 0;
        /// <summary>
        /// Counts the address requests sent since the saved file last changed length; Main stops
        /// asking once it reaches 3.
        /// </summary>
        private static int UpdateDownUrlCount = 0;
        /// <summary>
        /// Set just before the first attempt and never reset, so the printed speed and time cover
        /// all retries together.
        /// </summary>
        private static DateTime _StartTime = DateTime.MinValue;
        /// <summary>
        /// Time of the last printed progress line; MinValue makes the first event always print.
        /// </summary>
        private static DateTime _LastNoticeTime = DateTime.MinValue;
        static void Main(string[] args)
        {
            try
            {
                #region 分析解析命令行参数
                try
                {
                    // Parse failures are printed and startup goes on with whatever settings were
                    // set, so an empty Url or SavePath is caught later by the checks below.
                    RunSettingsEntity.Initialize(args);
                }
                catch (Exception ex) { try { PrintMsgHelper.WriteLine(string.Format("异常:{0}", ex.Message)); } catch { } }
                #endregion

                #region 设置CPU亲近性

                try
                {
                    Process objProcess = Process.GetCurrentProcess();
                    if (objProcess != null)
                    {
                        // ProcessorAffinity is a bitmask with one bit per logical processor, and
                        // each branch allows fewer processors than its threshold. For example,
                        // with 8 processors 0x3f sets bits 0 to 5, so the process runs on six of
                        // them. Below 4 processors the affinity is left unchanged.
                        int ProcessorCount = System.Environment.ProcessorCount;
                        if (ProcessorCount >= 32)
                        {
                            objProcess.ProcessorAffinity = (IntPtr)0xffffff;
                        }
                        else if (ProcessorCount >= 28)
                        {
                            objProcess.ProcessorAffinity = (IntPtr)0x1fffff;
                        }
                        else if (ProcessorCount >= 24)
                        {
                            objProcess.ProcessorAffinity = (IntPtr)0x3ffff;
                        }
                        else if (ProcessorCount >= 16)
                        {
                            objProcess.ProcessorAffinity = (IntPtr)0xfff;
                        }
                        else if (ProcessorCount >= 12)
                        {
                            objProcess.ProcessorAffinity = (IntPtr)0x1ff;
                        }
                        else if (ProcessorCount >= 8)
                        {
                            objProcess.ProcessorAffinity = (IntPtr)0x3f;
                        }
                        else if (ProcessorCount >= 4)
                        {
                            objProcess.ProcessorAffinity = (IntPtr)0x7;
                        }

                    }
                }
                catch (Exception ex)
                {
                    // A failure to set affinity is only reported; the download still runs.
                    PrintMsgHelper.WriteLine(string.Format("设置CPU亲近性异常：{0}", ex.Message));
                }
                #endregion

                #region 服务器证书验证
                // Registered before any download starts, so it is in place for the first request;
                // a rejected certificate surfaces as a failed attempt in the retry loop.
                ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(RemoteCertificateValidate);
                #endregion

                #region 接收管道消息处理器
                try
                {
                    // The handler is registered only when a parent process id was given, matching
                    // the ParentProcessId check on the 403 refresh below.
                    if (RunSettingsEntity.ParentProcessId > 0 && ProcessPipeMessageHelper.IsEnabled)
                    {
                        ProcessPipeMessageHelper.AddMessageDispatchFunc(RunSettingsEntity.ParentProcessId, ProcessPipeDispatcher);
                    }
                }
                catch (Exception ex) { try { PrintMsgHelper.WriteLine(string.Format("异常:{0}", ex.Message)); } catch { } }
                #endregion

                #region 输出版本号
                try
                {
                    // Only the Major and Minor parts of the assembly version are printed.
                    Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                    PrintMsgHelper.WriteLine(string.Format("版本:CoreFuns v{0}.{1}", ver.Major, ver.Minor));
                    PrintMsgHelper.WriteLine("作者:示例开发者/示例工作室");
                }
                catch (Exception ex) { try { PrintMsgHelper.WriteLine(string.Format("异常:{0}", ex.Message)); } catch { } }
                #endregion

                PrintMsgHelper.WriteLine("");

                // The thread is a background thread, so it does not keep the process alive after
                // Main returns.
                if (RunSettingsEntity.IsProcessSynchEnabled)
                {
                    if (_ProcessSynchThreadStart == null) { _ProcessSynchThreadStart = new ThreadStart(_ProcessSynchThreadFun); }
                    Thread thrd = new Thread(_ProcessSynchThreadStart) { IsBackground = true };
                    thrd.Start();
                }

                bool isDownloaded = false;
                if (!string.IsNullOrEmpty(RunSettingsEntity.Url))
                {
                    if (!string.IsNullOrEmpty(RunSettingsEntity.SavePath))
                    {
                        _StartTime = DateTime.Now;
                        // One instance serves all attempts, and the progress handler stays
                        // attached across retries.
                        WebDownEvritroCustom lsWdsc = new WebDownEvritroCustom();
                        lsWdsc.IsRealTimeStream = RunSettingsEntity.IsRealTimeStream;
                        lsWdsc.DownloadProgressChanged += new H2DownloadProgressChangedEventHandler(lsWdsc_DownloadProgressChanged);
                        // Holds the saved file's length as of the last reset. It stays 0 while the
                        // file is missing, because FileInfo.Length then throws and the empty catch
                        // keeps the old value, and it is read again on each attempt until it is
                        // positive.
                        long lLastLen = 0;
                        // When FaultTolerance is 0 or less the loop body never runs, and the
                        // download counts as failed below.
                        for (int iFaultTolerance = 0; iFaultTolerance < RunSettingsEntity.FaultTolerance; iFaultTolerance++)
                        {
                            try
                            {
                                if (lLastLen <= 0) { lLastLen = new FileInfo(RunSettingsEntity.SavePath).Length; }
                            }
                            catch { }
                            try
                            {
                                // Url is read again on each attempt, so an address stored by
                                // ProcessPipeDispatcher takes effect on the next try; the last
                                // argument is false only on the first attempt.
                                lsWdsc.DownloadFile(RunSettingsEntity.Url, RunSettingsEntity.SavePath, iFaultTolerance > 0);
                                isDownloaded = true;
                                break;
                            }
                            catch (Exception exw)
                            {
                                try
                                {
                                    // If the failed attempt changed the file length, the attempt
                                    // counter and the 403 allowance are reset, so a download that
                                    // keeps growing keeps retrying past FaultTolerance. Example
                                    // with FaultTolerance 3: the counter is set to 0, the wait is
                                    // 1 s, and the loop increment makes it 1. Two more attempts
                                    // without growth are then allowed before the loop ends.
                                    long lNewLen = new FileInfo(RunSettingsEntity.SavePath).Length;
                                    if (lNewLen > 0)
                                    {
                                        if (lLastLen != lNewLen)
                                        {
                                            //重置
                                            iFaultTolerance = 0;
                                            lLastLen = lNewLen;
                                            DownUrlUpdateStatus = 0;
                                            UpdateDownUrlCount = 0;
                                        }
                                    }
                                }
                                catch { }
                                PrintMsgHelper.WriteLine(string.Format("异常:{0}", exw.Message));
                                try
                                {
                                    // The 403 is recognised from the exception message text. An
                                    // address is requested only when none is pending, a parent
                                    // exists and fewer than 3 requests were made since the file
                                    // last grew.
                                    if (exw is WebException && exw.Message.IndexOf("(403) Forbidden") >= 0 && DownUrlUpdateStatus == 0
                                        && RunSettingsEntity.ParentProcessId > 0 && UpdateDownUrlCount < 3)
                                    {
                                        //在地址上签名相关的地方更新。下载地址需要更新
                                        ProcessPipeMessageArgs pA = new ProcessPipeMessageArgs(null, true) { CmdName = "Web403Forbidden_Sync" };
                                        string strResponse = null;
                                        // The new address is not taken from strResponse here; it
                                        // arrives through ProcessPipeDispatcher, which sets Url
                                        // and clears DownUrlUpdateStatus.
                                        bool isOk = ProcessPipeMessageHelper.SendPipeMessage(RunSettingsEntity.ParentProcessId, pA, out strResponse);
                                        if (isOk)
                                        {
                                            DownUrlUpdateStatus = 1;//设置为更新进度中
                                            UpdateDownUrlCount++;
                                            // 3000 checks of 10 ms give the 30-second limit. If no
                                            // address arrives, the status stays 1, so later 403
                                            // failures skip this branch until the file grows.
                                            for (int iUpdUrlSleep = 0; iUpdUrlSleep < 3000; iUpdUrlSleep++)//等最多30秒
                                            {
                                                if (DownUrlUpdateStatus != 1) { break; }
                                                Thread.Sleep(10);
                                            }
                                            // continue skips the back-off wait below, but still
                                            // uses up an attempt because the for increment runs.
                                            continue;
                                        }
                                    }
                                }
                                catch { }
                            }
                            // Linear back-off: after the first, second and third failures the
                            // waits are 1, 2 and 3 seconds.
                            Thread.Sleep((iFaultTolerance + 1) * 1000);
                        }
                    }
                    else
                    {
                        PrintMsgHelper.WriteLine("错误:保存文件路径为空");
                    }
                }
                else
                {
                    PrintMsgHelper.WriteLine("错误:下载地址为空");
                }
                // Printed only when an attempt finished. An empty URL or save path, or every attempt
                // failing, ends with exit code 1 instead.
                if (isDownloaded) { PrintMsgHelper.WriteLine("下载完成"); }
                else { Environment.ExitCode = 1; }
            }
            catch (Exception ex)
            {
                // Unexpected errors are printed and Main returns; the inner try keeps a failing
                // console write from escaping.
                try
                {
                    PrintMsgHelper.WriteLine(string.Format("异常:{0}", ex.Message));
                }
                catch { }
            }
        }

        /// <summary>
        /// WebDownEvritroCustom类实例下载任务进度改变时会调用
        /// </summary>
        private static void lsWdsc_DownloadProgressChanged(object sender, H2DownloadProgressChangedEventArgs e)
        {
            DateTime now = DateTime.Now;
            // Events less than one second after the last printed line are dropped, so output is at
            // most one line per second.
            if ((now - _LastNoticeTime).TotalSeconds < 1) { return; }
            _LastNoticeTime = now;
            // Seconds since _StartTime, floored at 1 ms so the speed never divides by zero.
            // Example: 5,242,880 bytes after 10 s prints 512.0KB/s and 10 seconds.
            double dSeconds = Math.Max((now - _StartTime).TotalSeconds, 0.001);
            // A negative total is printed as a word instead of a number.
            PrintMsgHelper.WriteLine(string.Format("进度:{0}% {1}/{2} 速度:{3:F1}KB/s 用时:{4:F0}秒", e.ProgressPercentage, e.BytesReceived,
                e.TotalBytesToReceive < 0 ? "未知" : e.TotalBytesToReceive.ToString(), e.BytesReceived / 1024.0 / dSeconds, dSeconds));
        }
        /// <summary>
        /// Messages from the parent. Web403Forbidden_Sync carries a fresh address in Args[0], and the
        /// waiting retry loop goes on at once with it.
        /// </summary>
        private static string ProcessPipeDispatcher(ProcessPipeMessageArgs msgAgrs)
        {
            // Other commands, or a message without an address, change nothing; every path returns
            // null.
            if (msgAgrs.CmdName == "Web403Forbidden_Sync" && msgAgrs.Args != null && msgAgrs.Args.Length > 0)
            {
                // The address is stored before the flag is cleared, so the waiting loop in Main
                // finds the new Url once it stops waiting.
                RunSettingsEntity.Url = msgAgrs.Args[0];
                DownUrlUpdateStatus = 0;
            }
            return null;
        }
        /// <summary>
        /// Created on first use in Main and reused after that.
        /// </summary>
        static private ThreadStart _ProcessSynchThreadStart;
        /// <summary>
        /// Ends the downloader once its parent process is gone.
        /// </summary>
        private static void _ProcessSynchThreadFun()
        {
            // Without a parent id there is nothing to watch, and the thread ends at once.
            if (RunSettingsEntity.ParentProcessId <= 0) { return; }
            while (true)
            {
                try
                {
                    // GetProcessById throws ArgumentException when no process has that id, which
                    // ends the downloader with exit code 0. Only the process's existence matters,
                    // so the returned Process is disposed at once; the check repeats every 500 ms.
                    Process.GetProcessById(RunSettingsEntity.ParentProcessId).Dispose();
                }
                catch (ArgumentException)
                {
                    PrintMsgHelper.WriteLine("父进程已退出");
                    Environment.Exit(0);
                }
                Thread.Sleep(500);
            }
        }
        private static bool RemoteCertificateValidate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            // Returns true only when the platform reported no policy error, so an untrusted chain,
            // a name mismatch or a missing certificate all make the request fail.
            return error == SslPolicyErrors.None;
        }
    }
    #region PrintMsgHelper
    static class PrintMsgHelper
    {
        /// <summary>
        /// Standard output is how the parent reads the downloader.
        /// </summary>
        internal static void WriteLine(String value)
        {
            Console.WriteLine(value);
        }
    }
    #endregion
    #region 客户端浏览器代理信息包集合 ClientAgentInfosManager
    static class ClientAgentInfosManager
    {
        private static List<WebBrowserRqstTzHeads> _ListWebBrowserAgents;
        /// <summary>
        /// Fills the list with twelve header sets. The first also sets AcceptTypes, the last sets
        /// neither dictionary, and the others set OtherHeads.
        /// </summary>
        static ClientAgentInfosManager()
        {
            _ListWebBrowserAgents = new List<WebBrowserRqstTzHeads>();
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "",
                Accept = "",
                AcceptLanguage = "",
                UserAgent = "",
                AcceptEncoding = "",
                AcceptTypes = new Dictionary<string, string>() { { "", "" } }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "",
                Accept = "",
                AcceptLanguage = "",
                UserAgent = "",
                AcceptEncoding = "",
                OtherHeads = new Dictionary<string, string>() { { "", "" } }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "",
                Accept = "",
                AcceptLanguage = "",
                UserAgent = "",
                AcceptEncoding = "",
                OtherHeads = new Dictionary<string, string>() { { "", "" } }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "",
                Accept = "",
                AcceptLanguage = "",
                UserAgent = "",
                AcceptEncoding = "",
                OtherHeads = new Dictionary<string, string>() { { "", "" } }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "",
                Accept = "",
                AcceptLanguage = "",
                UserAgent = "",
                AcceptEncoding = "",
                OtherHeads = new Dictionary<string, string>() { { "", "" } }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "",
                Accept = "",
                AcceptLanguage = "",
                UserAgent = "",
                AcceptEncoding = "",
                OtherHeads = new Dictionary<string, string>() { { "", "" } }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "",
                Accept = "",
                AcceptLanguage = "",
                UserAgent = "",
                AcceptEncoding = "",
                OtherHeads = new Dictionary<string, string>() { { "", "" } }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "",
                Accept = "",
                AcceptLanguage = "",
                UserAgent = "",
                AcceptEncoding = "",
                OtherHeads = new Dictionary<string, string>() { { "", "" } }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "",
                Accept = "",
                AcceptLanguage = "",
                UserAgent = "",
                AcceptEncoding = "",
                OtherHeads = new Dictionary<string, string>() { { "", "" } }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "",
                Accept = "",
                AcceptLanguage = "",
                UserAgent = "",
                AcceptEncoding = "",
                OtherHeads = new Dictionary<string, string>() { { "", "" } }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "",
                Accept = "",
                AcceptLanguage = "",
                UserAgent = "",
                AcceptEncoding = "",
                OtherHeads = new Dictionary<string, string>() { { "", "" } }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "",
                Accept = "",
                AcceptLanguage = "",
                UserAgent = "",
                AcceptEncoding = ""
            });
        }
    }
    #region WebBrowserRqstTzHeads
    /// <summary>
    /// Holds one set of browser request headers. Every property is a direct get and set of its
    /// field with no checks, and both dictionaries stay null unless assigned.
    /// </summary>
    class WebBrowserRqstTzHeads
    {
        private string _AppVer;
        private string _Accept;
        private string _AcceptLanguage;
        private string _UserAgent;
        private string _AcceptEncoding;
        private Dictionary<string, string> _OtherHeads;
        private Dictionary<string, string> _AcceptTypes;
        internal string AppVer
        {
            get
            {
                return _AppVer;
            }
            set
            {
                _AppVer = value;
            }
        }
        internal string Accept
        {
            get
            {
                return _Accept;
            }
            set
            {
                _Accept = value;
            }
        }
        internal string AcceptLanguage
        {
            get
            {
                return _AcceptLanguage;
            }
            set
            {
                _AcceptLanguage = value;
            }
        }
        internal string UserAgent
        {
            get
            {
                return _UserAgent;
            }
            set
            {
                _UserAgent = value;
            }
        }
        internal string AcceptEncoding
        {
            get
            {
                return _AcceptEncoding;
            }
            set
            {
                _AcceptEncoding = value;
            }
        }
        internal Dictionary<string, string> OtherHeads
        {
            get
            {
                return _OtherHeads;
            }
            set
            {
                _OtherHeads = value;
            }
        }
        internal Dictionary<string, string> AcceptTypes
        {
            get
            {
                return _AcceptTypes;
            }
            set
            {
                _AcceptTypes = value;
            }
        }
    }
    #endregion
    #endregion
}
