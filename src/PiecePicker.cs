/*
 * Base for chained pickers. Each virtual member forwards to the picker given at construction, so a
 * subclass overrides only what it changes and every other call passes down the chain.
 */
using System.Collections.Generic;
using MonoTorrent.Common;
using MonoTorrent.Client.Messages;
using MonoTorrent.Client.Messages.Standard;

namespace MonoTorrent.Client
{
	/// <summary>
	/// A picker that hands each call on to the picker it wraps, unless it overrides it.
	/// </summary>
	public abstract class PiecePicker
	{
		/// <summary>
		/// The next picker in the chain; every member not overridden calls it.
		/// </summary>
		private PiecePicker picker;

		protected PiecePicker(PiecePicker picker)
		{
			this.picker = picker;
		}

		public virtual BitField Bitfield
		{
			get { return picker.Bitfield; }
		}

		public virtual void CancelRequest(PeerId peer, int piece, int startOffset, int length)
		{
			picker.CancelRequest(peer, piece, startOffset, length);
		}

		public virtual void CancelRequests(PeerId peer)
		{
			picker.CancelRequests(peer);
		}

		public virtual void CancelTimedOutRequests()
		{
			picker.CancelTimedOutRequests();
		}

		public virtual RequestMessage ContinueExistingRequest(PeerId peer)
		{
			return picker.ContinueExistingRequest(peer);
		}

		/// <summary>
		/// Per the picker tests, this is the number of block requests still outstanding.
		/// </summary>
		public virtual int CurrentRequestCount()
		{
			return picker.CurrentRequestCount();
		}

		/// <summary>
		/// Per the picker tests, these are the pieces currently being fetched, and a completed
		/// piece leaves the list.
		/// </summary>
		public virtual List<Piece> ExportActiveRequests()
		{
			return picker.ExportActiveRequests();
		}

		/// <summary>
		/// PieceManager passes our bitfield, the torrent's files and an empty set of pieces already
		/// in progress.
		/// </summary>
		public virtual void Initialise(BitField bitfield, TorrentFile[] files, IEnumerable<Piece> requests)
		{
			picker.Initialise(bitfield, files, requests);
		}

		public virtual bool IsInteresting(BitField bitfield)
		{
			return picker.IsInteresting(bitfield);
		}

		/// <summary>
		/// PieceManager passes 0 and the bitfield's length, so endIndex is one past the last piece
		/// considered.
		/// </summary>
		public virtual MessageBundle PickPiece(PeerId id, BitField peerBitfield, List<PeerId> otherPeers, int count, int startIndex, int endIndex)
		{
			return picker.PickPiece(id, peerBitfield, otherPeers, count, startIndex, endIndex);
		}

		public virtual void Reset()
		{
			picker.Reset();
		}

		/// <summary>
		/// Per the picker tests, this returns true with the piece for a block requested from this
		/// peer, and false with null for one already received.
		/// </summary>
		public virtual bool ValidatePiece(PeerId peer, int pieceIndex, int startOffset, int length, out Piece piece)
		{
			return picker.ValidatePiece(peer, pieceIndex, startOffset, length, out piece);
		}
	}
}
