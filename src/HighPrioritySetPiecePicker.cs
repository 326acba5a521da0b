/*
 * Keeps a window of locally missing pieces from start up to end and hands out block requests for
 * them one at a time, recording each outstanding request as a block index, piece and peer.
 * SetHighPriorityRange rebuilds that window and reuses Piece objects the other picker already has
 * in flight, so their requested blocks become tracked requests here. PickPiece first gives out
 * blocks nobody has requested, then asks this peer again for blocks still not received.
 * ValidatePiece matches an arriving block to its request, sends cancels for the same block to
 * other peers and drops finished pieces. Initialise must run first, since it creates the piece
 * list and sets the local bitfield.
 */
using System;
using System.Collections.Generic;
using MonoTorrent.Common;
using MonoTorrent.Client.Messages.Standard;
using MonoTorrent.Client.Messages;

namespace MonoTorrent.Client
{
	class HighPrioritySetPiecePicker : PiecePicker
	{
		/// <summary>
		/// The pair int.MaxValue and int.MinValue marks "no range set"; because start may not
		/// exceed end, no real range can match it in the early-return check.
		/// </summary>
		private int _highPriorityStart = int.MaxValue;
		private int _highPriorityEnd = int.MinValue;
		List<Piece> pieces;
		List<Request> requests;
		BitField _bitfield;

		class Request
		{
			public int BlockIndex { get; set; }
			public Piece Piece { get; set; }
			public PeerId Peer { get; set; }

			public Request (int blockIndex, Piece piece, PeerId peer)
			{
				this.BlockIndex = blockIndex;
				this.Piece = piece;
				this.Peer = peer;
			}
		}

		public HighPrioritySetPiecePicker()
			: base(null)
		{
			this.requests = new List<Request>();
		}

		private static bool PTimedOut(Request r)
		{
			return r.Piece[r.BlockIndex].RequestTimedOut;
		}

		/// <summary>
		/// Cached delegate, so CancelTimedOutRequests does not build a new predicate on every call.
		/// </summary>
		static Predicate<Request> TimedOut = new Predicate<Request>(PTimedOut);

		private static bool PNotRequested(Request r)
		{
			return r.Piece[r.BlockIndex].RequestedOff == null;
		}

		static Predicate <Request> NotRequested = new Predicate<Request>(PNotRequested);

		/// <summary>
		/// The end index is exclusive: start 4 and end 8 tracks whichever of pieces 4 to 7 are
		/// still missing. Calling again with the same bounds does nothing.
		/// </summary>
		public void SetHighPriorityRange(int start, int end, Torrent torrent, PiecePicker originalPicker)
		{
			if (torrent == null)
				throw new ArgumentNullException("torrent", "torrent is null.");

			if (originalPicker == null)
				throw new ArgumentNullException("originalPicker", "originalPicker is null.");

			if (start > end)
				throw new ArgumentException("start must be smaller than end", "start");

			if (start == _highPriorityStart && end == _highPriorityEnd)
				return;

			// Requests outside the new range are released without sending cancel messages to
			// peers, and their pieces are no longer tracked.
			CancelWhere(delegate(Request req)
			{
				return req.Piece.Index < start || req.Piece.Index >= end;
			}, false);
			pieces.RemoveAll(p => p.Index < start || p.Index >= end);

			// Pieces reused from here keep their requested blocks, and AddPiece records those
			// blocks as requests made by the same peers.
			List<Piece> activeRequests = originalPicker.ExportActiveRequests(); //requests of base piece picker

			for (int i = start; i < end; i++)
			{
				if (_bitfield[i] == true)
					continue;

				// Pieces kept from the previous range are skipped, so their block state and
				// requests are preserved.
				if (pieces.Exists(p => p.Index == i))
					continue;

				AddPieceByIndex(i, activeRequests, torrent);
			}

			_highPriorityStart = start;
			_highPriorityEnd = end;
		}

		private void AddPieceByIndex(int index, List<Piece> activeRequests, Torrent torrent)
		{
			if (_bitfield[index])
				return;

			// If we've already got a request for a piece from the base rarest-first algorithm we reuse it

			Piece p = activeRequests.Find(pi => pi.Index == index);
			if (p == null)
				p = new Piece(index, torrent);

			AddPiece(p);
		}

