/*
 * Loads a program configuration from an XML file: set elements directly under the root become
 * AppSettings, and every other child element becomes a group of set entries, optionally
 * case-insensitive. Database settings are kept apart in an SQLite file and wrapped in a DbSettings
 * created on first access. Two shared instances exist: Default, built once from set.config in the
 * domain path and the main database, and User, which has no XML file and is rebuilt whenever the
 * user database path changes. Save writes the in-memory XML root back to the file it came from.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Simple.DB;

namespace Simple.Config
{
    /// <summary>
    /// 程序的配置：配置文件（默认为程序目录下的 set.config）中根元素下的 &lt;set key value/&gt; 为应用设置，
    /// 其它子元素为配置分组（分组内同样是 &lt;set key value/&gt;）；数据库配置保存在 SQLite 数据库中。
    /// </summary>
    public class AppConfig
    {
        const string SET_NODE = "set";
        const string SET_KEY = "key";
        const string SET_VALUE = "value";

        /// <summary>
        /// Guards both shared instances; the Default getter and setter and the User getter all take
        /// it.
        /// </summary>
        static readonly object s_lock = new object();
        static AppConfig s_default;
        static AppConfig s_user;

        string _file;
        string _dbFile;
        XElement _root;
        SettingsCollection _appSettings;
        SettingsGroup _groups;
        DbSettings _dbSettings;

        #region 静态成员

        /// <summary>
        /// 获取或设置程序的默认配置；首次读取时从程序目录下的 set.config 和主数据库加载。
        /// </summary>
        public static AppConfig Default
        {
            get
            {
                lock (s_lock)
                {
                    if (s_default == null)
                    {
                        // Built only on the first read and then cached until replaced through the
                        // setter.
                        s_default = new AppConfig(Pather.DomainPath + "set.config", SQLiter.MainDBFile);
                    }
                    return s_default;
                }
            }
            set
            {
                lock (s_lock)
                {
                    s_default = value;
                }
            }
        }

        /// <summary>
        /// 获取当前用户的配置，其数据库配置保存在“Pather.UserDBFile”中。
        /// </summary>
        public static AppConfig User
        {
            get
            {
                lock (s_lock)
                {
                    // The path is made absolute and compared case-insensitively, so the same file
                    // reuses the cached instance while a different user database file builds a new
                    // one.
                    string file = Path.GetFullPath(Pather.UserDBFile);
                    if (s_user == null || !string.Equals(s_user._dbFile, file, StringComparison.OrdinalIgnoreCase))
                    {
                        s_user = new AppConfig(null, file);
                    }
                    return s_user;
                }
            }
        }

        /// <summary>
        /// 获取默认配置的应用设置。
        /// </summary>
        public static SettingsCollection DefaultAppSettings
        {
            get { return Default.AppSettings; }
        }

        /// <summary>
        /// 获取默认配置的配置分组。
        /// </summary>
        public static SettingsGroup DefaultGroups
        {
            get { return Default.Groups; }
        }

        /// <summary>
        /// 获取默认配置的字符集。
        /// </summary>
        public static Encoding DefaultCharSet
        {
            get { return Default.CharSet; }
        }

        /// <summary>
        /// 获取默认配置中 SQL Server 主数据库的连接字符串（应用设置 MainConnString）。
        /// </summary>
        public static string DefaultMainConnString
        {
            get { return Default.AppSettings["MainConnString"]; }
        }

        /// <summary>
        /// 获取默认配置的数据库配置（主数据库）。
        /// </summary>
        public static DbSettings DefaultDbSettings
        {
            get { return Default.DbSettings; }
        }

        #endregion

        /// <summary>
        /// 从指定的配置文件加载配置，数据库配置保存在指定的数据库文件中。
        /// </summary>
        /// <param name="configFile">配置文件路径；为 null 或文件不存在时为空配置。</param>
        /// <param name="dbFile">保存数据库配置的 SQLite 文件。</param>
        public AppConfig(string configFile, string dbFile)
        {
            _file = configFile;
            _dbFile = Path.GetFullPath(dbFile);
            // A null or missing file gives an empty in-memory root named configuration; for a
            // missing file, a later Save creates it at configFile.
            _root = configFile != null && File.Exists(configFile) ? XElement.Load(configFile) : new XElement("configuration");
            _appSettings = new SettingsCollection(_root, SET_NODE, SET_KEY, SET_VALUE, true);
            _groups = new SettingsGroup(_root);
            // Every child other than set becomes a group; an ignoreCaseSettings attribute equal to
            // True in any letter case makes that group's keys case-insensitive.
            foreach (XElement group in _root.Elements().Where(e => e.Name != SET_NODE))
            {
                XAttribute noCase = group.Attribute("ignoreCaseSettings");
                _groups.Add(new SettingsCollection(group, SET_NODE, SET_KEY, SET_VALUE, true,
                    noCase != null && noCase.Value.EqualsIgnoreCase(bool.TrueString)));
            }
        }

        /// <summary>
        /// 获取应用设置。
        /// </summary>
        public SettingsCollection AppSettings
        {
            get { return _appSettings; }
        }

        /// <summary>
        /// 获取配置分组。
        /// </summary>
        public SettingsGroup Groups
        {
            get { return _groups; }
        }

        /// <summary>
        /// 获取应用设置 charset 指定的字符集，未设置或无效时为 UTF-8。
        /// </summary>
        public Encoding CharSet
        {
            get
            {
                string name = _appSettings["charset"];
                if (!name.IsNullOrEmpty())
                {
                    try
                    {
                        // An unknown encoding name throws ArgumentException, which is swallowed so
                        // the property falls back to UTF-8.
                        return Encoding.GetEncoding(name);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                return Encoding.UTF8;
            }
        }

        /// <summary>
        /// 获取数据库配置。
        /// </summary>
        public DbSettings DbSettings
        {
            get
            {
                // Locks on the instance so concurrent first reads create only one DbSettings.
                lock (this)
                {
                    if (_dbSettings == null)
                    {
                        _dbSettings = new DbSettings(_dbFile);
                    }
                    return _dbSettings;
                }
            }
        }

        /// <summary>
        /// 将应用设置和配置分组保存到配置文件。
        /// </summary>
        public void Save()
        {
            // User configurations are built with a null file, so calling Save on them throws.
            if (_file == null)
            {
                throw new InvalidOperationException("该配置没有配置文件。");
            }
            // Writes the whole in-memory tree, group elements included, over the file.
            _root.Save(_file);
        }
    }
}
