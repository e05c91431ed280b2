using System;

namespace SampleTagger.Parsers
{
	/// <summary>
	/// The enum names are used as tag keys through ToString, so renaming a member changes the
	/// stored key.
	/// </summary>
	public enum PredefinedPatchAttribute : int
	{
		NB_CHANNELS,
		SAMPLERATE,
		TEMPO,
		ORIGINAL_TEMPO,
		
		/// <summary>
		/// Stored as "numerator/denominator" text.
		/// </summary>
		TIME_SIGNATURE, // 4/4
		
		BITDEPTH,
		
		BARS,
		BEATS,
		
		VENDOR,
		
		FILE_LENGTH,
		FILE_CREATION_DATE,
	}
	
	public struct WaveFormat
	{
		public ushort wFormatTag;
		public ushort nChannels;
		public uint nSamplesPerSec;
		public uint nAvgBytesPerSec;
		public ushort nBlockAlign;
		public ushort wBitsPerSample;
	}
	
	/// <summary>
	/// Shares the layout of WaveFormat, then adds the extensible fields after cbSize.
	/// </summary>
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
