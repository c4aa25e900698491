/*
 * Static helper for sending calls to a THHP server, either over one shared connection or over a
 * new connection per call. The static constructor reads the server host and port from application
 * settings and OEM config, then loads the proxy. The shared path needs OpenShareRequester first.
 * That claims the channel for the calling thread, which then uses GetByShare or GetByShareMethod,
 * and CloseShareRequester releases it. All request paths reconnect on SocketException up to a
 * retry count, and on response code 6 they run ReloginMethod, store the new SessionCode and
 * resend.
 */
using System;
using System.Net;
using Microsoft.Win32;
using System.Threading;
using System.Text.RegularExpressions;
using Simple;
using Simple.Config;
using Simple.Net;
using System.Net.Sockets;

namespace Bus.Tools
{
	/// <summary>
	/// 网络请求辅助
	/// </summary>
	public class ReqHelper
	{
		/// <summary>
		/// 共享请求对象
		/// </summary>
		private static THHPRequest s_shareReq = null;
		/// <summary>
		/// Replaced by every shared request and cleared by CloseShareRequester.
		/// </summary>
		private static THHPResponse s_shareResp = null;
		/// <summary>
		/// 下载链接
		/// </summary>
		public static string DownHost = "http://a.example/";
		/// <summary>
		/// 文件交换站主机地址
		/// </summary>
		public static string HttpHost = "http://www.example/";
		/// <summary>
		/// 服务器主机地址
		/// </summary>
		public static string ServerHost = "thhp.example";
		/// <summary>
		/// THHP服务器端口
		/// </summary>
		public static int ServerTHHPPort = 8080;

		/// <summary>
		/// Keep-alive value used whenever the shared channel is opened or reopened; 0 is never
		/// stored, since OpenShareRequester turns it into 1.
		/// </summary>
		private static byte s_alive = 0;
		/// <summary>
		/// Managed thread id owning the shared channel, 0 when unowned; only CloseShareRequester
		/// resets it.
		/// </summary>
		private static int s_shareThread = 0;
		/// <summary>
		/// 请求超时时限
		/// </summary>
		private static int s_timeOut = 20000;
		/// <summary>
		/// 网络错误重试次数
		/// </summary>
		private static int s_reTry = 3;
		/// <summary>
		/// 预先指定的域名转IPAddress对应表
		/// </summary>
		private static SimpReserveDns s_reserveDns = null;

