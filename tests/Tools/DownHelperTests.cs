/*
 * Downloads files with DownHelper from the HTTP host set up by ToolsEnv, by relative name and by
 * full URL. The constructor writes 50000 random bytes into the served files folder, and every test
 * saves to one temp path that Dispose deletes. Tests cover the begin, progress and done callbacks,
 * reuse of one HttpClient, resuming from a partial file, an async scaled-image download through a
 * proxy, and 404 handling. A 404 is checked both as a thrown WebException and, in async mode,
 * through the callback or the error log.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Bus.Tools;
using Simple;
using Simple.Net;
using StandInServer;
using Xunit;

namespace Tests.Tools
{
    /// <summary>T2：DownHelper 按相对名与完整网址下载（u.do / img.do 由替身主机解开扰乱的路径）、续传、回调、异步。</summary>
    public class DownHelperTests : IDisposable
    {
        readonly ToolsEnv _env = new ToolsEnv();
        /// <summary>
        /// Target path for every download; it is not created here, so the first download creates
        /// it.
        /// </summary>
        readonly string _save = Path.Combine(Path.GetTempPath(), "down-" + Guid.NewGuid().ToString("N"));
        readonly byte[] _data = new byte[50000];

        public DownHelperTests()
        {
            // A fixed seed gives the same 50000 bytes on every run.
            new Random(7).NextBytes(_data);
            Directory.CreateDirectory(Path.Combine(_env.Www, "files"));
            File.WriteAllBytes(Path.Combine(_env.Www, "files", "成长档案.bin"), _data);
        }

        public void Dispose()
        {
            _env.Dispose();
            File.Delete(_save);
        }

        [Fact]
        public void DownFile_Relative_WithCallbacks()
        {
            int begin = 0, progress = 0;
            DownloadedArgs done = null;
            // This call is synchronous, so all the callbacks have run by the time it returns.
            DownHelper.DownFile("files/成长档案.bin", _save, RemoteFileNameType.RelativeUri,
                a => begin++, a => progress++, a => done = a);

            Assert.Equal(_data, File.ReadAllBytes(_save));
            Assert.Equal(1, begin);
            Assert.True(progress > 0);
            Assert.Equal(_save, done.SavePath);
            // ResponseLength equals the full 50000 bytes for a fresh download.
            Assert.Equal(_data.Length, ((HttpClientEventArgs)done.Data).ResponseLength);

            // 同一客户端再下载一次：只回调这一次的处理器
            var hc = new HttpClient();
            int first = 0, second = 0;
            // Handlers from the first call are not kept on the shared HttpClient, so each counter
            // ends at 1.
            DownHelper.DownFile(hc, "files/成长档案.bin", _save, RemoteFileNameType.RelativeUri, null, null, a => first++);
            DownHelper.DownFile(hc, "files/成长档案.bin", _save, RemoteFileNameType.RelativeUri, null, null, a => second++);
            Assert.Equal(new[] { 1, 1 }, new[] { first, second });

            // 不指明类型的重载：相对名同样可下载
            File.Delete(_save);
            DownHelper.DownFile("files/成长档案.bin", _save);
            Assert.Equal(_data, File.ReadAllBytes(_save));
        }

        [Fact]
        public void DownFile_Resumed_KeepsWhatIsThere()
        {
            // 已有的前半段（这里故意是 0）不再下载，只取后半段
            File.WriteAllBytes(_save, new byte[20000]);
            long total = 0;
            // ResponseLength still reports the full 50000, while the first 20000 bytes on disk
            // keep their zeros.
            DownHelper.DownFile("files/成长档案.bin", _save, RemoteFileNameType.Auto, -2, null, null,
                a => total = ((HttpClientEventArgs)a.Data).ResponseLength);

            byte[] got = File.ReadAllBytes(_save);
            Assert.Equal(_data.Length, total);
            Assert.Equal(_data.Length, got.Length);
            Assert.True(got.Take(20000).All(b => b == 0));
            Assert.Equal(_data.Skip(20000), got.Skip(20000));
        }

        [Fact]
        public void DownFile_FullUrl_ScaledImage_Async()
        {
            // The image is 200×100, and the requested box is 40×30. Scaling by 1/5 fits the width
            // (200/40) and gives 40×20, which keeps the 2:1 shape.
            using (var bmp = new Bitmap(200, 100))
                bmp.Save(Path.Combine(_env.Www, "files", "p.png"), ImageFormat.Png);
            // 完整网址走 80 端口：经代理设置交给替身 HTTP 主机
            IWebProxy old = WebRequest.DefaultWebProxy;
            // The default proxy routes the full URL's request to StandIn's HTTP port. The old
            // proxy is put back in finally so later tests see the usual setting.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", StandIn.HttpPort);
            try
            {
                var ended = new ManualResetEvent(false);
                DownloadedArgs done = null;
                DownHelper.DownFile("http://files.example/files/p.png", _save, RemoteFileNameType.Auto, -1, null, null,
                    a => { done = a; ended.Set(); }, new Size(40, 30), true);

                // This call is async: the callback signals the event, and the test waits up to 10
                // seconds.
                Assert.True(ended.WaitOne(10000));
                Assert.Null(done.Error);
                using (var img = Image.FromFile(_save))
                    Assert.Equal(new Size(40, 20), img.Size);
            }
            finally
            {
                WebRequest.DefaultWebProxy = old;
            }
        }

        [Fact]
        public void DownFile_MissingFile_Throws()
        {
            // In synchronous mode a 404 is thrown as a WebException that carries the response.
            var e = Assert.Throws<WebException>(() => DownHelper.DownFile("files/none.bin", _save, RemoteFileNameType.RelativeUri));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)e.Response).StatusCode);

            // 异步：失败交给回调，没有回调时写入错误日志；程序不因此结束
            var ended = new ManualResetEvent(false);
            DownloadedArgs done = null;
            // With async set, the failure arrives through the callback with State Failed and the
            // WebException in Error.
            DownHelper.DownFile("files/none.bin", _save, RemoteFileNameType.RelativeUri, null, null, a => { done = a; ended.Set(); }, true);
            Assert.True(ended.WaitOne(10000));
            Assert.Equal(DownloadedState.Failed, done.State);
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)((WebException)done.Error).Response).StatusCode);

            // A unique name lets the test find this download's entry among the other log lines.
            string name = "files/none-" + Guid.NewGuid().ToString("N") + ".bin", log = "";
            DownHelper.DownFile(name, _save, RemoteFileNameType.RelativeUri, null, null, null, true);
            // Polls the shared log up to 100 times at 100 ms intervals, about 10 seconds in all.
            // FileShare.ReadWrite is used because the logger may hold the file open.
            for (int i = 0; i < 100 && !log.Contains(name); i++)
            {
                Thread.Sleep(100);
                if (File.Exists(Simlog.LogFile))
                    using (var r = new StreamReader(new FileStream(Simlog.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        log = r.ReadToEnd();
            }
            Assert.Contains(name, log);
            Assert.Contains("404", log);
        }
    }
}