		/// <summary>
		/// Removal happens after the loop, so the loop index stays valid while cancel messages are
		/// queued. A block is released only if the request's peer still holds it, so a block since
		/// given to another peer stays assigned.
		/// </summary>
		private void CancelWhere(Predicate<Request> predicate, bool sendCancel)
		{
			for (int i = 0; i < requests.Count; i++)
			{
				Request req = requests[i];
				if (predicate(req))
				{
					// Release the block if this peer still holds it
					Block b = req.Piece[req.BlockIndex];
					if (b.RequestedOff == req.Peer)
						req.Piece.Blocks[req.BlockIndex].RequestedOff = null;

					if (sendCancel)
						req.Peer.Enqueue(new CancelMessage(req.Piece.Index, req.Piece[req.BlockIndex].StartOffset, req.Piece[req.BlockIndex].RequestLength));
				}
			}
			requests.RemoveAll(predicate);
		}

		public override void CancelTimedOutRequests()
		{
			CancelWhere(TimedOut, false);
		}

		public override RequestMessage ContinueExistingRequest(PeerId peer)
		{
			return null;
		}

		public override int CurrentRequestCount()
		{
			return this.requests.Count;
		}

		public override List<Piece> ExportActiveRequests()
		{
			return new List<Piece>(pieces);
		}

		private void AddPiece(Piece piece)
		{
			// The match is by reference, not by index, so only the same Piece object is kept out
			// twice.
			if (pieces.Exists(p => ReferenceEquals(p, piece)))
				return;
			
			pieces.Add(piece);
			// Each block that already has a peer becomes a tracked request, so later cancels and
			// ValidatePiece can match it.
			for (int j = 0; j < piece.BlockCount; j++)
			{
				if (piece.Blocks[j].RequestedOff == null)
					continue;

				Request request = new Request(j, piece, piece.Blocks[j].RequestedOff);
				requests.Add(request);
				}
			}

		public override void Initialise(BitField bitfield, TorrentFile[] files, IEnumerable<Piece> requests)
		{
			this.pieces = new List<Piece>(requests);
			this._bitfield = bitfield;
			_highPriorityStart = int.MaxValue;
			_highPriorityEnd = int.MinValue;
		}

		public override bool IsInteresting(BitField bitfield)
		{
			// A peer is interesting when it holds at least one piece we don't have yet.
			for (int i = bitfield.FirstTrue(0, bitfield.Length); i != -1; i = bitfield.FirstTrue(i + 1, bitfield.Length))
				if (!_bitfield[i])
					return true;
			return false;
		}

		/// <summary>
		/// At most one block request is returned, or null when the peer is choking us or no listed
		/// piece it has still needs a block.
		/// </summary>
		public override MessageBundle PickPiece(PeerId id, BitField peerBitfield, List<PeerId> otherPeers, int count, int startIndex, int endIndex)
		{
			if (id.IsChoking)
				return null;

			foreach (Piece p in pieces)
			{
				if (!peerBitfield[p.Index] || p.AllBlocksRequested || _bitfield[p.Index])
					continue;

				for (int i = 0; i < p.BlockCount; i++)
				{
					if (p.Blocks[i].Requested)
						continue;

					p.Blocks[i].Requested = true;
					Request r = new Request(i, p, id);
					requests.Add(r);
					return new MessageBundle(p.Blocks[i].CreateRequest(id));
				}
			}

			// Second pass: blocks requested but not yet received may be requested again from this
			// peer, so one block can be in flight at several peers until ValidatePiece cancels the
			// others.
			foreach (Piece p in pieces)
			{
				if (peerBitfield[p.Index] == false || _bitfield[p.Index] == true)
					continue;

				for (int i = 0; i < p.BlockCount; i++)
				{
					if (p.Blocks[i].Received || AlreadyRequested(p.Blocks[i], id))
						continue;

					// What if a pending block is never picked for download? We need to move it back in queue periodically.
					int stepsLeft = requests.Count;
					// stepsLeft caps the passes at the starting request count. Each match is moved to
					// the end and j-- revisits its slot, which would otherwise repeat forever.
					for (int j = 0; j < requests.Count - 1 && stepsLeft-- > 0; j++)
					{
						// Only requests for the same block, meaning the same piece index and start
						// offset, are moved.
						if (requests[j].Piece.Index != p.Index)
							continue;

						if (requests[j].Piece[requests[j].BlockIndex].StartOffset != p.Blocks[i].StartOffset)
							continue;
						Request moved = requests[j];
						requests.RemoveAt(j);
						requests.Add(moved);
						j--;
					}

					p.Blocks[i].Requested = true;
					Request r = new Request(i, p, id);
					requests.Add(r);

					return new MessageBundle(p.Blocks[i].CreateRequest(id));
				}
			}
			return null;
		}

