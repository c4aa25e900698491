/*
 * Holds the audio and video properties of one media file; they are set once through the
 * constructor and exposed through getter-only properties.
 */
using System;
using System.Drawing;

namespace Bus.Tools
{
    /// <summary>
    /// 视频音频信息描述
    /// </summary>
    public struct VideoInfo
    {
        /// <summary>
        /// 当前文件
        /// </summary>
        public string SrcFile { get { return file; } }
        /// <summary>
        /// 当前视频帧数
        /// </summary>
        public float FPS { get { return fps; } }
        /// <summary>
        /// 当前视频播放时间
        /// </summary>
        public TimeSpan Duration { get { return time; } }
        /// <summary>
        /// 当前视频比特率
        /// </summary>
        public int VideoBitRate { get { return vrate; } }
        /// <summary>
        /// 当前视频帧大小
        /// </summary>
        public Size Size { get { return size; } }
        /// <summary>
        /// 当前音频采样率
        /// </summary>
        public int AudioRate { get { return ahz; } }
        /// <summary>
        /// 当前音频比特率
        /// </summary>
        public int AudioBitRate { get { return arate; } }

        /// <summary>
        /// Each field backs one property, and only the constructor assigns them.
        /// </summary>
        string file;
        float fps;
        TimeSpan time;
        int vrate;
        Size size;
        int ahz;
        int arate;

        /// <summary>
        /// The parameter order differs from the property order: duration and frame size come before
        /// frame rate.
        /// </summary>
        public VideoInfo(string srcFile, TimeSpan duration, Size frameSize, float frameRate, int videoBitRate, int audioRate, int audioBitRate)
        {
            file = srcFile; time = duration; size = frameSize; fps = frameRate; vrate = videoBitRate; ahz = audioRate; arate = audioBitRate;
        }

        /// <summary>
        /// Zero-valued instance with an empty file name, for callers that need a placeholder value.
        /// </summary>
        public static VideoInfo Empty = new VideoInfo("", new TimeSpan(0), Size.Empty, 0, 0, 0, 0);
    }
}
