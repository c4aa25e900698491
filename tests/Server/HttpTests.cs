/*
 * Each test gets a local HTTP server serving a fresh temp www directory and drives it through
 * DynamicService SOAP calls and Simple.Net.HttpClient downloads. The constructor creates the
 * directory before starting the server. Dispose stops the server before deleting the temp files,
 * and the tests build their URLs from StandIn.HttpPort.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Simple.Net;
using StandInServer;
using Xunit;

namespace Tests.Server
{
    // S9: SOAP through DynamicService; S10: downloads through Simple.Net.HttpClient. Both against the stand-in.
    public class HttpTests : IDisposable
    {
        private readonly TempDir _tmp = new TempDir();

        public HttpTests()
        {
            Directory.CreateDirectory(_tmp.File("www"));
            StandIn.Start(0, 0, null, _tmp.File("www"));
        }

        public void Dispose()
        {
            StandIn.Stop();
            _tmp.Dispose();
        }

        [Fact]
        public void DynamicService_CallsSoapMethods()
        {
            var svc = new DynamicService(string.Format("http://127.0.0.1:{0}/Calc.asmx", StandIn.HttpPort));

            Assert.Equal(42, svc.InvokeMethod<int>("Add", 40, 2));
            Assert.Equal("abab", svc.InvokeMethod<string>("Repeat", "ab", 2));

            // 不用缓存时再次构造，重新取 WSDL
            DynamicService.UseCache = false;
            // UseCache is static, so it is restored in finally to keep later tests on the cached
            // path even if this call throws.
            try { Assert.Equal(5, new DynamicService(string.Format("http://127.0.0.1:{0}/Calc.asmx", StandIn.HttpPort)).InvokeMethod<int>("Add", 2, 3)); }
            finally { DynamicService.UseCache = true; }

            // 路径区分大小写的服务：其 WSDL 在 www/Svc/Calc.asmx
            Directory.CreateDirectory(_tmp.File(Path.Combine("www", "Svc")));
            // The WSDL fetched for calc.asmx is saved under www/Svc/Calc.asmx, so a request to
            // /Svc/Calc.asmx finds it only with that exact casing.
            using (var wc = new System.Net.WebClient())
                wc.DownloadFile(string.Format("http://127.0.0.1:{0}/calc.asmx?WSDL", StandIn.HttpPort), _tmp.File(Path.Combine("www", "Svc", "Calc.asmx")));
            svc = new DynamicService(string.Format("http://127.0.0.1:{0}/Svc/Calc.asmx", StandIn.HttpPort));
            Assert.Equal(3, svc.InvokeMethod<int>("Add", 1, 2));
        }

        [Fact]
        public void HttpClient_DownloadsThenResumesCutFile()
        {
            byte[] data = new byte[100000];
            // A fixed seed gives the same 100000 bytes on every run.
            new Random(7).NextBytes(data);
            File.WriteAllBytes(Path.Combine(_tmp.Path, "www", "a.bin"), data);
            string url = string.Format("http://127.0.0.1:{0}/a.bin", StandIn.HttpPort);
            string save = _tmp.File("a.bin");
            var seen = new List<string>();
            long told = 0;
            var hc = new HttpClient();
            hc.BeginDownload += (s, e) => { seen.Add("begin"); told = e.ResponseLength; };
            // Progress events collapse into one "data" entry, so the log does not depend on how
            // many chunks arrive.
            hc.OnDownloading += (s, e) => { if (seen.Last() != "data") seen.Add("data"); };
            hc.Downloaded += (s, e) => seen.Add("done");

            Assert.Equal(data.Length, hc.GetFileLength(url));
            hc.Download(url, save, -1);
            Assert.Equal(data, File.ReadAllBytes(save));
            Assert.Equal(new[] { "begin", "data", "done" }, seen);

            // cut it, then resume from its length: only the rest is asked for, the total is still told
            using (var fs = new FileStream(save, FileMode.Open)) fs.SetLength(30000);
            seen.Clear();
            // Resuming at 30000 must fetch the remaining 70000 bytes so the file matches the
            // original. BeginDownload must still report the full 100000 length.
            hc.Download(url, new FileInfo(save), 30000);
            Assert.Equal(data, File.ReadAllBytes(save));
            Assert.Equal(data.Length, told);
            Assert.Equal(new[] { "begin", "data", "done" }, seen);
        }
    }
}
