// Stand-in for the product's HTTP download host: u.do, a file named by a scrambled path (Bus.Tools.DownHelper), with Range.
namespace StandInServer
{
    [HttpPath("/u.do")]
    public class DownloadHandler : IHttpHandler
    {
        public void Serve(HttpCall call)
        {
            ScrambledPath p;
            string file = ScrambledPath.Find(call, out p);
            if (file != null) call.SendFile(file);
        }
    }
}
