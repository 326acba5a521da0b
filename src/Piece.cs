/*
 * Splits one torrent piece into blocks of at most 16 KiB, each with its piece index, byte offset
 * and length. It reports whether all blocks are requested or received.
 */
using System;
using MonoTorrent.Common;

namespace MonoTorrent.Client
{
	public class Piece
	{
		public const int BlockSize = 16 * 1024;

		public int Index { get; private set; }
		public Block[] Blocks { get; private set; }

		public int BlockCount
		{
			get { return Blocks.Length; }
		}

		/// <summary>
		/// Block is a struct, so this returns a copy; changes made through it don't reach the
		/// array.
		/// </summary>
		public Block this[int index]
		{
			get { return Blocks[index]; }
		}

		public bool AllBlocksRequested
		{
			get { return Array.TrueForAll(Blocks, b => b.Requested); }
		}

		public bool AllBlocksReceived
		{
			get { return Array.TrueForAll(Blocks, b => b.Received); }
		}

		public Piece(int index, Torrent torrent)
		{
			Index = index;
			// The last piece, and its last block, may be short.
			long length = Math.Min(torrent.PieceLength, torrent.Size - (long)index * torrent.PieceLength);
			// This is a ceiling division. A 40000-byte piece gives (40000 + 16383) / 16384 = 3
			// blocks, the last one 40000 - 32768 = 7232 bytes.
			Blocks = new Block[(length + BlockSize - 1) / BlockSize];
			for (int i = 0; i < Blocks.Length; i++)
				Blocks[i] = new Block(index, i * BlockSize, (int)Math.Min(BlockSize, length - i * BlockSize));
		}
	}
}
