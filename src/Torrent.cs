namespace MonoTorrent.Common
{
	public class Torrent
	{
		public TorrentFile[] Files { get; private set; }
		public int PieceLength { get; private set; }
		public long Size { get; private set; }

		/// <summary>
		/// The number of pieces; the last one may be shorter than PieceLength.
		/// </summary>
		public int Pieces
		{
			get { return (int)((Size + PieceLength - 1) / PieceLength); }
		}

		public Torrent(int pieceLength, TorrentFile[] files)
		{
			PieceLength = pieceLength;
			Files = files;
			foreach (TorrentFile file in files)
				Size += file.Length;
		}
	}
}
