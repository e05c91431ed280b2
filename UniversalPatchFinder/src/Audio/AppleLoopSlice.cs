/*
 * Stores the two integer bounds SampleBegin and SampleEnd in plain properties. Nothing here checks
 * that begin comes before end or that either bound is non-negative.
 */
using NAudio.Wave;

namespace UniversalPatchFinder.Audio
{
    public class AppleLoopSlice
    {
        int begin, end;

        public int SampleBegin
        {
            get { return this.begin; }
            set { this.begin = value; }
        }

        public int SampleEnd
        {
            get { return this.end; }
            set { this.end = value; }
        }

        public AppleLoopSlice()
        {
        }
    }
}
