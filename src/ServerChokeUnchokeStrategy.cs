using System;
using System.Collections.Generic;
using System.Linq;

namespace MonoTorrent.Client
{
    public class ServerChokeUnchokeStrategy : DefaultChokeUnchokeStrategy
    {
        protected override void SortPeersForChoking(List<PeerId> peers)
        {
            // Reverse the sorting because seeders always want to upload
            peers.Sort(delegate(PeerId a, PeerId b)
                             {
                // Arguments are swapped relative to the base, so the most complete peers come
                // first. The connection-time tie-break is unchanged.
                return (b.BitField.PercentComplete.CompareTo(a.BitField.PercentComplete) * 2) + Math.Sign(a.WhenConnected.CompareTo(b.WhenConnected));
            });
        }

        protected override void CheckForChoking(TorrentManager owningTorrent, ChokeUnchokeManager parent, List<PeerId> peers)
        {
            // In this scenario, there are more than 50 distinct seeder hosts. Choke the first peer and skip the review
            if (owningTorrent.Peers.AvailablePeers.Where(p => p.IsSeeder).Select(p => p.ConnectionUri.Host).Distinct().Count() > 50)
            {
                foreach (var peer in peers)
                {
                    parent.Choke(peer);
                    return;
                }
            }

            // Now chose downloaders to those who remain.
            base.CheckForChoking(owningTorrent, parent, peers);
        }
    }
}
