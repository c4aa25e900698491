/*
 * Keeps a single process-wide flag for whether a network interface was available the last time
 * CheckNow queried the system.
 */
using System.Net.NetworkInformation;

namespace Simple.Net
{
    /// <summary>
    /// 网络状态监视
    /// </summary>
    public static class NetWatcher
    {
        /// <summary>
        /// Starts as true, so Connected reports connected until CheckNow has run once.
        /// </summary>
        private static bool s_connected = true;

        /// <summary>
        /// 最近一次检查时本机是否连接着网络（有可用的网络接口）
        /// </summary>
        public static bool Connected
        {
            get { return s_connected; }
        }

        /// <summary>
        /// 立即检查网络状态并更新<see cref="Connected"/>
        /// </summary>
        public static void CheckNow()
        {
            try
            {
                s_connected = NetworkInterface.GetIsNetworkAvailable();
            }
            catch (NetworkInformationException)
            {
                // A failed query counts as disconnected rather than leaving the previous value.
                s_connected = false;
            }
        }
    }
}
