namespace Simple.Net
{
    /// <summary>
    /// FTP 列表项的类型。
    /// </summary>
    public enum FtpListItemType
    {
        /// <summary>
        /// 文件。
        /// </summary>
        File,

        /// <summary>
        /// 当前目录（“.”）。
        /// </summary>
        CurrentDirectory,

        /// <summary>
        /// 上级目录（“..”）。
        /// </summary>
        ParentDirectory,

        /// <summary>
        /// 子目录。
        /// </summary>
        Directory
    }
}
