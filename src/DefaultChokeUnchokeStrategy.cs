using System;
using System.Collections.Generic;
using System.Linq;

namespace MonoTorrent.Client
{
	public class DefaultChokeUnchokeStrategy : IChokeUnchokeStrategy
	{
        private const int MAX_INTERESTED_PEERS = 10; // This is the most downloads I can be doing at any one time.
        private const int UPLOAD_SLOTS = 15;        // This is the max number of people I will let download from me
        /// <summary>
        /// Starts at DateTime.MinValue, so on the first call the gap to now is as large as it can
        /// be and the full review runs.
        /// </summary>
        private DateTime timeOfLastReview;

        protected virtual void SortPeersForChoking(List<PeerId> peers)
        {
            // Peers need to be sorted based on who looks like a good choice to download from
            // If two peers are about the same, unchoke the one we've been connected to longest
            peers.Sort(delegate(PeerId a, PeerId b)
                             {
                // The completion comparison is doubled so that, while it yields -1, 0 or 1, the
                // connection-time term (at most 1) only decides ties. For example, a less complete
                // a gives -2 + 1 = -1, so a still sorts first.
                return (a.BitField.PercentComplete.CompareTo(b.BitField.PercentComplete) * 2) + Math.Sign(a.WhenConnected.CompareTo(b.WhenConnected));
            });
        }

        protected virtual void SortPeersForInteresting(List<PeerId> peers)
        {
            // Peers need to be sorted based on whose looking like a good choice to download from
            peers.Sort(delegate(PeerId a, PeerId b)
            {
                return b.Monitor.DownloadSpeed - a.Monitor.DownloadSpeed;
            });
        }

        protected virtual void CheckForInteresting(TorrentManager owningTorrent, List<PeerId> peers)
        {
            if (!owningTorrent.Complete && owningTorrent.CanConnectToOtherPeer)
            {
                // Sort peers so we preferentially download from the good peers
                if (peers.Count > MAX_INTERESTED_PEERS)
                    SortPeersForInteresting(peers);

                int interestedPeers = MAX_INTERESTED_PEERS;
                for (int i = 0; i < peers.Count; i++)
                {
                    PeerId id = peers[i];
                    // Once interestedPeers reaches zero, every remaining peer is marked not
                    // interested.
                    bool interesting = interestedPeers > 0 && owningTorrent.PieceManager.IsInteresting(id);
                    // Only peers faster than 10 * 1000 use up a slot, so slow interesting peers
                    // don't count and more than MAX_INTERESTED_PEERS can end up interested.
                    if (interesting && id.Monitor.DownloadSpeed > 10 * 1000)
                        interestedPeers--;

                    owningTorrent.SetAmInterestedStatus(id, interesting);
                    
                    // If we are interested, add a few requests to the peer. If we're not interested then it means we already have all the peers
                    // we need. This will pickup again when we try to request pieces as pieces may fail their hash check.
                    if (id.AmInterested)
                        while (owningTorrent.PieceManager.AddPieceRequest(id));
                }
            }
        }

        protected virtual void CheckForChoking(TorrentManager owningTorrent, ChokeUnchokeManager parent, List<PeerId> peers)
        {
            // Sort the best peers so we choke the worst peers
            if (peers.Count > UPLOAD_SLOTS)
                SortPeersForChoking(peers);

            
            int uploadSlots = UPLOAD_SLOTS;

            for (int i = 0; i < peers.Count; i++)
            {
                // Allow the fastest N peers to download, unchoke them
                PeerId id = peers[i];

                // Uninterested peers are choked even when slots remain, since they would not
                // download anyway.
                if (uploadSlots > 0 && id.IsInterested)
                {
                    parent.Unchoke(id);
                    uploadSlots--;
                }

                // Choke the rest
                else
                {
                    parent.Choke(id);
                }
            }
        }

        #region IChokeUnchokeStrategy Members

        public void TimePassed(TorrentManager owningTorrent, ChokeUnchokeManager parent)
        {
            // Firstly, go through each peer and remove any that are no longer interesting.
            foreach (PeerId id in owningTorrent.Peers.ConnectedPeers)
            {
                // Peers without a connection are left untouched this round.
                if (id.Connection == null)
                    continue;

                // Stop being interested in peers once we are complete or can't connect to other peers
                if (owningTorrent.Complete || !owningTorrent.CanConnectToOtherPeer)
                    owningTorrent.SetAmInterestedStatus(id, false);

                // If there are outstanding amrequests, continue requesting more piece until we reach 
                // the maximum amount of outstanding requests
                if (id.AmInterested)
                    while (owningTorrent.PieceManager.AddPieceRequest(id));

                // Choke peers that lost interest now rather than at the next review, freeing their
                // upload slot.
                if (!id.IsInterested && !id.AmChoking)
                    parent.Choke(id);
            }
            
            // If we need to do our main review, go for it
            if (ChokeUnchokeManager.SecondsBetween(timeOfLastReview, DateTime.Now) >= 10)
            {
                timeOfLastReview = DateTime.Now;

                // We need to copy the PeerIds into a new list because we don't want them to
                // be modified while we are choosing the right ones. 
                var peers = new List<PeerId>(owningTorrent.Peers.ConnectedPeers);
                // Interest runs first and may sort the list by download speed. CheckForChoking
                // sorts only above UPLOAD_SLOTS peers, so with 11 to 15 peers it keeps that speed
                // order.
                CheckForInteresting(owningTorrent, peers);
                CheckForChoking(owningTorrent, parent, peers);
            }
            
        }
        #endregion
    }
}
