/*
 * Defines the download outcome states and two callback delegates taking event arguments.
 */
namespace Bus.Tools
{
	public enum DownloadedState
	{
		Failed,
		Downloading,
		Success
	}

	public delegate void NetRepliedEventHandler(NetRepliedEventArgs e);
	public delegate void QueueDownloadEventHandler(QueueDownloadedEventArgs args);
}
