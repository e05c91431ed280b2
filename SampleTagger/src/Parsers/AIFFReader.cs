/*
 * Reads an AIFF-style FORM stream chunk by chunk and records what it finds as fields on info:
 * channel count, sample rate, bit depth, tempo, bars, time signature, vendor, categories and iXML
 * attributes. ReadContent calls ReadFORM, which skips the form header and calls ReadChunk until it
 * returns true. Each ReadChunk reads an id and a size, shrinks any size that would run past the
 * end of the stream, handles the chunk by id, and then seeks to the chunk's end. The COMM values
 * are kept in fields because the later SSND and basc handlers use them, so those handlers depend
 * on COMM having been read first.
 */
using System;
using System.Text;
using System.Xml;
using SampleTagger.Log;

namespace SampleTagger.Parsers
{

	public class AIFFReader : BinaryFileReader
	{
		/// <summary>
		/// Set by ReadCOMM, and numSampleFrames may be replaced by the SSND handler when it
		/// disagrees with the data size.
		/// </summary>
		private int numChannels;

		public int NumChannels {
			get { return numChannels; }
		}
		private int numSampleFrames;

		public int NumSampleFrames {
			get { return numSampleFrames; }
		}
		private int sampleSize;

		public int SampleSize {
			get { return sampleSize; }
		}
		private double sampleRate;

		public double SampleRate {
			get { return sampleRate; }
		}
		
		/// <summary>
		/// Set by the SSND handler: the stream position of the first sample byte after the two
		/// 32-bit SSND header words, and the byte length of the sample data.
		/// </summary>
		private long dataOffset;
		private long dataSize;

		public AIFFReader()
		{
		}
		
		private void Log(String msg)
		{
			Logger.Instance.Log(msg);
		}
		
		/// <summary>
		/// Fields come in a fixed order: 16-bit channels, 32-bit frame count, 16-bit sample size,
		/// then a 10-byte rate, so 18 bytes in all; ReadChunk's final seek skips anything after
		/// them.
		/// </summary>
		private void ReadCOMM()
		{
			numChannels = BigIndianReadInt16();
			numSampleFrames = BigIndianReadInt32();
			sampleSize = BigIndianReadInt16();
			sampleRate = ReadLongDouble();
			
			info.AddField(PredefinedPatchAttribute.NB_CHANNELS, numChannels);
			info.AddField(PredefinedPatchAttribute.SAMPLERATE, sampleRate);
			info.AddField(PredefinedPatchAttribute.BITDEPTH, sampleSize);
		}
		
		/// <summary>
		/// Decodes ASCII, cuts at the first NUL and trims, so "Bass\0\0\0" gives "Bass" and an
		/// all-NUL buffer gives an empty string, which callers skip.
		/// </summary>
		private String bytesToString(byte[] data) {
			String name = Encoding.ASCII.GetString(data).Trim();
			int cutOffsetLimit = name.IndexOf('\0');
			if (cutOffsetLimit != -1)
				return name.Substring(0, cutOffsetLimit).Trim();
			
			return name.Trim();
		}
		
		/// <summary>
		/// The layout is a 4-byte word, four 50-byte text fields mapped to keys in the order below,
		/// 14 skipped bytes, a 32-bit count, then that many 50-byte descriptors.
		/// </summary>
		private void ReadCategories()
		{
			BigIndianReadInt32();
			String[] keys = new String[] {
				"instrument",
				"instrumentCategory",
				"style",
                "substyle",
            };
            foreach (String key in keys) {
            	byte[] s = ReadBytes(50);
            	String value = bytesToString(s);
            	if (value.Length > 0)
					info.AddField(key, value);
            }
			ReadBytes(14);
			int nb = BigIndianReadInt32();
			// Stops early at the end of the stream, and a zero or negative count reads no
			// descriptors.
			for (int i = 0; i < nb && Reader.BaseStream.Position < Reader.BaseStream.Length; ++i) {
				byte[] s = ReadBytes(50);
            	String value = bytesToString(s);
            	if (value.Length > 0)
					info.AddField("descriptors", value);
			}
		}
		
