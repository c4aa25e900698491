/*
 * Builds exceptions that carry a caller-chosen error code and, optionally, help text, a help link
 * and a formatted dump of the failing method's arguments, and it turns such exceptions back into
 * text. Every NewException overload forwards to the seven-argument version. That version appends
 * method and argument details to the message and stores the extra values in Exception.Data under
 * the public key constants. The extension methods read those same keys: ToErrText walks the whole
 * inner-exception chain for logging, ToTipMessage shows only the code, message and help text of
 * the outermost exception, and SetData writes or removes any key, including the garden and class
 * keys that ToErrText prints but NewException never sets.
 */
namespace Simple
{
    using System;
    using System.Reflection;
    using System.Text;

    #region 错误信息生成接口

    /// <summary>
    /// 错误信息生成接口
    /// </summary>
    public static class ErrBuilder
    {
        /// <summary>
        /// 错误代码关键字
        /// </summary>
        public const string KEY_EER_CODE = "ErrCode";

        /// <summary>
        /// 参数信息关键字
        /// </summary>
        public const string KEY_PARM_INFO = "ParmInfo";

        /// <summary>
        /// 帮助文本关键字
        /// </summary>
        public const string KEY_HELP_MSG = "HelpMsg";

        /// <summary>
        /// 帮助链接关键字
        /// </summary>
        public const string KEY_HELP_LINK = "HelpLink";

        /// <summary>
        /// 错误参数关键字
        /// </summary>
        public const string KEY_PARM_VAL = "ParmValue";

        /// <summary>
        /// 园 编码关键字
        /// </summary>
        public const string KEY_INFO_GID = "GardenID";

        /// <summary>
        /// 班级编码关键字
        /// </summary>
        public const string KEY_INFO_CID = "ClassID";

        #region NewException

        /// <summary>
        /// 创建一个异常
        /// </summary>
        /// <param name="errCode">错误代码</param>
        /// <param name="errMsg">错误消息</param>
        /// <returns></returns>
        public static Exception NewException(string errCode, string errMsg)
        {
            // With every optional part null, the call binds to the seven-parameter overload in its
            // normal form, and the result carries only the message and the ErrCode entry.
            return NewException(errCode, errMsg, null, null, null, null, null);
        }

        /// <summary>
        /// 创建一个异常
        /// </summary>
        /// <param name="errCode">错误代码</param>
        /// <param name="errMsg">错误消息</param>
        /// <param name="innerException">上一级异常</param>
        /// <param name="args">执行异常的所有参数</param>
        /// <returns></returns>
        public static Exception NewException(string errCode, string errMsg, Exception innerException, params object[] args)
        {
            // The inner exception's TargetSite is used as the failing method, so args are matched
            // against the parameters of the method that threw it; with no inner exception, no
            // method line or argument dump is written.
            return NewException(errCode, errMsg, null, null, innerException, innerException == null ? null : innerException.TargetSite, args);
        }

        /// <summary>
        /// 创建一个异常
        /// </summary>
        /// <param name="errCode">错误代码</param>
        /// <param name="errMsg">错误消息</param>
        /// <param name="mInfo">出错的方法</param>
        /// <param name="args">执行异常的所有参数</param>
        /// <returns></returns>
        public static Exception NewException(string errCode, string errMsg, MethodInfo mInfo, params object[] args)
        {
            // MethodInfo is a MethodBase, so this reaches the full overload with no help text and
            // no inner exception.
            return NewException(errCode, errMsg, null, null, null, mInfo, args);
        }

        /// <summary>
        /// 创建一个异常
        /// </summary>
        /// <param name="errCode">错误代码</param>
        /// <param name="errMsg">错误消息</param>
        /// <param name="hlpMsg">帮助文本消息</param>
        /// <returns></returns>
        public static Exception NewException(string errCode, string errMsg, string hlpMsg)
        {
            return NewException(errCode, errMsg, hlpMsg, null, null, null, null);
        }

        /// <summary>
        /// 创建一个异常
        /// </summary>
        /// <param name="errCode">错误代码</param>
        /// <param name="errMsg">错误消息</param>
        /// <param name="hlpMsg">帮助文本消息</param>
        /// <param name="hlpLink">帮助链接</param>
        /// <returns></returns>
        public static Exception NewException(string errCode, string errMsg, string hlpMsg,
            string hlpLink)
        {
            return NewException(errCode, errMsg, hlpMsg, hlpLink, null, null, null);
        }

