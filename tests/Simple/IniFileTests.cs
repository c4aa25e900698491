/*
 * Reads an INI file through IniFile, checks section lookups, then changes and deletes keys, saves
 * and reads the file back. A second test parses text that contains malformed lines. Keys that come
 * before any section header land in MAIN, a line starting with + continues the previous value on a
 * new line, and # starts a comment.
 */
using System.IO;
using Simple.Config;
using Xunit;

namespace Tests.Simple
{
    /// <summary>S1：INI 文件读取、修改、保存。</summary>
    public class IniFileTests
    {
        [Fact]
        public void ReadChangeSaveAndReadBack()
        {
            using (var dir = new TempDir())
            {
                var path = dir.File("a.ini");
                File.WriteAllText(path, "top=1\n# 注释\n[Db]\nhost=127.0.0.1\nnote=第一行\n+第二行\n[Ui]\nlang=zh\nskin=blue\n");
                var ini = IniFile.ReadFile(path);
                Assert.Equal("1", ini["MAIN"]["top"]);
                Assert.Equal("127.0.0.1", ini["Db"]["host"]);
                // The continuation is joined with Environment.NewLine, so the expected value is
                // built with it to match on any platform.
                Assert.Equal("第一行\r\n第二行".Replace("\r\n", System.Environment.NewLine), ini["Db"]["note"]);

                ini["Db"]["host"] = "localhost";
                // A null value removes the key; after reading the file back, the lookup gives
                // null.
                ini["Ui"]["lang"] = null;
                ini.Save(path);

                var again = IniFile.ReadFile(path);
                Assert.Equal("localhost", again["Db"]["host"]);
                Assert.Null(again["Ui"]["lang"]);
                Assert.Equal("blue", again["Ui"]["skin"]);
                // The two-line value survives a save and reload unchanged.
                Assert.Equal(ini["Db"]["note"], again["Db"]["note"]);
            }
        }

        [Fact]
        public void MalformedLineIsSkipped()
        {
            var ini = IniFile.Parse("[S]\na=1\nthis line has no equals sign\n/* note */\nb=2\n");
            Assert.Equal("1", ini["S"]["a"]);
            Assert.Equal("2", ini["S"]["b"]);
        }
    }
}
