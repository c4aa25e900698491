using System;

namespace Bus.Tools
{
    /// <summary>
    /// 队列下载完成事件的参数。
    /// </summary>
    public class QueueDownloadedEventArgs : EventArgs
    {
    }
}
