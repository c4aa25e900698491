/*
 * Drives THHPRequest and THHPResponse against the StandIn server, and against a bare TcpListener
 * that closes early. Each login test starts StandIn, builds a request through NewRequest, calls
 * ExecFullName and then WaitResponse, and reads the reply either as text or as a stream. Dispose
 * stops StandIn and removes the scratch directory after every test. A successful reply is a short
 * prefix ended by a bar, followed by XML.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Simple.Net;
using StandInServer;
using Xunit;

namespace Tests.Server
{
    // S8: THHP calls through THHPRequest / THHPResponse against the stand-in server.
    public class ThhpTests : IDisposable
    {
        /// <summary>
        /// Per-test scratch directory. Only LongReply_ReadAsStream writes into it, and it holds
        /// that test's rewritten seed file.
        /// </summary>
        private readonly TempDir _tmp = new TempDir();

        public void Dispose()
        {
            // StandIn is stopped before the directory is deleted, because the long-reply test
            // started StandIn with data read from _tmp.
            StandIn.Stop();
            _tmp.Dispose();
        }

        /// <summary>
        /// Builds a request for the StandIn THHP port with UTF-8 text. Its reserved-DNS table maps
        /// one reserved name to loopback, so that name and the literal loopback address reach the
        /// same server.
        /// </summary>
        private static THHPRequest NewRequest(string host)
        {
            var dns = new SimpReserveDns();
            dns.Add("thhp.example", IPAddress.Loopback);
            return new THHPRequest { ServerHost = host, ServerPort = StandIn.ThhpPort, ReserveDns = dns, CharSet = Encoding.UTF8 };
        }

        [Fact]
        public void TeacherLogin_ByReservedDnsName_GivesSessionAndClass()
        {
            // StandIn is started inside each test rather than in the constructor, so the
            // closed-connection test, which uses its own listener, never starts it.
            StandIn.Start(0, 0);
            using (var req = NewRequest("thhp.example"))
            {
                THHPResponse resp = req.ExecFullName("UserCore.UserService:TeacherLogin", "wangli", "wl2024");
                resp.WaitResponse();
                string text = resp.ReceiveText();

                Assert.Equal(0, resp.ResponseCode);
                // The bar sits at index 8, so the XML begins at index 9. LongReply_ReadAsStream
                // relies on the same offset.
                int bar = text.IndexOf('|');
                Assert.Equal(8, bar);
                XElement x = XElement.Parse(text.Substring(bar + 1));
                Assert.Equal("王丽", (string)x.Element("teacher").Attribute("name"));
                Assert.Equal("2024-09-01", (string)x.Element("class").Element("term").Attribute("start"));
                // Child names are compared in document order, so the order of children in the seed
                // data matters.
                Assert.Equal(new[] { "李小明", "张悦", "陈思远", "刘可欣" }, x.Element("class").Elements("child").Select(c => (string)c.Attribute("name")));
            }
        }

        [Fact]
        public void TeacherLogin_WrongPassword_GivesCodeAndMessage()
        {
            StandIn.Start(0, 0);
            // A literal loopback address is used here, so no reserved-DNS lookup takes place.
            using (var req = NewRequest("127.0.0.1"))
            {
                THHPResponse resp = req.ExecFullName("UserCore.UserService:TeacherLogin", "wangli", "nope");
                resp.WaitResponse();
                string text = resp.ReceiveText();

                // A failed login is reported through a non-zero ResponseCode and a message in the
                // text, not by an exception.
                Assert.NotEqual(0, resp.ResponseCode);
                Assert.Contains("密码", text);
            }
        }

        [Fact]
        public void ServerClosesConnection_GivesSocketException()
        {
            // the server half-closes without a THHP reply, once straight away and once after an HTTP head line
            foreach (string reply in new[] { "", "HTTP/1.1 200 OK\r\n" })
            {
                // Port 0 lets the system pick a free port; the actual port is read back from
                // LocalEndpoint for the request.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                try
                {
                    // Accepts one connection, sends the reply bytes (none for the empty string)
                    // and shuts down only its sending side. The client then sees end of stream
                    // while the socket stays open until serve.Result.Close.
                    Task<Socket> serve = listener.AcceptSocketAsync().ContinueWith(t =>
                    {
                        t.Result.Send(Encoding.ASCII.GetBytes(reply));
                        t.Result.Shutdown(SocketShutdown.Send);
                        return t.Result;
                    });
                    // This request has no reserved-DNS table and no CharSet.
                    using (var req = new THHPRequest { ServerHost = "127.0.0.1", ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port })
                    {
                        // The call runs on a worker thread, so a read that hangs on the closed
                        // stream fails the assertion after 10 seconds instead of blocking the test
                        // run.
                        Task call = Task.Run(() => req.ExecFullName("UserCore.UserService:TeacherLogin", "wangli", "wl2024").WaitResponse());
                        Assert.True(Task.WaitAny(new[] { call }, 10000) == 0, "reading a closed connection never returns");
                        // call.Exception is an AggregateException; its InnerException is the error
                        // raised by ExecFullName or WaitResponse.
                        Assert.IsType<SocketException>(call.Exception.InnerException);
                    }
                    serve.Result.Close();
                }
                finally { listener.Stop(); }
            }
        }

        [Fact]
        public void LongReply_ReadAsStream()
        {
            // a class of 200 children makes the login reply well over 4 KB
            XElement seed = XElement.Load(Path.Combine(Path.GetDirectoryName(typeof(StandIn).Assembly.Location), "Data", "UserService.xml"));
            // Takes the class under the garden element, removes its children and adds 200 new ones
            // with ids 1001 to 1200.
            XElement cls = seed.Element("garden").Element("class");
            cls.Elements("child").Remove();
            for (int i = 1; i <= 200; i++)
                cls.Add(new XElement("child", new XAttribute("id", 1000 + i), new XAttribute("sno", "S" + i), new XAttribute("name", "幼儿" + i)));
            seed.Save(_tmp.File("UserService.xml"));
            // The third argument points StandIn at _tmp, so it serves the rewritten file instead
            // of the shipped one.
            StandIn.Start(0, 0, _tmp.Path);

            using (var req = NewRequest("127.0.0.1"))
            {
                THHPResponse resp = req.ExecFullName("UserCore.UserService:TeacherLogin", "zhaomin", "zm2024");
                resp.WaitResponse();
                var ms = new MemoryStream();
                // ReceiveStream copies the whole body into the MemoryStream. The length check then
                // shows that more than one 4096-byte span was read.
                resp.ReceiveStream(ms);

                Assert.True(ms.Length > 4096);
                string text = Encoding.UTF8.GetString(ms.ToArray());
                // Skips the same 9-character prefix measured in the first test (bar at index 8).
                XElement x = XElement.Parse(text.Substring(9));
                // Finding the 200th child last shows the tail of the long reply arrived intact.
                Assert.Equal("幼儿200", (string)x.Element("class").Elements("child").Last().Attribute("name"));
            }
        }
    }
}
