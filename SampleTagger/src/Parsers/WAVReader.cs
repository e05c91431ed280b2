using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using SampleTagger.Log;
using Utils;
namespace SampleTagger.Parsers
{
	//http://en.wikipedia.org/wiki/WAV
	public class WAVReader : BinaryFileReader
	{
		private WaveFormat waveFormat;
		public WaveFormat WaveFormat { get { return waveFormat; } }//catch using getter to have this attribute attached to object in field dictionary

		private Dictionary<string, List<string>> dictionnary;
		public Dictionary<string, List<string>> Dictionnary { get { return dictionnary; } }//catch using getter to have this attribute attached to object in field dictionary

		/// <summary>
		/// Chunks are read only when the header is RIFF and the form is WAVE; otherwise the
		/// dictionary stays empty.
		/// </summary>
		void ReadRIFF()
		{
			dictionnary = new Dictionary<string, List<string>>();
			var chunkID = ReadID(); //"RIFF"
			ReadInt32();
			var format = ReadID(); //"WAVE"
			if(chunkID =="RIFF" && format == "WAVE")
			{
				bool stop;
				do
				{
					stop = ReadChunk();
				}
				while(!stop);
			}
		}

		void Log(string msg)
		{
			Logger.Instance.Log(msg);
		}
		// Returns true if next chunk is invalid
		bool ReadChunk()
		{
			if (Reader.BaseStream.Length == Reader.BaseStream.Position)
			{
				return true;
			}
			if(Reader.BaseStream.Length < Reader.BaseStream.Position)
			{
				return true;
			}
			var subchunkid = ReadID();
			if(subchunkid == null)
			{
				return true;
			}
			var subchunksize = ReadInt32();
			var nextsubchunkStart = Reader.BaseStream.Position;

			// A negative size or one running past the end is clamped to the bytes left, so a
			// truncated file still yields its earlier chunks.
			if(subchunksize < 0 || nextsubchunkStart + subchunksize > Reader.BaseStream.Length)
			{
				var oldsize = subchunksize;
				var size = (int)(Reader.BaseStream.Length - nextsubchunkStart);
				Log("WAV bad chunk size " + subchunkid + " size:" + oldsize + " replaced by " + size);
				subchunksize = size;
			}

			if(subchunkid == "fmt ")
			{
				// The fmt chunk is parsed only when it holds at least a whole WaveFormat; a
				// shorter one leaves waveFormat at its default.
				var ssize = Marshal.SizeOf(WaveFormat);
				if(subchunksize >= ssize)
				{
					var bytes = ReadBytes(ssize);
					waveFormat = ByteArrayToStructure<WaveFormat>(bytes);
				}
			}
			else if(subchunkid == "acid")
			{
				ReadACIDInfo();
			}
			else if(subchunkid == "LIST")
			{
				var listType = ReadID();
				if(listType == "INFO")
				{
					ReadLISTINFO(subchunksize);
				}
			}
			else if (subchunkid == "AFmd")
			{
				ReadAppleNSKeyedArchiver(subchunksize);
			}
			// Seeking from the saved chunk start means the handlers above may read any amount, or
			// none, without desynchronising the next chunk. An odd-sized chunk is followed by a pad byte.
			try
			{
				Reader.BaseStream.Seek(nextsubchunkStart + subchunksize + subchunksize % 2, SeekOrigin.Begin);
			}
			catch(Exception)
			{
				return true;
			}
			// if pos >= fSize, last chunk has been read
			return false;
		}

