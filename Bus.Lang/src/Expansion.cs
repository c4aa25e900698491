/*
 * Resolves a region-relative text path by prefixing the region's name and reading it from the
 * global language set; the internal helper just wraps string.IsNullOrEmpty.
 */
namespace Bus.Lang
{
    /// <summary>
    /// 默认全局语言包扩展方法。
    /// </summary>
    public static class Expansion
    {
        public static string GetLang(this ILangRegion obj, string langPath)
        {
            // An unnamed region skips the lookup.
            if (string.IsNullOrEmpty(obj.Name)) { return langPath; }

            langPath = string.Format("{0}.{1}", obj.Name, langPath);

            if (!langPath.IsNullOrEmpty())
            {
                langPath = Langs.Sets[langPath];
            }

            return langPath;
        }

    }

    internal static class InternalExpansion
    {
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }
    }
}
