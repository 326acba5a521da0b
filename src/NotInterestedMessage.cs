/*
 * Carries no data; SetAmInterestedStatus queues one only when interest turns off.
 */
namespace MonoTorrent.Client.Messages.Standard
{
	public class NotInterestedMessage : PeerMessage
	{
	}
}