		/// <summary>
		/// Applied both as the request send timeout and as the response receive timeout.
		/// </summary>
		public static int RequestTimeOut
		{
			get { return ReqHelper.s_timeOut; }
			set { ReqHelper.s_timeOut = value; }
		}
		/// <summary>
		/// 代理对象
		/// </summary>
		public static ProxyBase ProxyInfo { get; private set; }
		/// <summary>
		/// 连接会话验证码
		/// </summary>
		public static string SessionCode { get; set; }
		/// <summary>
		/// 重新连接请求时所用的登录方法
		/// </summary>
		public static string ReloginMethod { get; set; }
		/// <summary>
		/// 重新连接请求时所用的登录方法的参数
		/// </summary>
		public static object[] ReloginArgs { get; set; }
		/// <summary>
		/// 扩展信息
		/// </summary>
		public static string ExtendInfo { get; set; }
		/// <summary>
		/// 遭遇网络故障时重试次数
		/// </summary>
		public static int NetFailRetry
		{
			// Counts total attempts, not extra ones: with 3, the `++currRetry < netRetry` test
			// reconnects after the first and second socket failures and rethrows on the third; 1
			// or less means no retry.
			get { return ReqHelper.s_reTry; }
			set { ReqHelper.s_reTry = value; }
		}
		/// <summary>
		/// 共享通道是否活跃
		/// </summary>
		public static bool ShareRequesterAlive
		{
			// When this is false, the GetByShare loops end and return null without sending.
			get { return (s_shareReq != null && s_shareReq.IsConnected); }
		}
		/// <summary>
		/// 最近一次共享响应
		/// </summary>
		public static THHPResponse LastShareResponse
		{
			get { return s_shareResp; }
		}
		/// <summary>
		/// 类型初始化
		/// </summary>
		static ReqHelper()
		{
			// Relogin is attempted only while ReloginArgs is non-null.
			ReloginMethod = "UserCore.UserService:TeacherLogin";
			ReloginArgs = new object[0];
			THHPRequest.ClientVersion = (int)Updater.CurrentVersion;
			// Precedence: built-in default, then the ServerHost app setting, then OEM Hosts.
			if (!String.IsNullOrEmpty(Simple.Config.AppConfig.DefaultAppSettings["ServerHost"]))
			{
				ServerHost = Simple.Config.AppConfig.DefaultAppSettings["ServerHost"];
			}
			if (!OEMConfig.OC.IsEmpty)
			{
				ExtendInfo = "V=" + OEMConfig.OC.XVerName;
				if (!Expansion.IsNullOrEmpty(OEMConfig.OC.Hosts))
				{
					// Split at the first colon only: "srv.example:9000" gives host "srv.example"
					// and port 9000; with no colon only the host changes.
					string[] hostParts = OEMConfig.OC.Hosts.Split(new char[] { ':' }, 2);
					if (!Expansion.IsNullOrEmpty(hostParts[0]))
					{
						ServerHost = hostParts[0];
					}
					if (hostParts.Length > 1 && !Expansion.IsNullOrEmpty(hostParts[1]))
					{
						ServerTHHPPort = Expansion.ToInt32(hostParts[1], 8080);
					}
				}
			}
			// Can be called again later to reload the proxy after the settings change.
			ReadProxySettings();
		}
		/// <summary>
		/// 读取代理设置
		/// </summary>
		public static void ReadProxySettings()
		{
			// A missing group or empty "proxy" attribute clears ProxyInfo, while an unrecognised
			// type leaves the previous ProxyInfo untouched.
			SettingsCollection pxyConf = Simple.Config.AppConfig.Default.Groups["ProxySettings"];
			if (pxyConf != null)
			{
				string pxyType = pxyConf.Attributes["proxy"];
				if (!Expansion.IsNullOrEmpty(pxyType))
				{
					switch (pxyType)
					{
						case "HTTP":
							// An empty port becomes 0, and a non-numeric one makes int.Parse throw
							// FormatException.
							ReqHelper.ProxyInfo = new HttpProxy(pxyConf["host"], Expansion.IsNullOrEmpty(pxyConf["port"]) ? 0 : int.Parse(pxyConf["port"]), pxyConf["uid"], TextEncoder.Decrypt(pxyConf["pwd"]));
							break;
						case "SOCKS5":
							ReqHelper.ProxyInfo = new Socks5Proxy(pxyConf["host"], Expansion.IsNullOrEmpty(pxyConf["port"]) ? 0 : int.Parse(pxyConf["port"]), pxyConf["uid"], TextEncoder.Decrypt(pxyConf["pwd"]));
							break;
						case "IE":
							RegistryKey ieSettings = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings"); 
							// The proxy is used only when ProxyEnable reads exactly "1".
							if (ieSettings.GetValue("ProxyEnable") == null || !ieSettings.GetValue("ProxyEnable").ToString().Equals("1"))
							{
								ReqHelper.ProxyInfo = null;
							}
							else
							{
								object proxyServer = ieSettings.GetValue("ProxyServer");
								if (proxyServer == null)
								{
									ReqHelper.ProxyInfo = null;
								}
								else
								{
									// Takes the first host:port at the start or after "http=":
									// "host1:3128" and "https=h2:443;http=host1:3128" both give
									// host1 and 3128, with no credentials.
									Match match = Regex.Match(proxyServer.ToString(), @"(?:^|http=)([^:=]+)\:(\d{1,5})", RegexOptions.IgnoreCase);
									if (!match.Success)
									{
										ReqHelper.ProxyInfo = null;
									}
									else
									{
										ReqHelper.ProxyInfo = new HttpProxy(match.Groups[1].Value, int.Parse(match.Groups[2].Value));
									}
								}
							}
							break;
						default:
							break;
					}
				}
				else
				{
					ReqHelper.ProxyInfo = null;
				}
			}
			else
			{
				ReqHelper.ProxyInfo = null;
			}
		}
		/// <summary>
		/// 打开与服务器的通讯共享通道
		/// </summary>
		public static void OpenShareRequester(byte alive = 1)
		{
			// The caller becomes owner even when the channel is already connected.
			if (!s_shareThread.Equals(0) && !s_shareThread.Equals(Thread.CurrentThread.ManagedThreadId))
			{
				throw new InvalidOperationException("协议共享通道正在被其它线程占用。");
			}
			s_shareThread = Thread.CurrentThread.ManagedThreadId;
			// An open channel is kept as is, and the alive argument is then ignored.
			if (!ShareRequesterAlive)
			{
				if (alive > 0)
				{
					s_alive = alive;
				}
				else
				{
					s_alive = 1;
				}
				try
				{
					lock (ServerHost)
					{
						s_shareReq = new THHPRequest();
						s_shareReq.CharSet = AppConfig.DefaultCharSet;
						s_shareReq.SendTimeOut = RequestTimeOut;
						s_shareReq.ReserveDns = GetResverveDns();
						s_shareReq.KeepAlive = s_alive;
						s_shareReq.Proxy = ProxyInfo;
						if (!Expansion.IsNullOrEmpty(ExtendInfo))
						{
							s_shareReq.ExtendHeader = ExtendInfo;
						}
						s_shareReq.Contact(ServerHost, ServerTHHPPort);
					}
				}
				catch (SocketException se)
				{
					// The check re-probes connectivity. If offline, the socket error is wrapped in
					// a generic Exception, otherwise the SocketException is rethrown. The thread
					// stays owner either way.
					NetWatcher.CheckNow();
					if (!NetWatcher.Connected)
					{
						throw new Exception("打开共享通道时连接异常。", se);
					}
					throw se;
				}
				catch (Exception err)
				{
					throw err;
				}
			}
		}
		/// <summary>
		/// 利用共享通道请求
		/// </summary>
		public static THHPResponse GetByShare(string fullName, params object[] args)
		{
			return GetByShare(NetFailRetry, fullName, args);
		}

