/*
 * Keeps a reference count per file ID for one child. Only counts above zero are stored, so Count
 * and GetFIDs report just the files still in use.
 */
using System.Collections.Generic;
using System.Linq;

namespace Bus.Core
{
    /// <summary>
    /// 已使用（上传）的文件集合
    /// </summary>
    public class UsedFiles
    {
        private Dictionary<string, int> _usedDict;
        private int _childID;
        /// <summary>
        /// 获取创建此集合时所指定的孩子ID
        /// </summary>
        public int ChildID { get { return this._childID; } }
        /// <summary>
        /// 获取 UsedFiles 集合内记录数量
        /// </summary>
        public int Count { get { return _usedDict.Count; } }

        public UsedFiles(int child)
        {
            this._childID = child;
            // The default capacity is 512 entries.
            _usedDict = new Dictionary<string, int>(512);
        }
        public UsedFiles(int child, int capacity)
        {
            this._childID = child;
            _usedDict = new Dictionary<string, int>(capacity);
        }

        /// <summary>
        /// 获取或指定文件ID的引用计数
        /// </summary>
        /// <param name="fid">文件ID</param>
        public int this[string fid]
        {
            get
            {
                // An absent ID reads as 0, matching the rule that zero counts are never stored.
                int used = 0;
                _usedDict.TryGetValue(fid, out used);
                return used;
            }
            set
            {
                // Writing 0 or less removes an entry and never adds one. For example, setting 2
                // and then 0 for a new ID leaves Count as it was. A null fid makes the dictionary
                // throw.
                if (_usedDict.ContainsKey(fid))
                {
                    if (value < 1) _usedDict.Remove(fid);
                    else _usedDict[fid] = value;
                }
                else if (value > 0) _usedDict.Add(fid, value);
            }
        }
        /// <summary>
        /// 获取文件ID数组
        /// </summary>
        public string[] GetFIDs()
        {
            return _usedDict.Keys.ToArray();
        }
    }
}
