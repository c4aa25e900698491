/*
 * Runs a client update in stages that share static state. CheckVersion fetches or reuses cached
 * version XML and fills Status, DownloadUrl, Version and FileLength. DownloadPatch then fetches
 * the archive into the temp Update folder, UnZipPatch unpacks it into a folder named after the
 * archive, and ApplyUpdate carries out the Patch.config actions on the application folder and
 * writes the new version into set.config. Every later stage builds its paths from DownloadUrl, so
 * CheckVersion must run first. Replaced files are moved into a RECYCLER folder instead of being
 * deleted, and ClearResidual later removes those leftovers.
 */
using System;
using System.Linq;
using Simple;
using Simple.Config;
using Simple.Net;
using Simple.IO;
using System.Reflection;
using System.Xml.Linq;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics;

namespace Bus.Tools
{
    /// <summary>
    /// 软件更新工具，非线程安全
    /// </summary>
    public class Updater
    {
        /// <summary>
        /// Version XML from the server or from the cached Version.info; its attributes feed all the
        /// public properties.
        /// </summary>
        static XElement s_verInfo;
        /// <summary>
        /// Created only when an update is available; the Downloading event and DownloadPatch rely
        /// on it.
        /// </summary>
        static HttpClient s_patchDownloader;

        /// <summary>
        /// The version setting in the app config takes precedence; with no config or an empty
        /// setting, the entry assembly's version is used.
        /// </summary>
        static Updater()
        {
            if (AppConfig.Default == null || AppConfig.DefaultAppSettings["version"].IsNullOrEmpty())
                CurrentVersion = new XVersion(Assembly.GetEntryAssembly().GetName().Version.ToString());
            else
                CurrentVersion = new XVersion(AppConfig.DefaultAppSettings["version"]);
        }

