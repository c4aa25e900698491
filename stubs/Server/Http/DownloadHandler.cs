// Stand-in for the product's HTTP download host: u.do, a file named by a scrambled path (Bus.Tools.DownHelper), with Range.
namespace StandInServer
{
    [HttpPath("/u.do")]
    public class DownloadHandler : IHttpHandler
    {
        public void Serve(HttpCall call)
        {
            ScrambledPath p;
            try { p = ScrambledPath.Parse(call.Query); }
            catch (System.Exception e) { call.SendText(400, "Bad path: " + e.Message); return; }
            string file = p.FileUnder(call.WwwRoot);
            if (file == null || !System.IO.File.Exists(file))
            {
                call.SendText(404, "Not found: " + p.Path);
                return;
            }
            call.SendFile(file);
        }
    }
}
