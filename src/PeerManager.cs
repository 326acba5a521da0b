/*
 * Holds connected peer ids and known but unconnected peers; both lists start empty and callers
 * change them directly.
 */
using System.Collections.Generic;

namespace MonoTorrent.Client
{
	public class PeerManager
	{
		public List<PeerId> ConnectedPeers { get; private set; }
		public List<Peer> AvailablePeers { get; private set; }

		public PeerManager()
		{
			ConnectedPeers = new List<PeerId>();
			AvailablePeers = new List<Peer>();
		}
	}
}
