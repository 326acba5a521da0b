/*
 * Carries no data; SetAmInterestedStatus queues one only when interest turns on.
 */
namespace MonoTorrent.Client.Messages.Standard
{
	public class InterestedMessage : PeerMessage
	{
	}
}
