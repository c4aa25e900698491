/*
 * Checks that exceptions built by ErrBuilder.NewException carry an error code, help text and help
 * link, and that ToErrText and ToTipMessage include them. The second test passes a DynamicMethod,
 * which has no declaring type, so building the text fails. In that case the source exception
 * itself is returned and an error entry is written to Simlog.LogFile, which the test reads back
 * through SimLogs.
 */
using System;
using System.IO;
using System.Reflection.Emit;
using Simple;
using Xunit;

namespace Tests.Simple
{
    /// <summary>S5：ErrBuilder 的异常（代码、帮助文本、链接）与 ToErrText；构建失败时 Simlog 写日志。</summary>
    public class ErrBuilderTests
    {
        [Fact]
        public void ExceptionCarriesCodeHelpAndLink()
        {
            var inner = new InvalidOperationException("磁盘已满");
            var ex = ErrBuilder.NewException("E100", "保存失败", "请清理磁盘", "http://127.0.0.1/help", inner);
            // Data stored under KEY_INFO_CID shows up in ToErrText under its own label.
            ex.SetData(ErrBuilder.KEY_INFO_CID, "12");

            Assert.Equal("E100", ex.GetErrCode());
            Assert.Equal("请清理磁盘", ex.GetHelpMessage());
            Assert.Equal("http://127.0.0.1/help", ex.GetHelpLink());
            Assert.Contains("源错误信息-->磁盘已满", ex.Message);
            Assert.Contains("帮助提示：请清理磁盘", ex.ToTipMessage());
            var text = ex.ToErrText();
            Assert.Contains("错误代码 : E100", text);
            Assert.Contains("班级ID : 12", text);
            // Passing an inner exception makes the text report a second nesting level.
            Assert.Contains("这是异常嵌套的第２级", text);

            // 源异常为 null 时照常构建
            Assert.Equal("E101", ErrBuilder.NewException("E101", "读取失败", (Exception)null, "a.txt").GetErrCode());
        }

        [Fact]
        public void BuildFailureIsLoggedAndInnerReturned()
        {
            // 动态方法没有声明类型，构建异常文本失败：返回源异常，并由 Simlog 写入日志。
            var method = new DynamicMethod("NoOwner", typeof(void), Type.EmptyTypes);
            var inner = new Exception("源异常");
            // A unique marker lets the test find its own entry in a log file that other tests also
            // write to.
            var marker = "标记" + Guid.NewGuid().ToString("N");

            var ex = ErrBuilder.NewException("E1", marker, inner, method);

            // On build failure the same object comes back, not a wrapper around it.
            Assert.Same(inner, ex);
            // FileShare.ReadWrite allows reading the log while the logger may still hold it open
            // for writing.
            var log = new SimLogs(new StreamReader(new FileStream(Simlog.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)));
            var entries = log.ReadAll();
            log.Close();
            var mine = entries.Find(e => e.LogText.Contains(marker));
            Assert.NotNull(mine);
            Assert.Equal(SimLogs.LOG_TYPE_ERROR, mine.LogType);
            Assert.Contains("源异常", mine.LogText);

            // 没有源异常时仍返回带调用者代码和消息的异常
            ex = ErrBuilder.NewException("E2", marker, (Exception)null, method);
            Assert.Equal("E2", ex.GetErrCode());
            Assert.Equal(marker, ex.Message);
        }
    }
}
