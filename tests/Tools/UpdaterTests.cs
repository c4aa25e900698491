using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Bus.Tools;
using Simple;
using Xunit;

namespace Tests.Tools
{
    /// <summary>T3：Updater 检查版本、下载补丁、解压、应用（Patch.config、set.config 的版本、UpdateApplied）、清除残留。</summary>
    public class UpdaterTests : IDisposable
    {
        readonly ToolsEnv _env = new ToolsEnv();
        readonly string _cfg = Pather.DomainPath + "set.config";
        readonly string _cfgText;

        public UpdaterTests()
        {
            _cfgText = File.ReadAllText(_cfg);
            Updater.RequestMethod = "UserCore.UpdateService:CheckVersion";
            Updater.RequestArgs = new object[] { "KT" };
            // Deleting the Update folder makes each test start with no downloaded or unzipped
            // patch.
            if (Directory.Exists(Pather.TempPath + "Update")) Directory.Delete(Pather.TempPath + "Update", true);
        }

        public void Dispose()
        {
            // 还原程序目录，下次运行仍从 1.0.0.0 更新
            File.WriteAllText(_cfg, _cfgText);
            File.Delete(Pather.DomainPath + "Res/notes.txt");
            _env.Dispose();
        }

        [Fact]
        public void CheckDownloadUnzipApplyClear()
        {
            // The patch is expected to remove this file, and it is checked to be gone after
            // ApplyUpdate.
            File.WriteAllText(Pather.DomainPath + "old.log", "old");

            Assert.Equal("1.0.0.0", Updater.CurrentVersion.ToString());
            Assert.Equal(VersionStatus.Foreground, Updater.CheckVersion());
            Assert.Equal("1.0.1.0", Updater.Version.ToString());
            Assert.Equal("1.0.1 秋季版", Updater.VersionName);
            Assert.Equal(new DateTime(2024, 10, 8, 9, 0, 0), Updater.ReleasseTime);
            Assert.Contains("成长档案", Updater.Caption);

            int progress = 0;
            string patch = null;
            Updater.Downloading += (s, e) => progress++;
            // Downloaded passes the path of the patch file, and that file's size must equal the
            // FileLength reported by CheckVersion.
            Updater.Downloaded += f => patch = f;
            Updater.DownloadPatch();
            Assert.True(Updater.IsDownloaded);
            Assert.True(progress > 0);
            Assert.Equal(Updater.FileLength, new FileInfo(patch).Length);

            Updater.UnZipPatch();
            // CheckFree is true here after a successful unzip, while the corrupt-patch test
            // expects it to be false.
            Assert.True(Updater.CheckFree());

            bool applied = false;
            Updater.UpdateApplied += () => applied = true;
            Updater.ApplyUpdate();
            Assert.True(applied && Updater.IsUpdated);
            Assert.Contains("1.0.1", File.ReadAllText(Pather.DomainPath + "Res/notes.txt"));
            Assert.False(File.Exists(Pather.DomainPath + "old.log"));
            Assert.Equal("1.0.1.0", XElement.Load(_cfg).Elements("set").First(e => (string)e.Attribute("key") == "version").Attribute("value").Value);

            Updater.ClearResidual();
            // ClearResidual must empty the temp RECYCLER folder and leave no subfolders under
            // Update.
            Assert.Empty(Directory.GetFiles(Pather.TempPath + "RECYCLER"));
            Assert.Empty(Directory.GetDirectories(Pather.TempPath + "Update"));
        }

        [Fact]
        public void CorruptPatch_UnZipThrowsAndLeavesItUnfinished()
        {
            Updater.CheckVersion();
            Updater.DownloadPatch();
            // 改坏第一项压缩数据中的一个字节
            string patch = Pather.TempPath + "Update/" + Path.GetFileName(Updater.DownloadUrl);
            byte[] zip = File.ReadAllBytes(patch);
            // In a zip local file header, the name length sits at offset 26 and the extra-field
            // length at 28, and the data starts at 30 plus both lengths; for example, a 9-byte
            // name with no extra field puts the data at 39, and the flipped byte is at 41.
            zip[30 + BitConverter.ToUInt16(zip, 26) + BitConverter.ToUInt16(zip, 28) + 2] ^= 0xFF;
            File.WriteAllBytes(patch, zip);

            // UnZipPatch must throw on the damaged data, and CheckFree then reports false.
            Assert.ThrowsAny<Exception>(() => Updater.UnZipPatch());
            Assert.False(Updater.CheckFree());
        }

        [Fact]
        public void UnknownSoftwareCode_ThrowsServerMessage()
        {
            Updater.RequestArgs = new object[] { "XX" };
            Exception e = Assert.Throws<Exception>(() => Updater.CheckVersion());
            // The exception message must contain the code XX that was sent.
            Assert.Contains("XX", e.Message);
        }
    }
}
