using System;

namespace MonoTorrent.Common
{
	public class BitField
	{
		private bool[] bits;

		public BitField(int length)
		{
			bits = new bool[length];
		}

		public bool this[int index]
		{
			get { return bits[index]; }
			set { bits[index] = value; }
		}

		public int Length
		{
			get { return bits.Length; }
		}

		public bool AllTrue
		{
			get { return Array.IndexOf(bits, false) == -1; }
		}

		public double PercentComplete
		{
			get { return Array.FindAll(bits, b => b).Length * 100.0 / bits.Length; }
		}

		/// <summary>
		/// The first set index from startIndex up to but not including endIndex, or -1 if none.
		/// </summary>
		public int FirstTrue(int startIndex, int endIndex)
		{
			for (int i = startIndex; i < endIndex; i++)
				if (bits[i])
					return i;
			return -1;
		}
	}
}
