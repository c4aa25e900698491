using System;

namespace Bus.Tools
{
    /// <summary>
    /// 网络请求已回应事件的参数。
    /// </summary>
    public class NetRepliedEventArgs : EventArgs
    {
    }
}