        /// <summary>
        /// 创建一个异常
        /// </summary>
        /// <param name="errCode">错误代码</param>
        /// <param name="errMsg">错误消息</param>
        /// <param name="hlpMsg">帮助文本消息</param>
        /// <param name="hlpLink">帮助链接</param>
        /// <param name="innerException">源异常</param>
        /// <returns></returns>
        public static Exception NewException(string errCode, string errMsg, string hlpMsg,
            string hlpLink, Exception innerException)
        {
            // Here args is null, so even when TargetSite is known only the method line is added,
            // not any parameter values.
            return NewException(errCode, errMsg, hlpMsg, hlpLink, innerException, innerException == null ? null : innerException.TargetSite, null);
        }

        /// <summary>
        /// 创建一个异常
        /// </summary>
        /// <param name="errCode">错误代码</param>
        /// <param name="errMsg">错误消息</param>
        /// <param name="innerException">上一级异常</param>
        /// <param name="mInfo">出错的方法</param>
        /// <param name="args">执行异常的所有参数</param>
        /// <returns></returns>
        public static Exception NewException(string errCode, string errMsg, Exception innerException, MethodBase mInfo, params object[] args)
        {
            // The caller names the method explicitly, which lets args be described against a
            // method other than the inner exception's TargetSite.
            return NewException(errCode, errMsg, null, null, innerException, mInfo, args);
        }

        #endregion NewException

        /// <summary>
        /// 生成异常
        /// </summary>
        /// <returns>异常对象</returns>
        public static Exception NewException(
            string errCode, string errMsg, string hlpMsg, string hlpLink, Exception innerException, MethodBase mInfo, params object[] args)
        {
            // ex stays null until the try block completes; if it fails, the catch block decides
            // what is returned instead.
            Exception ex = null;
            // The builder starts with errMsg and every detail is appended after it, so a
            // successfully built message always begins with the caller's text.
            StringBuilder sb = new StringBuilder(errMsg);
            // errParm holds only the per-parameter lines so they can be stored separately under
            // ParmInfo; it stays null when the argument count does not match the parameter count.
            string errParm = null;
            try
            {
                if (mInfo != null)
                {
                    sb.AppendFormat("\r\n方法：[{0}] --> [{1}]", mInfo.DeclaringType.Name, mInfo.ToString());
                    ParameterInfo[] pInfos = mInfo.GetParameters();
                    // Named parameter lines need exactly one value per declared parameter.
                    // Example: for Save(int id, string name) with args {3, null} the lines are
                    // "System.Int32:id = {3}" and "System.String:name = {null}", each ending in
                    // CRLF; a count mismatch falls through to the numbered listing.
                    if (args != null && pInfos.Length.Equals(args.Length))
                    {
                        // Recording the length before the loop lets the Substring below cut out
                        // just the parameter lines from the full message.
                        int errParmStartPosition = sb.Length;
                        foreach (ParameterInfo pInfo in pInfos)
                        {
                            // args is indexed by each parameter's Position, and a null argument is
                            // written as the word null.
                            sb.AppendFormat("{0}:{1} = {{{2}}}\r\n", pInfo.ParameterType.FullName,
                                pInfo.Name, args[pInfo.Position] == null ? "null" : args[pInfo.Position].ToString());
                        }
                        errParm = sb.ToString().Substring(errParmStartPosition);
                    }
                    else if (args != null && args.Length > 0)
                    {
                        sb.Append(Environment.NewLine + "{");
                        // The loop has no increment clause; i advances inside the call below.
                        for (int i = 0; i < args.Length; )
                        {
                            // C# evaluates arguments left to right, so args[i] is read before ++i
                            // runs, which makes the labels one-based: args {"a", 5} produce labels
                            // built from 1 and 2, each value wrapped in braces.
                            sb.AppendFormat("参数{1}：{{{0}}}\r\n", args[i], TextEncoder.GetFullWidth(++i));
                        }
                        sb.Append("}");
                    }
                }
                if (innerException != null)
                {
                    // Only the inner exception's own Message is appended; deeper levels stay
                    // reachable through InnerException.
                    sb.AppendFormat("\r\n源错误信息-->{0}\r\n", innerException.Message);
                }

                // Passing innerException keeps the chain that ToErrText later walks.
                ex = innerException == null ? new Exception(sb.ToString()) : new Exception(sb.ToString(), innerException);

                // The Data dictionary of a new exception is empty, so this Add cannot meet a
                // duplicate key, and the code is stored on every exception this method builds
                // successfully.
                ex.Data.Add(KEY_EER_CODE, errCode);
                // Empty optional values are not stored, so the matching Get methods return
                // string.Empty for them.
                if (!string.IsNullOrEmpty(errParm))
                {
                    ex.Data.Add(KEY_PARM_INFO, errParm);
                }
                if (!string.IsNullOrEmpty(hlpMsg))
                {
                    ex.Data.Add(KEY_HELP_MSG, hlpMsg);
                }
                if (!string.IsNullOrEmpty(hlpLink))
                {
                    // The assignment expression sets the exception's HelpLink property and yields
                    // the same value for the HelpLink Data entry.
                    ex.Data.Add(KEY_HELP_LINK, ex.HelpLink = hlpLink);
                }
            }
            catch (Exception subEx)
            {
                // Any failure while formatting or filling Data lands here; the builder is cleared
                // and reused for a log text made of the failure's message, errMsg and every
                // message down the inner chain.
                sb.Remove(0, sb.Length);
                sb.AppendLine(subEx.Message);
                sb.AppendLine(errMsg);
                Exception sourceEx = innerException;
                while (sourceEx != null)
                {
                    sb.AppendLine(sourceEx.Message);
                    sourceEx = sourceEx.InnerException;
                }
                // The failure text is handed to Simlog.TraceError before a fallback exception is
                // chosen.
                Simlog.TraceError(subEx, sb.ToString(), true);
                // When building fails, the caller receives the original inner exception instead of
                // a new one; without one, a plain exception with the caller's message and code.
                ex = innerException;
                if (ex == null)
                {
                    ex = new Exception(errMsg);
                    // The fallback exception still carries ErrCode, so GetErrCode and ToTipMessage
                    // keep working on it.
                    ex.Data.Add(KEY_EER_CODE, errCode);
                }
            }
            return ex;
        }