        /// <summary>
        /// 检查是否有可用更新
        /// 线程安全
        /// </summary>
        /// <returns>检查结果</returns>
        public static VersionStatus CheckVersion()
        {
            // Cache file for the server's answer, reused for at most one minute and only while the
            // local version is unchanged.
            FileInfo fileVerInfo = new FileInfo(Pather.TempPath + "Update\\Version.info");
            // Repeats until s_verInfo holds usable data: a missing file triggers a request, and an
            // unreadable or stale file is deleted so the next pass requests fresh data.
            while (true)
            {
                if (!fileVerInfo.Exists)
                {
                    //向服务器发出请求并获取版本信息
                    THHPResponse res = ReqHelper.Get(RequestMethod, RequestArgs);
                    string result = res.ReceiveText();
                    res.Close();
                    res.Dispose();

                    // A non-zero response code means the body holds the server's error text, which
                    // is put into the exception.
                    if (!res.ResponseCode.Equals((short)0)) //检查错误
                        throw new Exception("获取更新信息失败。\r\nServer Error : " + result);

                    s_verInfo = XElement.Parse(result);
                    // The running version is stamped into the XML so a later cached read can tell
                    // whether the program changed since.
                    s_verInfo.SetAttributeValue("local", CurrentVersion);

                    //持久化版本信息，用于构建版本状态
                    if (!fileVerInfo.Directory.Exists)
                        fileVerInfo.Directory.Create();
                    s_verInfo.Save(fileVerInfo.FullName);
                }
                else
                {
                    try
                    {
                        s_verInfo = XElement.Load(fileVerInfo.FullName);
                    }
                    catch
                    {//加载失败，可能是版本文件损坏
                        // Deleting and refreshing makes the next pass see no file and request
                        // fresh data.
                        fileVerInfo.Delete();
                        fileVerInfo.Refresh();
                        s_verInfo = null;
                        continue;
                    }
                }

                //检查版本信息有效性
                if (fileVerInfo.Exists)
                {
                    //时间间隔控制在1分钟内并且版本没有变化
                    if ((DateTime.Now - fileVerInfo.LastWriteTime).TotalMinutes <= 1 && s_verInfo.Attribute("local") != null && s_verInfo.Attribute("local").Value.Equals(CurrentVersion.ToString()))
                    {
                        // Example: a file written 40 seconds ago with local equal to
                        // CurrentVersion is reused, while one written 2 minutes ago, or before an
                        // upgrade, is deleted. Because FileInfo caches its state, right after a
                        // fresh fetch Exists still reads false and the loop leaves through the
                        // final break.
                        break;
                    }
                    else
                    {//重新请求
                        fileVerInfo.Delete();
                        fileVerInfo.Refresh();
                        s_verInfo = null;
                    }
                }
                else
                    break;
            }

            #region 构建版本信息
            // OutVersion is passed as the fallback when converting the stus attribute.
            Status = s_verInfo.Attribute("stus").Value.ToEnum<VersionStatus>(VersionStatus.OutVersion);

            // Every status except NotUpdate carries a download path.
            if (Status != VersionStatus.NotUpdate)
                DownloadUrl = s_verInfo.Attribute("down").Value;
            // Only statuses ordered after OutVersion in the enum count as an available update and
            // get full details and a downloader.
            if (Status > VersionStatus.OutVersion)
            {
                VersionName = s_verInfo.Attribute("name").Value;
                Version = new XVersion(s_verInfo.Attribute("ver").Value);
                ReleasseTime = s_verInfo.Attribute("time").Value.ToDateTime(DateTime.MinValue);
                Caption = s_verInfo.Value;

                s_patchDownloader = new HttpClient();

                // The patch length comes from a cached flen attribute when there is one; otherwise
                // it is asked from the download host once and saved back, so later checks skip
                // that request.
                if (s_verInfo.Attribute("flen") != null)//有文件长度
                    FileLength = s_verInfo.Attribute("flen").Value.ToInt32(0);
                else
                {
                    FileLength = (int)s_patchDownloader.GetFileLength(string.Format("{0}/{1}", ReqHelper.DownHost, DownloadUrl));
                    s_verInfo.SetAttributeValue("flen", FileLength);
                    s_verInfo.Save(fileVerInfo.FullName);
                }
            }
            else//是前台调整版本并且值不为-1
            {
                // A ver of -1 leaves Version unchanged.
                if (s_verInfo.Attribute("ver") != null && !s_verInfo.Attribute("ver").Value.Equals("-1"))
                    Version = new XVersion(s_verInfo.Attribute("ver").Value);
            }

            // NotUpdate is reported to callers as Foreground.
            if (Status == VersionStatus.NotUpdate)//已是最新版本
                Status = VersionStatus.Foreground;

            #endregion

            return Status;
        }

        /// <summary>
        /// 当前使用中的版本
        /// </summary>
        public static XVersion CurrentVersion { get; private set; }
        /// <summary>
        /// 请求更新状态的方法
        /// </summary>
        public static string RequestMethod { get; set; }
        /// <summary>
        /// 请求顶顶阿方法的参数集合，顺序应一定与方法的参数保持一致，默认第一个参数为软件编码
        /// </summary>
        public static object[] RequestArgs { get; set; }
        /// <summary>
        /// 是否更新成功
        /// </summary>
        public static bool IsUpdated { get; private set; }
        /// <summary>
        /// 用户是否取消更新
        /// </summary>
        public static bool CancelUpdate { get; private set; }
        /// <summary>
        /// 获取更新版本名
        /// </summary>
        public static string VersionName { get; private set; }
        /// <summary>
        /// 获取软件更新版本号
        /// </summary>
        public static XVersion Version { get; private set; }
        /// <summary>
        /// 获取更新时的关键说明信息
        /// </summary>
        public static string Caption { get; private set; }
        /// <summary>
        /// 需要下载补丁文件的网络地址
        /// </summary>
        public static string DownloadUrl { get; private set; }
        /// <summary>
        /// 版本状态
        /// </summary>
        public static VersionStatus Status { get; private set; }
        /// <summary>
        /// 软件发布时间
        /// </summary>
        public static DateTime ReleasseTime { get; private set; }
        /// <summary>
        /// 更新补丁文件大小
        /// </summary>
        public static int FileLength { get; private set; }

