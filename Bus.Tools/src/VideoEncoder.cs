/*
 * Converts a source video into an MP4 file and extracts thumbnail frames at several sizes by
 * running external command-line tools whose paths and argument templates are built once in the
 * static constructor. GetInfo runs s_ffmpeg on a file and reads its stderr with regexes to build a
 * VideoInfo. DoConvert takes that info, picks video and audio rates, caps the frame width, and
 * then sends the work down one of two routes: the MP4Creator route (s_mencoder then s_mp4creator)
 * or the HandBrake route (an optional s_mencoder pre-pass, s_handBrakeCLI, then s_mp4creator).
 * Tool output handlers fill one shared _args object and raise ConvertStateChanged with it. They
 * also set each processor's UserState, which the route reads after Start returns to decide whether
 * a step succeeded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Xml.Linq;
using Simple;

namespace Bus.Tools
{
  /// <summary>
  /// One instance holds the settings and progress state for a conversion. The static members hold
  /// the tool paths and the command and regex templates that every instance shares.
  /// </summary>
  public class VideoEncoder : IStatusble
  {
    /// <summary>
    /// DoConvert clamps the audio sample rate into the range set by these two constants.
    /// </summary>
    private const int AUDIO_MAXHZ = 44100;
    private const int AUDIO_MINHZ = 22050;

    /// <summary>
    /// 路况视频制作质量-流畅度优先
    /// </summary>
    public const int LowQuallity = 720;

    /// <summary>
    /// 路况视频制作质量-默认
    /// </summary>
    public const int DefaultQuality = 980;

    /// <summary>
    /// 路况视频制作质量-更好质量
    /// </summary>
    public const int HighQuality = 1080;

    /// <summary>
    /// Status number under which HighCompatible is stored through the IStatusble
    /// GetStatus/SetStatus helpers.
    /// </summary>
    private const int STUS_COMPATIBLE = 1;

    /// <summary>
    /// 获取对应的建议码率
    /// </summary>
    public static int GetVideoRate(int qua)
    {
      // Quality values found in QuaHP map straight to a bitrate. Any other value falls back to the
      // low or default entry. For example, 980 gives 2048, 800 is below 980 and gives QuaHP[720] =
      // 1080, and 1200 is not in the table and gives 2048.
      var rate = 0;
      if (!QuaHP.TryGetValue(qua, out rate))
      {
        if (qua < DefaultQuality)
        {
          rate = QuaHP[LowQuallity];
        }
        else
        {
          rate = QuaHP[DefaultQuality];
        }
      }
      return rate;   
    }

    /// <summary>
    /// 获取宽高比
    /// </summary>
    public static string GetAspect(int width, int height)
    {
      // Both sides are divided by the value from SimUtils.CommonDivisor and printed with no
      // decimals. If that value is 80, then 1280x720 gives "16/9". The result fills the aspect
      // slot {9} of s_fmtHC_VToAVI.
      double dv = Simple.SimUtils.CommonDivisor(width, height);
      return string.Format("{0:0}/{1:0}", width / dv, height / dv);
    }

    /// <summary>
    /// Keys are the three quality constants and values are suggested video bitrates. Other quality
    /// values never index this table directly.
    /// </summary>
    static readonly Dictionary<int, int> QuaHP = new Dictionary<int, int>(3)
    {
      {LowQuallity, 1080},
      {DefaultQuality, 2048},
      {HighQuality, 4096}
    };

    /// <summary>
    /// Every s_fmt template is a string.Format pattern. Callers must pass arguments in the order
    /// the placeholders expect; for example, s_fmtVScr takes input, output jpg, seek second, width
    /// and height.
    /// </summary>
    static VideoEncoder()
    {
      s_ffmpeg = null;
      s_mencoder = null;
      s_mp4creator = null;
      s_handBrakeCLI = null;
      s_fmtVScr = "-i \"{0}\" -y -f image2 -ss {2} -vframes 1 -s {3}x{4} \"{1}\"";
      s_fmtVInfo = "-i \"{0}\"";
      // Placeholders are {0} source, {1} temp path without extension (".avi" is appended), {2}/{3}
      // size, {5} sample rate, {6} fps, {7} video bitrate and {8} audio bitrate. {4} appears in no
      // slot of this template.
      s_fmtVToAVI = "\"{0}\" -o \"{1}.avi\" -mc 1 -af channels=2 -srate {5} -oac faac -faacopts br={8}:mpeg=4:object=2 -vf scale={2}:{3},harddup -ofps {6} -ovc x264 -ffourcc H264 -x264encopts bitrate={7}:nocabac:no8x8dct:ref=2:me=umh:bframes=0:subq=6:trellis=0:weightp=0";
      var fmtVToAVI = "\"{0}\" -o \"{1}.avi\" -vf scale={2}:{3},harddup -af channels=2 -ofps {6} -srate {5} " +
        "-oac faac -faacopts br={8}:mpeg=4:object=2 -ovc lavc -ffourcc DX50 " +
        "-lavcopts vcodec=mpeg4:vbitrate={7}:vstrict=1:mbd=0:keyint=250:vmax_b_frames=0:v4mv:trell:threads=";
      // The processor count is written into the high-compatibility template once, when the type is
      // first used, so every later run uses the same thread count.
      var threads = Environment.ProcessorCount;
      s_fmtHC_VToAVI = fmtVToAVI + threads.ToString() + ":aspect={9} -mc 1";
      // Takes the same placeholder order as the AVI templates, but {5} must already be in kHz
      // text, which HandBrake produces by dividing AudioRate by 1000.
      s_fmtHandBrakeCLI = "-i \"{0}\" -t 1 -c 1 -o \"{1}.mp4\"  -f mp4 -w {2} -l {3} --crop 0:0:0:0 " +
        "--strict-anamorphic -e x264 -b {7} --vfr -a 1 " +
        "-E faac -B {8} -6 dpl2 -R {5} -D 0 --gain=0 --audio-copy-mask none " +
        "--audio-fallback ffac3 " +
        "-x ref=1:weightp=1:subq=2:rc-lookahead=10:trellis=0:8x8dct=0 --verbose=1";
      // Title-scan command used by HBSupport. Its stderr is checked for a "No title found." line.
      s_fmtHandSCan = " -i \"{0}\" -t0  --min-duration=10 -v";
      // These four steps split the temp AVI into a raw .264 stream and a raw .aac stream, then mux
      // them into "{0}.mp4" one at a time. The video step needs the frame rate as {2}.
      s_fmtOutVideo = "-ovc copy -nosound -of rawvideo -o \"{1}.264\" \"{0}\"";
      s_fmtOutAudio = "-ovc frameno -oac copy -of rawaudio -o \"{1}.aac\" \"{0}\"";
      s_fmtInVideo = "-c \"{1}.264\" -rate={2} \"{0}.mp4\"";
      s_fmtInAudio = "-c \"{1}.aac\" \"{0}.mp4\"";
      s_fmtEndOption = "-optimize \"{0}.mp4\"";

      // Lower-case extensions that DoConvert sends down the MP4Creator route. Any other extension
      // goes to HandBrake.
      s_genralFormats = new string[] { ".rmvb", ".avi", ".wmv", ".mpeg", ".mpg", ".3gp", ".flv", ".mkv", ".mov" };
      // Parses a progress line such as "Pos: 12.3s 308f (5%) 40.12fps Trem: 3min 25mb ". The
      // groups are seconds done, frames, percent, fps, minutes left and expected size, in the
      // order ReadMencoder reads them.
      s_patMCPerc = new Regex(@"Pos: {0,6}(\d{1,6}(?:\.\d)?)s {1,10}(\d{1,6})f \( ?(\d{1,2})%\) {1,6}(\d{1,6}(?:\.\d{2})?)fps Trem: {0,6}(\d{1,6})min {0,6}(\d{1,6})mb ", RegexOptions.IgnoreCase);
      // The decimal part of the percent is not optional, so "Encoding: task 1 of 1, 45.67 %"
      // matches but a whole number with no fraction does not.
      s_patHBPerc = new Regex(@"^Encoding: task 1 of 1, (\d{1,3}(?:\.\d{1,2})) \%", RegexOptions.IgnoreCase);
      // Only the hh:mm:ss part is captured and any hundredths are dropped. The same stderr line is
      // also searched for the overall bitrate.
      s_patTime = new Regex(@"(?:\s|^)Duration: (\d{2}:\d{2}:\d{2})(?:\.\d{2})?", RegexOptions.IgnoreCase);
      // Group 1 is the frame size "WxH". Group 2 is the stream bitrate and stays empty when the
      // line does not carry one.
      s_patVideo = new Regex(@"(?:\s|^)Stream #\d\.\d[^:]{0,20}: Video:[ ,\w\(\)]{0,40} (\d{1,4}x\d{1,4})(?:(?: \[[^\]]+\])?, (\d{1,6}) kb/s)?(?: [^,]{1,30})?", RegexOptions.IgnoreCase);
      s_patFps = new Regex(@"(\d{1,2}(?:\.\d{1,3})?) (?:fps|tbr)");
      s_patVbr = new Regex(@" bitrate: (\d{1,5}) kb/s", RegexOptions.IgnoreCase);
      s_patAudio = new Regex(@"(?:\s|^)Stream #\d\.\d[^:]{0,20}: Audio:[ ,\w]{0,40} (\d{4,5}) Hz(?: [^,]{1,30})?", RegexOptions.IgnoreCase);
      s_patAbr = new Regex(@" (\d{1,4}) kb/s");

      s_ffmpeg = Path.Combine(Pather.DomainPath ,"Util\\ffmpeg.exe");
      s_mencoder = Path.Combine(Pather.DomainPath, "Util\\mencoder.exe");
      s_mp4creator = Path.Combine(Pather.DomainPath, "Util\\mp4creator.exe");
      s_handBrakeCLI = Path.Combine(Pather.DomainPath, "Util\\HandBrakeCLI.exe");
    }

    /// <exception cref="System.Exception">
    /// <para>ロ 不支持此视频。</para>
    /// </exception>
    public static VideoInfo GetInfo(string file)
    {
      if (!File.Exists(file))
      {
        throw new FileNotFoundException("can't get info when file not exists.", file);
      }
      // The frame rate starts at "25" and stays there unless a video stream line carries an fps or
      // tbr value.
      string duration = null, size = null, fps = "25", hz = null, vrate = null, abr = null;
      // Only stderr is redirected, because the tool prints the stream description there. The
      // captured locals are read only after Start returns.
      using (var pr = new BProcessor(s_ffmpeg) { RedirectStandardError = true, RedirectStandardOutput = false })
      {
        // Each stderr line is matched against the duration, video and audio patterns in that
        // order, and the first pattern that matches ends the handling of that line.
        pr.ErrorReceived += (sender, args) =>
          {
            var err = args.Data;
            if (err.IsNullOrEmpty())
              return;

            if (s_patTime.IsMatch(err))
            {
              duration = s_patTime.Match(err).Groups[1].Value;
              vrate = s_patVbr.Match(err).Groups[1].Value;
              return;
            }
            if (s_patVideo.IsMatch(err))
            {
              var mc = s_patVideo.Match(err);
              size = mc.Groups[1].Value;
              // The stream bitrate is used only when the Duration line gave no overall bitrate.
              if (vrate.IsNullOrEmpty() && mc.Groups.Count > 2 && !mc.Groups[2].Value.IsNullOrEmpty())
                vrate = mc.Groups[2].Value;
              if (s_patFps.IsMatch(err))
              {
                fps = s_patFps.Match(err).Groups[1].Value;
              }
              return;
            }
            if (s_patAudio.IsMatch(err))
            {
              hz = s_patAudio.Match(err).Groups[1].Value;
              abr = s_patAbr.Match(err).Groups[1].Value;
              return;
            }
          };
        pr.Start(string.Format(s_fmtVInfo, file));
      }
      // When duration or size cannot be split, it is set to null so the next pass throws
      // "Unsupported video codec."; the loop therefore always ends by returning or throwing.
      while (true)
      {
        if (duration.IsNullOrEmpty() || size.IsNullOrEmpty() || hz.IsNullOrEmpty())
        {
          throw new Exception("Unsupported video codec.");
        }
        string[] parts = duration.Split(':');
        if (parts.Length < 3)
        {
          duration = null;
          continue;
        }
        // The hours, minutes and seconds come from the three parts, so "01:02:03" becomes 1h 2m
        // 3s.
        var length = new TimeSpan(parts[0].ToInt32(), parts[1].ToInt32(), parts[2].ToInt32());
        parts = size.Split('x');
        if (parts.Length >= 2)
        {
          var frameSize = new System.Drawing.Size(parts[0].ToInt32(), parts[1].ToInt32());
          return new VideoInfo(file, length, frameSize, fps.ToFloat(), vrate.ToInt32(), hz.ToInt32(), abr.ToInt32());
        }
        else
        {
          size = null;
        }
      }
    }

    /// <summary>
    /// Saves one frame at the given second as a jpg, then makes smaller copies of it, one for each
    /// zoom level below the level count. Files that already exist are never regenerated.
    /// </summary>
    public static void ZoomImage(int second, string file, string saveDir, int srcWidth, int srcHeight, params int[] ignores)
    {
      var name = Path.GetFileName(file);
      // The digit at index 34 of the file name gives the number of levels. With fewer than 2
      // levels, nothing is produced.
      var len = name[34].ToString().ToInt32();
      if (len < 2)
      {
        return;
      }
      var max = Math.Max(srcWidth, srcHeight);
      bool isPV = srcHeight > srcWidth;  //竖向  
      var size = Size.Empty;
      if (!saveDir.EndsWith("\\"))
        saveDir += "\\";
      int zoom = len;
      int h = isPV ? srcHeight : srcWidth;
      // h starts as the longer side of the source. When there are more than 3 levels it is capped
      // at 1920. For example, 3840x2160 with 4 levels gives h = 1920, percent 0.5 and a 1920x1080
      // frame, while 1280x720 keeps its own size.
      h = len > 3 ? (1920 > h ? h : 1920) : h;
      var percent = h.ToDouble() / max;
      if (isPV)
      {
        size = new Size((int)(srcWidth * percent), h);
      }
      else
      {
        size = new Size(h, (int)(srcHeight * percent));
      }
      // The full-size frame is named after the source with a .jpg extension, and every smaller
      // copy is resized from it.
      var savePath = Path.ChangeExtension(saveDir + name, ".jpg");
      if (!File.Exists(savePath))
      {
        // When the computed width exceeds the source width, the frame is saved at the source size
        // instead.
        if (size.Width > srcWidth)
        {
          size = new Size(srcWidth, srcHeight);
        }
        using (var bp = new BProcessor(s_ffmpeg) { RedirectStandardOutput = false, RedirectStandardError = false })
        {
          bp.Start(string.Format(s_fmtVScr, file, savePath, second, size.Width, size.Height));
        }
      }
      // Levels count down, so with len = 4 the loop makes zoom 3, 2 and 1 using ScaleNumber[1],
      // [2] and [3] as the long side. Zoom digits listed in ignores are skipped.
      for (var i = 1; i < len; i++)
      {
        zoom = len - i;
        if (ignores != null && ignores.Length > 0 && ignores.Contains(zoom))
          continue;
        percent = Images.ScaleNumber[i] / max;
        if (isPV)
        {
          size = new Size((int)(srcWidth * percent), (int)Images.ScaleNumber[i]);
        }
        else
        {
          size = new Size((int)Images.ScaleNumber[i], (int)(srcHeight * percent));
        }
        // The zoom digit replaces the character at index 35 of the name, so each level gets its
        // own file.
        var savePath2 = Path.ChangeExtension(saveDir + name.Remove(35, 1).Insert(35, zoom.ToString()), ".jpg");
        if (!File.Exists(savePath2))
          Simple.Imaging.BitmapSimpleZoom.ZoomImage(savePath, savePath2, size.Width, size.Height);
      }

    }

    public string TempDirectory { get; set; }

    public VideoInfo InputInfo { get; set; }

    public string OutputDir { get; set; }

    public int DestQuality { get; set; }

    public int AudioRate { get; set; }

    public int AudioBitRate { get; set; }

    public int VideoRate { get; set; }

    public bool HighCompatible
    {
      get { return this.GetStatus(STUS_COMPATIBLE); }
      set { this.SetStatus(STUS_COMPATIBLE, value); }
    }

    /// <summary>
    /// This one args object is reused for every event this instance raises. Handlers receive the
    /// same object each time and see it change.
    /// </summary>
    VideoConvertStateChangedEventArgs _args = new VideoConvertStateChangedEventArgs();

    static string s_ffmpeg;
    static string s_mencoder;
    static string s_mp4creator;
    static string s_handBrakeCLI;
    static readonly string s_fmtVScr;
    static readonly string s_fmtVInfo;
    static readonly string s_fmtVToAVI;
    static readonly string s_fmtHC_VToAVI;
    static readonly string s_fmtHandBrakeCLI;
    static readonly string s_fmtHandSCan;
    static readonly string s_fmtOutVideo;
    static readonly string s_fmtOutAudio;
    static readonly string s_fmtInVideo;
    static readonly string s_fmtInAudio;
    static readonly string s_fmtEndOption;
    static readonly string[] s_genralFormats;
    static readonly Regex s_patMCPerc;
    static readonly Regex s_patHBPerc;
    static readonly Regex s_patTime;
    static readonly Regex s_patVideo;
    static readonly Regex s_patFps;
    static readonly Regex s_patVbr;
    static readonly Regex s_patAudio;
    static readonly Regex s_patAbr;

    public event VideoConvertStateChangedEventHandler ConvertStateChanged;
    /// <summary>
    /// Reads the info from the file first and then sets the properties. VideoRate is the caller's
    /// vrate when it is positive and below the source bitrate; otherwise it is the smaller of the
    /// suggested rate and the source bitrate. For example, a 1500 kb/s source at quality 980 gives
    /// 1500, and vrate 1000 gives 1000.
    /// </summary>
    public void DoConvert(string inputFile, string tmpDir, string opDir, int quality, int vrate = 0, int arate = 0, int abr = 0)
    {
      InputInfo = GetInfo(inputFile);
      TempDirectory = tmpDir;
      OutputDir = opDir;
      DestQuality = quality;
      VideoRate = vrate > 0 && InputInfo.VideoBitRate > vrate ? vrate : GetVideoRate(quality) > InputInfo.VideoBitRate ? InputInfo.VideoBitRate : GetVideoRate(quality);
      // The sample rate and audio bitrate follow the same rule: the caller's value is used only
      // when it is positive and lower than the source value.
      AudioRate = arate > 0 && InputInfo.AudioRate > arate ? arate : InputInfo.AudioRate;
      AudioBitRate = abr > 0 && InputInfo.AudioBitRate > abr ? abr : InputInfo.AudioBitRate;
      DoConvert();
    }
    /// <summary>
    /// Does the same as the file overload, but uses a VideoInfo the caller already has instead of
    /// running GetInfo.
    /// </summary>
    public void DoConvert(VideoInfo info, string tmpDir, string opDir, int quality, int vrate = 0, int arate = 0, int abr = 0)
    {
      InputInfo = info;
      TempDirectory = tmpDir;
      OutputDir = opDir;
      DestQuality = quality;
      VideoRate = vrate > 0 && info.VideoBitRate > vrate ? vrate : GetVideoRate(quality) > info.VideoBitRate ? info.VideoBitRate : GetVideoRate(quality);
      AudioRate = arate > 0 && info.AudioRate > arate ? arate : info.AudioRate;
      AudioBitRate = abr > 0 && info.AudioBitRate > abr ? abr : info.AudioBitRate;
      DoConvert();
    }

    /// <summary>
    /// Checks that every setting is filled, since a zero or empty value throws, then normalises
    /// them and picks the conversion route.
    /// </summary>
    private void DoConvert()
    {
      var info = this.InputInfo;
      if (info.Equals(VideoInfo.Empty))
      {
        throw new ArgumentNullException("Videos.InputInfo", "“InputInfo”属性未设置。");
      }
      if (TempDirectory.IsNullOrEmpty())
      {
        throw new ArgumentNullException("Videos.TempDirectory", "“TempDirectory”属性未设置。");
      }
      if (OutputDir.IsNullOrEmpty())
      {
        throw new ArgumentNullException("Videos.OutputDir", "“OutputDir”属性未设置。");
      }
      if (DestQuality.Equals(0))
      {
        throw new ArgumentNullException("Videos.DestSize", "“DestSize”属性未设置。");
      }
      if (AudioBitRate.Equals(0))
      {
        throw new ArgumentNullException("Videos.AudioBitRate", "“AudioBitRate”属性未设置。");
      }
      if (AudioRate.Equals(0))
      {
        throw new ArgumentNullException("Videos.AudioRate", "“AudioRate”属性未设置。");
      }
      if (VideoRate.Equals(0))
      {
        throw new ArgumentNullException("Videos.VideoRate", "“VideoRate”属性未设置。");
      }
      var srcFile = new FileInfo(InputInfo.SrcFile);
      if (!srcFile.Exists)
      {
        throw new Exception("sourcefile not exists.");
      }
      // The sample rate is clamped to between 22050 and 44100 Hz, so 48000 becomes 44100 and 16000
      // becomes 22050.
      if (AudioRate > AUDIO_MAXHZ)
      {
        AudioRate = AUDIO_MAXHZ;
      }
      else if (AudioRate < AUDIO_MINHZ)
      {
        AudioRate = AUDIO_MINHZ;
      }
      // Wider frames are scaled to 1280 wide while keeping the aspect. For example, 1920x1080
      // gives a height of 1280/1920*1080 = 720.
      var destSize = InputInfo.Size;
      if (destSize.Width > 1280)
      {
        destSize.Height = (int)(1280.0 / destSize.Width * destSize.Height);
        destSize.Width = 1280;
      }
      // HighCompatible always uses HandBrake. Otherwise, only extensions listed in s_genralFormats
      // take the MP4Creator route.
      if (HighCompatible)
      {
        HandBrake(srcFile, destSize);
      }
      else if (Array.IndexOf(s_genralFormats, srcFile.Extension.ToLower()) >= 0)
      {
        MP4Creator(srcFile, destSize);
      }
      else
      {
        HandBrake(srcFile, destSize);
      }
    }

    /// <summary>
    /// The steps run in order: encode to a temp AVI, split it into raw video and raw audio, mux
    /// both into OutputDir/name.mp4, then optimise that file. Each intermediate file is deleted
    /// once the next step has used it, and the finally block deletes anything left under
    /// TempDirectory.
    /// </summary>
    private void MP4Creator(FileInfo sourcefile, Size destSize)
    {
      var mc = new BProcessor(s_mencoder);
      var mp = new BProcessor(s_mp4creator) { RedirectStandardOutput = false };
      var fName = Path.GetFileNameWithoutExtension(this.InputInfo.SrcFile);
      var fPath = Path.Combine(TempDirectory, fName);
      var mb = sourcefile.Length / InputInfo.Duration.TotalSeconds;
      var file = InputInfo.SrcFile;
      List<string> tmpfiles = new List<string>(4);
      try
      {
        file = fPath + ".avi";
        tmpfiles.Add(file);
        if (File.Exists(file))
        {
          File.Delete(file);
        }
        // UserState is read only after ReadMencoder has had the chance to set it on the "Flushing
        // video frames." line. If that line never appears, the step counts as a failure.
        mc.ResetEvent();
        mc.RedirectStandardOutput = true;
        _args.State = VideoConvertState.Converting;
        mc.OutputReceived += new DataReceivedEventHandler(ReadMencoder);
        mc.Start(string.Format(s_fmtVToAVI, InputInfo.SrcFile, fPath, destSize.Width, destSize.Height, DestQuality, AudioRate, InputInfo.FPS, VideoRate, AudioBitRate));
        if (!mc.UserState.ToBool(false))
        {
          throw new Exception("convert failed.");
        }
        // Output is not redirected for the split steps, so progress is reported only for the first
        // encode.
        mc.RedirectStandardOutput = false;

        tmpfiles.Add(fPath + ".264");
        mc.Start(string.Format(s_fmtOutVideo, file, fPath));
        // The progress fields are zeroed so that listeners of the Merging event do not see figures
        // left over from the encode.
        _args.Percent = 0;
        _args.Remainder = 0;
        _args.Speed = 0;
        _args.CompletedSecond = 0;
        _args.ExpectLength = 0;
        _args.Frames = 0;
        _args.State = VideoConvertState.Merging;
        OnVideoConvertStateChanged(_args);
        tmpfiles.Add(fPath + ".aac");
        mc.Start(string.Format(s_fmtOutAudio, file, fPath));
        // The AVI is deleted only when it lies under TempDirectory, so a source file outside it is
        // never removed.
        if (File.Exists(file) && file.StartsWith(TempDirectory, StringComparison.CurrentCultureIgnoreCase))
        {
          try
          {
            File.Delete(file);
          }
          catch
          {
            Simlog.TraceError("转换过程：删除临时目录压缩文件失败", file);
          }
        }
        var saveFile = Path.Combine(OutputDir, fName);
        // The raw video is muxed with the source frame rate. Audio is added in a second run on the
        // same output file.
        mp.Start(string.Format(s_fmtInVideo, saveFile, fPath, InputInfo.FPS));
        file = fPath + ".264";
        if (File.Exists(file))
        {
          try
          {
            File.Delete(file);
          }
          catch
          {
            Simlog.TraceError("转换过程：删除临时目录264文件失败", file);
          }
        }
        mp.Start(string.Format(s_fmtInAudio, saveFile, fPath));
        file = fPath + ".aac";
        if (File.Exists(file))
        {
          try
          {
            File.Delete(file);
          }
          catch
          {
            Simlog.TraceError("转换过程：删除临时目录aac文件失败", file);
          }
        }
        // The final run of s_mp4creator passes the -optimize switch for the finished MP4.
        mp.Start(string.Format(s_fmtEndOption, saveFile));
        _args.State = VideoConvertState.Done;
        OnVideoConvertStateChanged(_args);
      }
      catch (SimpleException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new Exception("video convert failed.", ex);
      }
      finally
      {
        mc.Dispose();
        mp.Dispose();
        if (tmpfiles.Count > 0)
        {
          foreach (var path in tmpfiles)
          {
            if (File.Exists(path) && path.StartsWith(TempDirectory, StringComparison.CurrentCultureIgnoreCase))
            {
              try
              {
                File.Delete(path);
              }
              catch
              {
              }
            }
          }
          tmpfiles.Clear();
          tmpfiles = null;
        }
      }
    }

    /// <summary>
    /// When s_handBrakeCLI is missing, it is downloaded first. If the download fails, the method
    /// throws before any encoding starts.
    /// </summary>
    private void HandBrake(FileInfo sourcefile, Size destSize)
    {
      if (!File.Exists(s_handBrakeCLI))
      {
        try
        {
          _args.State = VideoConvertState.DownCoder;
          DownCoder("https://www.coderhost.example/d/Coder/hbcoder.coder", s_handBrakeCLI);
        }
        catch (Exception ex)
        {
          throw new Exception("下载必要的解码器失败！", ex);
        }
      }

      var mc = new BProcessor(s_mencoder) { RedirectStandardOutput = true };
      var cmd = new BProcessor(s_handBrakeCLI);
      var mp = new BProcessor(s_mp4creator) { RedirectStandardOutput = false };
      var fName = Path.GetFileNameWithoutExtension(this.InputInfo.SrcFile);
      var fPath = Path.Combine(TempDirectory, fName);
      var sLength = sourcefile.Length / InputInfo.Duration.TotalSeconds;
      var file = InputInfo.SrcFile;
      List<string> tmpfiles = new List<string>(4);
      try
      {
        var srcFile = InputInfo.SrcFile;
        file = fPath + ".mp4";
        if (File.Exists(file))
        {
          File.Delete(file);
        }
        // When the source needs a pre-pass, because HighCompatible is set or HBSupport finds no
        // title, it is first re-encoded to a temp AVI, and that AVI becomes the input for
        // HandBrake.
        if (HighCompatible || !HBSupport(srcFile))
        {
          srcFile = file = fPath + ".avi";
          tmpfiles.Add(file);
          _args.State = VideoConvertState.Compress;
          mc.OutputReceived += ReadMencoder;
          mc.Start(string.Format(s_fmtHC_VToAVI,
            InputInfo.SrcFile, fPath, destSize.Width, destSize.Height, DestQuality, AudioRate, InputInfo.FPS, VideoRate, AudioBitRate, GetAspect(destSize.Width, destSize.Height)));
          if (!mc.UserState.ToBool(false))
          {
            throw new Exception("compress failed.");
          }
        }
        cmd.RedirectStandardError = true;
        cmd.RedirectStandardOutput = true;
        _args.State = VideoConvertState.Converting;
        cmd.OutputReceived += ReadHandBrakeOut;
        cmd.ErrorReceived += ReadHandBrakeErr;


        // The sample rate is given in kHz text with at most one decimal, so 44100 becomes "44.1"
        // and 32000 becomes "32".
        cmd.Start(string.Format(s_fmtHandBrakeCLI,
          srcFile, fPath, destSize.Width, destSize.Height, DestQuality, (AudioRate / 1000.0).ToString("##0.#"), InputInfo.FPS, VideoRate, AudioBitRate));
        // Success depends on ReadHandBrakeErr seeing "Encode done!". A "No title found." line sets
        // failure.
        if (!cmd.UserState.ToBool(false))
        {
          throw new Exception("convert failed.");
        }
        var saveFile = Path.Combine(OutputDir, fName);
        // The temp MP4 is moved into OutputDir unless both paths are the same, and any MP4 already
        // there is replaced.
        if (!saveFile.EqualsIgnoreCase(fPath))
        {
          if (File.Exists(saveFile + ".mp4"))
            File.Delete(saveFile + ".mp4");
          File.Move(fPath + ".mp4", saveFile + ".mp4");
        }
        mp.Start(string.Format(s_fmtEndOption, saveFile));
        _args.State = VideoConvertState.Done;
        OnVideoConvertStateChanged(_args);
      }
      catch (SimpleException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new Exception("video convert failed.", ex);
      }
      finally
      {
        mc.Dispose();
        cmd.Dispose();
        mp.Dispose();
        if (tmpfiles.Count > 0)
        {
          foreach (var path in tmpfiles)
          {
            if (File.Exists(path) && path.StartsWith(TempDirectory, StringComparison.CurrentCultureIgnoreCase))
            {
              try
              {
                File.Delete(path);
              }
              catch
              {
              }
            }
          }
          tmpfiles.Clear();
          tmpfiles = null;
        }
      }
    }

    /// <summary>
    /// Runs the title scan on the file and returns false only when stderr contains the exact line
    /// "No title found.". Any other outcome counts as supported.
    /// </summary>
    private static bool HBSupport(string scanFile)
    {
      var result = true;
      using (var pr = new BProcessor(s_handBrakeCLI) { RedirectStandardError = true, RedirectStandardOutput = false })
      {
        pr.ErrorReceived += (sender, args) =>
        {
          if (args.Data == "No title found.")
          {
            result = false;
          }
        };
        pr.Start(string.Format(s_fmtHandSCan, scanFile));
      }
      return result;
    }

    /// <summary>
    /// Downloads into a temp file under the Util folder and moves it to the save path when the
    /// download completes. Download progress goes out through the same ConvertStateChanged event.
    /// </summary>
    private void DownCoder(string url, string save)
    {
      var http = DownHelper.CreateHttpClient(url);
      var tmpFile = Pather.DomainPath + "Util\\tempCoder.coder";
      if (File.Exists(tmpFile))
      {
        File.Delete(tmpFile);
      }
      var saveStream = File.Open(tmpFile, FileMode.Append, FileAccess.Write, FileShare.None);
      http.OnDownloading += (sender, downarg) =>
      {
        // Percent is the bytes written so far divided by the response length, times 100. For
        // example, 5 MB of 20 MB gives 25.
        _args.Percent = (int)(saveStream.Length / (double)downarg.ResponseLength * 100);
        OnVideoConvertStateChanged(_args);
      };
      // The stream is closed before the move, because it was opened with FileShare.None.
      http.Downloaded += (sender, downarg) =>
      {
        if (File.Exists(tmpFile))
        {
          saveStream.Close();
          saveStream.Dispose();
          File.Move(tmpFile, save);
        }
        _args.Percent = 100;
        OnVideoConvertStateChanged(_args);
      };
      _args.State = VideoConvertState.DownCoder;
      // When the stream already holds bytes, its length is passed to Download as the position to
      // continue from.
      if (saveStream.Length > 0)
      {
        http.Download(saveStream, saveStream.Length);
      }
      else
      {
        http.Download(saveStream);
      }
    }

    /// <summary>
    /// Fills _args from progress lines and raises the event for each one. The flush line marks the
    /// encode as successful through the sender's UserState.
    /// </summary>
    private void ReadMencoder(object sender, DataReceivedEventArgs args)
    {
      var data = args.Data;
      if (data.IsNullOrEmpty())
        return;
      var mc = s_patMCPerc.Match(data);
      if (mc.Success)
      {
        var mcGroup = mc.Groups;
        _args.CompletedSecond = mcGroup[1].Value.ToDouble(0);
        _args.Frames = mcGroup[2].Value.ToInt32(0);
        _args.Percent = mcGroup[3].Value.ToInt32(0);
        _args.Speed = mcGroup[4].Value.ToFloat(0);
        _args.Remainder = mcGroup[5].Value.ToInt32(0);
        // Group 6 is converted from the Group object itself, while every other field uses its
        // Value.
        _args.ExpectLength = mcGroup[6].ToInt32(0);
        OnVideoConvertStateChanged(_args);
      }
      else if (data == "Flushing video frames.")
      {
        var br = sender as BProcessor;
        br.ResetEvent();
        br.UserState = true;

      }
    }

    /// <summary>
    /// Turns HandBrake percent lines into whole numbers rounded up, so 45.01 becomes 46, and raises
    /// the event.
    /// </summary>
    private void ReadHandBrakeOut(object sender, DataReceivedEventArgs args)
    {
      var data = args.Data;
      if (data.IsNullOrEmpty())
        return;
      var match = s_patHBPerc.Match(data);
      if (match.Success)
      {
        _args.Percent = (int)Math.Ceiling(match.Groups[1].Value.ToDouble(0));
        OnVideoConvertStateChanged(_args);
      }
    }

    /// <summary>
    /// Only these two exact stderr lines change the processor's UserState; every other line is
    /// ignored.
    /// </summary>
    private void ReadHandBrakeErr(object sender, DataReceivedEventArgs args)
    {
      var data = args.Data;
      if (data == "Encode done!")
      {
        var pr = sender as BProcessor;
        pr.ResetEvent();
        pr.UserState = true;
      }
      else if (data == "No title found.")
      {
        var pr = sender as BProcessor;
        pr.ResetEvent();
        pr.UserState = false;
      }
    }

    protected virtual void OnVideoConvertStateChanged(VideoConvertStateChangedEventArgs e)
    {
      if (ConvertStateChanged != null)
        ConvertStateChanged(this, e);
    }

    /// <summary>
    /// Backs the HighCompatible flag through the IStatusble helpers.
    /// </summary>
    int IStatusble.StatusNumber
    {
      get;
      set;
    }

    //1:流畅，2：清晰，3：高清
    public static int GetQStus(int qua)
    {
      var result = 0;
      if (qua.Equals(DefaultQuality))
      {
        result = 2;
      }
      else if (qua < DefaultQuality)
      {
        result = 1;
      }
      else if (qua > DefaultQuality)
      {
        result = 3;
      }
      return result;
    }
    /// <summary>
    /// "@1:流畅，2：清晰，3：高清"
    /// </summary>
    public static int GetQua(int qua)
    {
      var result = DefaultQuality;
      switch (qua)
      {
        case 1:
          result = LowQuallity;
          break;
        case 3:
          result = HighQuality;
          break;
      }
      return result;
    }
  }
}
