/*
 * Makes a short test clip with ffmpeg in a temp folder and runs VideoEncoder on it. It reads the
 * clip's info, writes zoomed thumbnails, and converts twice to MP4, first from the AVI and then
 * from the MP4 that results. Each output is decoded fully with ffmpeg, its top-level boxes are
 * walked to see moov before mdat, and its size and audio rate are read back. The constructor
 * creates the tmp, out, out2 and thumbs folders the steps write to, and Dispose removes the whole
 * temp folder. A text file named .avi checks the unsupported-codec error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Bus.Tools;
using Xunit;

namespace Tests.Video
{
    /// <summary>
    /// T7：VideoEncoder 经 &lt;DomainPath&gt;Util 下的替身（stubs/Util）取信息、截图、转换。测试片段由 Debian 的 ffmpeg 生成。
    /// </summary>
    public class VideoEncoderTests : IDisposable
    {
        // 文件名第 35 个字符为缩放级数，第 36 个字符为级别（VideoEncoder.ZoomImage 的约定）。
        const string Name = "0123456789abcdef0123456789abcdef_v30";
        readonly TempDir _dir = new TempDir();

        public VideoEncoderTests()
        {
            foreach (var d in new[] { "tmp", "out", "out2", "thumbs" })
            {
                Directory.CreateDirectory(Path.Combine(_dir.Path, d));
            }
        }

        public void Dispose()
        {
            _dir.Dispose();
        }

        /// <summary>
        /// Stderr is read to the end before waiting for exit, so a child writing a lot of output
        /// cannot stall on a full pipe; only the exit code is returned.
        /// </summary>
        static int Run(string file, string args)
        {
            var pi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true };
            using (var p = Process.Start(pi))
            {
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        /// <summary>3 秒、320x240、25 fps、44100 Hz 立体声的 AVI（MPEG-4 / AAC）。</summary>
        string MakeClip()
        {
            var clip = Path.Combine(_dir.Path, Name + ".avi");
            // The exit code must be 0; -y overwrites an existing clip and -nostdin keeps ffmpeg
            // from reading the console.
            Assert.Equal(0, Run("ffmpeg", "-nostdin -y -f lavfi -i testsrc=size=320x240:rate=25 " +
                "-f lavfi -i sine=frequency=440:sample_rate=44100 -t 3 -ac 2 -c:v mpeg4 -b:v 400k -c:a aac -b:a 64k \"" +
                clip + "\""));
            return clip;
        }

        /// <summary>Debian 的 ffmpeg 能完整解码；moov 在 mdat 之前（已优化）。</summary>
        static void AssertPlayableMp4(string mp4)
        {
            Assert.True(File.Exists(mp4), mp4);
            // Decodes every frame to a null output; -v error limits the logging, and any decode
            // failure gives a nonzero exit.
            Assert.Equal(0, Run("ffmpeg", "-nostdin -v error -i \"" + mp4 + "\" -f null -"));
            var boxes = new List<string>();
            var data = File.ReadAllBytes(mp4);
            // Each MP4 box starts with a 4-byte big-endian size and a 4-byte type, so stepping by
            // the size lists the top-level boxes; for example, size 0x00000018 moves on by 24
            // bytes.
            for (long at = 0, size; at + 8 <= data.Length; at += size)
            {
                size = (long)data[at] << 24 | (long)data[at + 1] << 16 | (long)data[at + 2] << 8 | data[at + 3];
                boxes.Add(Encoding.ASCII.GetString(data, (int)at + 4, 4));
                // A size below 8 cannot be stepped over, so the walk stops there instead of
                // looping.
                if (size < 8) { break; }
            }
            // moov must be present and come before mdat; if mdat is missing, IndexOf gives -1 and
            // the check fails as well.
            Assert.True(boxes.IndexOf("moov") >= 0 && boxes.IndexOf("moov") < boxes.IndexOf("mdat"), "not optimised: " + string.Join(",", boxes));
            var info = VideoEncoder.GetInfo(mp4);
            Assert.Equal(new Size(320, 240), info.Size);
            Assert.Equal(44100, info.AudioRate);
        }

        static List<VideoConvertStateChangedEventArgs> Convert(VideoEncoder enc, Action run)
        {
            var seen = new List<VideoConvertStateChangedEventArgs>();
            // Each event's State and Percent are copied into a new args object as it arrives.
            enc.ConvertStateChanged += (s, e) => seen.Add(new VideoConvertStateChangedEventArgs { State = e.State, Percent = e.Percent });
            run();
            return seen;
        }

        [Fact]
        public void Clip_InfoThumbnailsAndConvertThroughBothPaths()
        {
            var clip = MakeClip();

            var info = VideoEncoder.GetInfo(clip);
            Assert.Equal(new Size(320, 240), info.Size);
            Assert.Equal(TimeSpan.FromSeconds(3), info.Duration);
            Assert.Equal(25f, info.FPS);
            Assert.Equal(44100, info.AudioRate);
            Assert.Equal(64, info.AudioBitRate);
            // Only a range is checked, because the encoder does not hit the requested 400k
            // exactly.
            Assert.InRange(info.VideoBitRate, 100, 1000);

            // 级数 3：原图一张（320x240），另两级由 BitmapSimpleZoom 缩放（长边 1280、960）。
            var thumbs = Path.Combine(_dir.Path, "thumbs");
            VideoEncoder.ZoomImage(1, clip, thumbs, 320, 240);
            foreach (var t in new[] { Tuple.Create("30", 320, 240), Tuple.Create("32", 1280, 960), Tuple.Create("31", 960, 720) })
            {
                // Thumbnail names are the first 34 characters of Name plus a two-character suffix;
                // for example, this Name gives 0123456789abcdef0123456789abcdef_v31.jpg.
                using (var img = Image.FromFile(Path.Combine(thumbs, Name.Substring(0, 34) + t.Item1 + ".jpg")))
                {
                    Assert.Equal(new Size(t.Item2, t.Item3), img.Size);
                }
            }

            // .avi：mencoder 转 AVI（H.264），拆出 .264 / .aac，再由 mp4creator 合成并优化。
            var tmp = Path.Combine(_dir.Path, "tmp");
            var enc = new VideoEncoder();
            var seen = Convert(enc, () => enc.DoConvert(clip, tmp, Path.Combine(_dir.Path, "out"), VideoEncoder.DefaultQuality));
            // Conversion must report a Converting event with progress above zero and a Merging
            // step, and it must end with Done.
            Assert.Contains(seen, e => e.State == VideoConvertState.Converting && e.Percent > 0);
            Assert.Contains(seen, e => e.State == VideoConvertState.Merging);
            Assert.Equal(VideoConvertState.Done, seen.Last().State);
            var mp4 = Path.Combine(_dir.Path, "out", Name + ".mp4");
            AssertPlayableMp4(mp4);
            // The tmp folder must be left empty after the conversion.
            Assert.Empty(Directory.GetFiles(tmp));

            // .mp4：HandBrakeCLI 扫描不到 10 秒以上的标题，先由 mencoder 压成兼容 AVI，再由 HandBrakeCLI 编码。
            enc = new VideoEncoder();
            // This run reuses tmp, which the first conversion emptied, and writes to out2 so the
            // source MP4 in out is not overwritten.
            seen = Convert(enc, () => enc.DoConvert(mp4, tmp, Path.Combine(_dir.Path, "out2"), VideoEncoder.LowQuallity));
            Assert.Contains(seen, e => e.State == VideoConvertState.Converting && e.Percent > 0);
            Assert.Equal(VideoConvertState.Done, seen.Last().State);
            AssertPlayableMp4(Path.Combine(_dir.Path, "out2", Name + ".mp4"));
            Assert.Empty(Directory.GetFiles(tmp));
        }

        [Fact]
        public void NotAVideo_IsUnsupported()
        {
            var file = Path.Combine(_dir.Path, "notes.avi");
            File.WriteAllText(file, "这不是视频。");
            var ex = Assert.Throws<Exception>(() => VideoEncoder.GetInfo(file));
            // The exact message is asserted, so it must not change.
            Assert.Equal("Unsupported video codec.", ex.Message);
        }
    }
}
