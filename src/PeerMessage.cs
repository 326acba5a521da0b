namespace MonoTorrent.Client.Messages
{
	/// <summary>
	/// What is queued for a peer.
	/// </summary>
	public abstract class PeerMessage
	{
	}
}
