/*
 * Reads a WAV file's RIFF extra chunks through NAudio, taking tempo, meter and beat count from the
 * "acid" chunk and slice sample positions from the "strc" chunk. Those slices are then turned into
 * GeistSlice ranges in ticks and samples and handed to GeistApi for export. Open must run first,
 * because GenerateGeistSlices and GetInfo only read the fields it fills in. isACIDFile is a
 * separate static check that only looks for an "acid" chunk.
 */
using System;
using System.Collections.Generic;
using NAudio.Wave;
using System.IO;
using SampleTagger.Log;

namespace UniversalPatchFinder.Player
{
    public class ACIDApi
    {
        String filename;
        WaveFormat format;
        int number_of_beats;
        int number_of_bars;
        float tempo;
        /// <summary>
        /// Length of the audio in frames (samples per channel), set by Open and used both to place
        /// slices on the beat grid and to end the last slice.
        /// </summary>
        float duration_in_samples;
        short meter_denominator;
        short meter_numerator;

        /// <summary>
        /// Filled by Open from the "strc" chunk in file order; each slice's Id is its index in this
        /// list.
        /// </summary>
        List<ACIDSlice> slices = new List<ACIDSlice>();
        

        public void GenerateGeistSlices()
        {
            List<GeistSlice> geistSlices = new List<GeistSlice>();
            GeistSlice previous = null;

            foreach(ACIDSlice slice in slices)
            {
                // Position in seconds, used only in the log line below.
                float sampleSec = (float)slice.Samplepos / format.SampleRate;
                // Scales the sample position onto the beat grid; e.g. a slice at 88200 in a
                // 176400-frame loop of 8 beats lands on beat 4.0.
                float beat = slice.Samplepos * number_of_beats / duration_in_samples;
                
                Logger.Instance.Log("Slice " + slice.Id + " samplePosition:" + slice.Samplepos + " "+ sampleSec + " seconds beat:" + beat);

                GeistSlice gs = new GeistSlice();
                // Beats become ticks by multiplying by the ticks per quarter note, and the cast
                // truncates any fraction of a tick.
                gs.PPQBegin = (int)(beat * GeistApi.TICKPERQUARTER);
                gs.SampleBegin = (int)slice.Samplepos;

                if (previous != null)
                {
                    // Each slice's end is the next slice's start, and the final slice ends with the
                    // data; slices must be in ascending sample order for this to hold.
                    previous.SampleEnd = gs.SampleBegin;
                }
                previous = gs;

                geistSlices.Add(gs);
            }
            // With no slices this is skipped and an empty list is exported; otherwise the last
            // slice runs to the end of the audio.
            if (previous != null)
                previous.SampleEnd = (int)duration_in_samples;

            GeistApi geistApi = new GeistApi();
            geistApi.ExportGeistSlices(filename, tempo, number_of_bars, geistSlices);
            
        }

