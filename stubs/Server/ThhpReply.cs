// Stand-in for the product's THHP server: one reply (see ThhpDispatcher.cs for the pattern).
namespace StandInServer
{
    /// <summary>
    /// 一次 THHP 应答：应答码与文本（一个包）。
    /// </summary>
    public class ThhpReply
    {
        public short Code { get; private set; }
        public string Text { get; private set; }

        public static ThhpReply Ok(string text)
        {
            return new ThhpReply { Code = 0, Text = text ?? "" };
        }

        public static ThhpReply Error(short code, string message)
        {
            return new ThhpReply { Code = code, Text = message ?? "" };
        }
    }
}
