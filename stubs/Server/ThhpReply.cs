// Stand-in for the product's THHP server: one reply (see ThhpDispatcher.cs for the pattern).
using System.Text;

namespace StandInServer
{
    /// <summary>
    /// 一次 THHP 应答：应答码与文本（一个包），或二进制数据（按 64 KB 分包）。
    /// </summary>
    public class ThhpReply
    {
        public short Code { get; private set; }
        public string Text { get; private set; }
        public byte[] Bytes { get; private set; }
        /// <summary>应答的扩展头文本，缺省为空。</summary>
        public string ExtendHeader { get; set; }

        public static ThhpReply Ok(string text)
        {
            return new ThhpReply { Code = 0, Text = text ?? "" };
        }

        public static ThhpReply Error(short code, string message)
        {
            return new ThhpReply { Code = code, Text = message ?? "" };
        }

        public static ThhpReply Data(byte[] bytes)
        {
            return new ThhpReply { Code = 0, Bytes = bytes };
        }

        internal byte[] GetBody(Encoding e)
        {
            return Bytes ?? e.GetBytes(Text ?? "");
        }
    }
}
