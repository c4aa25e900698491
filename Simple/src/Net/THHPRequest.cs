/*
 * Sends one THHP request over a TCP socket and hands the same socket to a THHPResponse, which
 * reads the reply. Exec picks a scramble seed and has BuildRequest encode the body into a memory
 * stream. That body holds the extension header, the service:method name and each argument. Exec
 * then connects through Contact if needed and writes a fixed frame header followed by the body.
 * Callers set RequestService and RequestMethod, or RequestFullName, before Exec; Send, SendBytes
 * and SendStream work only after an Exec and write raw, unscrambled bytes. The static ReadBytes
 * and WriteBytes split socket I/O into chunks and are shared with THHPResponse.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text.RegularExpressions;

namespace Simple.Net
{
    /// <summary>
    /// THHP客户端请求对象
    /// </summary>
    public class THHPRequest : IDisposable
    {
        /// <summary>
        /// The live socket, replaced by each Contact call and shared with the response through
        /// Connection.
        /// </summary>
        private Socket _client;
        private string _host = string.Empty;
        private int _port = 0;
        private string _sesCode = string.Empty;
        private byte _keepAlive = 0;
        /// <summary>
        /// Set by Exec; Send, SendBytes and SendStream check that it is non-null before writing.
        /// </summary>
        private THHPResponse _resp = null;
        private string _extHeader = string.Empty;
        private string reqMethod = string.Empty;
        private string reqService = string.Empty;
        /// <summary>
        /// Body length in bytes, set by BuildRequest. Exec writes it as the frame's total length
        /// and also uses it as the body send size.
        /// </summary>
        private int _totalLen = 0;
        /// <summary>
        /// Always service + ":" + method. It stays null until a name property is set, and Exec
        /// fails while it is null because encoding a null string throws.
        /// </summary>
        private string reqFullName;
        /// <summary>
        /// Four fixed bytes written first on every request.
        /// </summary>
        private static byte[] _header = new byte[] { 
            0x54,//T
            0x48,//H
            0x48,//H
            0x50//P
        };
        /// <summary>
        /// Static, so every request in the process sends the same version value.
        /// </summary>
        private static int cversion = 0;

        //全名正则
        private static Regex _nRegx = new Regex(@"^[\w^\d][\w\.]{0,252}\:[\w^\d][\w]{1,252}$");

        /// <summary>
        /// Anchored at the start only, so it tests the leading part of a name.
        /// </summary>
        private static Regex _smRegx = new Regex(@"^[\w^\d][\w\.]{0,252}");

        /// <summary>
        /// Milliseconds. Exec applies it to the socket only when it is above zero.
        /// </summary>
        private int _sendTimeOut = 60 * 1000;

        private bool _noScramble;

        internal Socket Connection
        {
            get
            {
                return _client;
            }
        }

		/// <summary>
		/// 客户端版本信息
		/// </summary>
		public static int ClientVersion
        {
            get
            {
                return THHPRequest.cversion;
            }
            set
            {
                THHPRequest.cversion = value;
            }
        }

        /// <summary>
        /// 服务端端口
        /// </summary>
        public int ServerPort
        {
            set
            {
                _port = value;
            }
            get
            {
                return _port;
            }
        }

        /// <summary>
        /// 服务端地址
        /// </summary>
        public string ServerHost
        {
            get
            {
                return _host;
            }
            set
            {
                _host = value;
            }
        }

        /// <summary>
        /// 是否已经连接到服务端
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return (_client != null && _client.Connected);
            }
        }

		/// <summary>
		/// 交互字符编码
		/// </summary>
		public Encoding CharSet { get; set; }

        /// <summary>
        /// 连接为持久连接
        /// </summary>
        public byte KeepAlive
        {
            get
            {
                return _keepAlive;
            }
            set
            {
                _keepAlive = value;
            }
        }

        /// <summary>
        /// 用户会话验证码
        /// </summary>
        public string SessionCode
        {
            get
            {
                return _sesCode;
            }
            set
            {
                _sesCode = value == null ? string.Empty : value;
            }
        }

        /// <summary>
        /// 扩展表头
        /// </summary>
        public string ExtendHeader
        {
            get
            {
                return _extHeader;
            }
            set
            {
                _extHeader = value;
            }
        }

		/// <summary>
		/// 服务返回对象
		/// </summary>
		public THHPResponse Response
        {
            get
            {
                return _resp;
            }
        }

        /// <summary>
        /// 包的长度
        /// </summary>
        public int TotalLength
        {
            get
            {
                return _totalLen;
            }
        }

        /// <summary>
        /// 请求方法名称
        /// 值应为单个标识符，且以0-9,A-z,_开头
        /// </summary>
        public string RequestMethod
        {
            get
            {
                return reqMethod;
            }
            set
            {
                if (!CheckName(value))
                {
                    throw new Exception("传入名称格式错误！");
                }
                reqMethod = value;
                // Setting either the service or the method rebuilds the full name. Setting only
                // the method while the service is still empty gives ":method".
                reqFullName = reqService + ":" + reqMethod;
            }
        }

        /// <summary>
        /// 请求服务名称
        /// 值应为合格的命名空间格式,且以0-9,A-z,_开头
        /// </summary>
        public string RequestService
        {
            get
            {
                return reqService;
            }
            set
            {
                if (!CheckName(value))
                {
                    throw new Exception("传入名称格式错误！");
                }
                reqService = value;
                reqFullName = reqService + ":" + reqMethod;
            }
        }

        /// <summary>
        /// 请求方法的全名
        /// </summary>
        public string RequestFullName
        {
            get
            {
                return reqFullName;
            }
            set
            {
                if (!CheckFullName(value))
                {
                    throw new Exception("传入方法全名格式错误！");
                }
                reqFullName = value;
                // The full-name pattern guarantees exactly one colon with non-empty text on both
                // sides, so kvs always has two parts. For example, "a.b:run" gives service "a.b"
                // and method "run".
                string[] kvs = reqFullName.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
                reqService = kvs[0];
                reqMethod = kvs[1];
            }
        }
        /// <summary>
        /// 发送数据超时
        /// </summary>
        public int SendTimeOut
        {
            get
            {
                return _sendTimeOut;
            }
            set
            {
                _sendTimeOut = value;
            }
        }
        /// <summary>
        /// 反向域名解析
        /// </summary>
        public SimpReserveDns ReserveDns { get; set; }
        /// <summary>
        /// 获取或设置连接代理服务
        /// </summary>
        public ProxyBase Proxy { get; set; }

        /// <summary>
        /// When true, Exec uses the seed (short)0, whose keys and scramble length are all zero, so
        /// every XOR leaves bytes unchanged. The two zero seed bytes are still sent.
        /// </summary>
        public bool NoScramble
        {
            get
            {
                return _noScramble;
            }
            set
            {
                _noScramble = value;
            }
        }

        /// <summary>
        /// UTF-8 by default. CharSet encodes every string in the frame and body, and the response
        /// copies it.
        /// </summary>
        public THHPRequest()
        {
            CharSet = Encoding.UTF8;
        }

        /// <summary>
        /// 方法检查
        /// </summary>
        /// <param name="fullname"></param>
        /// <returns></returns>
        private static bool CheckFullName(string fullname)
        {
            // Matches the whole string: one leading character plus up to 252 word characters or
            // dots, then a colon, then one leading character plus 1 to 252 word characters.
            return _nRegx.IsMatch(fullname);
        }

        /// <summary>
        /// 名称检查
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static bool CheckName(string name)
        {
            return _smRegx.IsMatch(name);
        }

        /// <summary>
        /// 指定方法请求服务
        /// </summary>
        /// <param name="methodName">
        /// 方法名
        /// </param>
        /// <param name="args">
        /// 传递字符串对象队列
        /// </param>
        /// <returns></returns>
        public THHPResponse ExecMethod(string methodName, params object[] args)
        {
            RequestMethod = methodName;
            return Exec(args);
        }

        /// <summary>
        /// 指定全方法请求服务
        /// </summary>
        /// <param name="fullName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public THHPResponse ExecFullName(string fullName, params object[] args)
        {
            RequestFullName = fullName;
            return Exec(args);
        }

        /// <summary>
        /// 执行请求
        /// </summary>
        public THHPResponse Exec(params object[] args)
        {
            // Frame order: 4 header bytes; the 2 seed bytes in clear; the encoded "CN" XORed with
            // the body key; the 4-byte version, XORed with the number key; the keep-alive byte,
            // XORed with the number key; 8 session bytes, XORed with the body key; the 4-byte
            // total length, XORed with the number key; then the body.
            ScrambleRefer randomSeed = _noScramble ? new ScrambleRefer( (short)0 ) : new ScrambleRefer();
            byte sdNum = randomSeed.NumberScramble;
            byte sdBD = randomSeed.BodyScramble;
            ushort sdLen = randomSeed.ScrambleLength;

            MemoryStream reqStream = null;
            try
            {
                // The body is built before connecting so that _totalLen is known when the frame
                // header is written.
                reqStream = BuildRequest(args, sdBD, sdNum, sdLen);
                //连接
                if (!IsConnected)
                {
                    // Connects only when there is no usable socket, so one request object can
                    // reuse its connection across Exec calls.
                    Contact();
                }

                //发送获取响应
                if (SendTimeOut > 0)
                {
                    //设置发送超时时间
                    if (!SendTimeOut.Equals(_client.SendTimeout))
                    {
                        _client.SendTimeout = SendTimeOut;
                    }
                }

                //写Header
                WriteBytes(_client, _header, 4);

                //写原始扰乱数
                WriteBytes(_client, randomSeed.ScrambleSource, 2);

                //扰乱字符编码类型写入
                byte[] tmpByteAry = CharSet.GetBytes("CN");
                // Encoded with CharSet and XORed with the body key; WriteBytes sends exactly 2
                // bytes of it.
                ScrambleRefer.ScrambleBytes(tmpByteAry, sdBD);
                WriteBytes(_client, tmpByteAry, 2);

                //版本信息写入
                tmpByteAry = BitConverter.GetBytes(ClientVersion);
                // BitConverter yields 4 bytes in machine byte order, which are then XORed with the
                // number key.
                ScrambleRefer.ScrambleBytes(tmpByteAry, sdNum);
                WriteBytes(_client, tmpByteAry, 4);

                //是否持久连接
                tmpByteAry = new byte[1] { (byte)(KeepAlive ^ sdNum) };
                // The inline XOR gives the same result as calling ScrambleBytes with the number
                // key on one byte.
                WriteBytes(_client, tmpByteAry, 1);

                //限制下一步写入长度为8字节
                //会话代码写入，扰乱8位
                //用于表示持久链接验证使用
                tmpByteAry = CharSet.GetBytes(SessionCode == null ? string.Empty : SessionCode);
                // The session field is fixed at 8 bytes. An empty code becomes 8 filler bytes, and
                // the send size cuts a longer code to its first 8 encoded bytes.
                if (tmpByteAry.Length < 1)
                {
                    tmpByteAry = new byte[8] { 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20 };
                }
                ScrambleRefer.ScrambleBytes(tmpByteAry, sdBD);
                WriteBytes(_client, tmpByteAry, 8);

                //写总长度
                tmpByteAry = BitConverter.GetBytes(_totalLen);
                // The body length set by BuildRequest, which tells the peer how many bytes follow.
                ScrambleRefer.ScrambleBytes(tmpByteAry, sdNum);
                WriteBytes(_client, tmpByteAry, 4);

                //写包
                WriteBytes(_client, reqStream.ToArray(), _totalLen);

                // No reply is read here. The response only captures the socket and CharSet, and
                // reading starts with WaitResponse.
                _resp = new THHPResponse(this);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // The stream is closed on success and on failure alike; ToArray has already copied
                // out its contents.
                if (reqStream != null)
                {
                    reqStream.Close();
                    reqStream.Dispose();
                }
            }

            return _resp;
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        public int Send(byte[] bytes, int offset, int size)
        {
            // This checks that an Exec has run, not the socket state: _resp stays set even after
            // Close.
            if (_resp == null)
            {
                throw new Exception("not connected.");
            }
            // Sends once and returns the count the socket accepted, which can be less than size.
            // SendBytes, by contrast, loops until every byte is out.
            return _client.Send(bytes, offset, size, SocketFlags.None);
        }

        /// <summary>
        /// 发送数据流
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="size"></param>
        public void SendBytes(byte[] bytes, int size)
        {
            if (_resp == null)
            {
                throw new Exception("not connected.");
            }

            WriteBytes(_client, bytes, size);
        }



        /// <summary>
        /// 发送数据流
        /// </summary>
        /// <param name="bytes"></param>
        public void SendBytes(byte[] bytes)
        {
            SendBytes(bytes, bytes.Length);
        }

        /// <summary>
        /// 发送数据流
        /// </summary>
        /// <param name="s"></param>
        /// <param name="offset"></param>
        public void SendStream(Stream s, long offset = -1)
        {
            if (_resp == null)
            {
                throw new Exception("not connected.");
            }

            // The default -1 keeps the stream's current position; any other offset requires a
            // seekable stream.
            if (offset >= 0)
            {
                s.Seek(offset, SeekOrigin.Begin);
            }

            int size = 0;
            int buffLen = 1024;
            byte[] swapper = new byte[buffLen];
            // Copies in 1 KB chunks until Read returns 0, writing each chunk unscrambled.
            while ((size = s.Read(swapper, 0, buffLen)) > 0)
            {
                WriteBytes(_client, swapper, size);
            }
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Close()
        {
            // Closes only a connected socket and keeps the reference. IsConnected then turns
            // false, and the next Exec reconnects.
            if (IsConnected)
            {
                _client.Close();
            }
        }

        /// <summary>
        /// 与服务端连接
        /// </summary>
        /// <param name="host">服务器端IPv4地址</param>
        /// <param name="port">服务器待连接端口</param>
        public void Contact(string host, int port)
        {
            ServerHost = host;
            ServerPort = port;
            Contact();
        }

        /// <summary>
        /// 连接到服务器方法
        /// </summary>
        public void Contact()
        {
            //先断开
            Close();

            // With a proxy set, the socket it returns is used as is, skipping the lookup, bind and
            // connect below.
            if (Proxy != null)
            {
                _client = Proxy.ContactDest(ServerHost, ServerPort);
                return;
            }

            // The result is parsed with IPAddress.Parse and connected on an IPv4 socket, so it
            // must be an IPv4 address literal.
            string addr = SimUtils.GetContactHost(ServerHost, ReserveDns);

            _client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Port 0 lets the operating system choose the local port.
            _client.Bind(new IPEndPoint(IPAddress.Any, 0));

            _client.Connect(new IPEndPoint(IPAddress.Parse(addr), ServerPort));
        }

        /// <summary>
        /// 建立请求
        /// </summary>
        /// <param name="args"></param>
        /// <param name="sdBD"></param>
        /// <param name="sdNum"></param>
        /// <param name="sdLen"></param>
        /// <returns></returns>
        private MemoryStream BuildRequest(object[] args, byte sdBD, byte sdNum, ushort sdLen)
        {
            // Body layout: a 2-byte extension-header length and its bytes, then a 1-byte full-name
            // length and its bytes, then a 4-byte length and the bytes of each argument. Lengths
            // are XORed with the number key and contents with the body key.
            byte[] tmpByteAry = null;
            byte[] tmpByteLen = null;
            MemoryStream swapper = new MemoryStream(2048);
            try
            {
                //扩充头写入，以2字节记录长度 = 预设值，字符编码不定长
                tmpByteAry = CharSet.GetBytes(ExtendHeader);
                // The ushort cast keeps only the low 16 bits. A 70000-byte header is recorded as
                // 4464, yet all 70000 bytes are written.
                tmpByteLen = BitConverter.GetBytes((ushort)tmpByteAry.Length);

                ScrambleRefer.ScrambleBytes(tmpByteAry, sdBD, tmpByteAry.Length);
                ScrambleRefer.ScrambleBytes(tmpByteLen, sdNum, 2);

                swapper.Write(tmpByteLen, 0, tmpByteLen.Length);
                swapper.Write(tmpByteAry, 0, tmpByteAry.Length);

                //方法全名写入
                tmpByteAry = CharSet.GetBytes(reqFullName);
                // The byte cast keeps only the low 8 bits of the encoded name length.
                tmpByteLen = new byte[1] { (byte)tmpByteAry.Length };

                ScrambleRefer.ScrambleBytes(tmpByteAry, sdBD, tmpByteAry.Length);
                ScrambleRefer.ScrambleBytes(tmpByteLen, sdNum);

                swapper.Write(tmpByteLen, 0, tmpByteLen.Length);
                swapper.Write(tmpByteAry, 0, tmpByteAry.Length);

                //调用队列参数写入
                if (args != null)
                {
                    foreach (object item in args)
                    {
                        // A null argument is sent as an empty string: a zero length and no bytes.
                        tmpByteAry = CharSet.GetBytes(item == null ? "" : item.ToString());
                        // When sdLen is above zero, only the first sdLen bytes of each argument
                        // are XORed. With sdLen 0x1412 (5138), a 6000-byte argument keeps its last
                        // 862 bytes in clear; shorter arguments are XORed whole.
                        ScrambleRefer.ScrambleBytes(tmpByteAry, sdBD, sdLen > 0 ? sdLen : tmpByteAry.Length);

                        tmpByteLen = BitConverter.GetBytes(tmpByteAry.Length);
                        ScrambleRefer.ScrambleBytes(tmpByteLen, sdNum);

                        swapper.Write(tmpByteLen, 0, tmpByteLen.Length);

                        swapper.Write(tmpByteAry, 0, tmpByteAry.Length);
                    }
                }

                _totalLen = (int)swapper.Length;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                tmpByteAry = null;
                tmpByteLen = null;
            }

            // The stream is left positioned at its end. Exec copies it with ToArray, which ignores
            // the position.
            return swapper;
        }

        /// <summary>
        /// Loops until exactly size bytes are in buffer, asking for at most 512 per Receive. A
        /// Receive of 0 means the peer closed and is reported as a connection reset. Callers pass a
        /// size above zero, because the do-while asks once even for 0.
        /// </summary>
        internal static void ReadBytes(Socket socket, byte[] buffer, int size)
        {
            int offset = 0;
            do
            {
                if (!socket.Connected) { throw new Exception("连接已中断。"); }
                int os = size - offset;
                if (os > 512) { os = 512; }
                int n = socket.Receive(buffer, offset, os, SocketFlags.None);
                if (n == 0) { throw new SocketException((int)SocketError.ConnectionReset); }
                offset += n;
            } while (offset < size);
        }

        /// <summary>
        /// Sends exactly size bytes from the start of data, at most 512 per call. Send may accept
        /// fewer, so offset advances by what it returns. size must not exceed data.Length.
        /// </summary>
        internal static void WriteBytes(Socket socket, byte[] data, int size)
        {
            int offset = 0;
            do
            {
                if (!socket.Connected) { throw new Exception("连接已中断。"); }
                int os = size - offset;
                if (os > 512) { os = 512; }
                offset += socket.Send(data, offset, os, SocketFlags.None);
            } while (offset < size);
        }

        /// <summary>
        /// 释放响应与连接
        /// </summary>
        public void Dispose()
        {
            // The response is closed first because its Close drains unread bytes from this socket,
            // which must still be open.
            if (_resp != null) { _resp.Close(); _resp = null; }
            if (_client != null) { _client.Close(); _client = null; }
        }
    }
}
