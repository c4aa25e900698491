/*
 * Appends error entries to a per-day file under Logs in the program directory. All public
 * overloads funnel into one private writer, which holds a process-wide lock, creates the
 * directory, opens the file for appending and hands the writer to SimLogs. Any failure while
 * writing is swallowed.
 */
using System;
using System.IO;
using System.Text;

namespace Simple
{
    /// <summary>
    /// 程序的错误日志：通过“SimLogs”把错误写入程序目录下 Logs 中当天的日志文件。
    /// </summary>
    public static class Simlog
    {
        static readonly object s_lock = new object();

        /// <summary>
        /// 获取当天的错误日志文件路径。
        /// </summary>
        public static string LogFile
        {
            get
            {
                // The date part uses the local time of each call, so entries written after
                // midnight go to the next day's file.
                return string.Format("{0}Logs{1}Error_{2:yyyyMMdd}.log", Pather.DomainPath, Path.DirectorySeparatorChar, DateTime.Now);
            }
        }

        /// <summary>
        /// 记录一个异常。
        /// </summary>
        /// <param name="ex">异常对象。</param>
        /// <param name="text">错误描述。</param>
        /// <param name="isDetail">是否记录完整的详细信息，false 时详细信息最多 1500 字。</param>
        public static void TraceError(Exception ex, string text, bool isDetail)
        {
            // A null exception passes a null detail through to the writer.
            TraceError(text, ex == null ? null : ex.ToString(), isDetail);
        }

        /// <summary>
        /// 记录一个异常。
        /// </summary>
        /// <param name="msg">错误描述。</param>
        /// <param name="ex">异常对象。</param>
        public static void TraceError(string msg, Exception ex)
        {
            // This overload and the string-detail overload always record the full details.
            TraceError(ex, msg, true);
        }

        /// <summary>
        /// 记录一条错误信息。
        /// </summary>
        /// <param name="msg">错误描述。</param>
        /// <param name="detail">详细信息。</param>
        public static void TraceError(string msg, string detail)
        {
            TraceError(msg, detail, true);
        }

        static void TraceError(string msg, string detail, bool isDetail)
        {
            // 日志只是辅助信息，写入失败不影响调用者。
            try
            {
                // The lock serializes writers within this process. FileShare.ReadWrite still lets
                // other readers and writers open the file while an entry is being appended.
                lock (s_lock)
                {
                    string file = LogFile;
                    // CreateDirectory does nothing when Logs already exists, so it is safe to call
                    // on every entry.
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    using (FileStream fs = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    {
                        // UTF-8 without a byte-order mark keeps each appended chunk free of a BOM
                        // in the middle of the file. AutoFlush pushes every write through to the
                        // stream right away.
                        StreamWriter sw = new StreamWriter(fs, new UTF8Encoding(false));
                        sw.AutoFlush = true;
                        SimLogs log = new SimLogs(sw);
                        log.WriteLog(msg, detail, isDetail);
                        log.Close();
                    }
                }
            }
            catch
            {
            }
        }
    }
}
