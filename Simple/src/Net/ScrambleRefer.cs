/*
 * Derives scrambling keys from two seed bytes and applies them as an in-place XOR over byte
 * arrays. Each constructor fills knlBytes, from the caller, from a short or at random, and then
 * InitCalc derives a number key, a body key and a scramble length from those two bytes. Because
 * XOR with the same key undoes itself, a single ScrambleBytes call both scrambles and unscrambles.
 * Both ends of a connection rebuild identical keys from the two seed bytes sent on the wire.
 */
using System;
using System.Text;

namespace Simple.Net
{
    /// <summary>
    /// 参数扰乱机
    /// </summary>
    public class ScrambleRefer
    {
        //隐藏的两个扰乱符
        private const byte Q1 = 240;
        /// <summary>
        /// Q1 keeps the high four bits of a byte and Q2 the low four, so InitCalc can swap nibbles
        /// between the two seed bytes.
        /// </summary>
        private const byte Q2 = 15;
        private byte AB;
        private byte CD;

        private byte numKnl;
        private byte bodyKnl;
        private ushort scrLen;

        private byte[] knlBytes;

        /// <summary>
        /// 使用种子字节生成扰乱体
        /// </summary>
        /// <param name="knls">长度必须大于2</param>
        public ScrambleRefer(byte[] knls)
        {
            if (knls.Length < 2)
            {
                throw new Exception("“ScrambleRefer”对象初始化失败，所给种子长度必须为满足2个字节的长度。");
            }

            knlBytes = new byte[2];

            // Only the first two seed bytes are kept, and any longer input is ignored.
            Buffer.BlockCopy(knls, 0, knlBytes, 0, 2);

            InitCalc();
        }

        /// <summary>
        /// 生成随机扰乱体
        /// </summary>
        public ScrambleRefer()
        {
            knlBytes = new byte[2];

            new Random().NextBytes(knlBytes);

            InitCalc();
        }

        /// <summary>
        /// 使用一个数字生成扰乱体
        /// </summary>
        public ScrambleRefer(short knlNum) : this(BitConverter.GetBytes(knlNum))
        {

        }

        private void InitCalc()
        {
            AB = knlBytes[0];
            CD = knlBytes[1];

            // Example with AB=0x12 and CD=0x34: AD=0x14 and BC=0x32, and both sums are 70 (even).
            // That gives numKnl=BC=0x32, bodyKnl=CD=0x34 and scrLen=0x1412. A zero seed makes all
            // three values zero, so scrambling then changes nothing.
            byte AD = (byte)((AB & Q1) | (CD & Q2));
            byte BC = (byte)((CD & Q1) | (AB & Q2));

            int sumADBC = AD + BC;
            int sumABCD = AB + CD;

            // The two parity tests always agree, because AD and BC together hold the low nibbles
            // of both seed bytes. An odd pair picks AD and AB, and an even pair picks BC and CD.
            if ((sumADBC & 1) == 1)
            {
                numKnl = AD;
                scrLen = (ushort)(BC << 8);
            }
            else
            {
                numKnl = BC;
                scrLen = (ushort)(AD << 8);
            }

            if ((sumABCD & 1) == 1)
            {
                bodyKnl = AB;
                scrLen |= CD;
            }
            else
            {
                bodyKnl = CD;
                scrLen |= AB;
            }
        }

        /// <summary>
        /// 参数扰乱数
        /// </summary>
        public byte NumberScramble
        {
            get
            {
                return numKnl;
            }
        }

        /// <summary>
        /// 扰乱体扰乱数
        /// </summary>
        public byte BodyScramble
        {
            get
            {
                return bodyKnl;
            }
        }

        /// <summary>
        /// 扰乱长度
        /// </summary>
        public ushort ScrambleLength
        {
            get
            {
                return scrLen;
            }
            set
            {
                scrLen = value;
            }
        }

        /// <summary>
        /// 全种子
        /// </summary>
        public byte[] ScrambleSource
        {
            // Returns the internal array itself, not a copy. These are the bytes sent so that the
            // peer can rebuild the keys.
            get
            {
                return knlBytes;
            }
        }

        /// <summary>
        /// 扰乱字节列
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="seedbyte"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static byte[] ScrambleBytes(byte[] bytes, byte seedbyte, int offset, int count)
        {
            // Count is clamped to the bytes left after offset: for length 10, offset 4 and count
            // 20, indices 4 to 9 are XORed. A negative count, or an offset past the end, changes
            // nothing.
            int os = bytes.Length - offset;

            if (os < count) { count = os; }

            count = offset + count;

            for (; offset < count; offset++)
            {
                bytes[offset] ^= seedbyte;
            }

            return bytes;
        }

        /// <summary>
        /// 扰乱字节列
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="seedbyte"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static byte[] ScrambleBytes(byte[] bytes, byte seedbyte, int count)
        {
            return ScrambleBytes(bytes, seedbyte, 0, count);
        }

        /// <summary>
        /// 扰乱字节列
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="seedbyte"></param>
        /// <returns></returns>
        public static byte[] ScrambleBytes(byte[] bytes, byte seedbyte)
        {
            return ScrambleBytes(bytes, seedbyte, 0, bytes.Length);
        }
    }
}
