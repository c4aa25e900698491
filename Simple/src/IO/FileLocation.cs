namespace Simple.IO
{
    /// <summary>
    /// 打包文件中一个文件的位置。
    /// </summary>
    public class FileLocation
    {
        /// <summary>
        /// 以指定的起始位置和长度初始化“FileLocation”类的新实例。
        /// </summary>
        /// <param name="start">在打包文件中的起始位置。</param>
        /// <param name="length">占用的字节数（含 4 字节原始长度）。</param>
        public FileLocation(int start, int length)
        {
            Start = start;
            Length = length;
        }

        /// <summary>
        /// 获取在打包文件中的起始位置。
        /// </summary>
        public int Start { get; private set; }

        /// <summary>
        /// 获取占用的字节数（含 4 字节原始长度）。
        /// </summary>
        public int Length { get; private set; }
    }
}
