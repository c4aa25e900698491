using System;
using System.Collections.Generic;
using System.Net;

namespace Simple.Net
{
    /// <summary>
    /// 保留的域名解析表：主机名称到 IP 地址，主机名称不区分大小写。
    /// </summary>
    public class SimpReserveDns : Dictionary<string, IPAddress>
    {
        /// <summary>
        /// 初始化空的保留域名解析表。
        /// </summary>
        public SimpReserveDns()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
