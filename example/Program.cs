/*
 * Builds a four-piece torrent with three simulated peers that differ in speed, interest and held
 * pieces. It then runs one choke/unchoke review with the default strategy. Finally it prints each
 * peer's choke and interest state and drains the messages queued for it.
 */
using System;
using MonoTorrent.Client;
using MonoTorrent.Client.Messages;
using MonoTorrent.Client.Messages.Standard;
using MonoTorrent.Common;

namespace Example
{
	class Program
	{
		static PeerId Connect(TorrentManager manager, string host, int downloadSpeed, bool interested, params int[] pieces)
		{
			// Every peer gets port 6881, and the host must form a valid URI. Unlike Setup.AddPeer
			// in the tests, no socket is assigned, so Connection stays null.
			PeerId id = new PeerId(new Peer(new Uri("tcp://" + host + ":6881")), manager);
			id.Monitor.DownloadSpeed = downloadSpeed;
			id.IsInterested = interested;
			// False means the peer is not choking us; the constructor starts it at true.
			id.IsChoking = false;
			// BitField is sized to the torrent's piece count, so any index of 4 or more throws.
			foreach (int piece in pieces)
				id.BitField[piece] = true;
			manager.Peers.ConnectedPeers.Add(id);
			return id;
		}

		static void Main()
		{
			// Four pieces of two blocks each; we already have the first.
			Torrent torrent = new Torrent(2 * Piece.BlockSize, new TorrentFile[] { new TorrentFile("movie.mkv", 4 * 2 * Piece.BlockSize) });
			TorrentManager manager = new TorrentManager(torrent);
			manager.Bitfield[0] = true;
			// This runs after piece 0 is marked as ours, so by the picker tests only pieces 1 to 3
			// become active. The end of the range is exclusive.
			manager.PieceManager.SetHighPriorityRange(0, 4);

			Connect(manager, "alpha", 50000, true, 0, 1, 2);
			Connect(manager, "beta", 5000, false, 2, 3);
			Connect(manager, "gamma", 20000, true);

			new ChokeUnchokeManager(manager, new DefaultChokeUnchokeStrategy()).TimePassed();

			foreach (PeerId id in manager.Peers.ConnectedPeers)
			{
				Console.WriteLine("{0}: {1}, {2}", id.Peer.ConnectionUri.Host, id.AmChoking ? "choked" : "unchoked", id.AmInterested ? "interested" : "not interested");
				// Draining consumes the queue, so the messages can be printed only once.
				while (id.QueueLength > 0)
				{
					PeerMessage message = id.Dequeue();
					RequestMessage request = message as RequestMessage;
					if (request == null)
						Console.WriteLine("  {0}", message.GetType().Name);
					else
						Console.WriteLine("  RequestMessage piece {0} offset {1}", request.PieceIndex, request.StartOffset);
				}
			}
		}
	}
}
