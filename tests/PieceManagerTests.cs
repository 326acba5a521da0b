/*
 * Checks PieceManager on a one-piece, two-block torrent. It covers interest by bitfield, one
 * queued request per call until every block is requested, the blocks handed to a later peer, and
 * no requests for a peer that chokes us.
 */
using System;
using MonoTorrent.Client;
using Xunit;

namespace TorrentClient.Tests
{
	public class PieceManagerTests
	{
		[Fact]
		public void AddPieceRequestQueuesOneBlockAtATimeNewBlocksFirst()
		{
			TorrentManager manager = Setup.Manager(1);
			PieceManager pieceManager = manager.PieceManager;
			pieceManager.SetHighPriorityRange(0, 1);
			PeerId first = Setup.AddPeer(manager, "first", 0);
			PeerId second = Setup.AddPeer(manager, "second", 0);
			PeerId choking = Setup.AddPeer(manager, "choking", 0);
			choking.IsChoking = true;

			Assert.True(pieceManager.IsInteresting(first));
			// A fresh peer's bitfield is all false, so it holds nothing we want.
			Assert.False(pieceManager.IsInteresting(new PeerId(new Peer(new Uri("tcp://empty:6881")), manager)));
			Assert.True(pieceManager.AddPieceRequest(first));
			Assert.True(pieceManager.AddPieceRequest(first));
			// Both blocks are already requested from this peer, so the picker gives it nothing
			// more.
			Assert.False(pieceManager.AddPieceRequest(first));
			Assert.Equal(new[] { "Request 0/0", "Request 0/16384" }, Setup.Sent(first));
			Assert.True(pieceManager.AddPieceRequest(second));
			// A second peer is still given block 0/0, which first has already requested.
			Assert.Equal(new[] { "Request 0/0" }, Setup.Sent(second));
			// A peer that chokes us gets no requests.
			Assert.False(pieceManager.AddPieceRequest(choking));
		}
	}
}
