namespace MonoTorrent.Client
{
	public class ConnectionMonitor
	{
		/// <summary>
		/// Bytes per second.
		/// </summary>
		public int DownloadSpeed { get; set; }
	}
}
