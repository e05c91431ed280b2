/*
 * Base for parsers of binary sample files. A subclass implements ReadContent, which Parse calls
 * after opening the file. ReadContent reads through the shared Reader and stores results in info.
 * The helpers read little-endian values directly or byte-swap them for big-endian data. ReadID
 * scans for the next four-character chunk tag.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SampleTagger.Parsers
{
	public abstract class BinaryFileReader
	{
		protected FileStream BinaryFile;
		protected BinaryReader Reader;
		protected SampleFileInfo info;
		protected abstract void ReadContent();
		/// <summary>
		/// The array is pinned so the marshaller copies from a fixed address. It must hold at least
		/// Marshal.SizeOf(T) bytes.
		/// </summary>
		protected T ByteArrayToStructure<T>(byte[] bytes) where T : struct
		{
			var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			var structure = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
			handle.Free();
			return structure;
		}
		/// <summary>
		/// Each call starts a fresh info object. The streams are closed even when ReadContent
		/// throws, and the exception still reaches the caller.
		/// </summary>
		public SampleFileInfo Parse(string filename)
		{
			info = new SampleFileInfo();
			BinaryFile = new FileStream(filename, FileMode.Open, FileAccess.Read);
			Reader = new BinaryReader(BinaryFile);
			try
			{
				ReadContent();
			}
			finally
			{
				Reader.Close();
				BinaryFile.Close();
			}
			return info;
		}
		protected long Position
		{
			get { return Reader.BaseStream.Position; }
			set { Reader.BaseStream.Position = value; }
		}
		protected byte[] ReadBytes(int count)
		{
			return Reader.ReadBytes(count);
		}
		/// <summary>
		/// Reverses all eight bytes. Each byte is masked after the shift, so sign extension from a
		/// negative value cannot leak into the result.
		/// </summary>
		protected long IndianSwap(Int64 value)
		{
			Int64 temp;
			temp  =  (value >> 56) & 0xFF;
			temp  |=  ((value >> 48) & 0xFF) << 8;
			temp  |=  ((value >> 40) & 0xFF) << 16;
			temp  |=  ((value >> 32) & 0xFF) << 24;
			temp  |=  ((value >> 24) & 0xFF) << 32;
			temp  |=  ((value >> 16) & 0xFF) << 40;
			temp  |=  ((value >> 8) & 0xFF) << 48;
			temp  |=  (value & 0xFF) << 56;
			return temp;
		}
		/// <summary>
		/// For example, 0x01020304 becomes 0x04030201.
		/// </summary>
		protected Int32 IndianSwap(Int32 value)
		{
			Int32 temp;
			temp  =  (value >> 24) & 0xFF;
			temp  |=  ((value >> 16) & 0xFF) << 8;
			temp  |=  ((value >> 8) & 0xFF) << 16;
			temp  |=  (value & 0xFF) << 24;
			return temp;
		}
		/// <summary>
		/// A negative value is sign-extended to int, but the masks keep only the low 16 bits, so
		/// 0x0102 becomes 0x0201 and the result is never negative.
		/// </summary>
		protected int IndianSwap(Int16 value)
		{
			Int32 temp;
			temp  =  (value & 0xFF00) >> 8;
			temp  |=  (value  & 0x00FF) << 8;
			return temp;
		}

		protected Int32 BigIndianReadInt32()
		{
			return IndianSwap(Reader.ReadInt32());
		}
		protected Int32 ReadInt8()
		{
			return Reader.ReadByte();
		}
		protected Int32 ReadInt32()
		{
			return Reader.ReadInt32();
		}
		protected Int32 BigIndianReadInt16()
		{
			return IndianSwap(Reader.ReadInt16());
		}
		protected Int32 ReadInt16()
		{
			return Reader.ReadInt16();
		}
		/// <summary>
		/// Unlike ReadInt32 and ReadInt16, this one always byte-swaps, so the stream is read as
		/// big-endian.
		/// </summary>
		protected Int64 ReadInt64()
		{
			return IndianSwap(Reader.ReadInt64());
		}
		protected Single ReadSingle()
		{
			var bytes = ReadBytes(4);
			return BitConverter.ToSingle(bytes, 0);
		}

		/// <summary>
		/// Skips bytes outside 32..127 until a printable one is found, and returns null if the
		/// stream ends first. That byte becomes the first character. The other three come from
		/// ReadChar, so they are not filtered.
		/// </summary>
		protected string ReadID()
		{
			int val;
			do
			{
				if(Reader.BaseStream.Position == Reader.BaseStream.Length)
				{
					return null;
				}
				val = Reader.ReadByte();
				if(val == -1)
				{
					return null;
				}
			}while(val < 32 || val > 127);
			var carr = new char[4];
			carr[0] = (char)val;
			carr[1] = Reader.ReadChar();
			carr[2] = Reader.ReadChar();
			carr[3] = Reader.ReadChar();
			return new string(carr);
		}
		protected double ReadLongDouble()//80 bits real
		{
			var bytes = Reader.ReadBytes(10);
			return LongDouble.ToDouble(bytes, true);
		}
	}
}