        /// <summary>
        /// 异常对象编码为文本
        /// </summary>
        /// <param name="ex">异常对象</param>
        /// <returns></returns>
        public static string ToErrText(this Exception ex)
        {
            // Builds one log block for the whole chain, framed by start and end marker lines.
            StringBuilder errorMsg = new StringBuilder();
            Exception exTemp = ex;
            errorMsg.AppendFormat("{0}一段错误的捕捉从这里开始========>>>{0}", Environment.NewLine);
            // exLevel is incremented before it is printed, so the first inner exception is
            // labelled level 2 and the outermost gets no level line.
            int exLevel = 1;
            while(exTemp != null)
            {
                // Equals tells the outermost exception apart from its inner ones; for Exception
                // without an override this is reference equality.
                if (!exTemp.Equals(ex))
                {
                    errorMsg.AppendFormat("这是异常嵌套的第{0}级----↓-↓-↓" + Environment.NewLine,
                        TextEncoder.GetFullWidth((++exLevel).ToString()));
                }
                // GardenID and ClassID are only read here; they appear when a caller has stored
                // them, for example through SetData.
                if (exTemp.Data.Contains(KEY_INFO_GID))
                {
                    errorMsg.AppendFormat("园ID : {0}{1}", exTemp.Data[KEY_INFO_GID],
                        Environment.NewLine);
                }
                if (exTemp.Data.Contains(KEY_INFO_CID))
                {
                    errorMsg.AppendFormat("班级ID : {0}{1}", exTemp.Data[KEY_INFO_CID],
                        Environment.NewLine);
                }
                if (exTemp.Data.Contains(KEY_EER_CODE))
                {
                    errorMsg.AppendFormat("错误代码 : {0}{1}", exTemp.Data[KEY_EER_CODE],
                        Environment.NewLine);
                }
                errorMsg.AppendLine(exTemp.Message);
                if (exTemp.Data.Contains(KEY_HELP_MSG) && exTemp.Data[KEY_HELP_MSG] != null)
                {
                    errorMsg.AppendFormat("帮助信息：\r\n{0}{1}", exTemp.Data[KEY_HELP_MSG],
                        Environment.NewLine);
                }
                if (exTemp.Data.Contains(KEY_HELP_LINK) && exTemp.Data[KEY_HELP_LINK] != null)
                {
                    errorMsg.AppendFormat("帮助链接：\r\n{0}{1}", exTemp.Data[KEY_HELP_LINK],
                        Environment.NewLine);
                }
                // ParmInfo already holds CRLF-terminated lines from NewException, so it is
                // appended as it is.
                if (exTemp.Data.Contains(KEY_PARM_INFO) && exTemp.Data[KEY_PARM_INFO] != null)
                {
                    errorMsg.AppendLine(exTemp.Data[KEY_PARM_INFO].ToString());
                }
                // ParmValue is never written by NewException; it is printed in braces only when
                // some caller has stored it.
                if (exTemp.Data.Contains(KEY_PARM_VAL) && exTemp.Data[KEY_PARM_VAL] != null)
                {
                    errorMsg.AppendFormat("错误参数 : {{{0}}}{1}", exTemp.Data[KEY_PARM_VAL],
                        Environment.NewLine);
                }
                // StackTrace is null for an exception that was created but never thrown, so the
                // section is skipped for those.
                if (exTemp.StackTrace != null)
                {
                    errorMsg.AppendFormat("\r\n栈信息：\r\n{0}{1}", exTemp.StackTrace, Environment.NewLine);
                }
                // Stepping to InnerException on each pass ends the loop after the innermost
                // exception.
                exTemp = exTemp.InnerException;
            }
            errorMsg.AppendFormat("一段错误的捕捉从这里终结<<<========{0}", Environment.NewLine);
            return errorMsg.ToString();
        }

