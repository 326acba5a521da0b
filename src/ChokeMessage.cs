/*
 * Carries no data; Choke queues one only when a peer changes to choked.
 */
namespace MonoTorrent.Client.Messages.Standard
{
	public class ChokeMessage : PeerMessage
	{
	}
}
