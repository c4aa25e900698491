/*
 * Downloads an HTTP resource into a stream or file through HttpWebRequest. It can resume at a byte
 * offset with a Range request, and discards the bytes already held when the server ignores the
 * range. Every public Download overload ends in the private Download(url, Stream, startPos). That
 * method raises BeginDownload once headers arrive, OnDownloading after each written chunk, and
 * Downloaded at the end, all with one shared args object. The current request sits in a volatile
 * field so Close, called from another thread, can abort it and mark the download as cancelled.
 */
using System;
using System.IO;
using System.Net;

namespace Simple.Net
{
    /// <summary>
    /// HTTP 下载客户端：下载到文件、路径或流，可从指定位置续传。
    /// </summary>
    public class HttpClient
    {
        private string _url;
        private string _host;
        private string _path;
        /// <summary>
        /// Set only while a request is in progress, so Close has something to abort; it is cleared
        /// in each finally.
        /// </summary>
        private volatile HttpWebRequest _request;
        private volatile bool _closed;

        /// <summary>
        /// 下载开始（已收到应答头）
        /// </summary>
        public event HttpClientEventHandler BeginDownload;

        /// <summary>
        /// 下载中（每收到一块数据）
        /// </summary>
        public event HttpClientEventHandler OnDownloading;

        /// <summary>
        /// 下载完成
        /// </summary>
        public event HttpClientEventHandler Downloaded;

        /// <summary>
        /// 创建下载客户端。
        /// </summary>
        public HttpClient()
        {
        }

        /// <summary>
        /// 创建下载指定地址的客户端。
        /// </summary>
        /// <param name="url">下载地址，供 Download(Stream) 使用</param>
        public HttpClient(string url)
        {
            _url = url;
        }

        /// <summary>
        /// 主机（可带端口或 http:// 前缀），与 RequestPath 组成默认下载地址
        /// </summary>
        public string Host
        {
            set
            {
                _host = value;
                // Clearing _url makes DefaultUrl rebuild the address from host and path. An
                // address given to the constructor is used until either setter runs.
                _url = null;
            }
        }

        /// <summary>
        /// 请求路径，与 Host 组成默认下载地址
        /// </summary>
        public string RequestPath
        {
            set
            {
                _path = value;
                _url = null;
            }
        }

        private string DefaultUrl
        {
            get
            {
                if (_url != null)
                {
                    return _url;
                }
                if (string.IsNullOrEmpty(_host))
                {
                    throw new InvalidOperationException("没有指定下载地址。");
                }
                // The scheme is added only when the host has no "://". Trailing slashes on the
                // host and leading slashes on the path collapse to one, and a null path gives the
                // host root.
                string host = _host.Contains("://") ? _host : "http://" + _host;
                return host.TrimEnd('/') + "/" + (_path ?? string.Empty).TrimStart('/');
            }
        }

        /// <summary>
        /// 下载到文件。
        /// </summary>
        /// <param name="url">下载地址</param>
        /// <param name="file">保存的文件</param>
        /// <param name="startPos">-1 为新文件；不小于 0 时从该位置续传，文件在该位置之后的内容被丢弃</param>
        public void Download(string url, FileInfo file, long startPos)
        {
            Download(url, file.FullName, startPos);
            // Refresh makes the FileInfo report the new length after writing.
            file.Refresh();
        }

