/*
 * Runs the built HTTPDownloader against a local TestServer and checks its printed output and the
 * saved file. The cases are a full download, a response cut short and finished with a Range
 * request, a chunked live stream appended across two requests, and the errors for an empty address
 * or path. Each body comes from Downloader.Body, seeded by its length, so it can be compared byte
 * for byte with the file.
 */
using System.IO;
using System.Text;
using Xunit;

namespace Tests
{
    public class DownloaderTests
    {
        [Fact]
        public void DownloadsTheWholeFile()
        {
            byte[] body = Downloader.Body(300000);
            string path = Downloader.TempFile();
            // Declared before the using so the handler can call back into its own server; the
            // handler only runs once the downloader connects, after the assignment.
            TestServer server = null;
            using (server = new TestServer((stream, index) => server.Serve(stream, index, body)))
            {
                string output = Downloader.Run("-url", server.Prefix + "file.bin", "-path", path);

                Assert.Contains("进度:", output);
                Assert.Contains("下载完成", output);
                Assert.Equal(body, File.ReadAllBytes(path));
            }
        }

        [Fact]
        public void BodyCutShortIsFinishedThroughRange()
        {
            byte[] body = Downloader.Body(200000);
            string path = Downloader.TempFile();
            TestServer server = null;
            using (server = new TestServer((stream, index) =>
            {
                if (index > 0) { server.Serve(stream, index, body); return; }
                // The head announces the full length, but only the first half, 100000 of 200000
                // bytes, is written before the connection closes.
                TestServer.Write(stream, string.Format("HTTP/1.1 200 OK\r\nContent-Length: {0}\r\n", body.Length), body, 0, body.Length / 2);
            }))
            {
                string output = Downloader.Run("-url", server.Prefix + "file.bin", "-path", path);

                Assert.Contains("异常:", output);
                Assert.Equal(2, server.Ranges.Count);
                Assert.StartsWith("bytes=", server.Ranges[1]);
                Assert.Equal(body, File.ReadAllBytes(path));
            }
        }

        [Fact]
        public void RealTimeStreamAppendsWithoutRange()
        {
            byte[] first = Downloader.Body(1000), second = Downloader.Body(2000);
            string path = Downloader.TempFile();
            using (TestServer server = new TestServer((stream, index) =>
            {
                // A live stream has no length: chunked, and the first response ends without its last chunk.
                byte[] part = index == 0 ? first : second;
                // Write adds the CRLF after the hex size, so 1000 bytes go out as 3e8; the first
                // tail closes the chunk without the zero-length one.
                TestServer.Write(stream, string.Format("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n{0:x}", part.Length), part, 0, part.Length);
                byte[] tail = Encoding.ASCII.GetBytes(index == 0 ? "\r\n" : "\r\n0\r\n\r\n");
                stream.Write(tail, 0, tail.Length);
            }))
            {
                Downloader.Run("-url", server.Prefix + "live", "-path", path, "-realtime");

                // The second request asks for no offset, and its bytes follow the first in the
                // file.
                Assert.Equal(new string[] { null, null }, server.Ranges.ToArray());
                Assert.Equal(first.Length + second.Length, new FileInfo(path).Length);
                byte[] file = File.ReadAllBytes(path);
                Assert.Equal(first, file[..first.Length]);
                Assert.Equal(second, file[first.Length..]);
            }
        }

        [Theory]
        [InlineData("", "out.bin", "错误:下载地址为空")]
        [InlineData("http://127.0.0.1:1/file.bin", "", "错误:保存文件路径为空")]
        public void EmptyAddressOrPathIsReported(string url, string path, string expected)
        {
            Assert.Contains(expected, Downloader.Run("-url", url, "-path", path));
        }
    }
}
