using System;
using System.IO;

namespace UniversalPatchFinder.Audio
{
    public class WAVFileWriter
    {
        private BinaryWriter wav;

        /// <summary>
        /// Only the low byte of each of the first four characters is written, so the name must be a
        /// four-character ASCII tag.
        /// </summary>
        private void WriteID(BinaryWriter bw, String name)
        {
            bw.Write((Byte)name[0]);
            bw.Write((Byte)name[1]);
            bw.Write((Byte)name[2]);
            bw.Write((Byte)name[3]);
        }

        /// <summary>
        /// The header sizes are fixed from numsamples up front, so the bytes passed to WriteSamples
        /// should total DataSize. For example, 2 channels at 16 bits gives BlockAlign 4, and at
        /// 44100 Hz that is 176400 bytes per second.
        /// </summary>
        public bool Create(String filename, int nChannels, int bitDepth, float SampleRate, int numsamples)
        {
            int BitsPerSample = bitDepth;
            int BlockAlign = BitsPerSample / 8 * nChannels;
            int BytesPerSecond = (int)(SampleRate * BlockAlign);
            // bitDepth / 8 uses integer division, so depths below 8 bits give zero.
            int DataSize = numsamples * nChannels * (bitDepth / 8);		
            // 36 is the header bytes after the RIFF size field: 4 for "WAVE", 24 for the fmt chunk
            // and 8 for the data chunk header.
            int ChunkSize = DataSize + 36;

            wav = new BinaryWriter(new FileStream(filename, FileMode.Create));

            WriteID(wav, "RIFF"); // "RIFF"
            wav.Write(ChunkSize); //when finalized, filesize - 8		
            WriteID(wav, "WAVE");// "WAVE"
            WriteID(wav, "fmt "); //"fmt "
            wav.Write(16); //length of fmt header = 16		
            wav.Write((short)1); //linear PCM
            wav.Write((short)nChannels); //number of channels (1=mono,2=stereo)
            wav.Write((int)SampleRate); //samplerate e.g. CD = 44,100
            wav.Write(BytesPerSecond); //wav rate = SampleRate * BlockAlign
            wav.Write((short)BlockAlign); //mono = 2, stereo = 4 = ((BitsPerSample/8)*Channels);
            wav.Write((short)BitsPerSample); //BITS per sample e.g. CD=16

            WriteID(wav, "data"); // "data"
            wav.Write(DataSize); //size of raw audio data

            return true;
        }

        public void WriteSamples(byte[] pcmdata, int offset, int count)
        {
            wav.Write(pcmdata, offset, count);
        } 
        
        public void Close()
        {
            wav.Close();
        }
    }
}
