/*
 * Holds one group of settings read from an XML element. Each child element named by the node name
 * supplies a key attribute and a value attribute, and these are copied into a dictionary when the
 * collection is built. Reads use the dictionary. Writes through the indexer update both the
 * dictionary and the matching XML child, keeping the element in step with it. When case is
 * ignored, keys are lowercased on load, lookup and write. Dispose nulls the fields, after which
 * members that use them throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Simple.Config
{
    /// <summary>
    /// 配置节点集合。
    /// </summary>
    public class SettingsCollection : IEnumerable<KeyValuePair<string, string>>, IDisposable
    {
        /// <summary>
        /// 获取表示空集合的“SettingsCollection”。
        /// </summary>
        public static readonly SettingsCollection Empty = new SettingsCollection();

        /// <summary>
        /// When noCase is set, keys are stored lowercased, and every lookup lowercases its key to
        /// match.
        /// </summary>
        private Dictionary<string, string> _sets;
        private XElement _xSet;
        private XName _nodeName;
        private XName _keyName;
        private XName _valName;
        private SettingsCollectionAttributes _atts;
        /// <summary>
        /// Checked only by the indexer's setter; Clear does not consult it.
        /// </summary>
        private bool canSet;
        private bool noCase;

        #region //公共属性

        /// <summary>
        /// 获取一个值，该值指示当前配置集合是否可以修改。
        /// </summary>
        public bool CanSet { get { return canSet; } }

        /// <summary>
        /// 对配置集合中,设置项键名称进行查找操作时，是否忽略大小写。
        /// </summary>
        public bool IgnoreCase { get { return noCase; } }

        /// <summary>
        /// 获取该配置集合的XML元素节点。
        /// </summary>
        public XElement XElement { get { return _xSet; } }

        /// <summary>
        /// 获取配置集合的数量。
        /// </summary>
        public int Count { get { return _sets.Count; } }

        /// <summary>
        /// 获取配置集合自身特性。该特性对数量，名称和命名值不敏感。
        /// </summary>
        public SettingsCollectionAttributes Attributes
        {
            get { return _atts; }
        }


        /// <summary>
        /// 获取指定键名称的配置值。
        /// </summary>
        /// <param name="key">要获取的配置键名称。</param>
        /// <returns></returns>
        public string this[string key]
        {
            get
            {
                // A null key throws in either branch: ToLower fails here, and ContainsKey rejects
                // null.
                if (noCase)
                {
                    key = key.ToLower();
                }

                if (_sets.ContainsKey(key))
                {
                    return _sets[key];
                }

                // A missing key yields null rather than an exception.
                return null;
            }
            set
            {
                if (!this.canSet)
                {
                    throw new System.AccessViolationException("妄想在一个只读配置集合中进行修改操作失败。");
                }

                if (noCase)
                {
                    key = key.ToLower();
                }

                // A null value removes the key. A null value for a key that is not present returns
                // early, before the XML is touched.
                if (value == null && _sets.ContainsKey(key))
                {
                    _sets.Remove(key);
                }
                else if (_sets.ContainsKey(key))
                {
                    _sets[key] = value;
                }
                else if (value != null)
                {
                    _sets.Add(key, value);
                }
                else if (value == null)
                {
                    return;
                }

                // The XML key is lowered the same way as the dictionary keys when case is ignored.
                var setElement = _xSet.Elements(_nodeName)
                    .Where(n => (noCase ? n.Attribute(_keyName).Value.ToLower() : n.Attribute(_keyName).Value).Equals(key)).ToArray();
                // By this point the dictionary is updated, so a missing key means removal. Only
                // the first matching XML child is removed or changed.
                if (!_sets.ContainsKey(key) && setElement.Length > 0)
                {
                    setElement[0].Remove();
                }
                else if (setElement.Length > 0)
                {
                    setElement[0].SetAttributeValue(_valName, value);
                }
                else
                {
                    // A new entry is appended as a child element; with noCase, the key attribute
                    // holds the lowercased key.
                    _xSet.Add(new XElement(_nodeName,
                        new XAttribute(_keyName, key), new XAttribute(_valName, value)));
                }
            }
        }

        #endregion

        private SettingsCollection()
        {
            // Used only for Empty: every field except the dictionary stays null or false, so reads
            // return null, writes throw through canSet, and Clear fails on the null element.
            _sets = new Dictionary<string, string>(0);
        }

        /// <summary>
        /// 以指定的配置节初始化“SettingsCollection" 类的新实例。
        /// </summary>
        /// <param name="setNode">配置节点。</param>
        /// <param name="setNodeName">配置元素节点名称。</param>
        /// <param name="setKeyName">配置设置节点的名称。</param>
        /// <param name="setValueName">配置设置节点的值名称。</param>
        /// <param name="allowSet">是否允许修改，True允许修改，默认值为True。</param>
        public SettingsCollection(XElement setNode, XName setNodeName,
            XName setKeyName, XName setValueName, bool allowSet)
            : this(setNode, setNodeName, setKeyName, setValueName, allowSet, false)
        { }

        /// <summary>
        /// 以指定的配置节初始化“SettingsCollection" 类的新实例。
        /// </summary>
        /// <param name="setNode">配置节点。</param>
        /// <param name="setNodeName">配置元素节点名称。</param>
        /// <param name="setKeyName">配置设置节点的名称。</param>
        /// <param name="setValueName">配置设置节点的值名称。</param>
        /// <param name="allowSet">是否允许修改，True允许修改，默认值为True。</param>
        /// <param name="ignoreCase">是否忽略键名称大小写，True忽略键名称大小写。默认值为False。</param>
        public SettingsCollection(XElement setNode, XName setNodeName,
            XName setKeyName, XName setValueName, bool allowSet, bool ignoreCase)
        {
            if (setNode == null)
            {
                throw new ArgumentNullException("setNode");
            }

            if (setNodeName == null)
            {
                throw new ArgumentNullException("setNodeName");
            }

            if (setKeyName == null)
            {
                throw new ArgumentNullException("setKeyName");
            }

            if (setValueName == null)
            {
                throw new ArgumentNullException("setValueName");
            }

            canSet = allowSet;
            noCase = ignoreCase;
            _xSet = setNode;
            _nodeName = setNodeName;
            _keyName = setKeyName;
            _valName = setValueName;

            // ToDictionary throws ArgumentException on duplicate keys, including keys that differ
            // only in case when noCase is set. A child lacking the key or value attribute throws
            // NullReferenceException.
            _sets = _valName == null
                ? _xSet.Elements(_nodeName)
                    .ToDictionary(k => noCase ? k.Attribute(_keyName).Value.ToLower() : k.Attribute(_keyName).Value, v => v.Value)
                : _xSet.Elements(_nodeName).ToDictionary(k => noCase ? k.Attribute(_keyName).Value.ToLower() : k.Attribute(_keyName).Value,
                    v => v.Attribute(_valName).Value);

            // Built from this instance, so it must come after the fields are set. The
            // "ignoreCaseSettings" attribute is written only when case is ignored and the
            // attribute is not already set.
            _atts = new SettingsCollectionAttributes(this);
            if (_atts["ignoreCaseSettings"].IsNullOrEmpty() && ignoreCase)
            {
                _atts["ignoreCaseSettings"] = ignoreCase.ToString();
            }
        }

        /// <summary>
        /// 确定配置集合中是否包含指定的键名。
        /// </summary>
        /// <param name="key">要检查的设置键名称。</param>
        /// <returns></returns>
        public bool ContainsKey(string key)
        {
            // With case-insensitive keys the key is lowered as the indexer lowers it.
            return _sets.ContainsKey(noCase ? key.ToLower() : key);
        }

        /// <summary>
        /// 获取当前配置集合的所有键名称。
        /// </summary>
        /// <returns></returns>
        public string[] GetKeys()
        {
            // Returns a copy of the keys, so changing the array does not affect the collection.
            return _sets.Keys.ToArray();
        }

        #region IEnumerable

        /// <summary>
        /// 返回当前配置集合的枚举数。
        /// </summary>
        /// <returns></returns>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            // Enumerates the live dictionary; writing through the indexer during enumeration makes
            // the next MoveNext throw InvalidOperationException.
            return _sets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _sets.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// 从配置集合中移除所有的配置。
        /// </summary>
        public void Clear()
        {
            _sets.Clear();
            // Removes every child node of the element, not only setting elements; the element's
            // own attributes remain.
            _xSet.RemoveNodes();
        }

        /// <summary>
        /// 释放配置集合占用的资源。
        /// </summary>
        public void Dispose()
        {
            // After this call, Count, the indexer and enumeration throw NullReferenceException.
            _sets.Clear();
            _sets = null;
            _xSet = null;
        }
    }
}
