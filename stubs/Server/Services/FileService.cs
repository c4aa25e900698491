// Stand-in for the product's THHP service "UserCore.FileService" (the class's media files), over Data/FileService.xml.
using System;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    [ThhpService("UserCore.FileService")]
    public class FileService
    {
        /// <summary>
        /// EditFileStus(stus, classID, fid, videoQuality)：改该班文件的状态与视频质量，应答 "1"；没有这个文件时为 "0"。
        /// </summary>
        public ThhpReply EditFileStus(ThhpCall call)
        {
            XElement f = call.State.Data("FileService").Elements("f").FirstOrDefault(x =>
                string.Equals((string)x.Attribute("fid"), call.Arg(2), StringComparison.OrdinalIgnoreCase) && (int)x.Attribute("class") == call.IntArg(1));
            if (f == null) return ThhpReply.Ok("0");
            f.SetAttributeValue("stus", call.IntArg(0));
            f.SetAttributeValue("vq", call.IntArg(3));
            return ThhpReply.Ok("1");
        }
    }
}