        public static bool isACIDFile(String filename)
        {
            // The check is case-insensitive and matches ".wav" anywhere in the name, not only at
            // the end.
            if (filename.ToLower().IndexOf(".wav") == -1)
                return false;

            Boolean isACID = false;
            try
            {
                List<RiffChunk> chunks = new List<RiffChunk>();

                // The stream is closed as soon as the chunk list has been copied, so the loop
                // below works on the copied chunk descriptions only.
                using (Stream wfile = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    chunks.AddRange(new WaveFileReader(wfile).ExtraChunks);

                foreach (RiffChunk c in chunks)
                {
                    if (c.IdentifierAsString == "acid")
                    {
                        isACID = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e);
                isACID = false;
            }


            return isACID;
        }

        public string GetInfo()
        {
            // Shows zeros unless Open has already read an "acid" chunk.
            return "Original Tempo: " + tempo + " " + meter_numerator + "/" + meter_denominator + " (ACID)";
        }

        public void Open(string filename)
        {
            this.filename = filename;

            List<RiffChunk> chunks = new List<RiffChunk>();

            // The stream stays open after the reader has parsed it, so the chunk bodies can be
            // read by seeking; the finally block closes it on every path.
            Stream wfile = new FileStream(filename, FileMode.Open, FileAccess.Read);
            try
            {
                WaveFileReader reader = new WaveFileReader(wfile);
                format = reader.WaveFormat;
                chunks.AddRange(reader.ExtraChunks);

                // Length is the data chunk length in bytes, so dividing by bytes per sample and channel
                // count gives frames; e.g. 705600 bytes of 16-bit stereo is 176400 frames. Integer
                // division happens before the float store.
                duration_in_samples = (int)reader.Length / (format.BitsPerSample / 8) / format.Channels;
            
                foreach (RiffChunk rc in chunks)
                {
                    Logger.Instance.Log("Chunk: " + rc.IdentifierAsString);

                    if (rc.IdentifierAsString == "acid")
                    {
                        // StreamPosition is the offset of the chunk's data in the file, so the
                        // buffer holds just this chunk's body.
                        wfile.Position = rc.StreamPosition;
                        byte[] buffer = new byte[rc.Length];
                        wfile.Read(buffer, 0, rc.Length);

                        int type = BitConverter.ToInt32(buffer, 0);
                        short unk1 = BitConverter.ToInt16(buffer, 4);
                        short unk2 = BitConverter.ToInt16(buffer, 6);
                        float unk3 = BitConverter.ToSingle(buffer, 8);

                        // Beat count, meter and tempo are read from byte offsets 12, 16, 18 and 20
                        // of the chunk body.
                        number_of_beats = BitConverter.ToInt32(buffer, 12);
                        meter_denominator = BitConverter.ToInt16(buffer, 16);
                        meter_numerator = BitConverter.ToInt16(buffer, 18);
                        // The tempo is rounded to one decimal, e.g. 119.96 becomes 120.0.
                        tempo = (float)Math.Round(BitConverter.ToSingle(buffer, 20),1);                       

                        // Integer division, so 16 beats in 4/4 give 4 bars and 18 beats give 4 as
                        // well; a numerator of 0 throws DivideByZeroException.
                        number_of_bars = number_of_beats / meter_numerator;
                        
                        Logger.Instance.Log("ACID filetype:" + type);
                        Logger.Instance.Log("ACID number_of_bars:" + number_of_bars);                    
                        Logger.Instance.Log("ACID Original Tempo: " + tempo + " " + meter_numerator +"/"+ meter_denominator);
                    }

                    if (rc.IdentifierAsString == "strc")
                    {
                        wfile.Position = rc.StreamPosition;
                        byte[] buffer = new byte[rc.Length];
                        wfile.Read(buffer, 0, rc.Length);

                        int unk1 = BitConverter.ToInt32(buffer, 0);
                        int numberOfSlices = BitConverter.ToInt32(buffer, 4);

                        int unk2 = BitConverter.ToInt32(buffer, 8);
                        int unk3 = BitConverter.ToInt32(buffer, 12);
                        int unk4 = BitConverter.ToInt32(buffer, 16);
                        int unk5 = BitConverter.ToInt32(buffer, 20);
                        int unk6 = BitConverter.ToInt32(buffer, 24);

                        // Slice records start at offset 28 and are 32 bytes each, so slice 2
                        // begins at 92 and its sample position is the 8-byte value at 100.
                        for (int k = 0; k < numberOfSlices; k++)
                        {
                            int index = 28 + k * 32;
                            int m1 = BitConverter.ToInt32(buffer, index);
                            int unk7 = BitConverter.ToInt32(buffer, index + 4);
                            long Samplepos = BitConverter.ToInt64(buffer, index + 8);
                            Int64 unk8 = BitConverter.ToInt64(buffer, index + 16);
                            int unk9 = BitConverter.ToInt32(buffer, index + 24);
                            short unk10 = BitConverter.ToInt16(buffer, index + 28); 
                            short unk11 = BitConverter.ToInt16(buffer, index + 30); 

                            ACIDSlice slice = new ACIDSlice();
                            slice.Samplepos = Samplepos;
                            slice.Id = slices.Count;

                            slices.Add(slice);
                        }
                    }
                }
            }
            finally
            {
                wfile.Close();
            }
        }

    }
}
