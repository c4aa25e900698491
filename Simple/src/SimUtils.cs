/*
 * Resolves host names to IPv4 text in a fixed order and holds a process-wide, case-insensitive DNS
 * cache that only AddDnsCache fills. It also provides a greatest-common-divisor helper.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Simple.Net;

namespace Simple
{
    /// <summary>
    /// 通用的辅助方法：主机地址解析和数值计算。
    /// </summary>
    public static class SimUtils
    {
        /// <summary>
        /// Keys ignore case, so "Host" and "host" share one entry. The dictionary is shared across
        /// threads, so every access takes a lock on it.
        /// </summary>
        static readonly Dictionary<string, string> s_dnsCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 获取连接指定主机时使用的 IPv4 地址：依次取 IPv4 地址文本本身、保留解析表、DNS 缓存，最后查询 DNS。
        /// </summary>
        /// <param name="host">主机名称或 IPv4 地址。</param>
        /// <param name="dns">保留的域名解析表，可为 null。</param>
        /// <returns>IPv4 地址文本。</returns>
        public static string GetContactHost(string host, SimpReserveDns dns)
        {
            IPAddress ip;
            // An IPv4 literal is returned in normalized form via ToString and never goes through
            // the reserve table or the cache.
            if (IPAddress.TryParse(host, out ip) && ip.AddressFamily == AddressFamily.InterNetwork)
            {
                return ip.ToString();
            }
            // A reserve-table entry is used only when it yields a non-null address; otherwise the
            // lookup falls through to the cache.
            if (dns != null && dns.TryGetValue(host, out ip) && ip != null)
            {
                return ip.ToString();
            }
            lock (s_dnsCache)
            {
                string cached;
                // Results from the DNS query below are not stored here; only AddDnsCache adds
                // entries.
                if (s_dnsCache.TryGetValue(host, out cached))
                {
                    return cached;
                }
            }
            // The lock has already been released, so a slow DNS query does not block other
            // callers. The first IPv4 address in the result wins, and a host that has only IPv6
            // addresses ends in HostNotFound.
            foreach (IPAddress addr in Dns.GetHostAddresses(host))
            {
                if (addr.AddressFamily == AddressFamily.InterNetwork)
                {
                    return addr.ToString();
                }
            }
            throw new SocketException((int)SocketError.HostNotFound);
        }

        /// <summary>
        /// 在 DNS 缓存中加入（或替换）主机的地址。
        /// </summary>
        /// <param name="host">主机名称。</param>
        /// <param name="ip">IPv4 地址文本。</param>
        public static void AddDnsCache(string host, string ip)
        {
            lock (s_dnsCache)
            {
                s_dnsCache[host] = ip;
            }
        }

        /// <summary>
        /// 求两个整数的最大公约数。
        /// </summary>
        public static int CommonDivisor(int a, int b)
        {
            // Uses the Euclidean algorithm on absolute values. For (-12, 18): (12,18) → (18,12) →
            // (12,6) → (6,0), giving 6. (0,0) gives 0. Math.Abs throws OverflowException for
            // int.MinValue.
            a = Math.Abs(a);
            b = Math.Abs(b);
            while (b != 0)
            {
                int t = a % b;
                a = b;
                b = t;
            }
            return a;
        }
    }
}
