// Stand-in for the product's servers: the command line.
//   mono StandInServer.exe [--thhp PORT] [--http PORT] [--www DIR] [--data DIR] [--charset NAME]
using System;
using System.Text;
using System.Threading;

namespace StandInServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int thhp = 8080, http = 8081;
            string www = null, data = null;
            Encoding cs = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--thhp": thhp = int.Parse(args[i + 1]); break;
                    case "--http": http = int.Parse(args[i + 1]); break;
                    case "--www": www = args[i + 1]; break;
                    case "--data": data = args[i + 1]; break;
                    case "--charset": cs = Encoding.GetEncoding(args[i + 1]); break;
                    default:
                        Console.Error.WriteLine("usage: StandInServer.exe [--thhp PORT] [--http PORT] [--www DIR] [--data DIR] [--charset NAME]");
                        return 2;
                }
            }
            StandIn.Start(thhp, http, data, www, cs);
            Console.WriteLine("stand-in server: THHP 127.0.0.1:{0}, HTTP 127.0.0.1:{1}, files {2}", StandIn.ThhpPort, StandIn.HttpPort, StandIn.WwwRoot);
            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            done.WaitOne();
            StandIn.Stop();
            return 0;
        }
    }
}
