/*
 * Holds one torrent's state: its metadata, the pieces we have, connected and known peers, and the
 * piece manager. It also queues interest changes to peers.
 */
using MonoTorrent.Common;
using MonoTorrent.Client.Messages.Standard;

namespace MonoTorrent.Client
{
	public class TorrentManager
	{
		public Torrent Torrent { get; private set; }
		/// <summary>
		/// The pieces we have.
		/// </summary>
		public BitField Bitfield { get; private set; }
		public PeerManager Peers { get; private set; }
		public PieceManager PieceManager { get; private set; }
		public int MaxConnections { get; set; }

		public bool Complete
		{
			get { return Bitfield.AllTrue; }
		}

		public bool CanConnectToOtherPeer
		{
			// MaxConnections defaults to 50.
			get { return Peers.ConnectedPeers.Count < MaxConnections; }
		}

		public TorrentManager(Torrent torrent)
		{
			Torrent = torrent;
			Bitfield = new BitField(torrent.Pieces);
			Peers = new PeerManager();
			MaxConnections = 50;
			// This comes last because the PieceManager constructor reads Bitfield and
			// Torrent.Files from this manager.
			PieceManager = new PieceManager(this);
		}

		public void SetAmInterestedStatus(PeerId id, bool interesting)
		{
			// Repeating the current value queues nothing; only a change sends Interested or
			// NotInterested.
			if (id.AmInterested == interesting)
				return;

			id.AmInterested = interesting;
			if (interesting)
				id.Enqueue(new InterestedMessage());
			else
				id.Enqueue(new NotInterestedMessage());
		}
	}
}
