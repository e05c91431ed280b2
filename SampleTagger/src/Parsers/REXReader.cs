/*
 * Reads a CAT container of type REX2 chunk by chunk and records sample rate, bit depth, tempo,
 * bars, beats and time signature on info. ReadCAT checks the container header and returns without
 * reading chunks if it does not match. Otherwise it calls ReadChunk until that returns true, and
 * each call clamps an oversized length, handles known ids and seeks past the chunk.
 */
using System;
using System.IO;
using SampleTagger.Log;

namespace SampleTagger.Parsers
{
	public class REXReader : BinaryFileReader
	{
		protected override void ReadContent()
		{
			ReadCAT();
		}
		
		public static bool isRex2File(String filename) {
			return filename.ToLower().EndsWith(".rx2");
		}
		
		private void ReadCAT() 
		{
			String containerId = ReadID();
			int size = BigIndianReadInt32();
			String containerType = ReadID();
			// Both the 4-byte container id and the type must match exactly, including the trailing
			// space in "CAT ".
			if (containerId != "CAT " || containerType != "REX2") {
				return;
			}
				
			bool finish;
			do {
				finish = ReadChunk();
			} while (!finish);
		}
		
		private void Log(String msg)
		{
			Logger.Instance.Log(msg);
		}
		
		private bool ReadChunk() {
			// Returns true to stop the loop.
			if (Reader.BaseStream.Length == Reader.BaseStream.Position) return true;
			if (Reader.BaseStream.Length < Reader.BaseStream.Position) return true;
			String chunkId = ReadID();
			if (chunkId == null) return true;
			int chunkSize = BigIndianReadInt32();
			long nexPos = Reader.BaseStream.Position;
			// The same clamping as the AIFF reader: a size that is negative or runs past the
			// stream end becomes the bytes remaining.
			if (chunkSize < 0 || nexPos+chunkSize > Reader.BaseStream.Length) {
				// fix the chunk size
				// Some files says that size contain the size of the parent chunk
				// but to avoid bad file we fix chunk size to guarantee that we do not spread to the fileend
				int fix = (int)(Reader.BaseStream.Length - nexPos);
				Log("REX bad chunk size " + chunkId + " size:" + chunkSize + " replaced by " + fix);
				chunkSize = fix;
			}
			
			if (chunkId == "SINF") {
				ReadInt8();
				ReadInt8();
				int samplerate = BigIndianReadInt32();
				BigIndianReadInt32();
				BigIndianReadInt32();
				BigIndianReadInt32();
				info.AddField(PredefinedPatchAttribute.SAMPLERATE, samplerate);
			}
			
			if (chunkId == "HEAD") {
				ReadInt8();
				ReadInt8();
				ReadInt8();
				ReadInt8();
				ReadInt8();
				
				int bitdepth = ReadInt8();
				// The byte is multiplied by 8, so 2 is recorded as 16.
				info.AddField(PredefinedPatchAttribute.BITDEPTH, bitdepth*8);
			}
			else if (chunkId == "GLOB") {
				ReadInt8();
				ReadInt8();
				ReadInt8();
				ReadInt8();
				ReadInt8();

				int bars = ReadInt8();
				int beats = ReadInt8();
				int numerator = ReadInt8();
				int denominator = ReadInt8();
				ReadInt8();
				BigIndianReadInt16();
				BigIndianReadInt16();
				BigIndianReadInt16();
				
				// Tempo
				float tempo = BigIndianReadInt32()/1000.0f;
				
				ReadInt8();
				ReadInt8();

				info.AddField(PredefinedPatchAttribute.TEMPO, tempo);
				info.AddField(PredefinedPatchAttribute.BARS, bars);
				info.AddField(PredefinedPatchAttribute.BEATS, beats);
				info.AddField(PredefinedPatchAttribute.TIME_SIGNATURE, numerator + "/" + denominator);
			}
			
			// Every chunk is logged with its jump target, whether it was handled or not.
			Log("Jump over Chunk " + chunkId + " " + chunkSize + " bytes to " + (nexPos + chunkSize));
			
			try {
			Reader.BaseStream.Seek(nexPos+chunkSize, System.IO.SeekOrigin.Begin);
			}catch (Exception) {
				// The position is after the end of the file,
				// stop the research of sub chunk.
				return true;
			}
			return false;
		}
	}
}
