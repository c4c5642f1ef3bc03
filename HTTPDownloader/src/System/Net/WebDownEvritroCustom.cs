using System.IO;

namespace System.Net
{
    /// <summary>
    /// Downloads one address to a file through HttpWebRequest and reports progress as data arrives.
    /// Every failure is thrown to the caller, a body cut short included.
    /// </summary>
    class WebDownEvritroCustom
    {
        /// <summary>
        /// A live stream, with no length and no end: no Range is asked for, and a continued
        /// download appends whatever the new response sends.
        /// </summary>
        internal bool IsRealTimeStream { get; set; }

        internal event H2DownloadProgressChangedEventHandler DownloadProgressChanged;

        /// <summary>
        /// With isContinue and a partial file, asks for the rest with a Range header and appends
        /// it on 206 Partial Content; any other answer starts the file over.
        /// </summary>
        internal void DownloadFile(string address, string fileName, bool isContinue)
        {
            long lExistLen = isContinue && File.Exists(fileName) ? new FileInfo(fileName).Length : 0;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
            if (lExistLen > 0 && !IsRealTimeStream) { request.AddRange(lExistLen); }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                bool isAppend = lExistLen > 0 && (IsRealTimeStream || response.StatusCode == HttpStatusCode.PartialContent);
                long lReceived = isAppend ? lExistLen : 0;
                long lTotal = response.ContentLength < 0 ? -1 : lReceived + response.ContentLength;
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(fileName, isAppend ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[64 * 1024];
                    int iRead;
                    while ((iRead = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, iRead);
                        lReceived += iRead;
                        if (DownloadProgressChanged != null)
                        {
                            DownloadProgressChanged(this, new H2DownloadProgressChangedEventArgs(lTotal > 0 ? (int)(lReceived * 100 / lTotal) : 0, null)
                            {
                                BytesReceived = lReceived,
                                TotalBytesToReceive = lTotal
                            });
                        }
                    }
                }
            }
        }
    }
}
