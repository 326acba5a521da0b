/*
 * Holds a peer's address and seeder flag; the seeding-review test fills AvailablePeers with
 * flagged ones.
 */
using System;

namespace MonoTorrent.Client
{
	public class Peer
	{
		public Uri ConnectionUri { get; private set; }
		public bool IsSeeder { get; set; }

		public Peer(Uri connectionUri)
		{
			ConnectionUri = connectionUri;
		}
	}
}
