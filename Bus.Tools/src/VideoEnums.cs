namespace Bus.Tools
{
	/// <summary>
	/// Done is 0, so an unset state reads as finished.
	/// </summary>
	public enum VideoConvertState : int
	{
		/// <summary>
		/// 转换结束
		/// </summary>
		Done			= 0,
		/// <summary>
		/// 正在转换
		/// </summary>
		Converting		= 1,
		/// <summary>
		/// 合并中
		/// </summary>
		Merging			= 2,
		/// <summary>
		/// 正在下载必要编解码器
		/// </summary>
		DownCoder		= 3,
		/// <summary>
		/// 正在进行压缩包的回转操作
		/// </summary>
		Compress		= 4
	}
	/// <summary>
	/// Values are powers of two so a rotation and a mirror or flip can be combined. None is 0.
	/// </summary>
	public enum FileRotate : int
	{
		Clockwise		= 1,
		AntiClockwise	= 2,
		Mirror			= 4,
		Flip			= 8,
		None			= 0
	}
	public enum RemoteFileNameType : int
	{
		/// <summary>
		/// 完整的Uri
		/// </summary>
		FullUrl			= 0,
		/// <summary>
		/// 相对于应用程序网址的相对路径
		/// </summary>
		RelativeUri		= 1,
		/// <summary>
		/// 自动判断：符合网址格式时为完整的Uri，否则为相对路径
		/// </summary>
		Auto			= 2
	}
	/// <summary>
	/// Negative values are not release channels. Values 0 to 3 rise from private builds up to
	/// recommended updates, and only Foreground is uploaded.
	/// </summary>
	public enum VersionStatus : int
	{
		NotUpdate		= -2,
		OutVersion		= -1,
		/// <summary>
		/// 私有开发版
		/// </summary>
		Private			= 0,
		/// <summary>
		/// 可选更新，不上传
		/// </summary>
		Optional		= 1,
		/// <summary>
		/// 仅后台更新，不上传
		/// </summary>
		Background		= 2,
		/// <summary>
		/// 推荐更新，上传
		/// </summary>
		Foreground		= 3
	}
	public delegate void VideoConvertStateChangedEventHandler(object sender, VideoConvertStateChangedEventArgs e);
}
