/*
 * Parses one FTP machine-listing line, made of type, size and modify facts followed by a name,
 * into a read-only record. The constructor matches the line against a regular expression and maps
 * the type fact to FtpListItemType. It reads the size, rebuilds the 14-digit modify stamp as a
 * local DateTime and keeps the name, while the raw matched line is returned by DetailsString and
 * ToString.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Cryptography;

namespace Simple.Net
{
    /// <summary>
    /// FTP详细信息记录。
    /// </summary>
    public class FileDetail
    {
        private string srcStr = "";
        private long length = 0;
        private FtpListItemType dtype = FtpListItemType.File;
        private DateTime modify = DateTime.Now;
        private string fileName = "";
        /// <summary>
        /// 获取收到的详细信息原始字符串。
        /// </summary>
        public string DetailsString
        {
            get
            {
                return this.srcStr;
            }
        }
        /// <summary>
        /// 获取节点类型。
        /// </summary>
        public FtpListItemType ItemType
        {
            get
            {
                return this.dtype;
            }
        }
        /// <summary>
        /// 获取文件最后改变时间。
        /// </summary>
        public DateTime FileTime
        {
            get
            {
                return this.modify;
            }
        }
        /// <summary>
        /// 获取文件名。
        /// </summary>
        public string FileName
        {
            get
            {
                return this.fileName;
            }
        }
        /// <summary>
        /// 获取文件大小。
        /// </summary>
        public long FileLength
        {
            get
            {
                return this.length;
            }
        }
        /// <summary>
        /// Leaves every default in place: a File item, zero length, the current time and empty
        /// strings.
        /// </summary>
        internal FileDetail() { }
        internal FileDetail(string detailsStr)
        {
            // Facts must appear in the order type, optional size, modify, followed by one
            // whitespace character and a name of up to 255 characters. Any other layout or extra
            // fact fails the match.
            Match mth = Regex.Match(detailsStr, @"^type=(\w{1,10});(?:size=(\d{1,12});)?modify=(\d{14});\s(.{1,255})$", RegexOptions.IgnoreCase);
            if (!mth.Success)
            {
                throw new Exception("非法的信息字符串。");
            }
            this.srcStr = mth.Groups[0].Value;
            // This comparison is case-sensitive even though the regex ignores case. Any other
            // value, including file, keeps the File default.
            switch (mth.Groups[1].Value)
            {
                case "cdir": this.dtype = FtpListItemType.CurrentDirectory; break;
                case "pdir": this.dtype = FtpListItemType.ParentDirectory; break;
                case "dir": this.dtype = FtpListItemType.Directory; break;
            }
            // When the size fact is absent, group 2 is empty, TryParse fails and length becomes 0.
            long.TryParse(mth.Groups[2].Value, out this.length);
            // The digits are split 4-2-2-2-2-2 into year, month, day, hour, minute and second and
            // reformatted for parsing. If parsing fails, modify becomes DateTime.MinValue.
            DateTime.TryParse(
                string.Format("{0}-{1}-{2} {3}:{4}:{5}",
                mth.Groups[3].Value.Substring(0, 4),
                mth.Groups[3].Value.Substring(4, 2),
                mth.Groups[3].Value.Substring(6, 2),
                mth.Groups[3].Value.Substring(8, 2),
                mth.Groups[3].Value.Substring(10, 2),
                mth.Groups[3].Value.Substring(12, 2)),
                out this.modify);
            // The parsed value has Unspecified kind, which ToLocalTime treats as UTC when it
            // converts the stamp to local time.
            this.modify = this.modify.ToLocalTime();
            this.fileName = mth.Groups[4].Value;

        }
        /// <summary>
        /// Declared without override, so this method runs only through a FileDetail-typed
        /// reference. A call through object uses object.ToString instead.
        /// </summary>
        public string ToString()
        {
            return this.srcStr;
        }
    }
}
