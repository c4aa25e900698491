/*
 * Packs files, directories and text into one seekable stream as individually Deflate-compressed
 * entries, and extracts them again by key. The stream starts with a 16-byte header: the "SIMP"
 * marker, then at offsets 4, 8 and 12 the stream length, the byte length of the file list and the
 * entry count. After the header come the entries, each a 4-byte uncompressed size followed by its
 * compressed bytes. A file list sits at the very end of the stream. Every add overwrites the old
 * list with the new entry, then writes the rebuilt list and header, so the in-memory dictionary
 * and the stream stay in step.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO.Compression;


namespace Simple.IO {
    public class FilePacker : IDisposable {
        Stream pack;
        /// <summary>
        /// True only when this object opened the stream from a path, so Dispose closes only streams
        /// it owns.
        /// </summary>
        bool doClose;
        public PackFileList FileDictionary {
            get {
                return dict;
            }
        }
        PackFileList dict = new PackFileList();
        /// <summary>
        /// Serialized file list as last written or read; its length tells AddFile where the list
        /// starts so the next entry can overwrite it.
        /// </summary>
        byte[] flist = new byte[0];
        /// <summary>
        /// Root directory with a trailing separator, used to turn files found under it into
        /// relative keys.
        /// </summary>
        string dirParent = string.Empty;
        /// <summary>
        /// The stream must be seekable. An empty stream gets a fresh 16-byte header with a zero
        /// list length and count. A non-empty one is parsed and must start with the marker.
        /// </summary>
        public FilePacker(Stream file) {
            if (!file.CanSeek) throw new Exception("打包文件流的CanSeek属性必须为true。");
            pack = file;
            if (pack.Length < 1) {
                if (!pack.CanWrite) throw new Exception("新建打包文件流时CanWrite属性必须为true。");
                pack.Write(Encoding.UTF8.GetBytes("SIMP"), 0, 4);
                pack.Write(new byte[12], 0, 12);
            } else {
                if (!pack.CanRead) throw new Exception("打开打包文件流时CanRead属性必须为true。");
                ReadPack();
            }
        }

        public FilePacker(string filePath, FileMode mode)
            : this(new FileStream(filePath, mode, FileAccess.ReadWrite, FileShare.Read)) {
            doClose = true;
        }
        public FilePacker(string filePath)
            : this(filePath, FileMode.OpenOrCreate) {

        }


        /// <summary>
        /// For a file, the key is its path relative to dirParent when it lies under it, otherwise
        /// its bare name. For example, with dirParent "C:\data\", "C:\data\sub\a.txt" becomes
        /// "sub\a.txt". A directory is walked recursively.
        /// </summary>
        public void AddFile(string filePath) {
            FileInfo fi = new FileInfo(filePath);
            if (fi.Exists) {
                FileStream fs = fi.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                string fileKeyName = fi.FullName.StartsWith(dirParent, StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(dirParent) ?
                    fi.FullName.Replace(dirParent, "") : fi.Name;
                AddFile(fileKeyName, fs);
                fs.Close();
                fs.Dispose();
            } else if (fi.Attributes != (FileAttributes)(-1) && (fi.Attributes & FileAttributes.Directory) == FileAttributes.Directory) {
                //如果是目录
                string fullDir = Path.GetFullPath(filePath);
                // The first directory added becomes the root; a later one replaces it only if it
                // lies outside the current root, so subdirectories keep keys relative to the top.
                if (dirParent.Length == 0 || !fullDir.StartsWith(dirParent, StringComparison.CurrentCultureIgnoreCase))
                    dirParent = fullDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? fullDir : fullDir + Path.DirectorySeparatorChar;
                string[] files = Directory.GetFiles(filePath);
                foreach (string file in files)
                    AddFile(file);
                files = Directory.GetDirectories(filePath);
                foreach (string dir in files)
                    AddFile(dir);
            } else {
                throw new Exception(string.Format("“{0}”不是有效文件路径。", filePath));
            }
        }
        public void AddFile(string keyName, string filePath) {
            FileInfo fi = new FileInfo(filePath);
            if (!fi.Exists) throw new Exception(string.Format("“{0}”不是有效文件路径。", filePath));
            using (FileStream fs = fi.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                AddFile(keyName, fs);
        }
        public void AddFile(FileStream fs) {
            AddFile(Path.GetFileName(fs.Name), fs);
        }
        /// <summary>
        /// Appends one entry and rewrites the list and header. Duplicate keys and read-only streams
        /// are rejected before anything is written.
        /// </summary>
        public void AddFile(string keyName, Stream fs) {
            if (dict.ContainsKey(keyName)) throw new Exception("已存在相同文件键值！");
            if (!pack.CanWrite) throw new Exception("当前文件打包对象不支持写入！");
            try {
                if (pack.Length > 16) {
                    // Seek to where the old list starts so the new entry overwrites it; the list
                    // is written again after the entry.
                    pack.Position = pack.Length - flist.Length;
                }
                int index = (int)pack.Position;
                pack.Write(Util.ToBytes((int)fs.Length), 0, 4);

                MemoryStream zipFile = DeflateCompress.CompressStream(fs);
                int infoLength = (int)zipFile.Length;
                pack.Write(zipFile.ToArray(), 0, infoLength);

                zipFile.Close();
                zipFile.Dispose();
                zipFile = null;


                // The recorded length includes the 4-byte size prefix, so an entry with 100
                // compressed bytes is stored as length 104 starting at index.
                dict.Add(keyName, new FileLocation(index, infoLength + 4));
                flist = dict.ToBuffer();
                pack.Write(flist, 0, flist.Length);
                // Header fields are refreshed after each add so a reopened pack finds the list and
                // count.
                pack.Position = 4;
                pack.Write(Util.ToBytes(pack.Length), 0, 4);
                pack.Write(Util.ToBytes(flist.Length), 0, 4);
                pack.Write(Util.ToBytes(dict.Count), 0, 4);
                pack.Position = pack.Length - 1;
                pack.Flush();
            } catch (Exception ex) {
                throw ex;
            }
        }
        public void AddText(string keyName, string text) {
            AddText(keyName, text, Encoding.UTF8);
        }
        public void AddText(string keyName, string text, Encoding ec) {
            MemoryStream fs = new MemoryStream(ec.GetBytes(text));
            AddFile(keyName, fs);
            fs.Close();
            fs.Dispose();
            fs = null;
        }

        /// <summary>
        /// Every key is resolved under savePath and must stay strictly inside it; a key such as
        /// "..\x" resolves outside and throws before anything is written for it.
        /// </summary>
        public void UnPack(string savePath) {
            if (!savePath.EndsWith(@"\")) savePath += @"\";
            string baseFull = Path.GetFullPath(savePath);
            foreach (KeyValuePair<string, FileLocation> m in dict) {
                string fullPath = Path.GetFullPath(savePath + m.Key);
                if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) || fullPath.Length == baseFull.Length)
                    throw new Exception(string.Format("“{0}”不是有效的文件键值。", m.Key));
                if (!Directory.Exists(Path.GetDirectoryName(fullPath))) Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                UnPack(m.Key, fullPath);
            }
        }
        public void UnPack(string keyName, string savePath) {
            FileInfo fi = new FileInfo(savePath);
            // Refuses to overwrite an existing file or directory at the target path.
            if (fi.Exists || fi.Attributes != (FileAttributes)(-1) && (fi.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                throw new Exception(string.Format("“{0}”已经存在相同名称的文件或文件夹！", savePath));
            FileStream fs = fi.Create();

            try {
                UnPack(keyName, fs);
            } catch (Exception ex) {
                throw ex;
            } finally {
                fs.Flush();
                fs.Close();
                fs.Dispose();
            }
        }
        /// <summary>
        /// Skips the 4-byte uncompressed size, reads the compressed bytes in one Read call and
        /// writes the decompressed bytes to the caller's stream, leaving it open.
        /// </summary>
        public void UnPack(string keyName, Stream save) {
            if (!dict.ContainsKey(keyName)) throw new Exception("指定键不存在！");

            byte[] zipFile = new byte[dict[keyName].Length - 4];

            pack.Position = dict[keyName].Start + 4;
            pack.Read(zipFile, 0, zipFile.Length);

            zipFile = DeflateCompress.DecompressBytes(zipFile);
            save.Write(zipFile, 0, zipFile.Length);
            zipFile = null;

            GC.Collect();
        }
        public string UnPackText(string keyName) {
            return UnPackText(keyName, Encoding.UTF8);
        }
        public string UnPackText(string keyName, Encoding ec) {
            MemoryStream fs = new MemoryStream();
            UnPack(keyName, fs);
            // Capacity is trimmed to the data length before the bytes are decoded with the given
            // encoding.
            fs.Capacity = (int)fs.Length;
            string ret = ec.GetString(fs.ToArray());
            fs.Close();
            fs.Dispose();
            fs = null;
            return ret;
        }
        /// <summary>
        /// The list starts with fileNum pairs of 4-byte start and length values (8 bytes each),
        /// followed by UTF-8 keys joined by '|'. For example, two entries give 16 bytes of
        /// locations and then "a.txt|b.txt".
        /// </summary>
        private void ReadPack() {
            byte[] buffer = new byte[4];
            pack.Position = 0;
            pack.Read(buffer, 0, 4);
            if (!Encoding.UTF8.GetString(buffer).Equals("SIMP")) throw new Exception("非有效SIMP文件！");
            pack.Position = 8;
            pack.Read(buffer, 0, 4);
            int listLen = Util.ToInt32(buffer);
            pack.Read(buffer, 0, 4);
            int fileNum = Util.ToInt32(buffer);
            pack.Position = pack.Length - listLen;
            flist = new byte[listLen];
            pack.Read(flist, 0, flist.Length);
            string[] names = Encoding.UTF8.GetString(flist, fileNum * 8, flist.Length - fileNum * 8).Split('|');
            // An empty list skips the check; otherwise the key count must match the header count.
            if (listLen > 0 && names.Length != fileNum) throw new Exception("文件格式错误，头信息中的文件数与列表中的文件数不一致。");
            for (int i = 0; i < fileNum; i++) {
                int Index = i * 8;
                dict.Add(names[i], new FileLocation(Util.ToInt32(flist, Index, 4), Util.ToInt32(flist, Index + 4, 4)));
            }
            pack.Flush();
        }
        /// <summary>
        /// Clears the dictionary and list but leaves a caller-supplied stream open.
        /// </summary>
        public void Dispose() {
            if (doClose && pack != null) {
                pack.Flush();
                pack.Close();
                pack.Dispose();
                pack = null;
            }
            if (dict != null) {
                dict.Clear();
                flist = null;
                dirParent = null;
            }
            GC.Collect();
        }

        #region IDisposable 成员

        ~FilePacker() {
            //终结时打包文件流已由其自身终结，不再刷新或关闭
            doClose = false;
            Dispose();
        }

        void IDisposable.Dispose() {
            Dispose();
        }

        #endregion
    }
}
