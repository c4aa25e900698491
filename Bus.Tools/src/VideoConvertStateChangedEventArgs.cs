using System;

namespace Bus.Tools
{
    /// <summary>
    /// 视频转换状态更新参数
    /// </summary>
    public class VideoConvertStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 转换状态
        /// </summary>
        public VideoConvertState State { get; set; }
        /// <summary>
        /// 已经转化的长度
        /// </summary>
        public double CompletedSecond { get; set; }
        /// <summary>
        /// 对比原始视频转换完成的百分比，范围0-100
        /// </summary>
        public int Percent { get; set; }
        /// <summary>
        /// 当前转换的帧数
        /// </summary>
        public int Frames { get; set; }
        /// <summary>
        ///  剩余帧数
        /// </summary>
        public int Remainder { get; set; }
        /// <summary>
        /// 原视频长度
        /// </summary>
        public int ExpectLength { get; set; }
        /// <summary>
        /// 转换速度
        /// </summary>
        public float Speed { get; set; }
    }
}
