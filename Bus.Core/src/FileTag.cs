/*
 * Keeps exactly one FileTag per ID in a static map guarded by a lock, so Get returns the same
 * instance for the same ID and tags can be compared by reference. FileCount is a plain mutable
 * counter that BusFile.Fill increments when a file is loaded under the tag.
 */
using System.Collections.Generic;

namespace Bus.Core
{
    /// <summary>
    /// 文件标签（分类）。同一ID只有一个实例。
    /// </summary>
    public class FileTag
    {
        private static Dictionary<int, FileTag> s_tags = new Dictionary<int, FileTag>();

        /// <summary>
        /// 标签ID
        /// </summary>
        public int ID { get; private set; }
        /// <summary>
        /// 标签下的文件数（从本地数据库载入文件时累计）
        /// </summary>
        public int FileCount { get; set; }

        private FileTag(int id)
        {
            ID = id;
        }

        /// <summary>
        /// 获取指定ID的标签，第一次获取时创建
        /// </summary>
        public static FileTag Get(int id)
        {
            lock (s_tags)
            {
                FileTag t;
                if (!s_tags.TryGetValue(id, out t))
                {
                    t = new FileTag(id);
                    s_tags.Add(id, t);
                }
                return t;
            }
        }
    }
}
