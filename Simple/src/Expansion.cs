/*
 * Extension helpers that turn loosely typed values, such as database cells that may be null or
 * DBNull, into strings, numbers, booleans, dates and enum values, returning a fallback instead of
 * throwing. All numeric converters go through ToNumber. It uses Convert.ChangeType for non-string
 * convertible values, and the target type's TryParse with the invariant culture for text. The
 * remaining helpers do a lower-bound search on a sorted list, read XML attributes with defaults,
 * and test or change bits in an IStatusble's StatusNumber.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Simple
{
    /// <summary>
    /// 常用的扩展方法：类型转换、字符串比较、XML 特性和状态位读写。
    /// </summary>
    public static class Expansion
    {
        #region 字符串

        /// <summary>
        /// 指示指定的字符串是 null 还是空字符串。
        /// </summary>
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// 忽略大小写比较两个字符串是否相同。
        /// </summary>
        public static bool EqualsIgnoreCase(this string a, string b)
        {
            // This is an ordinal comparison. Two nulls count as equal; a null and an empty string
            // do not.
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 获取对象的字符串表示；null 或 DBNull 返回空字符串。
        /// </summary>
        public static string ToStringOrDefault(this object o)
        {
            return o == null || o is DBNull ? string.Empty : o.ToString();
        }

        #endregion

        #region 类型转换

        /// <summary>
        /// 将对象转换为 32 位整数，无法转换时返回 0。
        /// </summary>
        public static int ToInt32(this object o)
        {
            return ToInt32(o, 0);
        }

        /// <summary>
        /// 将对象（数值、字符串或其它以文本表示数值的对象）转换为 32 位整数，无法转换时返回默认值。
        /// </summary>
        public static int ToInt32(this object o, int def)
        {
            // Integer style allows surrounding white space and a leading sign but no decimal
            // point. So the text "4.2" yields def, while the double 4.2 goes through Convert and
            // becomes 4.
            return ToNumber(o, def, NumberStyles.Integer, int.TryParse);
        }

        /// <summary>
        /// 将对象转换为单精度浮点数，无法转换时返回默认值。
        /// </summary>
        public static float ToFloat(this object o, float def = 0f)
        {
            return ToNumber(o, def, NumberStyles.Float, float.TryParse);
        }

        /// <summary>
        /// 将对象转换为双精度浮点数，无法转换时返回默认值。
        /// </summary>
        public static double ToDouble(this object o, double def = 0d)
        {
            return ToNumber(o, def, NumberStyles.Float, double.TryParse);
        }

        delegate bool NumberParser<T>(string s, NumberStyles style, IFormatProvider provider, out T result);

        /// <summary>
        /// 将对象（数值、字符串或其它以文本表示数值的对象）转换为数值类型 T，无法转换时返回默认值。
        /// </summary>
        static T ToNumber<T>(object o, T def, NumberStyles style, NumberParser<T> parse)
        {
            if (o == null || o is DBNull)
            {
                return def;
            }
            // Strings are kept out of this branch even though they are IConvertible, so text is
            // always parsed with the given style. Other convertible values are converted directly:
            // a double 3.7 becomes 4 for int, and a value beyond the target's range throws and
            // falls back to def.
            if (!(o is string) && o is IConvertible)
            {
                try
                {
                    return (T)Convert.ChangeType(o, typeof(T), CultureInfo.InvariantCulture);
                }
                catch
                {
                    return def;
                }
            }
            T r;
            // Text, and any object that is not convertible, is parsed from its trimmed ToString
            // text, so " 42 " gives 42.
            return parse(o.ToString().Trim(), style, CultureInfo.InvariantCulture, out r) ? r : def;
        }

        /// <summary>
        /// 将对象转换为布尔值（bool、“true/false”文本或数值，非零为 true），无法转换时返回默认值。
        /// </summary>
        public static bool ToBool(this object o, bool def)
        {
            if (o == null || o is DBNull)
            {
                return def;
            }
            if (o is bool)
            {
                return (bool)o;
            }
            bool b;
            // bool.TryParse accepts "true" or "false" in any case. Anything else is tried as a
            // number: "1" is true, "0.0" is false, and "yes" gives def.
            if (bool.TryParse(o.ToString().Trim(), out b))
            {
                return b;
            }
            double d;
            if (double.TryParse(o.ToString().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return d != 0;
            }
            return def;
        }

        /// <summary>
        /// 将对象转换为时间，无法转换时返回“DateTime.MinValue”。
        /// </summary>
        public static DateTime ToDateTime(this object o)
        {
            return ToDateTime(o, DateTime.MinValue);
        }

        /// <summary>
        /// 将对象（时间或时间文本）转换为时间，无法转换时返回默认值。
        /// </summary>
        public static DateTime ToDateTime(this object o, DateTime def)
        {
            if (o == null || o is DBNull)
            {
                return def;
            }
            if (o is DateTime)
            {
                return (DateTime)o;
            }
            DateTime r;
            string s = o.ToString().Trim();
            // The invariant culture is tried first, so text both cultures could read takes its
            // invariant meaning. The current culture is only a fallback.
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out r)
                || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out r))
            {
                return r;
            }
            return def;
        }

        /// <summary>
        /// 将文本转换为指定的枚举值（名称不区分大小写，或数值），无法转换时返回默认值。
        /// </summary>
        public static T ToEnum<T>(this string s, T def) where T : struct
        {
            T r;
            // Case is ignored and numeric text is accepted too, including a number that matches no
            // named value. Null or empty text gives def.
            return !string.IsNullOrEmpty(s) && Enum.TryParse(s.Trim(), true, out r) ? r : def;
        }

        #endregion

        #region 对象与集合

        /// <summary>
        /// 指示对象是否不为 null。
        /// </summary>
        public static bool IsNotNull(this object o)
        {
            return o != null;
        }

        /// <summary>
        /// 在已排序的列表中查找指定项的插入位置：第一个不小于该项的元素的索引；都小于该项时返回元素个数。
        /// </summary>
        /// <param name="list">按 compare 排序的列表。</param>
        /// <param name="item">要查找的项。</param>
        /// <param name="compare">比较方法，参数依次为列表元素和要查找的项。</param>
        public static int SortIndexOf<T>(this List<T> list, T item, Func<T, T, int> compare)
        {
            // high starts at Count, so the result ranges from 0 to Count inclusive.
            int low = 0, high = list.Count;
            while (low < high)
            {
                // Written this way so low + high cannot overflow. For [1, 3, 3, 5], item 3 ends at
                // index 1 and item 6 ends at 4.
                int mid = low + (high - low) / 2;
                if (compare(list[mid], item) < 0)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid;
                }
            }
            return low;
        }

        #endregion

        #region XML

        /// <summary>
        /// 获取元素指定特性的值；特性不存在时返回空字符串。
        /// </summary>
        public static string Attr(this XElement e, string name)
        {
            return Attr(e, name, string.Empty);
        }

        /// <summary>
        /// 获取元素指定特性的值；特性不存在时返回默认值的文本。
        /// </summary>
        public static string Attr(this XElement e, string name, object def)
        {
            // A null element behaves like a missing attribute, and a null def then gives null
            // rather than an empty string.
            XAttribute att = e == null ? null : e.Attribute(name);
            return att != null ? att.Value : (def == null ? null : def.ToString());
        }

        #endregion

        #region 状态位

        /// <summary>
        /// 获取状态位掩码指定的状态是否全部设置。
        /// </summary>
        /// <param name="o">状态对象。</param>
        /// <param name="mask">状态位掩码（1、2、4…）。</param>
        public static bool GetStatus(this IStatusble o, int mask)
        {
            // Every bit of mask must be set. With StatusNumber 5 (binary 101), mask 5 gives true
            // and mask 6 gives false; mask 0 is always true.
            return (o.StatusNumber & mask) == mask;
        }

        /// <summary>
        /// 设置或清除状态位掩码指定的状态。
        /// </summary>
        /// <param name="o">状态对象。</param>
        /// <param name="mask">状态位掩码（1、2、4…）。</param>
        /// <param name="on">true 设置，false 清除。</param>
        public static void SetStatus(this IStatusble o, int mask, bool on)
        {
            // Other bits are kept. With StatusNumber 5, clearing mask 4 leaves 1, and setting mask
            // 2 gives 7.
            o.StatusNumber = on ? (o.StatusNumber | mask) : (o.StatusNumber & ~mask);
        }

        #endregion
    }
}
