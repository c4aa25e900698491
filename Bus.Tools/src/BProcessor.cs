/*
 * Runs one external program at a time, with no window and no shell, and passes its redirected
 * output and error lines to the OutputReceived and ErrorReceived events. The switches are bits of
 * one status number, and Start reads them, so they must be set before calling it. Start stops any
 * earlier process and registers the new PID in the static s_procs registry. OnExited and Stop
 * remove that entry, and ClearAll disposes every registered instance. In blocking mode Start
 * returns only after the process ends and Exited has been raised on the caller's thread; in async
 * mode Exited comes from the process's own exit notification.
 */
using Simple;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Bus.Tools
{
    /// <summary>
    /// 功能与<see cref="Process"/>相同，但仅保留重定向输入输出功能。
    /// </summary>
    public class BProcessor : IStatusble, IDisposable
    {
        /// <summary>
        /// Each switch is its own power of two, so all six share one number without overlap; a new
        /// switch needs the next free bit, 1 &lt;&lt; 6.
        /// </summary>
        private const int STUS_REDIRECT_OUT = 1;
        private const int STUS_REDIRECT_ERR = 1 << 1;
        private const int STUS_REDIRECT_IN = 1 << 2;
        private const int STUS_ASYNC_EXEC = 1 << 3;
        private const int STUS_AUTORESET_EVENTS = 1 << 4;
        private const int STUS_EXITED = 1 << 5;

        private Process m_workProc;
        /// <summary>
        /// PID of the latest started process. It is kept after Stop clears m_workProc because
        /// OnExited and Stop use it as the registry key.
        /// </summary>
        private int m_lastPID;

        /// <summary>
        /// 启用/禁用 <see cref="Process.StandardOutput"/> 的重定向功能。
        /// </summary>
        public bool RedirectStandardOutput
        {
            get { return this.GetStatus(STUS_REDIRECT_OUT); }
            set { this.SetStatus(STUS_REDIRECT_OUT, value); }
        }

        /// <summary>
        /// 启用/禁用 <see cref="Process.StandardError"/> 的重定向功能。
        /// </summary>
        public bool RedirectStandardError
        {
            get { return this.GetStatus(STUS_REDIRECT_ERR); }
            set { this.SetStatus(STUS_REDIRECT_ERR, value); }
        }

        /// <summary>
        /// 启用/禁用 <see cref="Process.StandardInput"/> 的重定向功能。
        /// </summary>
        public bool RedirectStandardInput
        {
            get { return this.GetStatus(STUS_REDIRECT_IN); }
            set { this.SetStatus(STUS_REDIRECT_IN, value); }
        }

        /// <summary>
        /// 启用/禁用异步执行，关闭时<see cref="Start(string)"/>会阻塞对应线程至结束。
        /// </summary>
        public bool AsyncExecute
        {
            get { return this.GetStatus(STUS_ASYNC_EXEC); }
            set { this.SetStatus(STUS_ASYNC_EXEC, value); }
        }

        /// <summary>
        /// 启用/禁用事件自动化，为true时，每次退出时会自动请空已写入的事件。
        /// </summary>
        public bool AutoResetEvents
        {
            get { return this.GetStatus(STUS_AUTORESET_EVENTS); }
            set { this.SetStatus(STUS_AUTORESET_EVENTS, value); }
        }

        /// <summary>
        /// 效果与 <see cref="Process.HasExited"/> 相同。
        /// </summary>
        public bool HasExited
        {
            get { return this.GetStatus(STUS_EXITED); }
            // This is a stored bit, not a live query of the process: Start clears it, and Kill,
            // the blocking path of Start and the async Exited handler set it.
            private set { this.SetStatus(STUS_EXITED, value); }
        }

        /// <summary>
        /// 当重定向目标接收到输出数据时触发。
        /// </summary>
        public event DataReceivedEventHandler OutputReceived;

        /// <summary>
        /// 当重定向目标接收到错误数据时触发。
        /// </summary>
        public event DataReceivedEventHandler ErrorReceived;

        /// <summary>
        /// 指示该处理器退出自身触发。
        /// </summary>
        public event EventHandler Exited;

        /// <summary>
        /// 获取或设置调用的文件名。该值必须在调用<see cref="Start(string)"/>时赋。
        /// </summary>
        public string ProcessFileName { get; set; }

        /// <summary>
        /// 获取或设置用于绑定额外信息的用户状态。
        /// </summary>
        public object UserState { get; set; }

        /// <summary>
        /// 实例化一个用于重定向控制台输出的实例。
        /// </summary>
        public BProcessor()
        {
            // Only output redirection starts on; error, input, async execution and auto reset
            // start off, so by default Start blocks.
            RedirectStandardOutput = true;
        }

        /// <summary>
        /// 实例化一个用于重定向控制台输出的实例。
        /// </summary>
        public BProcessor(string filename)
            : this()
        {
            ProcessFileName = filename;
        }

        /// <summary>
        /// 执行指定的文件，并重定向输出及错误到对应的事件。
        /// </summary>
        public void Start(string arguments)
        {
            // Stop kills and closes the process of an earlier Start, so one instance never drives
            // two processes.
            Stop();
            ProcessStartInfo pif = new ProcessStartInfo(ProcessFileName);
            pif.RedirectStandardInput = RedirectStandardInput;
            pif.RedirectStandardOutput = RedirectStandardOutput;
            pif.RedirectStandardError = RedirectStandardError;
            pif.UseShellExecute = false;
            pif.CreateNoWindow = true;
            pif.Arguments = arguments;
            m_workProc = new Process();
            m_workProc.StartInfo = pif;

            if (RedirectStandardOutput)
            {
                m_workProc.OutputDataReceived += m_workProc_OutputDataReceived;
            }
            if (RedirectStandardError)
            {
                m_workProc.ErrorDataReceived += m_workProc_ErrorDataReceived;
            }
            // Only async mode asks Process for its Exited notification; the blocking path raises
            // Exited itself after WaitForExit.
            if (this.AsyncExecute)
            {
                m_workProc.EnableRaisingEvents = true;
                m_workProc.Exited += m_workProc_Exited;
            }

            // Cleared before the process starts, so a fast exit already reported by the async
            // handler is not overwritten afterwards.
            HasExited = false;
            lock (s_procs)
            {
                // Started under the lock, so the Exited of a command that ends at once waits
                // until its PID is registered.
                m_workProc.Start();
                m_lastPID = m_workProc.Id;
                s_procs.Add(m_lastPID, this);
            }
            // Asynchronous line reading may begin only after Start; each line then reaches the
            // handlers attached above on another thread.
            if (RedirectStandardOutput)
            {
                m_workProc.BeginOutputReadLine();
            }
            if (RedirectStandardError)
            {
                m_workProc.BeginErrorReadLine();
            }

            if (!AsyncExecute)
            {
                m_workProc.WaitForExit();
                this.HasExited = true;
                this.OnExited(EventArgs.Empty);
            }
        }

        /// <summary>
        /// 快捷方法：等待最后启动的进程执行完毕。
        /// </summary>
        public void WaitForExit()
        {
            // Waits on the process itself rather than on the HasExited bit, sets neither the bit
            // nor Exited, and returns at once when there is no process.
            if (m_workProc != null)
            {
                if (!m_workProc.HasExited)
                {
                    m_workProc.WaitForExit();
                }
            }
        }

        /// <summary>
        /// 快捷方法：等待最后启动的进程在指定的时间（以毫秒为单位）内执行完毕。
        /// </summary>
        public bool WaitForExit(int milisec)
        {
            // Polls the HasExited bit every 5 ms, so it notices an exit only once Kill, the
            // blocking Start or the Exited handler has set the bit. With milisec 12 it sleeps
            // until 5, 10 and 15 ms, then returns false if the bit is still clear; with 0 or less
            // it still sleeps once.
            bool ret = true;
            int waited = 0;
            while (m_workProc != null && !this.HasExited)
            {
                Thread.Sleep(5);
                waited += 5;
                if (waited >= milisec && !this.HasExited)
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// 快捷方法，杀死最后一个进程。
        /// </summary>
        public void Kill()
        {
            // The asynchronous reads are cancelled before the kill so no more lines are delivered
            // once the bit is set here; this method raises no Exited itself.
            if (m_workProc != null)
            {
                if (!m_workProc.HasExited)
                {
                    if (RedirectStandardOutput)
                        m_workProc.CancelOutputRead();
                    if (RedirectStandardError)
                        m_workProc.CancelErrorRead();
                    m_workProc.Kill();
                    this.HasExited = true;
                }
            }
        }

        /// <summary>
        /// 引发<see cref="Exited"/>事件。
        /// </summary>
        /// <param name="e"><see cref="Exited"/>事件的参数。</param>
        protected void OnExited(EventArgs e)
        {
            // The registry entry goes first and the Exited subscribers run next; only then are the
            // output and error events cleared when AutoResetEvents is on. Exited subscribers are
            // never cleared.
            lock (s_procs)
            {
                s_procs.Remove(m_lastPID);
            }
            if (Exited != null)
            {
                Exited(this, e);
            }
            if (AutoResetEvents)
            {
                ResetEvent();
            }
        }

        /// <summary>
        /// Called by Process on another thread, in async mode only; the bit is set before Exited is
        /// raised.
        /// </summary>
        private void m_workProc_Exited(object sender, EventArgs e)
        {
            this.HasExited = true;
            OnExited(e);
        }

        /// <summary>
        /// An exception from an ErrorReceived subscriber is swallowed and stops the whole process.
        /// Subscribers also get a last call with null Data when the stream closes.
        /// </summary>
        private void m_workProc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                if (ErrorReceived != null)
                {
                    ErrorReceived(this, e);
                }
            }
            catch
            {
                this.Stop();
            }
        }

        /// <summary>
        /// Same rule for OutputReceived subscribers: a throwing one ends the process through Stop.
        /// </summary>
        private void m_workProc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                if (OutputReceived != null)
                {
                    OutputReceived(this, e);
                }
            }
            catch
            {
                this.Stop();
            }
        }

        /// <summary>
        /// 写入文本到进程StandardInput的指定位置。
        /// </summary>
        public void Write(string text)
        {
            // Requires RedirectStandardInput to have been on at Start, or Process.StandardInput
            // throws InvalidOperationException; does nothing without a running process.
            if (m_workProc != null)
            {
                if (!m_workProc.HasExited)
                {
                    m_workProc.StandardInput.Write(text);
                }
            }
        }

        /// <summary>
        /// 写入文本行到进程StandardInput的指定位置。
        /// </summary>
        public void WriteLine(string text)
        {
            if (m_workProc != null)
            {
                if (!m_workProc.HasExited)
                {
                    m_workProc.StandardInput.WriteLine(text);
                }
            }
        }

        /// <summary>
        /// 清除所有输出、错误事件。
        /// </summary>
        public void ResetEvent()
        {
            // Exited subscribers are left in place.
            OutputReceived = null;
            ErrorReceived = null;
        }

        /// <summary>
        /// 终止并释放当前进程工作实例。
        /// </summary>
        public void Stop()
        {
            // Errors from Kill or Close are swallowed, so the field and the registry entry are
            // still cleared afterwards.
            if (m_workProc != null)
            {
                try
                {
                    if (!m_workProc.HasExited)
                    {
                        m_workProc.Kill();
                    }
                    m_workProc.Close();
                    GC.Collect();
                }
                catch
                {
                }
                m_workProc = null;
                // A closed process raises no Exited, so its PID is taken out of the registry here.
                lock (s_procs)
                {
                    BProcessor p;
                    // Removed only while the entry still points to this instance, so another
                    // instance registered under the same PID keeps its entry.
                    if (s_procs.TryGetValue(m_lastPID, out p) && p == this)
                        s_procs.Remove(m_lastPID);
                }
            }
        }

        /// <summary>
        /// 获取当前<see cref="m_workProc"/>的ID。
        /// </summary>
        public int GetProcessID()
        {
            // -1 means there is no running process.
            if (m_workProc != null)
            {
                if (!m_workProc.HasExited)
                {
                    return m_workProc.Id;
                }
            }
            return -1;
        }

        #region IStatusble 成员

        int IStatusble.StatusNumber { get; set; }
        #endregion

        #region IDisposable 成员

        /// <summary>
        /// 停止当前任务并且释放所有事件。
        /// </summary>
        public void Dispose()
        {
            // Output and error events are cleared after the stop; Exited subscribers stay.
            this.Stop();
            this.ResetEvent();
        }

        #endregion

        /// <summary>
        /// Registry of started processes by PID, shared by all instances and guarded by locking the
        /// dictionary itself in Start, OnExited, Stop and ClearAll.
        /// </summary>
        private static Dictionary<int, BProcessor> s_procs = new Dictionary<int, BProcessor>();

        /// <summary>
        /// 清除所有进程并从列表中移除。
        /// </summary>
        public static void ClearAll()
        {
            // Dispose calls Stop, which takes this lock again on the same thread; Monitor is
            // reentrant, so that does not block.
            lock (s_procs)
            {
                if (s_procs.Count > 0)
                {
                    // Dispose may raise Exited on this thread (a killed process not yet reported),
                    // which removes its entry, so the loop runs over a copy. The whole registry is
                    // cleared afterwards.
                    foreach (var p in new List<KeyValuePair<int, BProcessor>>(s_procs))
                    {
                        p.Value.Dispose();
                    }
                    s_procs.Clear();
                }
            }
        }
    }
}
