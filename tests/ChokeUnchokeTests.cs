/*
 * Runs single choke reviews through ChokeUnchokeManager and checks each peer's resulting choke
 * state, interest and queued messages. Peers come from Setup, so each one unchokes us. Strategy
 * selects the strategy under test by name.
 */
using System;
using System.Collections.Generic;
using MonoTorrent.Client;
using Xunit;

namespace TorrentClient.Tests
{
	public class ChokeUnchokeTests
	{
		/// <summary>
		/// Any name other than "Server" gives the default strategy.
		/// </summary>
		static IChokeUnchokeStrategy Strategy(string name)
		{
			if (name == "Server")
				return new ServerChokeUnchokeStrategy();
			return new DefaultChokeUnchokeStrategy();
		}

		/// <summary>
		/// Sixteen interested peers, one more than there are upload slots, connected a second apart.
		/// </summary>
		static List<PeerId> SixteenInterestedPeers(TorrentManager manager)
		{
			List<PeerId> peers = new List<PeerId>();
			for (int i = 0; i < 16; i++)
			{
				// Each peer holds piece 0.
				PeerId id = Setup.AddPeer(manager, "peer" + i, 0);
				id.IsInterested = true;
				// Peer i connects i seconds later, so peer 0 is the earliest and peer 15 the
				// latest.
				id.WhenConnected = DateTime.Now.AddSeconds(i);
				peers.Add(id);
			}
			return peers;
		}

		[Fact]
		public void DownloadReviewAndTheCallsBetweenReviewsKeepInterestRequestsAndChokingUpToDate()
		{
			TorrentManager manager = Setup.Manager(2);
			manager.PieceManager.SetHighPriorityRange(0, 2);
			PeerId seed = Setup.AddPeer(manager, "seed", 0);
			seed.IsInterested = true;
			PeerId empty = Setup.AddPeer(manager, "empty");
			ChokeUnchokeManager choker = new ChokeUnchokeManager(manager, new DefaultChokeUnchokeStrategy());

			// The seed holds piece 0, so the review registers interest, requests both of its
			// blocks (offsets 0 and 16384) and unchokes the seed. The empty peer holds nothing, so
			// it stays uninterested, choked and silent.
			choker.TimePassed();
			Assert.Equal(new[] { "Interested", "Request 0/0", "Request 0/16384", "Unchoke" }, Setup.Sent(seed));
			Assert.False(empty.AmInterested);
			Assert.True(empty.AmChoking);
			Assert.Empty(Setup.Sent(empty));

			// Once the seed holds piece 1, only its two blocks are requested. Interest and
			// unchoking are unchanged, so they queue nothing.
			seed.BitField[1] = true;
			choker.TimePassed();
			Assert.Equal(new[] { "Request 1/0", "Request 1/16384" }, Setup.Sent(seed));

			// Holding every piece ends our interest, and the seed's lost interest gets it choked.
			manager.Bitfield[0] = manager.Bitfield[1] = true;
			seed.IsInterested = false;
			choker.TimePassed();
			Assert.Equal(new[] { "NotInterested", "Choke" }, Setup.Sent(seed));
		}

		[Fact]
		public void WithMoreThanTenFastPeersTheSlowestIsNotInteresting()
		{
			TorrentManager manager = Setup.Manager(1);
			List<PeerId> peers = new List<PeerId>();
			for (int i = 0; i < 11; i++)
			{
				peers.Add(Setup.AddPeer(manager, "peer" + i, 0));
				// Speeds run from 20000 to 220000 bytes per second, so peer 0 is the slowest of
				// the eleven.
				peers[i].Monitor.DownloadSpeed = (i + 1) * 20000;
			}

			new ChokeUnchokeManager(manager, new DefaultChokeUnchokeStrategy()).TimePassed();

			Assert.False(peers[0].AmInterested);
			Assert.All(peers.GetRange(1, 10), id => Assert.True(id.AmInterested));
		}

		[Theory]
		[InlineData("Default", 15)]
		[InlineData("Server", 0)]
		public void WithMoreInterestedPeersThanSlotsTheReviewChokesByCompleteness(string strategy, int choked)
		{
			TorrentManager manager = Setup.Manager(16);
			List<PeerId> peers = SixteenInterestedPeers(manager);
			// Peer i holds pieces 0 through i, so completeness rises with i. The default strategy
			// is expected to choke the most complete peer, 15, and the server strategy the least
			// complete, 0.
			for (int i = 0; i < 16; i++)
				for (int piece = 1; piece <= i; piece++)
					peers[i].BitField[piece] = true;

			new ChokeUnchokeManager(manager, Strategy(strategy)).TimePassed();

			for (int i = 0; i < 16; i++)
				Assert.Equal(i == choked, peers[i].AmChoking);
		}

		[Theory]
		[InlineData("Default")]
		[InlineData("Server")]
		public void EquallyCompletePeersConnectedLongestAreUnchoked(string strategy)
		{
			// In a one-piece torrent, all sixteen peers hold piece 0 and are equally complete.
			// Under both strategies only peer 15, connected last, is expected to be choked.
			TorrentManager manager = Setup.Manager(1);
			List<PeerId> peers = SixteenInterestedPeers(manager);

			new ChokeUnchokeManager(manager, Strategy(strategy)).TimePassed();

			for (int i = 0; i < 16; i++)
				Assert.Equal(i == 15, peers[i].AmChoking);
		}

		[Fact]
		public void WithMoreThanFiftySeederHostsTheSeedingReviewOnlyChokesTheFirstPeer()
		{
			TorrentManager manager = Setup.Manager(1);
			ChokeUnchokeManager choker = new ChokeUnchokeManager(manager, new ServerChokeUnchokeStrategy());
			PeerId first = Setup.AddPeer(manager, "first", 0);
			PeerId second = Setup.AddPeer(manager, "second", 0);
			first.IsInterested = second.IsInterested = true;
			// Unchoke clears AmChoking, so both peers start the review unchoked.
			choker.Unchoke(first);
			choker.Unchoke(second);
			// Fifty-one available seeders drive the server strategy's seeding review, which then
			// chokes only the first peer.
			for (int i = 0; i < 51; i++)
				manager.Peers.AvailablePeers.Add(new Peer(new Uri("tcp://seeder" + i + ":6881")) { IsSeeder = true });

			choker.TimePassed();

			Assert.True(first.AmChoking);
			Assert.False(second.AmChoking);
		}
	}
}
