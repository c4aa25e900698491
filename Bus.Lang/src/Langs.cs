namespace Bus.Lang
{
    using System;
    using System.Text;
    using System.IO;
    using System.Resources;

    /// <summary>
    /// 表示一个语言包集合，并可加载语言包。
    /// </summary>
    public class Langs
    {
        /// <summary>
        /// Only the shared instance behind Sets exists; lookups go through its indexer.
        /// </summary>
        private Langs() { }

        public static Langs Sets
        {
            get { return s_sets; }
        }

        private static LangSettings s_lang = null;
        private static Langs s_sets = new Langs();

        /// <summary>
        /// 加载指定语言包，并立即生效。
        /// </summary>
        /// <param name="filePath">语言包全路径。</param>
        public static void LoadLangPack(string filePath)
        {
            LoadLangPack(filePath, System.Text.Encoding.Default);
        }

        /// <summary>
        /// 加载指定语言包，并立即生效。
        /// </summary>
        /// <param name="filePath">语言包全路径。</param>
        /// <param name="ec">文件编码。</param>
        public static void LoadLangPack(string filePath, Encoding ec)
        {
            try
            {
                // The previous set is cleared before the new file is read, so a failed load leaves
                // no earlier texts in place and lookups return their keys.
                if (s_lang != null)
                {
                    s_lang.Dispose();
                    s_lang = null;
                }

                using (StreamReader fileSr = new StreamReader(filePath, ec))
                {
                    s_lang = new LangSettings(fileSr);
                }

                // Default entries are merged without the duplicate check, so keys from the loaded
                // file keep their values. The defaults are kept, so every later load gets them too.
                if (s_def != null)
                {
                    MergeDefault();
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a missing file or duplicate key, is wrapped in one
                // exception.
                throw new Exception("BusLang Init Failed.", ex);
            }
        }

        private static StreamReader s_def = null;
        private static bool defSeted = false;

        /// <summary>
        /// 设置默认语言包。
        /// </summary>
        /// <param name="pack">语言包文件数据流。</param>
        public static void SetDefaultLangPack(StreamReader pack)
        {
            // Only one non-null default pack is accepted. Passing null leaves the flag unset, so
            // it can still be set later.
            if (!defSeted)
            {
                if (pack != null)
                {
                    s_def = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(pack.ReadToEnd())), Encoding.UTF8);
                    pack.Close();
                }
                defSeted = pack == null ? false : true;

                // If a pack is already loaded, the defaults are merged now. Otherwise they wait
                // for the next LoadLangPack.
                if (s_lang != null && defSeted)
                {
                    MergeDefault();
                }
            }
            else
            {
                throw new InvalidOperationException("默认语言包已经初始化。");
            }
        }

        /// <summary>
        /// 将默认语言包并入当前语言包，已有的键不被覆盖。
        /// </summary>
        private static void MergeDefault()
        {
            s_def.BaseStream.Position = 0;
            s_def.DiscardBufferedData();
            s_lang.LoadLang(s_def, false);
        }

        /// <summary>
        /// 读取指定键所对应的语言值，键区分大小写。
        /// </summary>
        public string this[string key]
        {
            get
            {
                string lv = null;

                if (s_lang != null)
                {
                    lv = s_lang[key];
                }
                else
                {
                    // Before any pack is loaded, every lookup returns its own key.
                    lv = key;
                }

                return lv;
            }
        }
    }
}
