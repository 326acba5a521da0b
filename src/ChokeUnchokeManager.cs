using System;
using MonoTorrent.Client.Messages.Standard;

namespace MonoTorrent.Client
{
	public class ChokeUnchokeManager
	{
		private TorrentManager owningTorrent;
		private IChokeUnchokeStrategy strategy;

		public ChokeUnchokeManager(TorrentManager owningTorrent, IChokeUnchokeStrategy strategy)
		{
			this.owningTorrent = owningTorrent;
			this.strategy = strategy;
		}

		/// <summary>
		/// The seconds from first to second, as a double: a gap from DateTime.MinValue overflows an int.
		/// </summary>
		public static double SecondsBetween(DateTime first, DateTime second)
		{
			return (second - first).TotalSeconds;
		}

		public void TimePassed()
		{
			strategy.TimePassed(owningTorrent, this);
		}

		public void Choke(PeerId id)
		{
			if (id.AmChoking)
				return;

			id.AmChoking = true;
			id.Enqueue(new ChokeMessage());
		}

		public void Unchoke(PeerId id)
		{
			if (!id.AmChoking)
				return;

			id.AmChoking = false;
			id.Enqueue(new UnchokeMessage());
		}
	}
}