		/// <summary>
		/// Adds a new Piece for each index set in the given bitfield that is not yet tracked; the
		/// local bitfield is not checked here.
		/// </summary>
		private void LoadPieces(PeerId id, BitField b)
		{
			int length = b.Length;
			for (int i = b.FirstTrue(0, length); i != -1; i = b.FirstTrue(i + 1, length))
			{
				if (!pieces.Exists( p => p.Index == i))
					pieces.Add(new Piece(i,id.TorrentManager.Torrent));
			}
		}

		/// <summary>
		/// True only when this same peer already has a request for the block; requests held by
		/// other peers do not count.
		/// </summary>
		private bool AlreadyRequested(Block block, PeerId id)
		{
			return requests.Exists(r => {
				if (r.Piece.Index == block.PieceIndex)
				{
					if (r.Piece[r.BlockIndex].StartOffset == block.StartOffset)
					{
						return r.Peer == id;
					}
				}
				return false;
			});
		}

		/// <summary>
		/// Only the request list is cleared; tracked pieces and the Requested flags on their blocks
		/// stay as they are.
		/// </summary>
		public override void Reset()
		{
			requests.Clear();
		}

		public override void CancelRequest(PeerId peer, int piece, int startOffset, int length)
		{
			CancelWhere(delegate(Request r) {
				if (r.Piece.Index != piece)
					return false;

				Block b = r.Piece[r.BlockIndex];
				if (b.StartOffset != startOffset)
					return false;

				if (r.Piece[r.BlockIndex].RequestLength != length)
					return false;

				return peer.Equals(r.Peer);
			}, false);
		}

		public override void CancelRequests(PeerId peer)
		{
			CancelWhere(r => r.Peer == peer, false);
		}

		/// <summary>
		/// The block is accepted only if this peer has a request that matches piece index, offset
		/// and length. The block index comes from the offset divided by Piece.BlockSize, so an
		/// offset of 2 × BlockSize marks block 2.
		/// </summary>
		public override Boolean ValidatePiece(PeerId peer, int pieceIndex, int startOffset, int length, out Piece piece)
		{
			for (int i = 0; i < this.requests.Count; i++)
			{
				Request request = requests[i];
				if (request.Piece.Index != pieceIndex)
					continue;

				Block block = request.Piece[request.BlockIndex];
				if (block.StartOffset != startOffset)
					continue;
				if (request.Piece[request.BlockIndex].RequestLength != length)
					continue;

				if (request.Peer != peer)
					continue;

				for (int j = 0; j < pieces.Count; j++)
				{
					if (pieces[j].Index != pieceIndex)
						continue;

					Piece found = pieces[j];

					// Cancel the same block where it was requested from other peers
					CancelWhere((Request req) => {
						if (req.Piece.Index != pieceIndex)
							return false;
						Block b = req.Piece[req.BlockIndex];
						if (b.StartOffset != startOffset)
							return false;
						if (req.Piece[req.BlockIndex].RequestLength != length)
							return false;

						return req.Peer != peer;
					}, true);                    
					found.Blocks[startOffset / Piece.BlockSize].Received = true;

					// A finished piece leaves the list, so PickPiece stops scanning it.
					if (found.AllBlocksReceived)
						pieces.Remove(found);

					requests.Remove(request);
					piece = found;
					return true;
				}
			}
			// No matching request from this peer, so the block is rejected and piece is null.
			piece = null;
			return false;
		}

		public override BitField Bitfield
		{
			get { return this._bitfield; }
		}
	}
}
