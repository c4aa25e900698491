/*
 * Writes log entries through SimLogs in two append sessions on one file while watching
 * LogingEvent, then reads them back with ReadLine and ReadAll. Each entry keeps its text,
 * including an embedded newline. LogRow counts from 1 within each session, so the four entries
 * have rows 1, 2, 1, 2. The last test shows that an exception thrown by a LogingEvent listener is
 * written to the log as a separate error entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Simple;
using Xunit;

namespace Tests.Simple
{
    /// <summary>S6：两次写入会话追加到同一日志，LogingEvent 通知，ReadLine / ReadAll 读回。</summary>
    public class SimLogsTests
    {
        /// <summary>
        /// Opens the file for append, logs each text, then checks that the event fired once per
        /// entry and in order. FileShare.Read lets readers open the file meanwhile.
        /// </summary>
        static void Session(string file, params string[] texts)
        {
            var w = new SimLogs(new StreamWriter(new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.Read), Encoding.UTF8));
            var seen = new List<string>();
            w.LogingEvent += info => seen.Add(info.LogText);
            foreach (var t in texts) { w.Log(t); }
            w.Close();
            Assert.Equal(texts, seen.ToArray());
        }

        [Fact]
        public void TwoSessionsReadBack()
        {
            using (var dir = new TempDir())
            {
                var file = dir.File("run.log");
                // The second text spans two lines, and the reader must return it as a single
                // entry.
                Session(file, "a1", "a2" + Environment.NewLine + "第二行");
                Session(file, "b1", "b2");

                var reader = new SimLogs(file, LogsType.Read, Encoding.UTF8);
                var lines = new List<LogInfo>();
                LogInfo info;
                while ((info = reader.ReadLine()) != null) { lines.Add(info); }
                reader.Close();
                Assert.Equal(new[] { "a1", "a2" + Environment.NewLine + "第二行", "b1", "b2" }, lines.ConvertAll(l => l.LogText).ToArray());
                Assert.Equal(new long[] { 1, 2, 1, 2 }, lines.ConvertAll(l => l.LogRow).ToArray());
                Assert.Equal(SimLogs.LOG_TYPE_NORMAL, lines[0].LogType);

                reader = new SimLogs(file, LogsType.Read, Encoding.UTF8);
                // After one ReadLine, ReadAll returns only the remaining entries.
                Assert.Equal("a1", reader.ReadLine().LogText);
                Assert.Equal(new[] { "a2" + Environment.NewLine + "第二行", "b1", "b2" }, reader.ReadAll().ConvertAll(l => l.LogText).ToArray());
                reader.Close();
            }
        }

        [Fact]
        public void ThrowingListenerIsLoggedOnce()
        {
            var ms = new MemoryStream();
            var w = new SimLogs(new StreamWriter(ms, Encoding.UTF8));
            w.LogingEvent += info => { throw new InvalidOperationException("监听失败"); };
            w.Log("a1");
            w.Close();
            // The writer is closed, so the written bytes are read back from a fresh MemoryStream.
            var entries = new SimLogs(new StreamReader(new MemoryStream(ms.ToArray()), Encoding.UTF8)).ReadAll();
            // The listener's exception adds exactly one error entry after the normal one, and Log
            // itself returns without throwing.
            Assert.Equal(new[] { SimLogs.LOG_TYPE_NORMAL, SimLogs.LOG_TYPE_ERROR }, entries.ConvertAll(l => l.LogType).ToArray());
        }
    }
}
