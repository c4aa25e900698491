/*
 * Builds download requests for a file server and runs them through an HttpClient. GetScrambleUrl
 * turns a plain path into a query holding a random key, a scrambled time count, the scrambled and
 * zlib-compressed path in Base64, and optionally a packed image size. DownFile decides whether the
 * remote name is a full URL or a relative path. It keeps an already scrambled query as it is or
 * scrambles it, picks the u.do or img.do endpoint, and wraps the caller's callbacks as client
 * events for this one download only. It then downloads on the calling thread or on a thread-pool
 * thread. The overloads without a client create a new one per call.
 */
using Simple.Net;
using System;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Bus.Tools
{
    /// <summary>
    /// 文件下载地址辅助类。
    /// </summary>
    public static class DownHelper
    {
        /// <summary>
        /// Shared by all calls; it supplies both the per-URL scramble key and the __Y_ value.
        /// </summary>
        private static Random s_random = new Random();
        private static Regex s_patUrl = new Regex(@"^(?:(?:http://)?((?:[a-zA-Z0-9][-a-zA-Z0-9]{0,62}(?:\.[a-zA-Z0-9][-a-zA-Z0-9]{0,62}){1,5})|localhost|(?:(?:(?:25[0-5])|(?:2[0-4]\d)|(?:1\d\d)|(?:[1-9]\d)|\d)(?:\.(?:(?:25[0-5])|(?:2[0-4]\d)|(?:1\d\d)|(?:[1-9]\d)|\d)){3})))(/[\w\W]+)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Recognises a query already in scrambled form: __Y_ digits, __E_ digits with an optional
        /// minus, __S_ with 1 to 512 characters, and an optional __M_ part, ending the input. It is
        /// not anchored at the start, so a leading / or other prefix still matches.
        /// </summary>
        private static Regex s_patScrUrl = new Regex(@"__Y_(?:\d{1,20})__E_(?:-?\d{1,20})__S_(?:.{1,512}?)(?:__M_(?:\d{1,20}))?$");
        private const long SERVER_BASE_TICKS = 630822816000000000L;
        private const long SERVER_EXEC_SPAN = 100000000L;

        /// <summary>
        /// 获取一个动态关联到文件的网址。该网址是不可变的。
        /// </summary>
        public static string GetScrambleUrl(string uri)
        {
            return GetScrambleUrl(uri, Size.Empty);
        }

        /// <summary>
        ///  获取一个动态关联到文件的网址。该网址是不可变的。
        /// </summary>
        public static string GetScrambleUrl(string uri, Size scalaImage)
        {
            //http://IP:Port/u.do?__Y_rannum__E_time__S_encodese;
            // Only the low 16 bits of this random number seed the scramble key, but the full
            // number goes into the __Y_ field. The receiver has to mask it the same way.
            int rann = s_random.Next();
            ScrambleRefer refer = new ScrambleRefer((short)(rann & 0xFFFF));
            int timenum;

            // The path is UTF-8 encoded, scrambled with the body key, compressed with ZlibCompress
            // and Base64 encoded; the receiver has to undo these steps in reverse order.
            uri = Convert.ToBase64String(ZlibCompress.CompressBytes(
                                ScrambleRefer.ScrambleBytes(
                                    Encoding.UTF8.GetBytes(uri),
                                    refer.BodyScramble)));

            // Whole seconds since SERVER_BASE_TICKS, cut to int. This stays
            // positive only for about 68 years after the base. The four bytes are then scrambled
            // with the number key, so the __E_ value can be negative.
            byte[] timeBytes = ScrambleRefer.ScrambleBytes(BitConverter.GetBytes((int)((XDate.Now.Ticks - SERVER_BASE_TICKS) / TimeSpan.TicksPerSecond))
                       , refer.NumberScramble);
            // The four scrambled bytes are read back as one int for the __E_ field.
            timenum = BitConverter.ToInt32(timeBytes, 0);
            String scala = "";
            // __M_ is added only for a non-empty size. ToInt32 puts the width in the high 16 bits
            // and the height in the low 16, so 100 x 50 gives 6553650, and a side above 65535
            // throws InvalidCastException.
            if(!scalaImage.IsEmpty)
            {
                scala = string.Format("__M_{0}", scalaImage.ToInt32());
            }
            //加入缩放大小。
            return string.Format("__Y_{0}__E_{1}__S_{2}{3}", rann, timenum, uri, scala);
        }

        /// <summary>
        /// 创建下载用的http客户端。
        /// </summary>
        public static HttpClient CreateHttpClient(string url)
        {
            return new HttpClient(url);
        }

        /// <summary>
        /// 创建下载用的http客户端。
        /// </summary>
        public static HttpClient CreateHttpClient(string host, string uri)
        {
            // Sets Host and RequestPath on a default-constructed client instead of passing one URL
            // string.
            return new HttpClient() { Host = host, RequestPath = uri };
        }

        /// <summary>
        /// 下载文件。
        /// </summary>
        public static void DownFile(HttpClient hc, string remoteFileName, string savePath)
        {
            // The shorthand overloads forward the Auto type, appendPos -1, no begin or progress
            // callbacks and blocking mode unless isAsync is given.
            DownFile(hc, remoteFileName, savePath, RemoteFileNameType.Auto, null, null, null, false);
        }

        /// <summary>
        /// 下载文件。
        /// </summary>
        public static void DownFile(HttpClient hc, string remoteFileName, string savePath, Action<DownloadedArgs> downloadedCallBack, bool isAsync = false)
        {
            DownFile(hc, remoteFileName, savePath, RemoteFileNameType.Auto, null, null, downloadedCallBack, isAsync);
        }

        /// <summary>
        /// 下载文件。
        /// </summary>
        public static void DownFile(HttpClient hc, string remoteFileName, string savePath, RemoteFileNameType type)
        {
            DownFile(hc, remoteFileName, savePath, type, null, null, null, false);
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="remoteFileName">远程文件名。可以是相对路径，也可以是完整的Url地址</param>
        /// <param name="savePath">初始本地保存路径。</param>
        /// <param name="type">指明文件名的具体类型。</param>
        /// <param name="downloadBeginCallBack">当一个文件开始下载时的回调方法。</param>
        /// <param name="downloadingCallBack">当一个下载区块传输时的回调方法。</param>
        /// <param name="downloadedCallBack">当一个文件传输完成时的回调方法。</param>
        /// <param name="isAsync">是否立即在一个异步方法中下载。</param>
        public static void DownFile(HttpClient hc, string remoteFileName, string savePath, RemoteFileNameType type, Action<DownloadedArgs> downloadBeginCallBack, Action<DownloadedArgs> downloadingCallBack, Action<DownloadedArgs> downloadedCallBack, bool isAsync = false)
        {
            // -1 is passed on as the default; only -2 is treated specially by the main overload,
            // and appendPos is ignored when the save file does not exist.
            DownFile(hc, remoteFileName, savePath, type, -1, downloadBeginCallBack, downloadingCallBack, downloadedCallBack, isAsync);
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="remoteFileName">远程文件名。可以是相对路径，也可以是完整的Url地址</param>
        /// <param name="savePath">初始本地保存路径。</param>
        /// <param name="type">指明文件名的具体类型。</param>
        /// <param name="appendPos">追加方式下载。若</param>
        /// <param name="downloadBeginCallBack">当一个文件开始下载时的回调方法。</param>
        /// <param name="downloadingCallBack">当一个下载区块传输时的回调方法。</param>
        /// <param name="downloadedCallBack">当一个文件传输完成时的回调方法。</param>
        /// <param name="isAsync">是否立即在一个异步方法中下载。</param>
        public static void DownFile(HttpClient hc, string remoteFileName, string savePath, RemoteFileNameType type, int appendPos, Action<DownloadedArgs> downloadBeginCallBack, Action<DownloadedArgs> downloadingCallBack, Action<DownloadedArgs> downloadedCallBack, bool isAsync = false)
        {
            // Size.Empty keeps the u.do endpoint and leaves out the __M_ part.
            DownFile(hc, remoteFileName, savePath, type, appendPos, downloadBeginCallBack, downloadingCallBack, downloadedCallBack, Size.Empty, isAsync);
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="remoteFileName">远程文件名。可以是相对路径，也可以是完整的Url地址</param>
        /// <param name="savePath">初始本地保存路径。</param>
        /// <param name="type">指明文件名的具体类型。</param>
        /// <param name="appendPos">追加方式下载。若</param>
        /// <param name="downloadBeginCallBack">当一个文件开始下载时的回调方法。</param>
        /// <param name="downloadingCallBack">当一个下载区块传输时的回调方法。</param>
        /// <param name="downloadedCallBack">当一个文件传输完成时的回调方法。</param>
        /// <param name="scaleImage">指示下载文件<see cref="ScaleImage(Image, Size)"/>方式。</param>
        /// <param name="isAsync">是否立即在一个异步方法中下载。</param>
        public static void DownFile(HttpClient hc, string remoteFileName, string savePath, RemoteFileNameType type, int appendPos, Action<DownloadedArgs> downloadBeginCallBack, Action<DownloadedArgs> downloadingCallBack, Action<DownloadedArgs> downloadedCallBack, Size scaleImage, bool isAsync = false)
        {
            string url = string.Empty;
            Match mat = null;
            // Auto is resolved with the full-URL pattern, and the match is kept so the FullUrl
            // branch does not run it twice.
            if (type == RemoteFileNameType.Auto)
            {
                mat = s_patUrl.Match(remoteFileName);
                type = mat.Success ? RemoteFileNameType.FullUrl : RemoteFileNameType.RelativeUri;
            }

            switch (type)
            {
                case RemoteFileNameType.FullUrl:
                    // A caller-given FullUrl arrives without a match, so the pattern is run here.
                    if (mat == null)
                    {
                        mat = s_patUrl.Match(remoteFileName);
                    }
                    // Group 2 is the path after the host. A path already in scrambled form goes in
                    // as it is; any other path is scrambled here with the requested size.
                    if (s_patScrUrl.IsMatch(mat.Groups[2].Value))
                    {
                        url = string.Format("http://{0}/{2}.do?{1}", mat.Groups[1].Value, mat.Groups[2].Value, scaleImage.IsEmpty ? "u" : "img");
                    }
                    else
                    {
                        url = string.Format("http://{0}/{2}.do?{1}", mat.Groups[1].Value, GetScrambleUrl(mat.Groups[2].Value, scaleImage), scaleImage.IsEmpty ? "u" : "img");
                    }
                    break;
                case RemoteFileNameType.RelativeUri:
                    // Relative names are joined to ReqHelper.DownHost directly, with no separator
                    // added in between.
                    if (s_patScrUrl.IsMatch(remoteFileName))
                    {
                        url = string.Format("{0}{2}.do?{1}", ReqHelper.DownHost, remoteFileName, scaleImage.IsEmpty ? "u" : "img");
                    }
                    else
                    {
                        url = string.Format("{0}{2}.do?{1}", ReqHelper.DownHost, GetScrambleUrl(remoteFileName, scaleImage), scaleImage.IsEmpty ? "u" : "img");
                    }
                    break;
            }

            DownloadedArgs args;
            FileInfo saveInfo = new FileInfo(savePath);
            HttpClientEventHandler onBegin = null, onDownloading = null, onDownloaded = null;
            // With no callback at all, no args object is made and the three handlers stay null;
            // adding or removing a null delegate with += or -= changes nothing.
            if (downloadBeginCallBack != null || downloadedCallBack != null || downloadingCallBack != null)
            {
                // One DownloadedArgs with Success state is shared by all three wrappers. Each
                // wrapper overwrites its Data with the event's arguments just before calling back,
                // so a callback should read Data during the call, not later.
                args = new DownloadedArgs(remoteFileName, savePath, DownloadedState.Success, null);
                if (downloadBeginCallBack != null)
                {
                    // The handlers are added to the passed-in client only for this download and
                    // removed after it, so a client reused across calls does not stack them.
                    onBegin = (s, e) =>
                    {
                        args.Data = e;
                        downloadBeginCallBack(args);
                    };
                }
                if (downloadingCallBack != null)
                {
                    onDownloading = (s, e) =>
                    {
                        args.Data = e;
                        downloadingCallBack(args);
                    };
                }
                if (downloadedCallBack != null)
                {
                    onDownloaded = (s, e) =>
                    {
                        args.Data = e;
                        downloadedCallBack(args);
                    };
                }
            }
            // The work item is queued and this method returns at once; exceptions inside it never
            // reach the caller and go to downloadedCallBack as a new Failed args, or to the log.
            if (isAsync)
            {
                ThreadPool.QueueUserWorkItem((state) =>
                {
                    // Locking the client runs async downloads on the same client one after
                    // another, so the handlers of one are not attached while another of them runs.
                    lock (hc)
                    {
                        hc.BeginDownload += onBegin; hc.OnDownloading += onDownloading; hc.Downloaded += onDownloaded;
                        try
                        {
                            // Resume position: when the file exists, -2 becomes its current length
                            // (a 4096-byte file resumes at 4096), and any other appendPos is
                            // passed as given; a missing file always passes -1. This path hands
                            // Download the FileInfo, the blocking path the path string.
                            hc.Download(url, saveInfo, saveInfo.Exists ? (appendPos.Equals(-2) ? saveInfo.Length : appendPos) : -1);
                        }
                        catch (Exception e)
                        {
                            if (downloadedCallBack != null)
                            {
                                downloadedCallBack(new DownloadedArgs(remoteFileName, savePath, DownloadedState.Failed, e));
                            }
                            else
                            {
                                // Nothing catches a rethrow on a thread-pool thread, so without a
                                // callback the failure goes to the error log.
                                Simple.Simlog.TraceError("异步下载文件失败：" + remoteFileName, e);
                            }
                        }
                        finally
                        {
                            hc.BeginDownload -= onBegin; hc.OnDownloading -= onDownloading; hc.Downloaded -= onDownloaded;
                        }
                    }
                });
            }
            else
            {
                // Blocking path: the handlers are attached without locking the client. Any
                // exception from Download reaches the caller after the finally removes them, and
                // downloadedCallBack is not called with a Failed state here.
                hc.BeginDownload += onBegin; hc.OnDownloading += onDownloading; hc.Downloaded += onDownloaded;
                try
                {
                    hc.Download(url, savePath, saveInfo.Exists ? (appendPos.Equals(-2) ? saveInfo.Length : appendPos) : -1);
                }
                finally
                {
                    hc.BeginDownload -= onBegin; hc.OnDownloading -= onDownloading; hc.Downloaded -= onDownloaded;
                }
            }
        }

        /// <summary>
        /// 下载文件。
        /// </summary>
        public static void DownFile(string remoteFileName, string savePath)
        {
            DownFile(remoteFileName, savePath, RemoteFileNameType.Auto, null, null, null, false);
        }

        /// <summary>
        /// 下载文件。
        /// </summary>
        public static void DownFile(string remoteFileName, string savePath, Action<DownloadedArgs> downloadedCallBack, bool isAsync = false)
        {
            DownFile(remoteFileName, savePath, RemoteFileNameType.Auto, null, null, downloadedCallBack, isAsync);
        }

        /// <summary>
        /// 下载文件。
        /// </summary>
        public static void DownFile(string remoteFileName, string savePath, RemoteFileNameType type)
        {
            DownFile(remoteFileName, savePath, type, null, null, null, false);
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="remoteFileName">远程文件名。可以是相对路径，也可以是完整的Url地址</param>
        /// <param name="savePath">初始本地保存路径。</param>
        /// <param name="type">指明文件名的具体类型。</param>
        /// <param name="downloadBeginCallBack">当一个文件开始下载时的回调方法。</param>
        /// <param name="downloadingCallBack">当一个下载区块传输时的回调方法。</param>
        /// <param name="downloadedCallBack">当一个文件传输完成时的回调方法。</param>
        /// <param name="isAsync">是否立即在一个异步方法中下载。</param>
        public static void DownFile(string remoteFileName, string savePath, RemoteFileNameType type, Action<DownloadedArgs> downloadBeginCallBack, Action<DownloadedArgs> downloadingCallBack, Action<DownloadedArgs> downloadedCallBack, bool isAsync = false)
        {
            DownFile(remoteFileName, savePath, type, -1, downloadBeginCallBack, downloadingCallBack, downloadedCallBack, isAsync);
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="remoteFileName">远程文件名。可以是相对路径，也可以是完整的Url地址</param>
        /// <param name="savePath">初始本地保存路径。</param>
        /// <param name="type">指明文件名的具体类型。</param>
        /// <param name="appendPos">追加方式下载。若</param>
        /// <param name="downloadBeginCallBack">当一个文件开始下载时的回调方法。</param>
        /// <param name="downloadingCallBack">当一个下载区块传输时的回调方法。</param>
        /// <param name="downloadedCallBack">当一个文件传输完成时的回调方法。</param>
        /// <param name="isAsync">是否立即在一个异步方法中下载。</param>
        public static void DownFile(string remoteFileName, string savePath, RemoteFileNameType type, int appendPos, Action<DownloadedArgs> downloadBeginCallBack, Action<DownloadedArgs> downloadingCallBack, Action<DownloadedArgs> downloadedCallBack, bool isAsync = false)
        {
            DownFile(remoteFileName, savePath, type, appendPos, downloadBeginCallBack, downloadingCallBack, downloadedCallBack, Size.Empty, isAsync);
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="remoteFileName">远程文件名。可以是相对路径，也可以是完整的Url地址</param>
        /// <param name="savePath">初始本地保存路径。</param>
        /// <param name="type">指明文件名的具体类型。</param>
        /// <param name="appendPos">追加方式下载。若</param>
        /// <param name="downloadBeginCallBack">当一个文件开始下载时的回调方法。</param>
        /// <param name="downloadingCallBack">当一个下载区块传输时的回调方法。</param>
        /// <param name="downloadedCallBack">当一个文件传输完成时的回调方法。</param>
        /// <param name="scalaImage">指示下载文件<see cref="ScaleImage(Image, Size)"/>方式。</param>
        /// <param name="isAsync">是否立即在一个异步方法中下载。</param>
        public static void DownFile(string remoteFileName, string savePath, RemoteFileNameType type, int appendPos, Action<DownloadedArgs> downloadBeginCallBack, Action<DownloadedArgs> downloadingCallBack, Action<DownloadedArgs> downloadedCallBack, Size scalaImage, bool isAsync = false)
        {
            // Each call gets its own client, so the locking and handler juggling in the main
            // overload never meet another caller's download.
            HttpClient hc = new HttpClient();
            try
            {
                DownFile(hc, remoteFileName, savePath, type, appendPos, downloadBeginCallBack, downloadingCallBack, downloadedCallBack, scalaImage, isAsync);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Clearing the local does not affect an async download, because the queued work
                // item holds its own reference to the client.
                hc = null;
            }
        }
    }
}
