/*
 * Holds a parameterised SQL statement together with the parameters found in its text. Assigning
 * SQLString re-parses the text with a regular expression and rebuilds Parameters as a fresh list
 * of name-only entries. Values and types must therefore be set after the text, either by position
 * (SetParmValue with an array, SetParType with a comma list) or by name (the dictionary overload,
 * the two-argument SetParType). The positional setters rely on the list order that parsing
 * produces. Message renders the statement and its current values as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Simple.DB
{
    /// <summary>
    /// 存放SQL语句类，包括SQL语句和该语句中含有参数数据
    /// </summary>
    public class SQLQuery
    {
        /// <summary>
        /// 参数Parameter比较器
        /// </summary>
        public class SqlParComparer : IEqualityComparer<SQLQuery.Parameter>
        {
            bool IEqualityComparer<SQLQuery.Parameter>.Equals(SQLQuery.Parameter x, SQLQuery.Parameter y)
            {
                return (x.Name.Equals(y.Name, StringComparison.CurrentCultureIgnoreCase));
            }
            /// <summary>
            /// The hash uses the same case-insensitive comparison as Equals; if the two differed,
            /// hashed lookups could miss names that Equals treats as equal.
            /// </summary>
            int IEqualityComparer<SQLQuery.Parameter>.GetHashCode(SQLQuery.Parameter obj)
            {
                return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
            }
        }

        /// <summary>
        /// SQL语句脚本参数类
        /// </summary>
        public class Parameter
        {
            #region Constructors

            /// <summary>
            /// 初始化<see cref="SQLQuery.Parameter"/>参数
            /// </summary>
            /// <param name="name"><see cref="SQLQuery.Parameter.Name"/>参数名称</param>
            public Parameter(string name)
            {
                // Value and Type stay null here, which is how parsing creates every entry.
                _name = name;
            }

            /// <summary>
            /// 初始化<see cref="SQLQuery.Parameter"/>参数
            /// </summary>
            /// <param name="name"><see cref="SQLQuery.Parameter.Name"/>参数名称</param>
            /// <param name="value"><see cref="SQLQuery.Parameter.Value"/>参数值</param>
            public Parameter(string name, object value)
            {
                _name = name;
                Value = value;
            }

            /// <summary>
            /// 初始化<see cref="SQLQuery.Parameter"/>参数
            /// </summary>
            /// <param name="name"><see cref="SQLQuery.Parameter.Name"/>参数名称</param>
            /// <param name="type"><see cref="SQLQuery.Parameter.Type"/>参数类型</param>
            public Parameter(string name, string type)
            {
                _name = name;
                Type = type;
            }

            /// <summary>
            /// 初始化<see cref="SQLQuery.Parameter"/>参数
            /// </summary>
            /// <param name="name"><see cref="SQLQuery.Parameter.Name"/>参数名称</param>
            /// <param name="value"><see cref="SQLQuery.Parameter.Value"/>参数值</param>
            /// <param name="type"><see cref="SQLQuery.Parameter.Type"/>参数类型</param>
            public Parameter(string name, object value, string type)
            {
                _name = name;
                Value = value;
                Type = type;
            }

            #endregion

            #region Members

            private string _name;
            /// <summary>
            /// 参数名称
            /// </summary>
            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            /// <summary>
            /// 参数值
            /// </summary>
            public object Value
            {
                get;
                set;
            }

            /// <summary>
            /// 参数类型
            /// </summary>
            public string Type
            {
                get;
                set;
            }

            #endregion
        }

        /// <summary>
        /// Parameters stays null until SQLString is assigned.
        /// </summary>
        public SQLQuery()
        {
        }

        public SQLQuery(string sql)
            : this()
        {
            // Goes through the property setter so the parameter list is parsed during
            // construction.
            SQLString = sql;
        }

        /// <summary>
        /// 参数集合
        /// </summary>
        public List<Parameter> Parameters { get; set; }

        private String m_sql;
        /// <summary>
        /// 参数化SQL语句，参数默认以@开头
        /// </summary>
        public string SQLString
        {
            // m_sql keeps its '~' characters, and each read returns a copy with every '~' turned
            // into '@'.
            get { return m_sql == null ? null : m_sql.Replace('~', '@'); }//当SQL语句中包含@字符时使用
            set
            {
                m_sql = value;
                // Every assignment discards the old list, including any values and types already
                // set.
                ReadParmsFromSql();
            }
        }

        /// <summary>
        /// 设置参数值
        /// </summary>
        /// <param name="parvalueobject">参数值，<paramref name="parvalueobject"/>等于null或者被忽略</param> 
        public void SetParmValue(params object[] parvalueobject)
        {
            // A null array leaves all values unchanged.
            if (null != parvalueobject)
            {
                //去掉值为null的项
                parvalueobject = parvalueobject.Where(t => t != null).ToArray();

                // Count() only forces the lazy Select so the assignments run. Values are assigned
                // by position after nulls are dropped, so for (1, null, 3) Parameters[0] gets 1
                // and Parameters[1] gets 3. Parameters must be non-null and hold at least as many
                // entries as there are non-null values, or the index throws.
                parvalueobject.Select((t, i) =>
                    Parameters[i].Value = t).Count();
            }
        }

        private static Regex s_PatParms = new Regex("(?:^|[^@])(@[\\w#$\\u4E00-\\u9FA5]{1,255})");
        /// <summary>
        /// 从Sql语句中分析出参数集合
        /// </summary>
        private void ReadParmsFromSql()
        {
            if (Parameters != null)
            {
                Parameters.Clear();
                Parameters = null;
            }
            // A null or empty statement leaves Parameters null.
            if (Expansion.IsNullOrEmpty(SQLString))
                return;
            // Matching runs on the raw m_sql, where '~' is not '@', so text marked with '~' never
            // becomes a parameter.
            MatchCollection mc = s_PatParms.Matches(m_sql);
            if (mc.Count > 0)
            {
                // Repeated names collapse to one entry through the comparer; with no matches,
                // Parameters stays null.
                Parameters = mc.OfType<Match>()
                    .Select(m => m.Groups[1].Value)
                    .Distinct(TextEncoder.StringIgnoreCaseEqualiter)
                    .Select(n => new Parameter(n)).ToList();
            }
        }

        public void SetParmValue(Dictionary<string, object> parms)
        {
            if (Parameters != null && parms != null)
            {
                // The dictionary size must equal the parameter count, and keys need the @ prefix
                // to join with the parsed names.
                if (!parms.Count.Equals(Parameters.Count))
                    throw new Exception("亲~参数的数目不匹配哦！");

                // Parameters with no matching key keep their current value.
                var pairs = Parameters.Join(parms, o => o.Name, i => i.Key,
                    (o, i) => new Pair<SQLQuery.Parameter, KeyValuePair<string, object>>(o, i),
                    TextEncoder.StringIgnoreCaseEqualiter);
                foreach (var item in pairs)
                {
                    item.Parm.Value = item.Val.Value;
                }
            }
        }

        public void SetParType(string partypestring)
        {
            if (!string.IsNullOrEmpty(partypestring))
            {
                // For example, "int,varchar" sets Parameters[0].Type to "int" and
                // Parameters[1].Type to "varchar". More names than parameters makes the index
                // throw, and fewer leaves the remaining types unchanged.
                string[] names = partypestring.Split(new[] { ',' });
                for (int i = 0; i < names.Length; i++)
                { 
                    Parameters[i].Type = names[i];
                }
            }
        }

        public void SetParType(string parName, string typeName)
        {
            // Only the first case-insensitive match is changed. An unknown name does nothing, but
            // a null Parameters list throws.
            var pars = Parameters.Where(p => p.Name.Equals(parName, StringComparison.CurrentCultureIgnoreCase)).ToArray();
            if (pars.Length > 0)
            {
                pars[0].Type = typeName;
            }
        }

        public string Message()
        {

            // Parameter lines follow the SQL text directly with no separator, and each one ends in
            // "\r\n".
            var sb = new StringBuilder("SQL:" + SQLString);
            if (Parameters != null)
            {
                foreach (var p in Parameters)
                {
                    sb.AppendFormat(TextEncoder.CurrentCultureInfo, "{0}: {1};\r\n",
                        p.Name, p.Value.ToStringOrDefault());
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Caller-owned data; nothing in this class reads or writes it.
        /// </summary>
        public object UserState { get; set; }
    }
}
