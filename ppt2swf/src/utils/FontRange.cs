/*
 * A half-open range of 16-bit code points, stored as a first value and an exclusive end.
 */
namespace ppt2swf.utils
{
	public class FontRange
	{
		public FontRange(ushort first, ushort count)
		{
			this.first = first;
			// End is kept as a uint so that 0xFFFF plus 1 gives 65536 without wrapping.
			this.end = (uint)first + (uint)count;
		}

		public bool Contains(ushort codePoint)
		{
			return (codePoint >= first && codePoint < end);
		}

		public ushort First
		{
			get { return first; }
		}

		public ushort Last
		{
			get { return (ushort)(end - 1); }
		}

		public uint End
		{
			get { return end; }
		}

		public ushort Count
		{
			get { return (ushort)(end - first); }
		}

		private ushort first;
		private uint end;
	}
}
