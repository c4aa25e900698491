/*
 * Reads a THHP reply from the socket of the request that created it. WaitResponse skips any HTTP
 * header blocks until the THHP marker, then reads the response code and a two-byte seed from which
 * this package's keys are derived. It then reads an optional extension header and a 12-byte block
 * holding the package count, sequence and length. ReceiveBytes counts bytes against the current
 * package; when a package ends, it reads the next package's header at once, replacing _seed and
 * the counters, or moves _sequence past the last package. The higher-level readers therefore take
 * the current keys before reading, and WaitResponse must run before any body read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Simple.Net
{
    /// <summary>
    /// THHP响应对象
    /// </summary>
    public class THHPResponse : IDisposable
    {
        private Socket _client;
        /// <summary>
        /// Starts at 1 so that the sequence check in ReceiveBytes passes before the first header is
        /// read.
        /// </summary>
        private int _packageCount = 1;
        private short _respCode = -1;
        private THHPRequest _request;
        private int _sequence;
        private int _packageLen;
        /// <summary>
        /// Bytes of the current package already claimed by ReceiveBytes; reset to 0, together with
        /// _packageLen, when the package ends.
        /// </summary>
        private long _recved = 0;
        /// <summary>
        /// Keys of the current package. Null until the first header is read, then replaced by each
        /// following package header.
        /// </summary>
        private ScrambleRefer _seed;
        /// <summary>
        /// True once the current package's header has been read; ReceiveBytes clears it at the end
        /// of each package.
        /// </summary>
        private bool _readedHead = false;
        private string _extHeader = string.Empty;

        /// <summary>
        /// 原始连接对象
        /// </summary>
        internal Socket Connection
        {
            get
            {
                return _client;
            }
        }

        /// <summary>
        /// 原始请求对象
        /// </summary>
        public THHPRequest Request
        {
            get
            {
                return _request;
            }
        }

        /// <summary>
        /// 交互字符编码
        /// </summary>
        public Encoding CharSet { get; set; }

        /// <summary>
        /// 数据包的数量
        /// </summary>
        public int PackageCount
        {
            get
            {
                return _packageCount;
            }
        }

        /// <summary>
        /// 数据包序列
        /// </summary>
        public int Sequence
        {
            get
            {
                return _sequence;
            }
        }

        /// <summary>
        /// 应答码
        /// </summary>
        public short ResponseCode
        {
            get
            {
                return _respCode;
            }
        }

        /// <summary>
        /// 包的长度
        /// </summary>
        public int PackageLength
        {
            get
            {
                return _packageLen;
            }
        }

        /// <summary>
        /// 接收超时时间
        /// </summary>
        public int ReceiveTimeOut
        {
            get
            {
                if (_client != null)
                {
                    return _client.ReceiveTimeout;
                }
                return 0;
            }
            set
            {
                if (_client != null) { _client.ReceiveTimeout = value; }
            }
        }

        /// <summary>
        /// 当前可接收数据量
        /// </summary>
        public int Available
        {
            get
            {
                if (_client != null && _client.Connected)
                {
                    return _client.Available;
                }
                return 0;
            }
        }

        /// <summary>
        /// 响应扩展头数据
        /// </summary>
        public string ExtendHeader
        {
            get
            {
                return _extHeader;
            }
        }

        /// <summary>
        /// Takes the request's socket and CharSet at creation. A later change to the request's
        /// CharSet is not seen here.
        /// </summary>
        internal THHPResponse(THHPRequest req)
        {
            CharSet = req.CharSet;
            _client = req.Connection;
            _request = req;
        }

        /// <summary>
        /// 等待服务端响应
        /// </summary>
        public void WaitResponse()
        {
            // Returns at once when the current package's header is already read, so extra calls
            // are harmless.
            if (_readedHead) { return; }

            // 255 bytes covers the fixed fields; the buffer is replaced only when an extension
            // header is longer.
            byte[] buffer = new byte[255];
            string headStr;
            while (true)
            {
                //读取对方发来的4字节包头
                THHPRequest.ReadBytes(_client, buffer, 4);
                headStr = CharSet.GetString(buffer, 0, 4);
                if (headStr.Equals("THHP"))
                {
                    //是THHP应答
                    break;
                }
                // An HTTP reply is skipped: ReadHttpHead consumes it up to the blank line that
                // ends its header, and the loop then reads the next four bytes as a new marker.
                if (headStr.EqualsIgnoreCase("http"))
                {
                    //仍然是Http头，此请求被抛弃
                    ReadHttpHead(_client);
                    continue;
                }
                throw new Exception(string.Format("接收到意料之外的协议头“{0}”。", headStr));
            }

            // 读取2字节应答码、2字节扰乱种子与2字节扩展头长度
            THHPRequest.ReadBytes(_client, buffer, 6);

            // Bytes 0 and 1 hold the response code in clear, in machine byte order; bytes 2 and 3
            // are the seed.
            _respCode = BitConverter.ToInt16(buffer, 0);
            // The same derivation the request used, so both sides share keys for this package.
            _seed = new ScrambleRefer(new byte[] { buffer[2], buffer[3] });

            byte sdBody = _seed.BodyScramble;
            byte sdNum = _seed.NumberScramble;

            //参数长度扰乱
            ScrambleRefer.ScrambleBytes(buffer, sdNum, 4, 2);

            //扩展头长度
            ushort eHeaderLen = BitConverter.ToUInt16(buffer, 4);
            //是否存在扩展字段
            //扩展头字段仅做统计，暂不支持扩展头中各数据键的单独读取
            //如果有需要，开发者亦可以直接从_extHeader这个文本中根据 HTTP的 name:value;呈现并读取
            if (eHeaderLen > 0)
            {
                if (eHeaderLen > buffer.Length)
                {
                    buffer = new byte[eHeaderLen];
                }
                //扰乱
                THHPRequest.ReadBytes(_client, buffer, eHeaderLen);
                //解扰
                ScrambleRefer.ScrambleBytes(buffer, sdBody, eHeaderLen);

                // Reached only for a non-empty header. When a later package sends none, the
                // earlier value remains.
                _extHeader = CharSet.GetString(buffer, 0, eHeaderLen);
            }

            //读取包结构
            THHPRequest.ReadBytes(_client, buffer, 12);
            //解扰参数
            ScrambleRefer.ScrambleBytes(buffer, sdNum, 12);

            //包的数量
            _packageCount = BitConverter.ToInt32(buffer, 0);
            //序列
            _sequence = BitConverter.ToInt32(buffer, 4);
            //当前包的长度
            _packageLen = BitConverter.ToInt32(buffer, 8);

            _readedHead = true;
        }

        /// <summary>
        /// 接收文本
        /// </summary>
        /// <returns></returns>
        public string ReceiveText()
        {
            return ReceiveText(CharSet);
        }

        /// <summary>
        /// 接收文本
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public string ReceiveText(Encoding e)
        {
            // The limit is 10485760 bytes. Larger packages are refused before any read, so nothing
            // is consumed. WaitResponse must already have run, because _seed is used below.
            if (_packageLen > 1024 * 1024 * 10 /* 10MB*/ )
            {
                throw new OutOfMemoryException("数据长度过大，不建议在内存中转译。");
            }

            //接受下来的字符串
            string str = string.Empty;

            byte[] buffer = new byte[_packageLen];
            //ReceiveBytes 读完本包后会读入下一包的种子，先取本包的
            byte sdBody = _seed.BodyScramble;
            // Keys are copied first because ReceiveBytes, on finishing this package, may read the
            // next header and replace _seed.
            ushort sdLen = _seed.ScrambleLength;
            try
            {
                ReceiveBytes(buffer, _packageLen);

                // Only the first sdLen bytes are unscrambled, or the whole package when sdLen is 0
                // or longer than it. For a 100-byte package, sdLen 40 covers bytes 0 to 39 and
                // sdLen 5138 covers all 100.
                ScrambleRefer.ScrambleBytes(buffer, sdBody, sdLen < 1 || buffer.Length < sdLen ? buffer.Length : sdLen);
                str = e.GetString(buffer);
            }
            catch (Exception excep)
            {
                throw excep;
            }
            finally
            {
                buffer = null;
            }
            return str;
        }

        /// <summary>
        /// 接受文件
        /// </summary>
        /// <param name="filePath"></param>
        public void ReceiveFile(string filePath)
        {
            FileStream fs = null;
            try
            {
                // FileMode.Create replaces an existing file, and the file is created even when the
                // package is empty.
                fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read);
                if (_packageLen > 0)
                {
                    ReceiveStream(fs);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
            }
        }

        /// <summary>
        /// 接受数据并直接写入流
        /// </summary>
        /// <param name="s"></param>
        public void ReceiveStream(Stream s)
        {
            if (_packageLen.Equals(0))
            {
                return;
            }

            if (_packageLen - _recved < 1)
            {
                throw new IndexOutOfRangeException("本次请求的分包数已经全部请求完毕。");
            }

            int readlen = 4096;
            byte[] swaper = new byte[4096];
            int surplus = 0;
            byte sdKnl = _seed.BodyScramble;
            // trueLen counts the leading package bytes still to unscramble; a ScrambleLength of 0
            // means the whole package.
            int trueLen = _seed.ScrambleLength == 0 ? _packageLen : _seed.ScrambleLength;

            // ReceiveBytes resets _recved and _packageLen at each package end and loads the next
            // package's length. This loop therefore runs on through every remaining package and
            // stops only after the last one, when _packageLen is 0.
            while (_recved < _packageLen)
            {
                //计算剩余量
                surplus = _packageLen - (int)_recved;
                if (surplus < readlen)
                {
                    readlen = surplus;
                }
                //读取
                ReceiveBytes(swaper, readlen);
                //解扰
                if (trueLen > 0)
                {
                    // Example with trueLen 5000 and 4096-byte chunks: the first chunk is XORed
                    // whole, leaving trueLen 904. The second chunk gives trueLen -3192, so only
                    // 4096-3192 = 904 bytes are XORed. Later chunks are written as read.
                    trueLen -= readlen;
                    if (trueLen < 0)
                    {
                        ScrambleRefer.ScrambleBytes(swaper, sdKnl, readlen + trueLen);
                    }
                    else
                    {
                        ScrambleRefer.ScrambleBytes(swaper, sdKnl, readlen);
                    }
                }
                //写入流
                s.Write(swaper, 0, readlen);
                //已读入下一包：它有自己的种子
                if (_recved == 0)
                {
                    // _recved is 0 here only after ReceiveBytes has finished a package and read
                    // the next header. The key, scramble length and chunk size are therefore
                    // reloaded for that package.
                    sdKnl = _seed.BodyScramble;
                    trueLen = _seed.ScrambleLength == 0 ? _packageLen : _seed.ScrambleLength;
                    readlen = swaper.Length;
                }
            }
            s.Flush();
        }

        /// <summary>
        /// 读取指定大小数据流
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="size"></param>
        public void ReceiveBytes(byte[] bytes, int size)
        {
            // Once the last package has been read, _sequence passes _packageCount - 1, so further
            // reads fail here.
            if (_sequence >= _packageCount)
            {
                throw new IndexOutOfRangeException("请求超出范围：本次请求的分包数据已经全部读取完毕。");
            }

            // The size is counted before reading, so an oversized request is refused before the
            // socket is touched.
            _recved += size;

            if (_recved > _packageLen)
            {
                throw new ArgumentOutOfRangeException("size", "指定读取长度超出了当前数据包的长度。");
            }
            // Call WaitResponse before reading: until a header is read, _packageLen is 0, so any
            // positive size already fails the length check.
            if (!_readedHead)
            {
                //包头没有读取先读取包头
                WaitResponse();
            }
            if (size > 0)
            {
                THHPRequest.ReadBytes(_client, bytes, size);
            }
            if (_recved == _packageLen)
            {
                _recved = _packageLen = 0;
            }
            else
            {
                //当前包未读完，不读下一包
                return;
            }
            // More packages follow, so the next header is read now. This blocks until the header
            // arrives, and it replaces _seed, _sequence and _packageLen.
            if (_sequence < _packageCount - 1)
            {
                //存在后续包,初始化readhead = false
                _readedHead = false;
                WaitResponse();
            }
            else
            {
                //本次包全部读取完后，序列加1
                _readedHead = false;
                _sequence++;
            }
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        public int Receive(byte[] buffer, int offset, int size)
        {
            // Reads straight from the socket, bypassing package counting and unscrambling.
            return _client.Receive(buffer, offset, size, SocketFlags.None);
        }

        /// <summary>
        /// 关闭链接
        /// </summary>
        public void Close()
        {
            //清除未读取的缓冲
            for (int unread = Available; unread != 0; unread = Available)
            {
                // Drains only the bytes that have already arrived and leaves the socket open; data
                // arriving later stays unread. Available is 0 when disconnected, which ends the
                // loop.
                THHPRequest.ReadBytes(_client, new byte[unread], unread);
            }
        }

        //readHttpHead读取http头并返回内容
        private string ReadHttpHead(Socket socket)
        {
            string head = string.Empty;
            List<byte> bytes = new List<byte>(512);
            byte[] buff = new byte[1];
            int nTake = 0;
            int nCnt = 0;
            while (true)
            {
                // The end test starts after 20 bytes and looks for CR LF CR LF at the tail. Bytes
                // are read one at a time, so nothing past the header is consumed.
                if (nTake >= 20)
                {
                    if (
                        bytes[nTake - 1].Equals(0x0A) &&
                        bytes[nTake - 2].Equals(0x0D) &&
                        bytes[nTake - 3].Equals(0x0A) &&
                        bytes[nTake - 4].Equals(0x0D))
                    {
                        break;
                    }
                }
                nCnt = socket.Receive(buff, 1, SocketFlags.None);
                if (nCnt == 0) { throw new SocketException((int)SocketError.ConnectionReset); }
                if (nCnt > 0)
                {
                    bytes.Add(buff[0]);
                    nTake++;
                }
            }
            head = CharSet.GetString(bytes.ToArray());
            bytes.Clear();
            bytes = null;
            return head;
        }

        /// <summary>
        /// 释放请求对象
        /// </summary>
        public void Dispose()
        {
            // Disposing the request drains this response through Close and closes the shared
            // socket.
            if (_request != null)
            {
                Request.Dispose();
                _request = null;
            }
        }

        /// <summary>
        /// get
        /// </summary>
        /// <returns></returns>
        public string GetReceiveBytesString()
        {
            return string.Empty;
        }
    }
}
