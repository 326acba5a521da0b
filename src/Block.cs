using System;
using MonoTorrent.Client.Messages.Standard;

namespace MonoTorrent.Client
{
	public struct Block
	{
		/// <summary>
		/// How long a request may stay unanswered before it counts as timed out.
		/// </summary>
		public static TimeSpan RequestTimeout { get; set; } = TimeSpan.FromMinutes(1);

		private DateTime requestTime;

		public int PieceIndex { get; private set; }
		public int StartOffset { get; private set; }
		public int RequestLength { get; private set; }
		public bool Requested { get; set; }
		public bool Received { get; set; }
		public PeerId RequestedOff { get; set; }

		/// <summary>
		/// Reads neither RequestedOff nor anything a cancel clears, so it answers the same before
		/// and after one.
		/// </summary>
		public bool RequestTimedOut
		{
			get { return Requested && !Received && DateTime.Now - requestTime >= RequestTimeout; }
		}

		public Block(int pieceIndex, int startOffset, int requestLength)
			: this()
		{
			PieceIndex = pieceIndex;
			StartOffset = startOffset;
			RequestLength = requestLength;
		}

		public RequestMessage CreateRequest(PeerId id)
		{
			RequestedOff = id;
			requestTime = DateTime.Now;
			return new RequestMessage(PieceIndex, StartOffset, RequestLength);
		}
	}
}
