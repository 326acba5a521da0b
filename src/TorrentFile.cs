/*
 * Holds one file's path and byte length; Torrent sums the lengths into its size.
 */
namespace MonoTorrent.Common
{
	public class TorrentFile
	{
		public string Path { get; private set; }
		public long Length { get; private set; }

		public TorrentFile(string path, long length)
		{
			Path = path;
			Length = length;
		}
	}
}
