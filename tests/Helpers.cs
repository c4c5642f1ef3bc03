using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>
    /// A bare HTTP server on 127.0.0.1, so that a test can cut a response short: handle gets each
    /// request's stream and index and writes the whole response, and the request line and Range
    /// header of every request are kept.
    /// </summary>
    sealed class TestServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        internal readonly string Prefix;
        internal readonly List<string> Ranges = new List<string>();
        internal readonly List<string> Requests = new List<string>();

        internal TestServer(Action<Stream, int> handle)
        {
            listener.Start();
            Prefix = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)listener.LocalEndpoint).Port);
            Task.Run(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch { return; }
                    using (client)
                    {
                        NetworkStream stream = client.GetStream();
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        string request = reader.ReadLine(), line, range = null;
                        while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                        {
                            if (line.StartsWith("Range:", StringComparison.OrdinalIgnoreCase)) { range = line.Substring(6).Trim(); }
                        }
                        int index;
                        lock (Ranges) { Requests.Add(request); Ranges.Add(range); index = Ranges.Count - 1; }
                        try { handle(stream, index); } catch { }
                    }
                }
            });
        }

        internal static void Write(Stream stream, string head, byte[] body, int offset, int count)
        {
            byte[] headBytes = Encoding.ASCII.GetBytes(head + "\r\n");
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(body, offset, count);
        }

        /// <summary>
        /// Sends from the offset of a "bytes=N-" Range header with 206, else the whole body with 200.
        /// </summary>
        internal void Serve(Stream stream, int index, byte[] body)
        {
            string range = Ranges[index];
            int from = range == null ? 0 : int.Parse(range.Substring(6).TrimEnd('-'));
            string head = range == null ? "HTTP/1.1 200 OK\r\n"
                : string.Format("HTTP/1.1 206 Partial Content\r\nContent-Range: bytes {0}-{1}/{2}\r\n", from, body.Length - 1, body.Length);
            Write(stream, head + string.Format("Content-Length: {0}\r\nConnection: close\r\n", body.Length - from), body, from, body.Length - from);
        }

        public void Dispose() { listener.Stop(); }
    }

    static class Downloader
    {
        internal static byte[] Body(int length)
        {
            byte[] body = new byte[length];
            new Random(length).NextBytes(body);
            return body;
        }

        internal static string TempFile() { return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin"); }

        /// <summary>
        /// Starts the built HTTPDownloader as a user would, with standard output redirected.
        /// </summary>
        internal static Process Start(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "HTTPDownloader"))
            {
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            foreach (string arg in args) { start.ArgumentList.Add(arg); }
            return Process.Start(start);
        }

        /// <summary>
        /// Runs HTTPDownloader to its end and gives back what it printed.
        /// </summary>
        internal static string Run(params string[] args)
        {
            using (Process process = Start(args))
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(60000)) { process.Kill(); }
                return output.Result;
            }
        }
    }
}
