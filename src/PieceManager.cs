/*
 * Links a torrent manager to one high-priority picker. Interest checks and request picks pass the
 * peer's own bitfield, and picked messages are queued on that peer.
 */
using MonoTorrent.Client.Messages;

namespace MonoTorrent.Client
{
	public class PieceManager
	{
		private TorrentManager manager;
		private HighPrioritySetPiecePicker picker;

		internal PieceManager(TorrentManager manager)
		{
			this.manager = manager;
			picker = new HighPrioritySetPiecePicker();
			// The picker starts from our bitfield with no pieces already in progress.
			picker.Initialise(manager.Bitfield, manager.Torrent.Files, new Piece[0]);
		}

		public bool IsInteresting(PeerId id)
		{
			return picker.IsInteresting(id.BitField);
		}

		/// <summary>
		/// Queues the next request the picker gives for the peer; false when it gives none.
		/// </summary>
		public bool AddPieceRequest(PeerId id)
		{
			// A count of 1 over the whole bitfield, which ends exclusively at Length, gives at
			// most one block per call.
			MessageBundle bundle = picker.PickPiece(id, id.BitField, manager.Peers.ConnectedPeers, 1, 0, id.BitField.Length);
			if (bundle == null)
				return false;

			foreach (PeerMessage message in bundle.Messages)
				id.Enqueue(message);
			return true;
		}

		public void SetHighPriorityRange(int start, int end)
		{
			// Passing the picker itself as the source keeps pieces already active in the new
			// range, per the picker tests.
			picker.SetHighPriorityRange(start, end, manager.Torrent, picker);
		}
	}
}
