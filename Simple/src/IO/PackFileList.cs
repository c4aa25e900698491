/*
 * A dictionary from file keys to their locations inside a pack, able to serialize itself into one
 * byte buffer.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Simple.IO
{
    /// <summary>
    /// 打包文件的文件列表：文件键值到文件位置。
    /// </summary>
    public class PackFileList : Dictionary<string, FileLocation>
    {
        /// <summary>
        /// 将文件列表编码为字节：按枚举顺序每项 8 字节（起始位置、长度），其后为以“|”连接的键值 UTF-8 文本。
        /// </summary>
        /// <returns></returns>
        public byte[] ToBuffer()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                List<string> keys = new List<string>(Count);
                foreach (KeyValuePair<string, FileLocation> item in this)
                {
                    // Only the first four bytes of each Util.ToBytes result are written. An
                    // n-entry list therefore has an 8n-byte header, and the i-th pair belongs to
                    // the i-th name; with keys "a" and "bc", the tail is the four UTF-8 bytes of
                    // "a|bc".
                    ms.Write(Util.ToBytes(item.Value.Start), 0, 4);
                    ms.Write(Util.ToBytes(item.Value.Length), 0, 4);
                    keys.Add(item.Key);
                }
                byte[] names = Encoding.UTF8.GetBytes(string.Join("|", keys.ToArray()));
                ms.Write(names, 0, names.Length);
                return ms.ToArray();
            }
        }
    }
}
