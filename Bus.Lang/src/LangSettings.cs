namespace Bus.Lang
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Collections;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// 表示一个语言包集合。
    /// </summary>
    public class LangSettings: IEnumerable<KeyValuePair<string, string>>, IDisposable
    {
        private LangSettings()
        {
            // Replaces the 4096-capacity dictionary from the field initializer, which runs first,
            // with an empty one for the shared Empty instance.
            _sets = new Dictionary<string, string>(0);
        }

        internal LangSettings(StreamReader langSr)
        {
            if (langSr == null) { throw new ArgumentNullException("langSr"); }

            LoadLang(langSr);
        }

        /// <summary>
        /// 空的参数配置集合。
        /// </summary>
        public static readonly LangSettings Empty = new LangSettings();

        /// <summary>
        /// 底层提供配置数据存储的关联数组。
        /// </summary>
        private Dictionary<string, string> _sets = new Dictionary<string, string>(4096);

        /// <summary>
        /// 读取指定键的参数控制。如果该键不存在，返回 key。
        /// </summary>
        public string this[string key]
        {
            get
            {
                string value = null;
                _sets.TryGetValue(key, out value);

                // A missing key leaves value null; null and empty values both return the key, so
                // "Menu.Save" with no entry yields "Menu.Save".
                return value.IsNullOrEmpty() ? key : value;
            }
        }

        /// <summary>
        /// 获取参数控制是否含有包含指定键的元素。
        /// </summary>
        /// <param name="key">要在 参数控制 中定位的键（区分大小写）。</param>
        /// <returns>如果 参数控制 包含一个包含指定键的元素，则为 true；否则为 false。</returns>
        public bool ContainsKey(string key)
        {
            return _sets.ContainsKey(key);
        }

        /// <summary>
        /// 获取一个所有键的数组。
        /// </summary>
        public string[] GetKeys()
        {
            return _sets.Keys.ToArray();
        }

        /// <summary>
        /// 清除资源。
        /// </summary>
        public void Dispose()
        {
            if (this._sets != null)
            {
                this._sets.Clear();
                this._sets = null;
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _sets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _sets.GetEnumerator();
        }

        /// <summary>
        /// 加载语言包。
        /// </summary>
        internal void LoadLang(StreamReader langSr, bool throwRepeat = true)
        {
            string line = langSr.ReadLine();
            string area = string.Empty;
            Regex areaRegex = new Regex(@"\[([^\]]{1,255})\]");
            Regex commentRegex = new Regex(@"^(?:#|\*|//|/\*)");
            Regex blockCommentStart = new Regex(@"^/\*");
            Regex blockCommentEnd = new Regex(@"\*/$");

            while (line != null)
            {
                line = line.TrimStart();
                if (line.Length > 0 && !commentRegex.IsMatch(line) && !blockCommentEnd.IsMatch(line))
                {
                    if (line[0].Equals('[') && areaRegex.IsMatch(line))
                    {
                        // The match is not anchored, so "[Menu] text" also sets the section to
                        // "Menu" and the rest of the line is ignored.
                        area = areaRegex.Match(line).Groups[1].Value;
                        line = langSr.ReadLine();
                    }
                    else
                    {
                        // Splits only at the first '=', so "a=b=c" gives key "a" and value "b=c";
                        // neither side is trimmed.
                        string[] kv = line.Split(new char[] { '=' }, 2);
                        if (kv.Length < 2) { line = langSr.ReadLine(); continue; }

                        // In section "Menu", "Save=OK" becomes key "Menu.Save"; before any section
                        // the key is stored bare.
                        string key = area.IsNullOrEmpty() ? kv[0] : string.Format("{0}.{1}", area, kv[0]);
                        string value = kv[1];

                        while (true)
                        {
                            line = langSr.ReadLine();
                            // The line that ends this loop stays in line for the outer loop to
                            // examine; null at end of stream stops both.
                            if (line.IsNullOrEmpty()) { break; }
                            // Only a '+' in the very first column continues the value; "+more"
                            // appends Environment.NewLine and "more".
                            if (!line[0].Equals('+')) { break; }

                            line = line.TrimStart();
                            value += Environment.NewLine + line.Substring(1);
                        }

                        if (!_sets.ContainsKey(key))
                        {
                            _sets.Add(key, value);
                        }
                        else
                        {
                            // With throwRepeat false the first value is kept, so Langs can merge
                            // defaults without overriding loaded entries.
                            if (throwRepeat)
                            {
                                throw new Exception(string.Format("配置键“{0}”已存在，重复配置的值“{1}”无法覆盖原值“{2}”。", 
                                    key, value, _sets[key]));
                            }
                        }
                    }
                }
                else if (blockCommentStart.IsMatch(line))
                {
                    // A block opened and closed on one line, or at end of stream, needs no further
                    // reading.
                    if (blockCommentEnd.IsMatch(line) || langSr.EndOfStream)
                    {
                        line = langSr.ReadLine();
                        continue;
                    }

                    while (!langSr.EndOfStream)
                    {
                        line = langSr.ReadLine();
                        if (blockCommentEnd.IsMatch(line)) 
                        {
                            // At end of stream this extra read returns null, which ends the outer
                            // loop.
                            if (langSr.EndOfStream)
                            {
                                line = langSr.ReadLine();
                                break;
                            }
                            else { break; }
                        }
                    }
                }
                else { line = langSr.ReadLine(); }
            }
        }
    }

    /// <summary>
    /// Supplies the section name that GetLang puts in front of each lookup path.
    /// </summary>
    public interface ILangRegion
    {
        string Name { get; }
    }
}