        /// <summary>
        /// 下载进度更新
        /// 线程迁移处理
        /// </summary>
        public static event HttpClientEventHandler Downloading
        {
            // Registering needs the downloader, so handlers can only be added after CheckVersion
            // found an update; removing one when there is no downloader is ignored.
            add
            {
                if (s_patchDownloader == null)
                    throw new Exception("当前没有获取版本信息，无法注册更新下载相关事件。");
                s_patchDownloader.OnDownloading += value;
            }
            remove
            {
                if (s_patchDownloader != null)
                    s_patchDownloader.OnDownloading -= value;
            }
        }

        /// <summary>
        /// 补丁文件已下载
        /// 线程迁移处理
        /// </summary>
        public static event Action<string> Downloaded;

        /// <summary>
        /// 指示补丁文件是否已下载
        /// 线程安全
        /// </summary>
        public static bool IsDownloaded
        {
            get
            {
                // Checks only for the finished file; a partial download still carries the .dtmp
                // suffix and does not count.
                string dFile = Pather.TempPath + @"Update\" + Path.GetFileName(DownloadUrl);
                return File.Exists(dFile);
            }
        }

        /// <summary>
        /// 下载补丁文件
        /// 线程安全
        /// </summary>
        public static void DownloadPatch()
        {
            string saveDir = Pather.TempPath + @"Update\";
            string destFile = saveDir + Path.GetFileName(DownloadUrl);
            // Partial data goes to a .dtmp file that is renamed only after Download returns, so an
            // existing destFile means a completed download.
            FileInfo tmp = new FileInfo(destFile + ".dtmp");

            if (!Directory.Exists(saveDir))
                Directory.CreateDirectory(saveDir);

            #region 检查文件是否已经下载
            // An existing archive skips the download but still raises Downloaded, so callers
            // follow the same path either way.
            if (File.Exists(destFile))
            {
                if (Downloaded != null)
                    Downloaded(destFile);
                return;
            }
            #endregion

            try
            {
                // If a temp file already exists, its current length is passed as the third
                // argument; otherwise -1 is passed.
                s_patchDownloader.Download(string.Format("{0}/{1}", ReqHelper.DownHost, DownloadUrl), tmp, tmp.Exists ? tmp.Length : -1);
                tmp.MoveTo(destFile);
                //触发下载完成事件
                if (Downloaded != null)
                    Downloaded(destFile);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 取消更新
        /// 线程安全
        /// </summary>
        public static void CancelDownload()
        {
            // Closes the downloader and sets CancelUpdate; any partial .dtmp file is left in
            // place.
            if (s_patchDownloader != null)
                s_patchDownloader.Close();
            CancelUpdate = true;
        }

        /// <summary>
        /// 解压补丁文件
        /// 线程安全
        /// </summary>
        public static void UnZipPatch()
        {
            string saveDir = Pather.TempPath + @"Update\";
            string fPath = saveDir + Path.GetFileName(DownloadUrl);
            // For a download path ending in patch.zip, fPath is Update\patch.zip, destPath is
            // Update\patch and freePath is Update\patch.Free\.
            string destPath = saveDir + Path.GetFileNameWithoutExtension(DownloadUrl);
            string freePath = saveDir + Path.GetFileNameWithoutExtension(DownloadUrl) + @".Free\";
            saveDir = null;
            if (!File.Exists(fPath))
                throw new Exception("未发现更新文件。");

            // If destPath already exists, the archive is extracted straight into it and the rename
            // below does nothing.
            if (Directory.Exists(destPath))
                freePath = destPath;
            if (!Directory.Exists(freePath))
                Directory.CreateDirectory(freePath);

            #region 解压补丁文件
            using (ZipInputStream zfis = new ZipInputStream(File.OpenRead(fPath)))
            {
                ZipEntry entry;
                int bufLen = 2048;
                byte[] byData = new byte[bufLen];
                while ((entry = zfis.GetNextEntry()) != null)
                {
                    string filePath = freePath + entry.Name;
                    // Entries whose full path would fall outside freePath, for example through ..
                    // segments, are skipped.
                    if (!IsUnderDirectory(freePath, filePath))
                        continue;
                    // Files left from an earlier interrupted run are kept, so a retry only writes
                    // what is missing.
                    if (File.Exists(filePath))//重试文件不建议覆盖
                        continue;
                    string dir = Path.GetDirectoryName(filePath);
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                    // Each entry's data is copied from the zip stream in 2048-byte chunks until
                    // Read returns 0.
                    using (FileStream fs = File.Open(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                    {
                        try
                        {
                            while ((bufLen = zfis.Read(byData, 0, byData.Length)) > 0)
                                fs.Write(byData, 0, bufLen);
                        }
                        catch
                        {
                            // The half-written file is deleted so that the existing-file check
                            // above does not keep it on the next attempt.
                            fs.Close();
                            fs.Dispose();
                            if (File.Exists(filePath))
                                File.Delete(filePath);
                            throw;//解压失败，补丁文件夹不可标记为完成
                        }
                    }
                }
            }
            #endregion

            #region 更改文件夹名
            // Renaming freePath to destPath marks extraction as complete. The rename gets four
            // attempts with 500 ms pauses between them before the exception is thrown.
            for (int tries = 0; ; )
            {
                try
                {
                    if (!freePath.Equals(destPath))
                        Directory.Move(freePath, destPath);
                }
                catch
                {
                    if (++tries < 4)
                    {
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }
                    else
                        throw new Exception("软件更新过程出现异常，文件或文件夹意外的被其它程序所占用。");
                }
                break;
            }
            #endregion
        }

        private static bool IsUnderDirectory(string baseDir, string path)
        {
            // Both paths are made absolute and root gets a trailing separator, so a sibling such
            // as patch.Free2 does not pass as inside patch.Free; the comparison ignores case.
            string root = Path.GetFullPath(baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 检查Update目录中的补丁文件夹是否已完成重命名
        /// </summary>
        /// <returns></returns>
        public static bool CheckFree()
        {
            string destPath = Pather.TempPath + @"Update\" + Path.GetFileNameWithoutExtension(DownloadUrl);
            string freePath = destPath + ".Free";
            // Counts as complete only when the final folder exists and the .Free working folder is
            // gone.
            return Directory.Exists(destPath) && !Directory.Exists(freePath);
        }

        /// <summary>
        /// 更新完毕后触发的事件
        /// </summary>
        public static event Action UpdateApplied;

        /// <summary>
        /// 完成更新
        /// 线程安全
        /// </summary>
        public static void ApplyUpdate()
        {
            // Needs the folder renamed by UnZipPatch; the Patch.config inside it lists the files
            // and their actions.
            string newPath = Pather.TempPath + @"Update\" + Path.GetFileNameWithoutExtension(DownloadUrl) + @"\";
            if (!Directory.Exists(newPath))
                throw new Exception("未发现更新文件。");
            #region 执行补丁
            XElement cfg = XElement.Load(newPath + "Patch.config");
            string recycler = Pather.TempPath + @"RECYCLER\";
            if (!Directory.Exists(recycler))
                Directory.CreateDirectory(recycler);

            // Entries are handled in ascending numeric action order, with 0 passed as the fallback
            // for values that do not convert.
            XElement[] files = cfg.Element("files").Elements().OrderBy(e => e.Attribute("action").Value.ToInt32(0)).ToArray();

            #region 强制处理文件操作
            string srcP, dstP, bakP;
            foreach (XElement f in files)
            {
                srcP = f.Attribute("name").Value;
                srcP = newPath + srcP;//新文件的路径
                dstP = Pather.DomainPath + f.Attribute("name").Value;//目标路径
                // Backup paths keep only the file name, so entries with the same name in different
                // folders share one backup path, and MoveUp renames the older backup.
                bakP = recycler + Path.GetFileName(f.Attribute("name").Value);//备份文件路径
                switch (f.Attribute("action").Value)
                {
                    // Actions 0 and 3 move the file into place, run it, wait for it to exit, and
                    // then move it to the recycler.
                    case "0":  //停止软件--更新
                    case "3":
                        if (File.Exists(srcP))
                        {
                            MoveUp(srcP, dstP);
                            var p = Process.Start(dstP);
                            p.WaitForExit();
                            p.Close();
                            p.Dispose();
                            MoveUp(dstP, bakP);
                        }
                        break;
                    // Action 1 backs up the current file, if there is one, and then moves the new
                    // file in.
                    case "1":  //强制--更新
                        if (File.Exists(srcP))
                        {
                            if (File.Exists(dstP))
                                MoveUp(dstP, bakP);
                            MoveUp(srcP, dstP);
                        }
                        break;
                    // Action 2 removes the installed file by moving it into the recycler.
                    case "2":  //强制--删除
                        if (File.Exists(dstP))
                            MoveUp(dstP, bakP);
                        break;
                    // Entries with any other action are skipped.
                    default: continue;
                }
            }
            #endregion

            #region 覆盖配置文件中的版本值
            string cfgPath = Pather.DomainPath + @"set.config";
            var setConfig = XElement.Load(cfgPath);
            // The version entry is the set element whose key is version; if it is missing, it is
            // added at the top.
            var versionSet = setConfig.Elements("set").Where(e => e.Attribute("key").Value.Equals("version")).FirstOrDefault();
            if (versionSet == null)
            {
                versionSet = new XElement("set", new XAttribute("key", "version"), new XAttribute("value", Version));
                setConfig.AddFirst(versionSet);
            }
            else
                versionSet.SetAttributeValue("value", Version);
            setConfig.Save(cfgPath);
            #endregion

            #region 清除下载补丁文件缓存
            // Deleting the cached version file makes the next CheckVersion ask the server again.
            File.Delete(Pather.TempPath + @"Update\Version.info");
            string upPath = Pather.TempPath + @"Update\";
            if (Directory.Exists(upPath))
            {
                // Only .upr files directly in the Update folder are deleted here; extracted
                // folders are left for ClearResidual.
                string[] names = Directory.GetFiles(upPath, "*.upr");
                foreach (string n in names)
                    File.Delete(n);
            }
            #endregion

            IsUpdated = true;
            if (UpdateApplied != null)
                UpdateApplied();
            #endregion
        }

        private static void MoveUp(string srcPath, string destPath)
        {
            // An existing destination is moved aside first. Inside TempPath it is renamed with a
            // GUID suffix; anywhere else it is moved into RECYCLER, which recurses if a file of
            // that name is already there. Example: replacing app.exe while RECYCLER\app.exe exists
            // renames that backup to app_<guid>.exe, moves app.exe into RECYCLER and then moves
            // the new file in.
            if (File.Exists(destPath))//递归备份
                if (destPath.StartsWith(Pather.TempPath, StringComparison.CurrentCultureIgnoreCase))
                    File.Move(destPath, string.Format("{0}\\\\{1}_{2}{3}", Path.GetDirectoryName(destPath), Path.GetFileNameWithoutExtension(destPath), Guid.NewGuid().ToString().Replace("-", ""), Path.GetExtension(destPath)));
                else
                    MoveUp(destPath, Pather.TempPath + @"RECYCLER\" + Path.GetFileName(destPath));
            else
            {
                // When no file exists at the destination, the parent folder is created so
                // File.Move can succeed.
                string pPath = Path.GetDirectoryName(destPath) + "\\";
                if (!Directory.Exists(pPath))
                    Directory.CreateDirectory(pPath);
            }
            File.Move(srcPath, destPath);
        }

        /// <summary>
        /// 清除补丁文件缓存
        /// </summary>
        public static void ClearResidual()
        {
            // Deletes every file in RECYCLER and every subfolder of Update, leaving files directly
            // in Update in place.
            string upPath = Pather.TempPath + @"Update\";
            string recyclerPath = Pather.TempPath + @"RECYCLER\";
            string[] names = null;
            if (Directory.Exists(recyclerPath))
            {
                names = Directory.GetFiles(recyclerPath);
                foreach (string n in names)
                    File.Delete(n);
            }

            if (Directory.Exists(upPath))
            {
                names = Directory.GetDirectories(upPath);
                foreach (string n in names)
                    Directory.Delete(n, true);
            }
        }
    }
}