		/// <summary>
		/// Scans printable runs split by non-printable bytes. Runs matching a listed key open a new
		/// list, and later runs go into it until another key appears. Runs starting with NS or one
		/// character long are skipped.
		/// </summary>
		void ReadAppleNSKeyedArchiver(int chunkSize)
		{
			string[] listToRecord = new[] {
				"instrument", "instrumentCategory", "descriptors"};
			var bytes = ReadBytes(chunkSize);
			
			List<string> list = null;
			string curString = "";
			// search \x00 content \x00 to get tags
			foreach (byte b in bytes) {
				if (b >= 32 && b < 127) {
					curString += (char)b;
				} else {
					if (curString.Length > 0) {
						if (!curString.StartsWith("NS") && curString.Length > 1) {
							if (listToRecord.Contains(curString)) {
								// start recording; a key seen again adds to its list
								if (!dictionnary.ContainsKey(curString))
									dictionnary.Add(curString, new List<string>());
								list = dictionnary[curString];
							} else {
								if (list != null) {
									list.Add(curString);
								}
							}
						}
						curString = "";
					}
				}
			}
		}
		void ReadLISTINFO(int chunkSize)
		{
			long start = Position;
			// The four bytes of the INFO list type were already read, hence chunkSize - 4.
			while(Position - start < chunkSize - 4)
			{
				var content = ReadID();
				if (content == null)
				{
					return;
				}
				var hlength = ReadInt32();
				if (hlength < 0 || hlength > Reader.BaseStream.Length - Position)
				{
					return;
				}
				var bytes = ReadBytes(hlength);
				// An odd-sized text is followed by a pad byte.
				ReadBytes(hlength % 2);
				var key = Encoding.UTF8.GetString(bytes).Trim();
				// Text after the first NUL is dropped, so padded values keep only their content.
				var zero_index = key.IndexOf('\0');
				if (zero_index != -1)
				{
					key = key.Substring(0, zero_index);
				}
				Log(content + ":" + key + " (" + hlength + " bytes)");
				if(!dictionnary.ContainsKey(content))
				{
					dictionnary.Add (content, new List<string>());
				}
				dictionnary[content].Add(key);
			}
		}
		/// <summary>
		/// Field layout: skip 4+2+2+4 bytes, then beat count, denominator, numerator and tempo.
		/// </summary>
		void ReadACIDInfo()//http://www.livewiseforums.com/forum/general-discussion/total-recall-teknical-edition/108-playing-with-the-hex-part-1
		{
			ReadInt32(); //ignore chunk
			ReadInt16(); //_%;
			ReadInt16(); //_k2i
			ReadSingle();//float c

			var beats = ReadInt32();
			var time_sig_denom = ReadInt16();
			var time_sig_num = ReadInt16();
			var tempo_sng = ReadSingle();
            tempo_sng = (float)Math.Round(tempo_sng, 1);

			info.AddField(PredefinedPatchAttribute.TEMPO, tempo_sng);
			info.AddField(PredefinedPatchAttribute.TIME_SIGNATURE, time_sig_num+"/"+time_sig_denom);
			info.AddField(PredefinedPatchAttribute.BEATS, beats);
			if (time_sig_num != 0)
			{
				// Bars are beats divided by the numerator; 16 beats in 4/4 give 4 bars. The check
				// above avoids division by zero.
				var nbars = beats / time_sig_num;
				info.AddField(PredefinedPatchAttribute.BARS, nbars);
			}
		}

		/// <summary>
		/// The dictionary keys (INFO IDs and archive keys) become field names as they are. With no
		/// fmt chunk, zeros are added as format fields.
		/// </summary>
		protected override void ReadContent()
		{
			ReadRIFF();
			foreach(string key in Dictionnary.Keys)
			{
				foreach(string val in Dictionnary[key])
				{
					info.AddField(key, val);
				}
			}

			info.AddField(PredefinedPatchAttribute.NB_CHANNELS, WaveFormat.nChannels);
			info.AddField(PredefinedPatchAttribute.SAMPLERATE, WaveFormat.nSamplesPerSec);
			info.AddField(PredefinedPatchAttribute.BITDEPTH, WaveFormat.wBitsPerSample);
		}

		/// <summary>
		/// Matches .wav anywhere in the name, not only as the extension.
		/// </summary>
		public static bool isWAVFile(string filename)
		{
			return (filename.ToLower().IndexOf(".wav") != -1);
		}

	}
}