		/// <summary>
		/// Returns true to end the chunk loop and false to go on; it stops when fewer than 8 bytes
		/// remain, because a chunk header is a 4-byte id plus a 4-byte size.
		/// </summary>
		private bool ReadChunk() {
			if (Reader.BaseStream.Length == Reader.BaseStream.Position) return true;
			if (Reader.BaseStream.Length - 8 < Reader.BaseStream.Position) return true;
			String chunkId = ReadID();
			if (chunkId == null) return true;
			int chunkSize = BigIndianReadInt32();
			long nexPos = Reader.BaseStream.Position;
			// Clamps the size to the bytes left after the header: with a stream length of 1000, a
			// position of 200 and a declared size of 5000, the size becomes 800.
			if (chunkSize < 0 || nexPos+chunkSize > Reader.BaseStream.Length) {
				// fix the chunk size
				// Some 'recycle' files says that size contain the size of the parent chunk
				// but to avoid bad file we fix chunk size to guarantee that we do not spread to the fileend
				int fix = (int)(Reader.BaseStream.Length - nexPos);
				Log("AIFF bad chunk size " + chunkId + " size:" + chunkSize + " replaced by " + fix);
				chunkSize = fix;
			}

			if (chunkId == "COMM") {
				ReadCOMM();
			} else if (chunkId == "SSND") {
				// The sample bytes are the chunk minus its two 32-bit header words, read just
				// below.
				dataSize = chunkSize-4-4;
				BigIndianReadInt32();
				BigIndianReadInt32();
				dataOffset = Reader.BaseStream.Position;

				// When the data would reach or pass the end, dataSize is cut to the remaining
				// bytes and chunkSize is rebuilt from it, so the final seek lands on the stream
				// end.
				if (dataOffset+dataSize >= Reader.BaseStream.Length) {
					long fix = Reader.BaseStream.Length - Reader.BaseStream.Position;
					Log("AIFF bad SSND datasize:" + dataSize + " replaced by " + fix);
					dataSize = fix;
					chunkSize = (int)(fix+4+4);
				}
				
				// With 16-bit stereo, one frame is 2*2 = 4 bytes; dataSize 400000 with 99999
				// frames fails the check and the frame count becomes 100000.
				if (this.SampleSize != 0) {
					// The difference between samples can help find bad data size in some cases.
					int sampleByte = this.SampleSize/8;
					int bytesPerSample = sampleByte*this.NumChannels;
					if (this.numSampleFrames*bytesPerSample != dataSize) {
						int fix = (int)(dataSize/bytesPerSample);
						Log("AIFF bad numSampleFrames:" + this.numSampleFrames + " replaced by " + fix);
						this.numSampleFrames = fix;
					}
				}
			}
			
			// This chain starts a second if, but every id is different, so at most one handler
			// runs per chunk.
			if (chunkId == "iXML") {
				byte[] xmlRawText = ReadBytes(chunkSize);
				
				String xmlStr = bytesToString(xmlRawText);
				
				ParseiXMLFormat(xmlStr);
			} else if (chunkId == "AUTH") {
				byte[] stringBytes = ReadBytes(chunkSize);
				
				String str = bytesToString(stringBytes);
				info.AddField(PredefinedPatchAttribute.VENDOR, str);
			} else if (chunkId == "basc") {
				BigIndianReadInt32();
				int numBeats = BigIndianReadInt32();
				BigIndianReadInt16();
				BigIndianReadInt16();
				int numerator = BigIndianReadInt16();
				int denominator = BigIndianReadInt16();
				BigIndianReadInt16();
				
				// The length comes from COMM values: 88200 frames at 44100 Hz is 2 seconds, and 4
				// beats over 2/60 minutes gives a tempo of 120.0, rounded to one decimal.
				double lengthInSeconds = NumSampleFrames / SampleRate;
				
				float tempo = (float)Math.Round((float)(numBeats / ( lengthInSeconds / 60.0 )), 1);

				info.AddField(PredefinedPatchAttribute.TEMPO, tempo);
				// A zero numerator gives no bar count.
				if (numerator != 0)
					info.AddField(PredefinedPatchAttribute.BARS, numBeats/numerator);
				info.AddField(PredefinedPatchAttribute.TIME_SIGNATURE, numerator + "/" + denominator);
			}
			else if (chunkId == "trns") {
			} else if (chunkId == "cate") {
				ReadCategories();
			} else if (chunkId == "APPL") {
				// A second 4-byte id inside APPL selects one of two fixed layouts.
				String applID = ReadID();
				if (applID == "ReCy") {
					ReadRecycle();
				} else if (applID == "REX ") {
					ReadREX();
				}
			}

			// Seeking to the end of the declared chunk makes any unread part of a handled chunk
			// irrelevant; if the seek throws, the loop ends.
			try {
			Reader.BaseStream.Seek(nexPos+chunkSize, System.IO.SeekOrigin.Begin);
			}catch (Exception) {
				// The position is after the end of the file,
				// stop the research of sub chunk.
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Reads a 32-bit total tick count and a tempo stored times 1000; with ticks divided by
		/// 960, 3840 ticks gives 4 beats and 120000 gives a tempo of 120.0.
		/// </summary>
		private void ReadREX()
		{
			int ppqn = 15360 >> 4; // 960
			BigIndianReadInt32();
			
			ReadInt8();
			ReadInt8();
			int totalTicks = BigIndianReadInt32();
			int beats = totalTicks/ppqn;
			
			ReadInt8();
			ReadInt8();
			float tempo = BigIndianReadInt32() / 1000.0f;
			info.AddField(PredefinedPatchAttribute.TEMPO, tempo);
			info.AddField(PredefinedPatchAttribute.BEATS, beats);
		}
		
		/// <summary>
		/// Reads the meter, bars and beats as single bytes, with the tempo as a 32-bit value in
		/// thousandths, so 95500 gives 95.5.
		/// </summary>
		private void ReadRecycle()
		{
			BigIndianReadInt32();
			
			ReadInt8();
			ReadInt8();
			
			int numerator = ReadInt8();
			int denominator = ReadInt8();
			int bars = ReadInt8();
			int beats = ReadInt8();
			float tempo = BigIndianReadInt32() / 1000.0f;
			
			ReadInt8();
			ReadInt8();
			ReadInt8();
			ReadInt8();
			
			BigIndianReadInt16();
			BigIndianReadInt16();
			
			info.AddField(PredefinedPatchAttribute.TEMPO, tempo);
			info.AddField(PredefinedPatchAttribute.BEATS, beats);
			info.AddField(PredefinedPatchAttribute.BARS, bars);
			info.AddField(PredefinedPatchAttribute.TIME_SIGNATURE, numerator + "/" + denominator);
		}
		
		/// <summary>
		/// Consumes five 16-bit words, a 16-bit count, then 8 bytes (two 16-bit words and one
		/// 32-bit word) for each counted entry.
		/// </summary>
		private void ReadSlices(int nbBeats) {
			BigIndianReadInt16();
			BigIndianReadInt16();
			BigIndianReadInt16();
			BigIndianReadInt16();
			BigIndianReadInt16();
			int s = BigIndianReadInt16();
			int nb = BigIndianReadInt16(); // slice count
			for (int i = 0; i < nb; ++i) {
				BigIndianReadInt16();
				BigIndianReadInt16();
				BigIndianReadInt32();
			}
		}
		
		/// <summary>
		/// Find weither or not the file name denotes an AIFF or a recycle file
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static bool isAiffOrRecycleFile(String filename)
		{
			// Matches the substrings anywhere in the lowercased path, not only at its end.
			if (isAiff(filename) || filename.ToLower().IndexOf(".rex") != -1 || filename.ToLower().IndexOf(".rcy") != -1)
				return true;
			return false;
		}
		
		/// <summary>
		/// Walks the XML as a flat state machine: text inside NAME within ATTR becomes the name,
		/// text inside VALUE becomes the value, and at the end of ATTR the value is split on '|',
		/// so NAME "genre" with VALUE "Rock|Pop" adds two genre fields. Malformed XML makes
		/// XmlReader throw, and nothing here catches it.
		/// </summary>
		private void ParseiXMLFormat(String xmlString) {
		    using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(xmlString)))
		  	{
		  	    bool isATTR = false;
		  	    bool isName = false;
		  	    bool isValue = false;
                String attrName = "";
                String attrValue = "";
		  	    while(reader.Read())
		  	    {
		  	        switch (reader.NodeType) {
		  	            case XmlNodeType.Element: // The node is an element.
		  	                if (reader.Name == "ATTR")
                            {
                                isATTR = true;
                                // Each ATTR starts with no value, so an empty VALUE keeps no earlier one.
                                attrValue = "";
                            }
                            if (reader.Name == "NAME")
                            {
                                if (isATTR)
                                    isName = true;
                            }
                            if (reader.Name == "VALUE")
                            {
                                if (isATTR)
                                    isValue = true;
                            }
                            break;
                        case XmlNodeType.Text:
                            if (isName) {
                                attrName = reader.Value;
                            } else if (isValue) {
                                attrValue = reader.Value;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (reader.Name == "NAME")
                            {
                                if (isATTR) {
                                    isName = false;
                                }
                            }
                            if (reader.Name == "VALUE")
                            {
                                if (isATTR) {
                                    isValue = false;
                                }
                            }
                            if (reader.Name == "ATTR") {
                                isATTR = false;
                                String[] values = attrValue.Split('|');
                                foreach (String str in values) {
		  	                    	info.AddField(attrName, str);
                                }
                            }
                            break;
                        case XmlNodeType.Attribute:
                            break;
		  	        }
		  	    }
		  	}
		}
		
		/// <summary>
		/// Skips the 4-byte form id and 32-bit size, reads the 4-byte form type, then reads chunks
		/// until ReadChunk signals the end.
		/// </summary>
		void ReadFORM()
		{
			ReadID();
			BigIndianReadInt32();
			String data_format = ReadID();
			
			bool finish;
			do {
				finish						= ReadChunk();
			} while (!finish);
		}
		
		protected override void ReadContent()
		{
			ReadFORM();
		}
		
		public static bool isAiff(String filename) {
			// The ".aif" test alone also matches ".aiff", and both are tested anywhere in the
			// path.
			if (filename.ToLower().IndexOf(".aiff") != -1 || filename.ToLower().IndexOf(".aif") != -1)
				return true;
			return false;
		}
	}
}
