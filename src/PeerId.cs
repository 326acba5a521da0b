/*
 * Tracks one connection: choking and interest in both directions, the peer's pieces, its speed
 * monitor and a first-in, first-out queue of messages waiting for it. ChokeUnchokeManager,
 * TorrentManager and PieceManager enqueue, and readers drain with Dequeue while QueueLength is
 * above zero.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using MonoTorrent.Common;
using MonoTorrent.Client.Messages;

namespace MonoTorrent.Client
{
	public class PeerId
	{
		private Queue<PeerMessage> sendQueue = new Queue<PeerMessage>();

		public Peer Peer { get; private set; }
		public TorrentManager TorrentManager { get; private set; }
		/// <summary>
		/// The pieces the peer has.
		/// </summary>
		public BitField BitField { get; private set; }
		public ConnectionMonitor Monitor { get; private set; }
		/// <summary>
		/// Null until connected.
		/// </summary>
		public Socket Connection { get; set; }
		public DateTime WhenConnected { get; set; }
		/// <summary>
		/// AmChoking is whether we choke the peer; IsChoking is whether it chokes us.
		/// </summary>
		public bool AmChoking { get; set; }
		public bool IsChoking { get; set; }
		public bool AmInterested { get; set; }
		public bool IsInterested { get; set; }

		public int QueueLength
		{
			get { return sendQueue.Count; }
		}

		public PeerId(Peer peer, TorrentManager manager)
		{
			Peer = peer;
			TorrentManager = manager;
			// This reads manager.Torrent, so the manager must already hold its torrent.
			BitField = new BitField(manager.Torrent.Pieces);
			Monitor = new ConnectionMonitor();
			WhenConnected = DateTime.Now;
			// Starting choked makes the first Unchoke actually queue an UnchokeMessage, since
			// Unchoke returns early otherwise.
			AmChoking = true;
			IsChoking = true;
		}

		public void Enqueue(PeerMessage message)
		{
			sendQueue.Enqueue(message);
		}

		public PeerMessage Dequeue()
		{
			// Queue<T>.Dequeue throws InvalidOperationException when the queue is empty.
			return sendQueue.Dequeue();
		}
	}
}
