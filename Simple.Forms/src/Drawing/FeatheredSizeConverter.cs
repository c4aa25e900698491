/*
 * Converts FeatheredSize to and from text, and to an InstanceDescriptor, for property grids and
 * designer code generation. Text going out is four invariant-culture numbers joined by ", ". Text
 * coming in is matched against a static regular expression, and each captured number goes through
 * Expansion.ToFloat with 0 as the fallback. The grid also gets the four edge properties in edge
 * order, and after a row is edited it rebuilds the struct through CreateInstance.
 */
#region using
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Globalization;
using System.Text.RegularExpressions;
#endregion

namespace Simple.Forms.Drawing {
    /// <summary>
    /// FeatheredSize类型转换器
    /// </summary>
    public class FeatheredSizeConverter : TypeConverter {
        #region 构造
        /// <summary>
        /// 构造
        /// </summary>
        public FeatheredSizeConverter() {
        }
        #endregion

        #region 重载
        //判断是否可以从指定的类型转换成FeatheredSize类型
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            if (sourceType == typeof(string) || sourceType == typeof(FeatheredSize))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        //判断是否可以从FeatheredSize类型转换成指定的类型
        public override bool CanConvertTo(ITypeDescriptorContext context,
            Type destinationType) {
            // InstanceDescriptor support lets designer serialization emit a call to the four-float
            // constructor.
            if (destinationType == typeof(string) || destinationType == typeof(FeatheredSize) || destinationType == typeof(InstanceDescriptor))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        //实现从指定的值到FeatheredSize对象的转换
        public override object ConvertFrom(ITypeDescriptorContext context,
            CultureInfo culture, object value) {
            // A value that is neither a FeatheredSize nor matching text yields Empty, with all
            // four edges zero.
            FeatheredSize size = FeatheredSize.Empty;
            if (value is FeatheredSize)
                size = (FeatheredSize)value;
            else {
                // Any value that is not a FeatheredSize is turned to text with ToString, so a null
                // value cannot be converted here.
                Match m = s_pat.Match(value.ToString().Trim());
                // Example: "2, 3.5 ,4,0" matches with groups "2", "3.5", "4" and "0". The match
                // does not have to cover the whole string.
                if (m.Success) 
                    size = new FeatheredSize(Expansion.ToFloat(m.Groups[1].Value, 0f), Expansion.ToFloat(m.Groups[2].Value, 0f), Expansion.ToFloat(m.Groups[3].Value, 0f), Expansion.ToFloat(m.Groups[4].Value, 0f));
            }

            return size;
        }

        //实现从一个FeatheredSize对象到指定类型的转换
        public override object ConvertTo(ITypeDescriptorContext context,
            CultureInfo culture, object value, Type destinationType) {
            if (value is FeatheredSize) {
                FeatheredSize size = (FeatheredSize)value;
                if (destinationType == typeof(string)) {
                    // The format "####0.##" keeps at most two decimals: 1.256 gives "1.26" and 3
                    // gives "3". The separator is always '.', as the parse pattern expects.
                    return String.Join(", ", size.Left.ToString("####0.##", CultureInfo.InvariantCulture), size.Top.ToString("####0.##", CultureInfo.InvariantCulture), size.Right.ToString("####0.##", CultureInfo.InvariantCulture), size.Bottom.ToString("####0.##", CultureInfo.InvariantCulture));
                } else if (destinationType == typeof(InstanceDescriptor)) {
                    // Looks up FeatheredSize(float, float, float, float), and the argument array
                    // below must follow its Left, Top, Right, Bottom order.
                    ConstructorInfo cs = typeof(FeatheredSize).GetConstructor(new Type[]{typeof(float), typeof(float),typeof(float), typeof(float)});
                    return new InstanceDescriptor(cs, new object[] { size.Left, size.Top, size.Right, size.Bottom });
                }
            }

            // Other destination types, and values that are not a FeatheredSize, are returned
            // unchanged rather than passed to the base converter.
            return value;
        }
        #endregion

        #region 创建对象
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context) {
            //是否需要创建对象
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context,
            IDictionary propertyValues) {
            // A dictionary with fewer than four entries gives Empty instead of a partly filled
            // value.
            if (propertyValues == null || propertyValues.Count < 4)
                return FeatheredSize.Empty;

            //创建FeatheredSize对象
            return new FeatheredSize(Expansion.ToFloat(propertyValues["Left"], 0f), Expansion.ToFloat(propertyValues["Top"], 0f), Expansion.ToFloat(propertyValues["Right"], 0f), Expansion.ToFloat(propertyValues["Bottom"], 0f));
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context) {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(
            ITypeDescriptorContext context, object value, Attribute[] attributes) {
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(typeof(FeatheredSize), attributes);
            // Sort fixes the display order of the expanded rows as Left, Top, Right, Bottom.
            return pdc.Sort(new string[] { "Left", "Top", "Right", "Bottom" });
        }
        #endregion

        /// <summary>
        /// Each number is 1 to 6 digits with an optional fraction of 1 to 6 digits. No sign or
        /// exponent is matched, and the commas between numbers may have whitespace around them.
        /// </summary>
        private static Regex s_pat = new Regex(@"(\d{1,6}(?:\.\d{1,6})?)\s*,\s*(\d{1,6}(?:\.\d{1,6})?)\s*,\s*(\d{1,6}(?:\.\d{1,6})?)\s*,\s*(\d{1,6}(?:\.\d{1,6})?)");
    }
}
