/*
 * Reads INI-style text from a file or a string into named sections of key/value pairs, and writes
 * it back in the same format. ReadFile and Parse each build an empty IniFile and pass a TextReader
 * to LoadIni, which fills the section dictionary line by line. Lookups then go through the two
 * indexers, and Save walks the sections in dictionary order. Multi-line values are stored joined
 * by Environment.NewLine and written as '+' continuation lines, which LoadIni joins back, so such
 * a value survives a save and reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Simple.Config
{
    public class IniFile
    {
        /// <summary>
        /// Maps each section name to its entries; names are case-sensitive because the default
        /// string comparer is used.
        /// </summary>
        private Dictionary<string, IniDomain> m_doms = new Dictionary<string, IniDomain>();
        /// <summary>
        /// Returns null, not an empty section, when no section of that name was read.
        /// </summary>
        public IniDomain this[string domain]
        {
            get
            {
                IniDomain dom = null;
                m_doms.TryGetValue(domain, out dom);
                return dom;
            }
        }
        public static IniFile ReadFile(string fileName)
        {
            IniFile iniFile = new IniFile();
            using (FileStream fsIni = File.OpenRead(fileName))
            using (StreamReader tr = new StreamReader(fsIni))
            {
                iniFile.LoadIni(tr);
            }
            return iniFile;
        }
        public static IniFile Parse(string iniText)
        {
            IniFile iniFile = new IniFile();
            using (StringReader tr = new StringReader(iniText))
            {
                iniFile.LoadIni(tr);
            }
            return iniFile;
        }
        internal void LoadIni(TextReader iniSr, bool throwRepeat = true)
        {
            string line = iniSr.ReadLine();
            string curDom = string.Empty;
            // Captures the text inside the first bracket pair, 1 to 255 characters without ']';
            // anything after the closing bracket is ignored.
            Regex regSec = new Regex(@"\[([^\]]{1,255})\]");
            Regex regComment = new Regex(@"^(?:#|\*|//|/\*)");
            Regex regDivBegin = new Regex(@"^/\*");
            Regex regDivEnd = new Regex(@"\*/$");
            while (line != null)
            {
                line = line.TrimStart();
                if (line.Length > 0 && !regComment.IsMatch(line) && !regDivEnd.IsMatch(line))
                {
                    char chrFirst = line[0];
                    if (chrFirst.Equals('[') && regSec.IsMatch(line))
                    {
                        curDom = regSec.Match(line).Groups[1].Value;
                        line = iniSr.ReadLine();
                        continue;
                    }

                    // A split count of 2 keeps any later '=' in the value, and neither side is
                    // trimmed: 'a = b=c' gives key 'a ' and value ' b=c'.
                    string[] pair = line.Split(new char[] { '=' }, 2);
                    if (pair.Length < 2)
                    {
                        line = iniSr.ReadLine();
                        continue;
                    }

                    IniDomain dom = null;
                    if (curDom.IsNullOrEmpty())
                        curDom = "MAIN";
                    if (!m_doms.TryGetValue(curDom, out dom))
                        m_doms.Add(curDom, dom = new IniDomain());
                    string key = pair[0];
                    string val = pair[1];
                    // Lines with '+' in the very first column extend the value, so an indented '+'
                    // line is not a continuation. With 'k=a' followed by '+b', val becomes 'a',
                    // NewLine, 'b'. The first line that is not a continuation stays in line and is
                    // handled by the outer loop without another read, so it is not lost.
                    while ((line = iniSr.ReadLine()) != null)
                    {
                        if (line.IsNullOrEmpty())
                            break;
                        chrFirst = line[0];
                        if (!chrFirst.Equals('+'))
                            break;
                        line = line.TrimStart();
                        val += Environment.NewLine + line.Substring(1);
                    }
                    dom[key] = val;
                }
                else if (regDivBegin.IsMatch(line))
                {
                    // A block comment that closes on its own line skips just that line.
                    if (regDivEnd.IsMatch(line))
                    {
                        line = iniSr.ReadLine();
                        continue;
                    }
                    while (line != null)
                    {
                        line = iniSr.ReadLine();
                        if (line == null || regDivEnd.IsMatch(line))
                        {
                            if (line == null)
                                break;
                            line = iniSr.ReadLine();
                            break;
                        }

                    }
                    // line already holds the next unread line here, so this skips the ReadLine in
                    // the final else.
                    continue;
                }
                else
                    line = iniSr.ReadLine();
            }
        }

        public void Save(string fileName)
        {
            // File.Create overwrites any existing file of that name.
            using (FileStream fsIni = File.Create(fileName))
            using (StreamWriter tr = new StreamWriter(fsIni))
                Save(tr);
        }
        public void Save(TextWriter tw)
        {
            foreach (var doms in m_doms)
            {
                tw.WriteLine(string.Format(@"[{0}]", doms.Key));
                foreach (var dom in doms.Value)
                {
                    // Splitting on NewLine undoes the joining done in LoadIni; a value without
                    // line breaks gives a single element.
                    string[] secs = dom.Value.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    tw.WriteLine(string.Format("{0}={1}", dom.Key, secs[0]));
                    if (secs.Length > 1)
                    { 
                        for (int i = 1; i < secs.Length; i++)
                        { 
                            // Continuation lines start with '+' in the first column, which is what
                            // LoadIni needs to rejoin them.
                            tw.Write('+');
                            tw.WriteLine(secs[i]);
                        }
                    }
                }
            }
        }

        #region IniDomain Class
        public class IniDomain : IEnumerable<KeyValuePair<string, string>>
        {
            #region local varilable
            /// <summary>
            /// Maps entry keys to their values for one section.
            /// </summary>
            Dictionary<string, string> m_domItems;
            #endregion

            #region .ctor
            internal IniDomain(int capacity)
            {
                m_domItems = new Dictionary<string, string>(capacity);
            }
            internal IniDomain()
                :this(4)
            { 
            }
            #endregion

            #region Public Property
            public IniFile Root
            {
                get;
                internal set;
            }
            /// <summary>
            /// Reading a missing key yields null, because TryGetValue resets val to the default.
            /// Assigning null deletes the key, so null is never stored.
            /// </summary>
            public string this[string key]
            {
                get
                {
                    string val = "";
                    m_domItems.TryGetValue(key, out val);
                    return val;
                }
                set
                {
                    if (m_domItems.ContainsKey(key))
                    {
                        if (value != null)
                            m_domItems[key] = value;
                        else
                            m_domItems.Remove(key);
                    }
                    else
                    {
                        if (value != null)
                            m_domItems.Add(key, value);
                    }
                }

            }
            #endregion

            public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
            {
                return m_domItems.GetEnumerator();
            }
            IEnumerator IEnumerable.GetEnumerator()
            {
                return m_domItems.GetEnumerator();
            }

            public static implicit operator string(IniDomain id)
            {
                return "";
            }
        }
        #endregion
    }
}
