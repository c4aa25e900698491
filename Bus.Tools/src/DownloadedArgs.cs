using System;

namespace Bus.Tools
{
    /// <summary>
    /// 文件下载回调的参数。
    /// </summary>
    public class DownloadedArgs
    {
        /// <summary>
        /// 创建下载回调参数。
        /// </summary>
        public DownloadedArgs(string remoteFileName, string savePath, DownloadedState state, Exception error)
        {
            RemoteFileName = remoteFileName;
            SavePath = savePath;
            State = state;
            Error = error;
        }

        /// <summary>
        /// 远程文件名。
        /// </summary>
        public string RemoteFileName { get; private set; }

        /// <summary>
        /// 本地保存路径。
        /// </summary>
        public string SavePath { get; private set; }

        /// <summary>
        /// 下载状态。
        /// </summary>
        public DownloadedState State { get; private set; }

        /// <summary>
        /// 下载时发生的异常，没有时为null。
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// 下载客户端事件的参数。
        /// </summary>
        public object Data { get; set; }
    }
}
