using System;

namespace Bus.Core
{
    /// <summary>
    /// 文件状态（位标志，与 Files.Stus 及服务器的文件状态同值）
    /// </summary>
    [Flags]
    public enum FileState
    {
        /// <summary>
        /// 仅本地使用的数据，服务器上没有
        /// </summary>
        LocalData = 1,
        /// <summary>
        /// 文件尚未完整（如还在转换），不进入上传队列
        /// </summary>
        NoComplete = 2,
        /// <summary>
        /// 本地有改动，等待与服务器核对
        /// </summary>
        NeedIdentify = 4,
        /// <summary>
        /// 已删除
        /// </summary>
        Deleted = 8
    }
}