        /// <summary>
        /// 获取错误代码
        /// </summary>
        /// <param name="ex">异常对象</param>
        /// <returns></returns>
        public static string GetErrCode(this Exception ex)
        {
            // Returns string.Empty rather than null when no code was stored, so callers can test
            // the result with string.IsNullOrEmpty.
            if (ex.Data.Contains(KEY_EER_CODE))
            {
                return ex.Data[KEY_EER_CODE].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取帮助文本消息
        /// </summary>
        /// <param name="ex">异常对象</param>
        /// <returns></returns>
        public static string GetHelpMessage(this Exception ex)
        {
            // Same lookup as GetErrCode but for the HelpMsg key, which NewException stores only
            // when the help text is non-empty.
            if (ex.Data.Contains(KEY_HELP_MSG))
            {
                return ex.Data[KEY_HELP_MSG].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// 异常对象端自动化规划处理后适用于用户显示的错误信息
        /// </summary>
        /// <param name="ex">异常对象</param>
        /// <returns></returns>
        public static string ToTipMessage(this Exception ex)
        {
            // Uses only the outermost exception, with no stack trace, parameter dump or inner
            // messages. Example: code E01, message Save failed and help Retry give the code line,
            // a blank line, the message, then the help line.
            StringBuilder returnMsg = new StringBuilder();
            if (!string.IsNullOrEmpty(GetErrCode(ex)))
            {
                returnMsg.AppendFormat("错误代码：{0}\r\n\r\n", GetErrCode(ex));
            }
            returnMsg.AppendLine(ex.Message);
            if (!string.IsNullOrEmpty(GetHelpMessage(ex)))
            {
                returnMsg.AppendFormat("\r\n帮助提示：{0}\r\n", GetHelpMessage(ex));
            }
            return returnMsg.ToString();
        }

        /// <summary>
        /// 获取帮助链接
        /// </summary>
        /// <param name="ex">异常对象</param>
        /// <returns></returns>
        public static string GetHelpLink(this Exception ex)
        {
            // Reads the Data entry, not the HelpLink property, so a link set only through the
            // property is not returned here.
            if (ex.Data.Contains(KEY_HELP_LINK))
            {
                return ex.Data[KEY_HELP_LINK].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// 异常对象添加(更新)键
        /// </summary>
        /// <param name="ex">异常对象</param>
        /// <param name="keyName">要添加的键名</param>
        /// <param name="data">键对应的数据，如果为空，则移除此健</param>
        public static void SetData(this Exception ex, string keyName, string data)
        {
            // Null or empty data removes the key, so SetData can clear an entry and never stores
            // an empty value.
            if (string.IsNullOrEmpty(data))
            {
                if (ex.Data.Contains(keyName))
                    ex.Data.Remove(keyName);
            }
            else
            {
                // The Contains check chooses between overwriting and adding, because Data.Add
                // throws when the key already exists.
                if (ex.Data.Contains(keyName))
                    ex.Data[keyName] = data;
                else
                    ex.Data.Add(keyName, data);    
            }
        }
    }

    #endregion 错误信息生成接口
}
