using System;

namespace Simple.Net
{
    /// <summary>
    /// HttpClient 下载事件的参数。
    /// </summary>
    public class HttpClientEventArgs : EventArgs
    {
        /// <summary>
        /// 初始化事件参数。
        /// </summary>
        /// <param name="responseLength">资源的总长度</param>
        public HttpClientEventArgs(long responseLength)
        {
            ResponseLength = responseLength;
        }

        /// <summary>
        /// 资源的总长度（续传时也是整个文件的长度）；未知时为 -1。
        /// </summary>
        public long ResponseLength { get; private set; }
    }
}