		/// <summary>
		/// 利用共享通道请求（仅在网络故障情况下重试）
		/// </summary>
		public static THHPResponse GetByShare(int netRetry, string fullName, params object[] args)
		{
			// Needs OpenShareRequester first; without a live channel the method returns null.
			if (!s_shareThread.Equals(0) && !s_shareThread.Equals(Thread.CurrentThread.ManagedThreadId))
			{
				throw new InvalidOperationException("协议共享通道正在被其它线程占用。");
			}
			int currRetry = 0;
			while (ShareRequesterAlive)
			{
				try
				{
					if (s_shareReq != null)
					{
						THHPResponse shareResp;
						lock (s_shareReq)
						{
							// Only a non-null, differing session code on the request is replaced.
							if (s_shareReq.SessionCode != null && !s_shareReq.SessionCode.Equals(SessionCode))
							{
								s_shareReq.SessionCode = SessionCode;
							}
							int relogCount = 0;
							// Resend target after a successful relogin; relogCount allows at most
							// 3 relogins, after which a code 6 response is returned as is.
							sendLab:
							s_shareResp = s_shareReq.ExecFullName(fullName, args);
							s_shareResp.ReceiveTimeOut = RequestTimeOut;
							s_shareResp.WaitResponse();
							// Close then reopen works for the same thread because closing resets
							// ownership. The relogin response is waited on again while its code is
							// 2. Code 0 takes the text before the first '|' ("abc|x" gives "abc")
							// as SessionCode. Any other code throws SimpleException named
							// "LoginTimeOut".
							if (s_shareResp.ResponseCode.Equals((short)6) && ReloginArgs != null && relogCount < 3)
							{
								try
								{
									CloseShareRequester();
									OpenShareRequester(s_alive);
									THHPResponse resp = s_shareReq.ExecFullName(ReloginMethod, ReloginArgs);
									string rlText;
									do
									{
										resp.WaitResponse();
										rlText = resp.ReceiveText();
										if (resp.ResponseCode.Equals((short)0))
										{
											SessionCode = rlText.Split(new char[] { '|' })[0];
											s_shareReq.SessionCode = SessionCode;
											relogCount++;
											goto sendLab;
										}
									}
									while (resp.ResponseCode.Equals((short)2));
									throw new SimpleException(string.Format("登录失效后重新请求登录失败（代码 {0}）：{1}", resp.ResponseCode, rlText)) { Name = "LoginTimeOut" };
								}
								catch (SocketException se)
								{
									// A SocketException here also reaches the outer socket handler
									// below and counts as a network retry.
									throw se;
								}
								catch (SimpleException mse)
								{
									throw mse;
								}
								catch (Exception err)
								{
									throw new Exception("对服务器请求发生异常。", err);
								}
							}
							shareResp = s_shareResp;
						}
						return shareResp;
					}
					return null;
				}
				catch (SocketException se)
				{
					// Each failure rebuilds the channel and loops. Once retries are used up,
					// connectivity is checked as in OpenShareRequester.
					if (++currRetry < netRetry)
					{
						CloseShareRequester();
						OpenShareRequester(s_alive);
						continue;
					}
					NetWatcher.CheckNow();
					if (!NetWatcher.Connected)
					{
						throw new Exception("对服务器发动请求时连接异常。", se);
					}
					throw se;
				}
				catch (Exception err)
				{
					throw err;
				}
			}
			// Reached when the channel is not alive before the first send or after a reconnect.
			return null;
		}
		/// <summary>
		/// 利用共享通道请求
		/// </summary>
		public static THHPResponse GetByShareMethod(string methodName, params object[] args)
		{
			return GetByShareMethod(NetFailRetry, methodName, args);
		}
		/// <summary>
		/// 利用共享通道请求（仅在网络故障情况下重试）
		/// </summary>
		public static THHPResponse GetByShareMethod(int netRetry, string methodName, params object[] args)
		{
			// Same flow as GetByShare, except ExecMethod runs on the request's current
			// RequestService. It is saved in lastSrv and copied onto the reopened request so the
			// resend uses the same service.
			if (!s_shareThread.Equals(0) && !s_shareThread.Equals(Thread.CurrentThread.ManagedThreadId))
			{
				throw new InvalidOperationException("协议共享通道正在被其它线程占用。");
			}
			int currRetry = 0;
			while (ShareRequesterAlive)
			{
				try
				{
					if (s_shareReq != null)
					{
						THHPResponse shareResp;
						lock (s_shareReq)
						{
							if (s_shareReq.SessionCode != null && !s_shareReq.SessionCode.Equals(SessionCode))
							{
								s_shareReq.SessionCode = SessionCode;
							}
							int relogCount = 0;
							string lastSrv = s_shareReq.RequestService;
							sendLab:
							s_shareResp = s_shareReq.ExecMethod(methodName, args);
							s_shareResp.ReceiveTimeOut = RequestTimeOut;
							s_shareResp.WaitResponse();
							if (s_shareResp.ResponseCode.Equals((short)6) && ReloginArgs != null && relogCount < 3)
							{
								try
								{
									// Reopens with the request's own KeepAlive rather than
									// s_alive, and waits on the relogin response once, with no
									// code 2 loop.
									byte alive = s_shareReq.KeepAlive;
									CloseShareRequester();
									OpenShareRequester(alive);
									THHPResponse resp = s_shareReq.ExecFullName(ReloginMethod, ReloginArgs);
									resp.WaitResponse();
									string rlText = resp.ReceiveText();
									if (resp.ResponseCode.Equals((short)0))
									{
										SessionCode = rlText.Split(new char[] { '|' })[0];
										s_shareReq.SessionCode = SessionCode;
										s_shareReq.RequestService = lastSrv;
										relogCount++;
										goto sendLab;
									}
									throw new SimpleException(string.Format("登录失效后重新请求登录失败（代码 {0}）：{1}", resp.ResponseCode, rlText)) { Name = "LoginTimeOut" };
								}
								catch (SocketException se)
								{
									throw se;
								}
								catch (SimpleException mse)
								{
									throw mse;
								}
								catch (Exception err)
								{
									throw new Exception("对服务器请求发生异常。", err);
								}
							}
							shareResp = s_shareResp;
						}
						return shareResp;
					}
					return null;
				}
				catch (SocketException se)
				{
					if (++currRetry < netRetry)
					{
						// The service is also restored when reconnecting after a socket failure.
						string lastSrv = s_shareReq.RequestService;
						CloseShareRequester();
						OpenShareRequester(s_alive);
						s_shareReq.RequestService = lastSrv;
						continue;
					}
					NetWatcher.CheckNow();
					if (!NetWatcher.Connected)
					{
						throw new Exception("对服务器发动请求时连接异常。", se);
					}
					throw se;
				}
				catch (Exception err)
				{
					throw err;
				}
			}
			return null;
		}
		/// <summary>
		/// 独立向THHP服务器请求
		/// </summary>
		public static THHPResponse Get(string fullName, params object[] args)
		{
			// Uses a separate connection with keep-alive 0.
			return Get(NetFailRetry, 0, fullName, args);
		}
		public static THHPResponse Get(int netRetry, string fullName, params object[] args)
		{
			return Get(netRetry, 0, fullName, args);
		}
		/// <summary>
		/// Builds a new request on every pass through startLab. A single currRetry counts both
		/// relogins and socket retries, so a relogin leaves fewer network retries. On success, req
		/// is left open when the response is returned.
		/// </summary>
		public static THHPResponse Get(int netRetry, byte keepAlive, string fullName, params object[] args)
		{
			THHPRequest req = null;
			int currRetry = 0;
		startLab:
			try
			{
				req = new THHPRequest();
				req.CharSet = AppConfig.DefaultCharSet;
				req.SendTimeOut = RequestTimeOut;
				if (req.SessionCode != null && !req.SessionCode.Equals(SessionCode))
				{
					req.SessionCode = SessionCode;
				}
				req.ReserveDns = GetResverveDns();
				req.KeepAlive = keepAlive;
				req.Proxy = ProxyInfo;
				if (!Expansion.IsNullOrEmpty(ExtendInfo))
				{
					req.ExtendHeader = ExtendInfo;
				}
				req.Contact(ServerHost, ServerTHHPPort);
				THHPResponse resp = req.ExecFullName(fullName, args);
				resp.ReceiveTimeOut = RequestTimeOut;
				resp.WaitResponse();
				if (resp.ResponseCode.Equals((short)6) && ReloginArgs != null && currRetry < 3)
				{
					try
					{
						// The relogin connection gets only DNS and proxy, not CharSet,
						// SendTimeOut, KeepAlive or ExtendHeader.
						req.Close();
						req = null;
						req = new THHPRequest();
						req.ReserveDns = GetResverveDns();
						req.Proxy = ProxyInfo;
						req.Contact(ServerHost, ServerTHHPPort);
						resp = req.ExecFullName(ReloginMethod, ReloginArgs);
						resp.WaitResponse();
						string rlText = resp.ReceiveText();
						if (resp.ResponseCode.Equals((short)0))
						{
							SessionCode = rlText.Split(new char[] { '|' })[0];
							currRetry++;
							// The finally block closes the relogin connection before control jumps
							// back and sends the original call on a new request.
							goto startLab;
						}
						// The catch below wraps this again in "对服务器请求发生异常".
						throw new Exception(string.Format("登录失效后重新请求登录失败（代码 {0}）：{1}", resp.ResponseCode, rlText));
					}
					catch (SocketException se)
					{
						// Passes to the outer socket handler, so it counts as a retry.
						throw se;
					}
					catch (Exception err)
					{
						throw new Exception("对服务器请求发生异常。", err);
					}
					finally
					{
						if (req != null)
						{
							req.Close();
							req = null;
						}
					}
				}
				return resp;
			}
			catch (SocketException se)
			{
				// Closes the failed request before rebuilding it from scratch.
				if (++currRetry < netRetry)
				{
					if (req != null)
					{
						req.Close();
						req = null;
					}
					goto startLab;
				}
				NetWatcher.CheckNow();
				if (!NetWatcher.Connected)
				{
					throw new Exception("对服务器发动请求时连接异常。", se);
				}
				throw se;
			}
			catch (Exception err)
			{
				throw err;
			}
		}
		/// <summary>
		/// 关闭共享的与服务器的通讯通道
		/// </summary>
		public static void CloseShareRequester()
		{
			// Ownership is always released. A request that exists but reports disconnected is
			// neither closed nor cleared; the next OpenShareRequester replaces it.
			if (!s_shareThread.Equals(0) && !s_shareThread.Equals(Thread.CurrentThread.ManagedThreadId))
			{
				throw new InvalidOperationException("协议共享通道正在被其它线程占用。");
			}
			if (ShareRequesterAlive)
			{
				s_shareReq.Close();
				s_shareReq = null;
				s_shareResp = null;
			}
			s_shareThread = 0;
		}
		/// <summary>
		/// 向THHP服务器请求不等回应
		/// </summary>
		public static THHPResponse GetNoWait(string fullName, params object[] args)
		{
			// Uses a fixed 3 attempts rather than NetFailRetry.
			return GetNoWait(3, 0, fullName, args);
		}
		public static THHPResponse GetNoWait(int netRetry, string fullName, params object[] args)
		{
			return GetNoWait(netRetry, 0, fullName, args);
		}
		/// <summary>
		/// 向THHP服务器请求不等回应
		/// </summary>
		public static THHPResponse GetNoWait(int netRetry, byte keepAlive, string fullName, params object[] args)
		{
			// Like Get but returns right after sending, with no WaitResponse and no relogin on
			// code 6; the caller waits on the response, and req is not closed.
			THHPRequest req = null;
			int currRetry = 0;
		startLab:
			try
			{
				req = new THHPRequest();
				req.CharSet = AppConfig.DefaultCharSet;
				req.SendTimeOut = RequestTimeOut;
				if (req.SessionCode != null && !req.SessionCode.Equals(SessionCode))
				{
					req.SessionCode = SessionCode;
				}
				req.ReserveDns = GetResverveDns();
				req.KeepAlive = keepAlive;
				req.Proxy = ProxyInfo;
				if (!Expansion.IsNullOrEmpty(ExtendInfo))
				{
					req.ExtendHeader = ExtendInfo;
				}
				req.Contact(ServerHost, ServerTHHPPort);
				THHPResponse resp = req.ExecFullName(fullName, args);
				resp.ReceiveTimeOut = RequestTimeOut;
				return resp;
			}
			catch (SocketException se)
			{
				if (++currRetry < netRetry)
				{
					if (req != null)
					{
						req.Close();
						req = null;
					}
					goto startLab;
				}
				NetWatcher.CheckNow();
				if (!NetWatcher.Connected)
				{
					throw new Exception("对服务器发动请求时连接异常。", se);
				}
				throw se;
			}
			catch (Exception err)
			{
				throw err;
			}
		}

