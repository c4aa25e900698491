// Stand-in for the product's HTTP download host: one request and its response (see HttpHost.cs for the pattern).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace StandInServer
{
    /// <summary>
    /// 一次 HTTP 请求与它的应答（每连接一个请求，应答后关闭）。
    /// </summary>
    public class HttpCall
    {
        private Stream _stream;

        public string Verb { get; private set; }
        /// <summary>路径（不含查询），未解码。</summary>
        public string Path { get; private set; }
        /// <summary>'?' 之后的原始文本，未解码；没有时为 ""。</summary>
        public string Query { get; private set; }
        public Dictionary<string, string> Headers { get; private set; }
        public byte[] Body { get; private set; }
        public string WwwRoot { get; private set; }
        public bool Responded { get; private set; }

        internal static HttpCall Read(Stream s, string wwwRoot)
        {
            string line = ReadLine(s);
            if (string.IsNullOrEmpty(line)) return null;
            string[] parts = line.Split(' ');
            if (parts.Length < 3) throw new InvalidDataException("bad request line");
            var call = new HttpCall { _stream = s, WwwRoot = wwwRoot, Verb = parts[0].ToUpperInvariant(),
                Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
            string target = parts[1];
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                target = target.Substring(target.IndexOf('/', 7) < 0 ? target.Length : target.IndexOf('/', 7));
            int q = target.IndexOf('?');
            call.Path = q < 0 ? target : target.Substring(0, q);
            call.Query = q < 0 ? "" : target.Substring(q + 1);
            if (call.Path == "") call.Path = "/";
            while (!string.IsNullOrEmpty(line = ReadLine(s)))
            {
                int c = line.IndexOf(':');
                if (c > 0) call.Headers[line.Substring(0, c).Trim()] = line.Substring(c + 1).Trim();
            }
            string v;
            if (call.Headers.TryGetValue("Expect", out v) && v.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                Write(s, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            long len;
            // Only a body announced by Content-Length is read, so a chunked request body, which an
            // HTTP/1.1 server must accept, is left unread and Body stays empty.
            if (call.Headers.TryGetValue("Content-Length", out v) && long.TryParse(v, out len) && len > 0)
            {
                call.Body = new byte[len];
                int got = 0;
                while (got < len)
                {
                    int n = s.Read(call.Body, got, (int)len - got);
                    if (n <= 0) throw new EndOfStreamException();
                    got += n;
                }
            }
            else call.Body = new byte[0];
            return call;
        }

        /// <summary>www 目录下已有的文件（rel 为其中的相对路径）；出了该目录或不存在时为 null。</summary>
        public string WwwFile(string rel)
        {
            string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(WwwRoot, rel.TrimStart('/')));
            return full.StartsWith(WwwRoot, StringComparison.Ordinal) && File.Exists(full) ? full : null;
        }

        /// <summary>请求头的值；没有时为 null。</summary>
        public string Header(string name)
        {
            string v;
            return Headers.TryGetValue(name, out v) ? v : null;
        }

        /// <summary>发送整个应答。</summary>
        public void Send(int status, string contentType, byte[] body, IDictionary<string, string> extraHeaders = null)
        {
            WriteHead(status, contentType, body.Length, extraHeaders);
            if (Verb != "HEAD") Write(_stream, body);
            _stream.Flush();
        }

        public void SendText(int status, string text, string contentType = "text/plain; charset=utf-8")
        {
            Send(status, contentType, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// 发送文件，支持 "Range: bytes=a-[b]"（206 与 Content-Range；起点超出文件长度时 416）。
        /// </summary>
        public void SendFile(string path, string contentType = "application/octet-stream")
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                SendStream(fs, contentType);
            }
        }

        /// <summary>
        /// 发送可定位的流的全部或 Range 所指的一段。
        /// </summary>
        public void SendStream(Stream data, string contentType = "application/octet-stream")
        {
            long total = data.Length, start = 0, end = total - 1;
            int status = 200;
            var extra = new Dictionary<string, string> { { "Accept-Ranges", "bytes" } };
            Match m = Regex.Match(Header("Range") ?? "", @"^bytes=(\d*)-(\d*)$");
            // Only a single byte range is honoured: a header with several ranges does not match
            // and the whole stream goes out with 200, so a multipart/byteranges reply is never
            // produced.
            if (m.Success && (m.Groups[1].Value != "" || m.Groups[2].Value != ""))
            {
                if (m.Groups[1].Value == "") { start = Math.Max(0, total - long.Parse(m.Groups[2].Value)); }
                else
                {
                    start = long.Parse(m.Groups[1].Value);
                    if (m.Groups[2].Value != "") end = Math.Min(end, long.Parse(m.Groups[2].Value));
                }
                if (start >= total || start > end)
                {
                    Send(416, "text/plain", new byte[0], new Dictionary<string, string> { { "Content-Range", "bytes */" + total } });
                    return;
                }
                status = 206;
                extra["Content-Range"] = string.Format("bytes {0}-{1}/{2}", start, end, total);
            }
            long len = end - start + 1;
            WriteHead(status, contentType, len, extra);
            if (Verb != "HEAD")
            {
                data.Seek(start, SeekOrigin.Begin);
                byte[] buf = new byte[16 * 1024];
                while (len > 0)
                {
                    int n = data.Read(buf, 0, (int)Math.Min(buf.Length, len));
                    if (n <= 0) break;
                    _stream.Write(buf, 0, n);
                    len -= n;
                }
            }
            _stream.Flush();
        }

        private void WriteHead(int status, string contentType, long length, IDictionary<string, string> extra)
        {
            Responded = true;
            var sb = new StringBuilder();
            sb.AppendFormat("HTTP/1.1 {0} {1}\r\n", status, Reason(status));
            // Every response says Connection: close, and HttpHost.Serve reads just one request per
            // connection, unlike HTTP/1.1, where connections stay open by default.
            sb.AppendFormat("Content-Type: {0}\r\nContent-Length: {1}\r\nConnection: close\r\n", contentType, length);
            if (extra != null) foreach (var kv in extra) sb.AppendFormat("{0}: {1}\r\n", kv.Key, kv.Value);
            sb.Append("\r\n");
            Write(_stream, Encoding.ASCII.GetBytes(sb.ToString()));
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 206: return "Partial Content";
                case 400: return "Bad Request";
                case 404: return "Not Found";
                case 416: return "Range Not Satisfiable";
                case 500: return "Internal Server Error";
                default: return "Status";
            }
        }

        private static void Write(Stream s, byte[] b)
        {
            s.Write(b, 0, b.Length);
        }

        private static string ReadLine(Stream s)
        {
            var sb = new StringBuilder();
            int c;
            while ((c = s.ReadByte()) >= 0)
            {
                if (c == '\n') return sb.ToString().TrimEnd('\r');
                sb.Append((char)c);
            }
            return sb.Length > 0 ? sb.ToString() : null;
        }
    }
}
