using System;
using System.Collections.Generic;

namespace IXMETRA.IO
{
	/// <summary>
	/// Received bytes stamped with the age of their first byte; blocks record where later bytes
	/// arrived with a gap in age.
	/// </summary>
	public class TimedInput
	{
		public TimedInput()
		{
			msAge = 0.0;
			bytes = new Bytes();
		}

		public TimedInput(double _msAge, Bytes _bytes)
		{
			msAge = _msAge;
			bytes = _bytes.Clone();
		}

		public TimedInput(TimedInput input)
		{
			msAge = 0.0;
			bytes = new Bytes();
			// Pre-sizes the buffer to the source length before Copy fills it.
			bytes.Capacity = input.Bytes.Length;
			this.Copy(input);
		}

		public void AssignDirect(double _msAge, Bytes _bytes)
		{
			msAge = _msAge;
			// Keeps the caller's Bytes instance instead of cloning it, and drops any existing
			// block record.
			bytes = _bytes;
			blocks = null;
		}

		public TimedInput Clone()
		{
			return (new TimedInput(this));
		}

		public struct Block
		{
			public Block(int _offset, double _msDelay)
			{
				offset = _offset;
				msDelay = _msDelay;
			}

			public int Offset { get { return offset; } }
			public double DelayMS { get { return msDelay; } }

			private int offset;
			private double msDelay;
		}

		public bool IsEmpty { get { return bytes.IsEmpty; } }
		public double AgeMS { get { return msAge; } }
		public Bytes Bytes { get { return bytes; } }
		public double DurationMS {
			get {
				if (blocks == null || blocks.Count == 0) return 0.0;

				// The last block's delay runs from the start age to the latest gap, not to the
				// final byte.
				return blocks[blocks.Count - 1].DelayMS;
			}
		}

		public void Clear()
		{
			msAge = 0.0;
			bytes.Empty();
			if (blocks != null) blocks.Clear();
		}

		public void Add(TimedInput input)
		{
			if (input == null || input.IsEmpty) return;

			// With no recorded gaps, all input bytes share one age and are added in a single step.
			if (input.DurationMS == 0.0) {
				Add(input.AgeMS, input.Bytes);
				return;
			}

			int nOffset = 0;
			double input_AgeMS = input.AgeMS;
			foreach (Block block in input.blocks) {
				int stopAt = block.Offset;
				Bytes sub = input.Bytes.SubBytes(nOffset, stopAt - nOffset);
				Add(input_AgeMS, sub);

				// Each later chunk carries the input's base age plus that block's delay, so
				// relative gaps survive the merge.
				input_AgeMS = input.AgeMS + block.DelayMS;
				nOffset = stopAt;
			}

			if (nOffset < input.Bytes.Length) {
				Bytes sub = input.Bytes.SubBytes(nOffset);
				Add(input_AgeMS, sub);
			}
		}

		public void Add(double _msAge, Bytes _bytes)
		{
			if (_bytes == null || _bytes.Length == 0) return;

			// be careful when empty bytes might be lost
			if (this.IsEmpty) {
				msAge = _msAge;
				bytes.Add(_bytes);
				return;
			}

			double msEnd = msAge + DurationMS;
			double msDelay = _msAge - msAge;
			// Ages must not go backward: a new chunk must start no earlier than the age of the
			// last gap.
			if (msDelay < DurationMS) throw new
				 ArgumentException(String.Format(
				 "input age must be in sequence, Age({0}), Duration({1}), End({2})",
					msAge, DurationMS, msEnd));

			int nOffset = bytes.Length;
			bytes.Add(_bytes);

			// create a block only when there is an age difference between
			// the end of the current bytes and the start of the new bytes

			if (msDelay > DurationMS) {
				if (blocks == null) blocks = new List<Block>();

				blocks.Add(new Block(nOffset, msDelay));
			}
		}

		public void Add(double _msAge, byte[] data)
		{
			if (data == null || data.Length == 0) return;

			// be careful when empty bytes might be lost
			if (this.IsEmpty) {
				msAge = _msAge;
				bytes.Add(data);
				return;
			}

			double msEnd = msAge + DurationMS;
			double msDelay = _msAge - msAge;
			if (msDelay < DurationMS) throw new
				 ArgumentException(String.Format(
				 "input age must be in sequence, Age({0}), Duration({1}), End({2})",
					msAge, DurationMS, msEnd));

			int nOffset = bytes.Length;
			bytes.Add(data);

			// create a block only when there is an age difference between
			// the end of the current bytes and the start of the new bytes

			if (msDelay > DurationMS) {
				if (blocks == null) blocks = new List<Block>();

				blocks.Add(new Block(nOffset, msDelay));
			}
		}

		public void Copy(TimedInput input)
		{
			msAge = input.msAge;
			bytes.Copy(input.Bytes);
			// Blocks are copied only when the source has gaps; otherwise any existing list is
			// emptied.
			if (input.DurationMS > 0.0) {
				if (blocks == null) blocks = new List<Block>();

				blocks.Clear();
				blocks.AddRange(input.blocks);
			}
			else if (blocks != null) {
				blocks.Clear();
			}
		}

		public void Transfer(TimedInput input)
		{
			Copy(input);
			input.Clear();
		}

		public double GetByteAge(int index)
		{
			// Bytes before the first block's offset get the base age; each block sets the age for
			// its offset onward.
			if (blocks == null) return msAge;

			double msDelay = 0.0;
			foreach (Block block in blocks) {
				if (index < block.Offset) return msAge + msDelay;

				msDelay = block.DelayMS;
			}

			return msAge + msDelay;
		}

		private double msAge;
		private Bytes bytes;

		// a record of absolute offsets into bytes where
		// age gaps appear between the portions that have been
		// added to bytes

		private List<Block> blocks;
	}
}
