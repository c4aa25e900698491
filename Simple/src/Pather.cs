/*
 * Builds the program's paths from AppDomain.BaseDirectory and always adds a trailing separator.
 * The Temp directory is created whenever it is found missing, and the user database path can be
 * overridden.
 */
using System;
using System.IO;

namespace Simple
{
    /// <summary>
    /// 程序使用的路径。所有目录路径都以目录分隔符结尾。
    /// </summary>
    public static class Pather
    {
        /// <summary>
        /// Stays null until UserDBFile is set; while null, the getter falls back to user.db in the
        /// program directory.
        /// </summary>
        static string s_userDBFile;

        /// <summary>
        /// 获取程序所在的目录。
        /// </summary>
        public static string DomainPath
        {
            get { return WithSeparator(AppDomain.CurrentDomain.BaseDirectory); }
        }

        /// <summary>
        /// 获取程序的临时文件目录（程序目录下的 Temp，不存在时创建）。
        /// </summary>
        public static string TempPath
        {
            get
            {
                // The existence check and the creation run on every read of TempPath, so a Temp
                // directory deleted while the program runs is recreated on the next access.
                string path = DomainPath + "Temp" + Path.DirectorySeparatorChar;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        /// <summary>
        /// 获取或设置当前用户的本地数据库文件，默认为程序目录下的 user.db。
        /// </summary>
        public static string UserDBFile
        {
            // Setting null restores the default. A value that is set is returned exactly as given.
            get { return s_userDBFile ?? DomainPath + "user.db"; }
            set { s_userDBFile = value; }
        }

        static string WithSeparator(string path)
        {
            // Accepts either the platform separator or a backslash as already terminated.
            // "/opt/app" becomes "/opt/app/", while a path already ending in '\' is left unchanged
            // on any platform.
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) || path.EndsWith("\\")
                ? path : path + Path.DirectorySeparatorChar;
        }
    }
}
