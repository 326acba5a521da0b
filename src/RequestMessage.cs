/*
 * Asks a peer for one block by piece index, offset within the piece and length.
 */
namespace MonoTorrent.Client.Messages.Standard
{
	public class RequestMessage : PeerMessage
	{
		public int PieceIndex { get; private set; }
		public int StartOffset { get; private set; }
		public int RequestLength { get; private set; }

		public RequestMessage(int pieceIndex, int startOffset, int requestLength)
		{
			PieceIndex = pieceIndex;
			StartOffset = startOffset;
			RequestLength = requestLength;
		}
	}
}
