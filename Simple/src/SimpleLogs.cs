/*
 * Writes and reads a plain-text log in which each entry holds a row counter, a timestamp, the
 * milliseconds since the previous entry, a type tag, the text and an end marker. A SimLogs
 * instance is opened for either reading or writing by its constructor. Every write path ends in
 * Log(type, log), which writes under a lock on the writer and then passes a LogInfo to event
 * subscribers. Reading gathers lines up to an end marker, then parses the block with a regex into
 * a LogInfo, and Close releases whichever stream was opened.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace Simple
{
    [Obsolete("旧版本被否决的日志操作。")]
    public class SimLogs
    {
        public const string LOG_TYPE_LOCAL = "Local";
        public const string LOG_TYPE_NORMAL = "Normal";
        public const string LOG_TYPE_SERVER = "Server";
        public const string LOG_TYPE_ERROR = "Error";


        /// <summary>
        /// Placeholders: {3} row, {0} time, {4} RT, {1} type, {2} text. Row 7 of type Error with RT
        /// 12 gives "7 - &lt;time&gt; - RT : 12", then "[Error] ---&gt;", the text, and the end
        /// marker, each on its own line.
        /// </summary>
        const string logFormat = "{3} - {0:yyyy-MM-dd HH:mm:ss.fff} - RT : {4}\r\n[{1}] --->\r\n{2}\r\n|=RunTimeLogsEnd=|";

        /// <summary>
        /// 写入异常信息
        /// </summary>
        /// <param name="er">异常对象</param>
        public void WriteLog(Exception er)
        {
            this.WriteLog(er.Message, er);
        }

        /// <summary>
        /// 写入异常信息
        /// </summary>
        /// <param name="er">异常对象</param>
        public void WriteLog(string title, Exception er)
        {
            // The content is the target method on one line followed by the stack trace. If both
            // are absent it is empty, and the next overload replaces it with a placeholder.
            this.WriteLog(title, (er.TargetSite != null ? er.TargetSite.ToString() + "\r\n":"") + (string.IsNullOrEmpty(er.StackTrace) ? "" : er.StackTrace));
        }

        public void WriteLog(string errorMsg, string errorContent)
        {
            this.WriteLog(errorMsg, errorContent, true);
        }

        /// <summary>
        /// Empty message or content are replaced by placeholders. With isDetail false, content is
        /// cut to its first 1500 characters; the default overload passes true, so nothing is cut.
        /// </summary>
        public void WriteLog(string errorMsg, string errorContent, bool isDetail)
        {
            errorMsg = string.IsNullOrEmpty(errorMsg) ? "[无错误描述]" : errorMsg;
            errorContent = string.IsNullOrEmpty(errorContent) ? "[无错误详细信息]" : errorContent;

            if (!isDetail && errorContent.Length > 1500)
            {
                errorContent = errorContent.Substring(0, 1500);
            }


            this.Log(LOG_TYPE_ERROR, errorMsg + "\r\n" + errorContent);
        }


        LogingEventHandler logingEvent;
        /// <summary>
        /// Lock-free accessors: each retries Combine/Remove until CompareExchange confirms no other
        /// thread changed the field between the read and the swap.
        /// </summary>
        public event LogingEventHandler LogingEvent
        {
            add
            {
                LogingEventHandler newEvent, oldEvent;
                do
                {
                    oldEvent = logingEvent;
                    newEvent = (LogingEventHandler)Delegate.Combine(oldEvent, value);
                } while (System.Threading.Interlocked.CompareExchange(ref logingEvent, newEvent, oldEvent) != oldEvent);
            }
            remove
            {
                LogingEventHandler newEvent, oldEvent;
                do
                {
                    oldEvent = logingEvent;
                    newEvent = (LogingEventHandler)Delegate.Remove(oldEvent, value);
                } while (System.Threading.Interlocked.CompareExchange(ref logingEvent, newEvent, oldEvent) != oldEvent);
            }
        }

        public void Log(string log)
        {
            this.Log(LOG_TYPE_NORMAL, log);
        }

        StreamReader reader;
        StreamWriter writer;
        LogsType logsType;

        long lastRow = 0;
        bool listenerFailed;
        /// <summary>
        /// Does nothing when the instance was opened for reading. The separator newline goes before
        /// every entry except this instance's first. So a session appended to an existing file
        /// starts on the same line as the previous end marker, which ReadLine splits apart.
        /// </summary>
        public void Log(string type, string log)
        {
            if (writer == null)
            {
                return;
            }
            lock (writer)
            {
                #region
                DateTime ts = DateTime.Now;
                // RT is the Milliseconds component of the time since the previous Log call
                // finished, so 1.5 s yields 500, not 1500.
                swlog.Stop();
                if (lastRow > 0)
                {
                    writer.Write("\r\n");
                }
                int rt = swlog.Elapsed.Milliseconds;

                //0:TIME
                //1:LogType
                //2:Log
                //3:Row
                //4:ProcTime
                if (!justEvent)
                {
                    writer.Write(logFormat, ts, type, log, ++lastRow, rt);
                }
                #endregion

                try
                {
                    if (logingEvent != null)
                    {
                        logingEvent(new LogInfo(lastRow, type, log, ts, rt));
                    }
                }
                catch (Exception er)
                {
                    // A throwing listener is logged as an error entry, which notifies listeners
                    // again; an exception from that notice is not logged, so the recursion ends.
                    if (!listenerFailed)
                    {
                        listenerFailed = true;
                        this.WriteLog(er);
                        listenerFailed = false;
                    }
                }

                // Restarting only after notification excludes the listeners' time from the next
                // entry's RT.
                swlog.Reset();
                swlog.Start();
            }
        }

        /// <summary>
        /// Setting this to true switches Log to notify listeners without writing entries.
        /// </summary>
        public bool JusrEvent
        {
            get { return justEvent; }
            set { justEvent = value; }
        }





        
        /// <summary>
        /// Groups: 1 row, 2 timestamp, 3 RT, 4 type, 5 text, taken lazily up to the first end
        /// marker. Types that contain non-letters or run past 20 characters do not match, so such
        /// entries are skipped.
        /// </summary>
        Regex reg = new Regex(@"(\d{1,9})\s?-\s?(\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3})\s?-\s?RT\s?:\s?(\d{1,10})\s{0,2}\[([A-Za-z]{1,20})\]\s?--->\s{0,2}([\w\W]+?)\s{1,2}\|=RunTimeLogsEnd=\|", RegexOptions.IgnoreCase);
        /// <summary>
        /// Used only to find where a block ends while lines are gathered.
        /// </summary>
        Regex endReg = new Regex(@"\|=RunTimeLogsEnd=\|");//匹配简单字符串会更好
        System.Diagnostics.Stopwatch swlog;
        PerformanceCounter cpu;
        bool justEvent;

        SimLogs() { }

        /// <summary>
        /// Read mode wraps a StreamReader. Any other mode makes an auto-flushing writer, so each
        /// entry reaches the stream as soon as Log writes it.
        /// </summary>
        public SimLogs(Stream s, LogsType logType, Encoding ec):this()
        {
            this.logsType = logType;
            if (logType == LogsType.Read)
            {
                reader = new StreamReader(s, ec);
            }
            else
            {
                writer = new StreamWriter(s, ec);
                writer.AutoFlush = true;
                swlog = new Stopwatch();
                swlog.Start();
                cpu = new PerformanceCounter("Processor", "% Processor Time", "_Total");//初始化CPU计数器
                cpu.MachineName = ".";
                cpu.NextValue();// 必须执行第一次
            }
        }

        /// <summary>
        /// Errors while creating the CPU counter are ignored here, so logging still works without
        /// it.
        /// </summary>
        public SimLogs(StreamWriter sw) : this()
        {
            writer = sw;
            this.logsType = LogsType.Wirte;
            swlog = new Stopwatch();
            swlog.Start();
            try
            {
                cpu = new PerformanceCounter("Processor", "% Processor Time", "_Total");//初始化CPU计数器
                cpu.MachineName = ".";
                cpu.NextValue();// 必须执行第一次
            }
            catch
            {}
        }

        public SimLogs(StreamReader sr):this()
        {
            reader = sr;
            this.logsType = LogsType.Read;
        }

        /// <summary>
        /// Reading opens an existing file; writing appends and creates the file if it is missing.
        /// FileShare.Read lets readers open the file while it is being written.
        /// </summary>
        public SimLogs(string filePath, LogsType logType, Encoding ec) : this(new FileStream(filePath, logType == LogsType.Read ? FileMode.Open : FileMode.Append, logType == LogsType.Read ? FileAccess.Read : FileAccess.Write, FileShare.Read), logType, ec) { }
        public SimLogs(string filePath, LogsType logType) : this(filePath, logType, Encoding.Default) { }
        public SimLogs(string filePath) : this(filePath, LogsType.Read, Encoding.Default) { }


        /// <summary>
        /// Text that followed an end marker on the same line; it is consumed first by the next
        /// ReadLine or ReadAll.
        /// </summary>
        string pending;

        /// <summary>
        /// Returns the next entry that parses, skipping blocks that fail to match, or null once the
        /// stream and pending text are exhausted. Lines are appended until one contains an end
        /// marker, so a block ends at the marker's line.
        /// </summary>
        public LogInfo ReadLine()
        {
            LogInfo info = null;
            while (true)
            {
                if (pending == null && reader.EndOfStream)
                {
                    break;
                }

                StringBuilder sb = new StringBuilder(0x400);
                string row = pending ?? reader.ReadLine();
                pending = null;
                while (row != null && !endReg.IsMatch(row))
                {
                    sb.AppendLine(row);
                    row = reader.ReadLine();
                }
                // A null row means the stream ended before a marker; the partial block is still
                // tried against the regex.
                if (row != null && row != "")
                {
                    // An appended session writes its first entry on the end marker's line; that
                    // text starts the next entry.
                    Match end = endReg.Match(row);
                    if (end.Success && end.Index + end.Length < row.Length)
                    {
                        pending = row.Substring(end.Index + end.Length);
                        row = row.Substring(0, end.Index + end.Length);
                    }
                    sb.Append(row);
                }

                // A block cut short by end of stream, or malformed, fails here and the loop moves
                // on to the next block.
                Match match = reg.Match(sb.ToString());
                if (match.Success)//匹配成功才解析。
                {
                    info = new LogInfo(long.Parse(match.Groups[1].Value), match.Groups[4].Value, match.Groups[5].Value, DateTime.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value));
                    break;
                }
            }
            return info;
        }

        /// <summary>
        /// Parses all text left after any earlier ReadLine calls, pending text first. Text between
        /// matches is ignored, and an empty list comes back at end of stream.
        /// </summary>
        public List<LogInfo> ReadAll()
        {
            List<LogInfo> li = new List<LogInfo>();
            if (pending != null || !reader.EndOfStream)
            {
                MatchCollection mc = reg.Matches(pending + reader.ReadToEnd());
                pending = null;
                int pc = mc.Count;
                for (int i = 0; i < pc; i++)
                {
                    Match match = mc[i];
                    LogInfo log = new LogInfo(long.Parse(match.Groups[1].Value), match.Groups[4].Value, match.Groups[5].Value, DateTime.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value));
                    li.Add(log);
                }
            }
            return li;
        }

        /// <summary>
        /// Flushes the writer before its stream is closed; any exception during closing is
        /// swallowed.
        /// </summary>
        public void Close()
        {
            try
            {
                if (reader != null)
                {
                    reader.BaseStream.Close();
                    reader.Close();
                    reader.Dispose();
                }
                if (writer != null)
                {
                    writer.Flush();
                    writer.BaseStream.Close();
                    writer.Close();
                    writer.Dispose();
                }
            }
            catch
            { }
        }
    }
    
    /// <summary>
    /// One parsed or just-written entry. Values are set once by the constructor and exposed
    /// read-only, and LogTimeSpan is the entry's RT in milliseconds.
    /// </summary>
    public class LogInfo
    {
        long row;
        string type;
        string log;
        DateTime time;
        int span;

        public long LogRow
        {
            get { return row; }
        }

        public string LogType
        {
            get { return type; }
        }

        public string LogText
        {
            get { return log; }
        }

        public DateTime Time
        {
            get { return time; }
        }

        public int LogTimeSpan
        {
            get { return span; }
        }

        public LogInfo(long rowPara, string typePara, string logPara, DateTime timePara, int spanPara)
        {
            this.row = rowPara;
            this.type = typePara;
            this.log = logPara;
            this.time = timePara;
            this.span = spanPara;
        }


    }
}