        /// <summary>
        /// 下载到文件。
        /// </summary>
        /// <param name="url">下载地址</param>
        /// <param name="filePath">保存的文件路径</param>
        /// <param name="startPos">-1 为新文件；不小于 0 时从该位置续传，文件在该位置之后的内容被丢弃</param>
        public void Download(string url, string filePath, long startPos)
        {
            // A negative startPos creates or truncates the file. Otherwise an existing file is
            // opened without losing data, and FileShare.Read lets others read it while it grows.
            using (FileStream fs = new FileStream(filePath, startPos < 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
            {
                // A resume point past the end is pulled back to the end, so startPos 500 on a
                // 300-byte file resumes at 300. The file is then cut at startPos so that later
                // bytes are dropped.
                if (startPos > fs.Length)
                {
                    startPos = fs.Length;
                }
                if (startPos >= 0)
                {
                    fs.SetLength(startPos);
                    fs.Seek(startPos, SeekOrigin.Begin);
                }
                // -1 becomes 0 here, so a new file requests the whole resource.
                Download(url, fs, startPos < 0 ? 0 : startPos);
            }
        }

        /// <summary>
        /// 从默认地址下载，写入流的当前位置。
        /// </summary>
        public void Download(Stream s)
        {
            Download(DefaultUrl, s, 0);
        }

        /// <summary>
        /// 从默认地址的 startPos 处续传，写入流的当前位置。
        /// </summary>
        public void Download(Stream s, long startPos)
        {
            Download(DefaultUrl, s, startPos);
        }

        private void Download(string url, Stream s, long startPos)
        {
            // Reset on every call, so a Close aimed at an earlier download does not cancel this
            // one.
            _closed = false;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            if (startPos > 0)
            {
                // No Range header is sent for 0, so resuming at 0 is an ordinary full request.
                req.AddRange(startPos);
            }
            _request = req;
            HttpWebResponse resp = null;
            try
            {
                try
                {
                    resp = (HttpWebResponse)req.GetResponse();
                }
                catch (WebException we)
                {
                    HttpWebResponse r = we.Response as HttpWebResponse;
                    // A 416 on a resumed request means the offset already reaches the end. Start
                    // and finish events fire with startPos as the total, and nothing is written.
                    if (startPos > 0 && r != null && r.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                    {
                        //续传位置已在文件末尾：已下载完
                        r.Close();
                        HttpClientEventArgs done = new HttpClientEventArgs(startPos);
                        if (BeginDownload != null) BeginDownload(this, done);
                        if (Downloaded != null) Downloaded(this, done);
                        return;
                    }
                    throw;
                }

                // skip counts bytes to discard from a full 200 response when a range was asked for
                // but not honoured, so the stream still continues at startPos. In that case total
                // stays the full Content-Length.
                long skip = 0;
                long total = resp.ContentLength;
                if (resp.StatusCode == HttpStatusCode.PartialContent)
                {
                    //Content-Range: bytes a-b/total
                    string range = resp.Headers["Content-Range"];
                    int slash = range == null ? -1 : range.LastIndexOf('/');
                    long t;
                    // The total is the number after the last '/' in Content-Range, so "bytes
                    // 100-199/500" gives 500. Without a usable header it is startPos plus the body
                    // length, or -1 when that length is unknown.
                    total = slash >= 0 && long.TryParse(range.Substring(slash + 1), out t) ? t : (total < 0 ? -1 : startPos + total);
                }
                else if (startPos > 0)
                {
                    //服务端不支持续传：跳过已有的部分
                    skip = startPos;
                }

                HttpClientEventArgs args = new HttpClientEventArgs(total);
                if (BeginDownload != null) BeginDownload(this, args);

                using (Stream rs = resp.GetResponseStream())
                {
                    byte[] buffer = new byte[8192];
                    int n;
                    while ((n = rs.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        int off = 0;
                        if (skip > 0)
                        {
                            // Each chunk drops at most the bytes still to skip. With skip 10000
                            // and 8192-byte chunks, the first chunk is dropped whole and 1808
                            // bytes of the second are dropped.
                            off = (int)Math.Min(skip, n);
                            skip -= off;
                        }
                        if (n > off)
                        {
                            s.Write(buffer, off, n - off);
                            // Flushing every chunk keeps the target current for readers sharing
                            // it. OnDownloading fires only when some bytes were written.
                            s.Flush();
                            if (OnDownloading != null) OnDownloading(this, args);
                        }
                    }
                }
                // If the read loop ends normally after Close was called, this flag turns the
                // result into a RequestCanceled WebException instead of reporting completion.
                if (_closed)
                {
                    throw new WebException("下载已被取消。", WebExceptionStatus.RequestCanceled);
                }
                if (Downloaded != null) Downloaded(this, args);
            }
            finally
            {
                if (resp != null)
                {
                    resp.Close();
                }
                _request = null;
            }
        }

        /// <summary>
        /// 获取资源的长度（HEAD 请求的 Content-Length）；未知时为 -1。
        /// </summary>
        public long GetFileLength(string url)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "HEAD";
            _request = req;
            try
            {
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    // ContentLength is -1 when the server sends no length.
                    return resp.ContentLength;
                }
            }
            finally
            {
                _request = null;
            }
        }

        /// <summary>
        /// 中止正在进行的下载（用于取消）。
        /// </summary>
        public void Close()
        {
            // The flag is set before aborting, so a download whose read loop ends rather than
            // throws still reports cancellation.
            _closed = true;
            HttpWebRequest req = _request;
            if (req != null)
            {
                req.Abort();
            }
        }
    }
}
