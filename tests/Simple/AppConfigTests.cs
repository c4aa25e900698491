/*
 * Writes a set.config holding top-level set entries and a ProxySettings group, then opens it with
 * AppConfig alongside a database file. The test changes values in the file-backed parts and in
 * DbSettings, then reopens both files to check what persisted. File-backed changes are written by
 * Save. The DbSettings rows are checked after reopening, with no Save call made after them.
 */
using System.IO;
using System.Text;
using Simple.Config;
using Xunit;

namespace Tests.Simple
{
    /// <summary>S2：set.config 的应用设置、分组及其特性、字符集；数据库配置行跨重新打开保存。</summary>
    public class AppConfigTests
    {
        [Fact]
        public void SettingsGroupsAndDbSettingsPersist()
        {
            using (var dir = new TempDir())
            {
                var cfg = dir.File("set.config");
                File.WriteAllText(cfg, @"<configuration>
  <set key=""ServerHost"" value=""127.0.0.1""/>
  <set key=""charset"" value=""utf-16""/>
  <ProxySettings proxy=""HTTP"" ignoreCaseSettings=""True"">
    <set key=""Host"" value=""127.0.0.1""/>
    <set key=""port"" value=""3128""/>
    <set key=""User"" value=""u""/>
  </ProxySettings>
</configuration>");
                var db = dir.File("main.db");
                var conf = new AppConfig(cfg, db);
                Assert.Equal("127.0.0.1", conf.AppSettings["ServerHost"]);
                // The charset value utf-16 comes back as Encoding.Unicode.
                Assert.Equal(Encoding.Unicode, conf.CharSet);
                var proxy = conf.Groups["ProxySettings"];
                Assert.Equal("HTTP", proxy.Attributes["proxy"]);
                // The group is marked ignoreCaseSettings=True, so key lookups ignore case and HOST
                // finds the entry written as Host.
                Assert.Equal("127.0.0.1", proxy["HOST"]);
                Assert.True(proxy.ContainsKey("HOST"));
                // A group that is absent from the file yields null rather than throwing.
                Assert.Null(conf.Groups["ReserveDns"]);

                proxy["port"] = "8118";
                proxy["Host"] = "10.0.0.1";
                // Setting a key to null removes it; after reopening, the lookup (made with a
                // different case) gives null.
                proxy["User"] = null;
                conf.AppSettings["version"] = "1.2.3.4";
                // Save runs before the DbSettings writes, yet those writes are still present after
                // reopening.
                conf.Save();
                conf.DbSettings["GardenID"] = "7";
                conf.DbSettings["Old"] = "x";
                conf.DbSettings["GardenID"] = "8";
                // GardenID is written twice and keeps its last value, 8; null deletes the Old row.
                conf.DbSettings["Old"] = null;

                var again = new AppConfig(cfg, db);
                Assert.Equal("8118", again.Groups["ProxySettings"]["port"]);
                Assert.Equal("10.0.0.1", again.Groups["ProxySettings"]["host"]);
                Assert.Null(again.Groups["ProxySettings"]["user"]);
                Assert.Equal("1.2.3.4", again.AppSettings["version"]);
                Assert.Equal("8", again.DbSettings["GardenID"]);
                Assert.Null(again.DbSettings["Old"]);
            }
        }
    }
}
