/*
 * Loads language packs from UTF-8 text into the process-wide Langs table and checks lookups
 * through Langs.Sets and GetLang on a region. Each test writes a pack to a uniquely named temp
 * file, loads it and deletes the file in a finally block, so a throwing load leaves no file
 * behind. The expectations fix the pack format. Sections prefix keys as Section.Key. Comment lines
 * and block comments are skipped. A '+' line continues the previous value after a newline, and
 * only the first '=' splits key from value.
 */
using System;
using System.IO;
using System.Text;
using Bus.Lang;
using Xunit;

namespace Tests.Lang
{
    /// <summary>
    /// L1：语言包经 Langs 与 GetLang 读取。Langs 是进程级静态状态，默认包只能设置一次，故所有用例共用 EnsureDefault。
    /// </summary>
    public class LangsTests
    {
        /// <summary>
        /// Minimal ILangRegion; its Name is the section that GetLang prefixes onto the key.
        /// </summary>
        class Region : ILangRegion
        {
            public Region(string name) { Name = name; }
            public string Name { get; private set; }
        }

        static bool s_defSet;

        static void EnsureDefault()
        {
            // The flag is set before loading, so a failing default load is not retried by a later
            // test.
            if (s_defSet) { return; }
            s_defSet = true;
            var def = "[Main]\nTitle=默认标题\nOnlyDefault=来自默认包\n[Other]\nOk=确定\n";
            Langs.SetDefaultLangPack(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(def)), Encoding.UTF8));
        }

        static string WritePack(string text)
        {
            // A GUID in the name keeps packs from separate tests or runs from overwriting each
            // other.
            var path = Path.Combine(Path.GetTempPath(), "lang-" + Guid.NewGuid().ToString("N") + ".lang");
            File.WriteAllText(path, text, Encoding.UTF8);
            return path;
        }

        static void Load(string text)
        {
            var path = WritePack(text);
            try { Langs.LoadLangPack(path, Encoding.UTF8); }
            finally { File.Delete(path); }
        }

        const string Pack =
            "# 简体中文语言包\n" +
            "Version=2\n" +
            "// 注释行\n" +
            "[Main]\n" +
            "Title=教师客户端\n" +
            "/* 多行注释\n" +
            "Hidden=不应读到\n" +
            "*/\n" +
            "Welcome=欢迎，\n" +
            "+老师\n" +
            "\n" +
            "[Child]\n" +
            "Name=姓名=全名\n";

        [Fact]
        public void Pack_WithDefault_ReadThroughSetsAndRegion()
        {
            EnsureDefault();
            Load(Pack);

            var main = new Region("Main");
            Assert.Equal("2", Langs.Sets["Version"]);
            Assert.Equal("教师客户端", Langs.Sets["Main.Title"]);
            Assert.Equal("教师客户端", main.GetLang("Title"));        // 文件中的值优先于默认包
            Assert.Equal("欢迎，" + Environment.NewLine + "老师", main.GetLang("Welcome"));
            Assert.Equal("姓名=全名", new Region("Child").GetLang("Name"));
            Assert.Equal("来自默认包", main.GetLang("OnlyDefault"));
            Assert.Equal("确定", Langs.Sets["Other.Ok"]);
            Assert.Equal("Main.Hidden", main.GetLang("Hidden"));     // 块注释中的行被跳过
            Assert.Equal("Main.Nothing", main.GetLang("Nothing"));   // 缺失的键返回其本身
            Assert.Equal("Title", new Region("").GetLang("Title"));  // 无区域名时不查找
        }

        [Fact]
        public void SwitchPack_FailedLoadFallsBackToKey_DefaultsKept()
        {
            EnsureDefault();
            Load("[Main]\nTitle=教师客户端\n");
            // The repeated Title key makes the load throw. Afterwards the earlier pack's Title is
            // gone: the lookup returns the qualified key "Main.Title", while the default pack
            // still answers OnlyDefault.
            var bad = WritePack("[Main]\nTitle=一\nTitle=二\n");
            try
            {
                var ex = Assert.Throws<Exception>(() => Langs.LoadLangPack(bad, Encoding.UTF8));
                Assert.Equal("BusLang Init Failed.", ex.Message);
            }
            finally { File.Delete(bad); }
            Assert.Equal("Main.Title", new Region("Main").GetLang("Title"));

            Load("[Main]\nTitle=Teacher client\n");
            Assert.Equal("Teacher client", new Region("Main").GetLang("Title"));
            Assert.Equal("来自默认包", new Region("Main").GetLang("OnlyDefault"));
        }
    }
}
