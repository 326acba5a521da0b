/*
 * A choke/unchoke policy that a ChokeUnchokeManager invokes for each torrent as time passes.
 */
namespace MonoTorrent.Client
{
	public interface IChokeUnchokeStrategy
	{
		void TimePassed(TorrentManager manager, ChokeUnchokeManager parent);
	}
}
