/*
 * Field layouts for a wave format header and its extensible form; the second repeats the first six
 * fields and adds a size, valid bits, a channel mask and a sub-format GUID.
 */
using System;

namespace SampleTagger.Parsers
{
	public struct WaveFormat
	{
		public ushort wFormatTag;
		public ushort nChannels;
		public uint nSamplesPerSec;
		public uint nAvgBytesPerSec;
		public ushort nBlockAlign;
		public ushort wBitsPerSample;
	}
	
	public struct WaveFormatExtensible
	{
		public ushort wFormatTag;
		public ushort nChannels;
		public uint nSamplesPerSec;
		public uint nAvgBytesPerSec;
		public ushort nBlockAlign;
		public ushort wBitsPerSample;
		public ushort cbSize;
		public ushort wValidBitsPerSample;
		public uint dwChannelMask;
		public Guid SubFormat;
	}
}
