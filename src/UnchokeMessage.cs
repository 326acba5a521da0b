namespace MonoTorrent.Client.Messages.Standard
{
	public class UnchokeMessage : PeerMessage
	{
	}
}
