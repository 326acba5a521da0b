using System;
using System.Collections.Generic;
using System.Net.Sockets;
using MonoTorrent.Client;
using MonoTorrent.Client.Messages;
using MonoTorrent.Client.Messages.Standard;
using MonoTorrent.Common;

namespace TorrentClient.Tests
{
	static class Setup
	{
		/// <summary>
		/// A torrent of the given number of pieces, two blocks each.
		/// </summary>
		public static TorrentManager Manager(int pieces)
		{
			return new TorrentManager(new Torrent(2 * Piece.BlockSize, new TorrentFile[] { new TorrentFile("data", pieces * 2L * Piece.BlockSize) }));
		}

		/// <summary>
		/// A connected peer that unchokes us, holding the given pieces.
		/// </summary>
		public static PeerId AddPeer(TorrentManager manager, string host, params int[] pieces)
		{
			PeerId id = new PeerId(new Peer(new Uri("tcp://" + host + ":6881")), manager);
			id.Connection = new Socket(SocketType.Stream, ProtocolType.Tcp);
			id.IsChoking = false;
			foreach (int piece in pieces)
				id.BitField[piece] = true;
			manager.Peers.ConnectedPeers.Add(id);
			return id;
		}

		/// <summary>
		/// Takes the peer's queued messages, as "Request 0/16384", "Unchoke" and the like.
		/// </summary>
		public static List<string> Sent(PeerId id)
		{
			List<string> sent = new List<string>();
			while (id.QueueLength > 0)
			{
				PeerMessage message = id.Dequeue();
				string name = message.GetType().Name.Replace("Message", "");
				if (message is RequestMessage request)
					name += " " + request.PieceIndex + "/" + request.StartOffset;
				if (message is CancelMessage cancel)
					name += " " + cancel.PieceIndex + "/" + cancel.StartOffset;
				sent.Add(name);
			}
			return sent;
		}
	}
}
