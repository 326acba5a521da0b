/*
 * Groups messages for a peer, which PieceManager queues in list order; it starts holding exactly
 * one.
 */
using System.Collections.Generic;

namespace MonoTorrent.Client.Messages
{
	public class MessageBundle
	{
		public List<PeerMessage> Messages { get; private set; }

		public MessageBundle(PeerMessage message)
		{
			Messages = new List<PeerMessage>();
			Messages.Add(message);
		}
	}
}
