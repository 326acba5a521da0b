/*
 * Checks HighPrioritySetPiecePicker directly on a three-piece torrent. It covers building and
 * moving its range, reusing active pieces from another picker, validating received blocks with
 * cancels sent elsewhere, and releasing requests by block, peer, timeout and reset.
 */
using System;
using System.Collections.Generic;
using MonoTorrent.Client;
using Xunit;

namespace TorrentClient.Tests
{
	public class HighPrioritySetPiecePickerTests
	{
		/// <summary>
		/// xUnit builds a new test class instance per test, so each test gets its own manager.
		/// </summary>
		TorrentManager manager = Setup.Manager(3);

		HighPrioritySetPiecePicker Picker(int start, int end)
		{
			HighPrioritySetPiecePicker picker = new HighPrioritySetPiecePicker();
			picker.Initialise(manager.Bitfield, manager.Torrent.Files, new Piece[0]);
			// The picker passes itself as the source, so no active pieces come from elsewhere.
			picker.SetHighPriorityRange(start, end, manager.Torrent, picker);
			return picker;
		}

		void Pick(HighPrioritySetPiecePicker picker, PeerId id)
		{
			// Picks one block from anywhere in the peer's bitfield and requires a non-null bundle.
			Assert.NotNull(picker.PickPiece(id, id.BitField, manager.Peers.ConnectedPeers, 1, 0, id.BitField.Length));
		}

		[Fact]
		public void SetHighPriorityRangeAddsMissingPiecesReusesActiveOnesAndReleasesOthers()
		{
			manager.Bitfield[1] = true;
			PeerId peer = Setup.AddPeer(manager, "peer", 0, 1, 2);
			HighPrioritySetPiecePicker original = Picker(0, 3);
			// Piece 1 is already ours, so only pieces 0 and 2 become active.
			Assert.Equal(new[] { 0, 2 }, original.ExportActiveRequests().ConvertAll(p => p.Index));
			Pick(original, peer);

			HighPrioritySetPiecePicker picker = Picker(1, 1);
			// With original as the source, piece 0 carries over as the same object, along with its
			// one outstanding request.
			picker.SetHighPriorityRange(0, 2, manager.Torrent, original);
			Assert.Same(original.ExportActiveRequests()[0], picker.ExportActiveRequests()[0]);
			Assert.Equal(1, picker.CurrentRequestCount());

			Piece first = original.ExportActiveRequests()[0];
			// Moving the range to piece 2 drops piece 0. Its request is released, which clears
			// RequestedOff on the shared Piece captured in first.
			original.SetHighPriorityRange(2, 3, manager.Torrent, original);
			Assert.Equal(0, original.CurrentRequestCount());
			Assert.Null(first[0].RequestedOff);
			Assert.Equal(new[] { 2 }, original.ExportActiveRequests().ConvertAll(p => p.Index));
		}

		[Fact]
		public void SetHighPriorityRangeRejectsBadArgumentsAndIgnoresTheSameRange()
		{
			HighPrioritySetPiecePicker picker = Picker(0, 1);
			Assert.Throws<ArgumentNullException>(() => picker.SetHighPriorityRange(0, 1, null, picker));
			Assert.Throws<ArgumentNullException>(() => picker.SetHighPriorityRange(0, 1, manager.Torrent, null));
			// A start above the end is rejected; an equal start and end is accepted elsewhere.
			Assert.Throws<ArgumentException>(() => picker.SetHighPriorityRange(1, 0, manager.Torrent, picker));

			PeerId peer = Setup.AddPeer(manager, "peer", 0);
			Piece piece;
			Pick(picker, peer);
			Pick(picker, peer);
			Assert.True(picker.ValidatePiece(peer, 0, 0, Piece.BlockSize, out piece));
			Assert.True(picker.ValidatePiece(peer, 0, Piece.BlockSize, Piece.BlockSize, out piece));
			// Both blocks are validated, so piece 0 has left the active list, and repeating the
			// same range does not rebuild it.
			picker.SetHighPriorityRange(0, 1, manager.Torrent, picker);
			Assert.Empty(picker.ExportActiveRequests());
		}

		[Fact]
		public void ValidatePieceMarksTheBlockAndCancelsItElsewhere()
		{
			HighPrioritySetPiecePicker picker = Picker(0, 1);
			PeerId first = Setup.AddPeer(manager, "first", 0);
			PeerId second = Setup.AddPeer(manager, "second", 0);
			Pick(picker, first);
			Pick(picker, first);
			Pick(picker, second);
			// Empties second's queue so later checks see only what validation adds.
			Setup.Sent(second);
			Piece piece;

			Assert.True(picker.ValidatePiece(first, 0, 0, Piece.BlockSize, out piece));
			Assert.True(piece[0].Received);
			// Second had also requested block 0/0, so first's delivery queues a cancel for it.
			Assert.Equal(new[] { "Cancel 0/0" }, Setup.Sent(second));
			Assert.False(picker.ValidatePiece(second, 0, 0, Piece.BlockSize, out piece));
			Assert.Null(piece);

			Assert.True(picker.ValidatePiece(first, 0, Piece.BlockSize, Piece.BlockSize, out piece));
			// Validating the last block completes piece 0, which leaves the active list.
			Assert.Empty(picker.ExportActiveRequests());
		}

		[Fact]
		public void CancellingReleasesTheMatchingRequests()
		{
			HighPrioritySetPiecePicker picker = Picker(0, 2);
			PeerId first = Setup.AddPeer(manager, "first", 0, 1);
			PeerId second = Setup.AddPeer(manager, "second", 0, 1);
			for (int i = 0; i < 4; i++)
				Pick(picker, first);

			picker.CancelRequest(first, 0, 0, Piece.BlockSize);
			Assert.Equal(3, picker.CurrentRequestCount());
			// Cancelling one block frees it, so second's next pick can take it.
			Assert.Null(picker.ExportActiveRequests()[0][0].RequestedOff);
			Pick(picker, second);
			picker.CancelRequests(first);
			Assert.Equal(1, picker.CurrentRequestCount());

			picker.CancelTimedOutRequests();
			Assert.Equal(1, picker.CurrentRequestCount());
			// With a zero timeout, every outstanding unreceived request counts as timed out. The
			// finally block restores the shared static for other tests.
			Block.RequestTimeout = TimeSpan.Zero;
			try
			{
				picker.CancelTimedOutRequests();
			}
			finally
			{
				Block.RequestTimeout = TimeSpan.FromMinutes(1);
			}
			Assert.Equal(0, picker.CurrentRequestCount());

			Pick(picker, second);
			picker.Reset();
			Assert.Equal(0, picker.CurrentRequestCount());
		}
	}
}
