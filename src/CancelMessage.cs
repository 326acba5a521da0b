/*
 * Carries the piece, offset and length of a block request being withdrawn. The picker tests expect
 * one on a peer whose block arrived from another peer.
 */
namespace MonoTorrent.Client.Messages.Standard
{
	public class CancelMessage : PeerMessage
	{
		public int PieceIndex { get; private set; }
		public int StartOffset { get; private set; }
		public int RequestLength { get; private set; }

		public CancelMessage(int pieceIndex, int startOffset, int requestLength)
		{
			PieceIndex = pieceIndex;
			StartOffset = startOffset;
			RequestLength = requestLength;
		}
	}
}