		/// <summary>
		/// 获取预设DNS解析表
		/// </summary>
		private static SimpReserveDns GetResverveDns()
		{
			// Built once from the "ReserveDns" group, mapping each non-empty host key to its
			// parsed IP. Each pair is also added to the SimUtils DNS cache, and an unparsable IP
			// throws FormatException. Returns null when the group is absent, and stays cached
			// until RefreshDnsConfig.
			if (s_reserveDns == null && AppConfig.DefaultGroups["ReserveDns"] != null)
			{
				SettingsCollection cfg = AppConfig.DefaultGroups["ReserveDns"];
				s_reserveDns = new SimpReserveDns();
				string[] keys = AppConfig.DefaultGroups["ReserveDns"].GetKeys();
				foreach (string host in keys)
				{
					if (!Expansion.IsNullOrEmpty(host) && !Expansion.IsNullOrEmpty(cfg[host]))
					{
						s_reserveDns.Add(host, IPAddress.Parse(cfg[host]));
						SimUtils.AddDnsCache(host, cfg[host]);
					}
				}
			}
			return s_reserveDns;
		}
		public static void RefreshDnsConfig()
		{
			// Entries already added to the SimUtils cache are not removed here.
			s_reserveDns = null;
			GetResverveDns();
		}
		/// <summary>
		/// 从网址获取域名
		/// </summary>
		public static string GetDomainName(string host)
		{
			string netHost = host;
			Match m = Regex.Match(host, @"^(?:http://)?([\.\w]{3,256})/?", RegexOptions.IgnoreCase);
			if (m.Success)
			{
				netHost = m.Groups[1].Value;
			}
			return netHost;
		}
	}
}
