/*
 * Runs real programs under BProcessor, so it needs /bin/sh, /usr/bin/head and /bin/cat to be
 * present. A synchronous Start returns after the process exits, with its output and error lines
 * already delivered through events. With AsyncExecute, Start returns at once and the test waits on
 * Exited or WaitForExit. The tests also cover Kill, the static ClearAll cleanup, Stop taking a
 * process out of that cleanup, and the exception thrown for a missing program.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Bus.Tools;
using Xunit;

namespace Tests.Tools
{
    /// <summary>T6：BProcessor 运行真实程序：输出与错误事件、写入输入、退出事件、Kill。</summary>
    public class BProcessorTests
    {
        [Fact]
        public void Sync_OutputAndError()
        {
            var outs = new List<string>();
            var errs = new List<string>();
            int exited = 0;
            using (var bp = new BProcessor("/bin/sh") { RedirectStandardError = true })
            {
                // Null Data marks the end of a stream and is skipped. The lock guards the list
                // against events raised on other threads.
                bp.OutputReceived += (s, e) => { if (e.Data != null) lock (outs) outs.Add(e.Data); };
                bp.ErrorReceived += (s, e) => { if (e.Data != null) lock (errs) errs.Add(e.Data); };
                bp.Exited += (s, e) => exited++;
                // The argument string is passed as a whole, so the quoted script reaches sh -c
                // intact.
                bp.Start("-c \"echo 一; echo 二; echo 坏 >&2\"");

                // In synchronous mode, every output and error line and the Exited event have all
                // been raised by the time Start returns.
                Assert.True(bp.HasExited);
                Assert.Equal(1, exited);
                Assert.Equal(new[] { "一", "二" }, outs);
                Assert.Equal(new[] { "坏" }, errs);
            }
        }

        [Fact]
        public void Async_InputExitedAndKill()
        {
            var got = new List<string>();
            var exited = new ManualResetEvent(false);
            using (var head = new BProcessor("/usr/bin/head") { AsyncExecute = true, RedirectStandardInput = true })
            {
                head.OutputReceived += (s, e) => { if (e.Data != null) lock (got) got.Add(e.Data); };
                head.Exited += (s, e) => exited.Set();
                head.Start("-n 1");
                // Write followed by WriteLine forms one input line, so head -n 1 prints it and
                // exits.
                head.Write("你");
                head.WriteLine("好");
                Assert.True(exited.WaitOne(5000));
                Assert.True(head.WaitForExit(1000));
                // Output events may still arrive after exit, so a short pause comes before the
                // check.
                Thread.Sleep(200);
                Assert.Equal(new[] { "你好" }, got);
            }

            var cat = new BProcessor("/bin/cat") { AsyncExecute = true, RedirectStandardInput = true };
            cat.Start("");
            Assert.True(cat.GetProcessID() > 0);
            // cat keeps waiting for input, so it is still running after 300 ms.
            Assert.False(cat.WaitForExit(300));
            cat.Kill();
            Assert.True(cat.HasExited);
            // After ClearAll, GetProcessID on the killed process gives -1.
            BProcessor.ClearAll();
            Assert.Equal(-1, cat.GetProcessID());
        }

        [Fact]
        public void Stopped_NoLongerRegistered()
        {
            // 停止仍在运行的异步进程后不再登记：之后的 ClearAll 不再释放它、清掉它的事件
            var got = new List<string>();
            using (var bp = new BProcessor("/bin/sh") { AsyncExecute = true })
            {
                bp.OutputReceived += (s, e) => { if (e.Data != null) lock (got) got.Add(e.Data); };
                bp.Start("-c \"sleep 10\"");
                // Stopping the running async process takes it out of ClearAll's reach, so bp and
                // its OutputReceived handler survive the next call.
                bp.Stop();
                BProcessor.ClearAll();
                // The same BProcessor is reused synchronously; the echo reaching got proves the
                // handler was not cleared.
                bp.AsyncExecute = false;
                bp.Start("-c \"echo 好\"");
                Assert.Equal(new[] { "好" }, got);
            }
        }

        [Fact]
        public void MissingProgram_Throws()
        {
            using (var bp = new BProcessor("/no/such/program"))
                Assert.ThrowsAny<Win32Exception>(() => bp.Start(""));
        }
    }
}
