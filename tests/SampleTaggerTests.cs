/*
 * These xUnit tests build small WAV, AIFF, ReCycle, REX and RX2 files in bytes with the Samples
 * helpers and write them to disk. Each file runs through the SampleTagger plug-in in the order
 * Init, Scan, Release, and the resulting tags are checked as KEY=value strings. AssertTags only
 * checks that tags are present, so extra tags never fail a test. Checks for absence use
 * Assert.DoesNotContain, and the one check for an exact list and order uses Assert.Equal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SampleTagger.Log;
using SampleTagger.Parsers;
using UPFPlugin;
using Xunit;
using static Tests.Samples;

namespace Tests
{
    public class SampleTaggerTests
    {
        /// <summary>
        /// Runs the plug-in on one file as its host does, and gives its tags as KEY=value.
        /// </summary>
        static List<string> Scan(string path)
        {
            IUPFPlugin plugin = new SampleTagger.SampleTagger();
            plugin.Init(new UPFContext());
            UPFContext ctx = new UPFContext { Fullpath = path };
            plugin.Scan(ctx);
            plugin.Release(new UPFContext());
            return ctx.Tags.Select(tag => tag.Key + "=" + tag.Value).ToList();
        }

        /// <summary>
        /// Neither order nor duplicates are checked; every expected string only has to appear at
        /// least once.
        /// </summary>
        static void AssertTags(List<string> tags, params string[] expected)
        {
            foreach (string tag in expected)
                Assert.Contains(tag, tags);
        }

        [Fact]
        public void Wav_TagsFormatAcidInfoAndAppleMetadata()
        {
            byte[] info = Concat(Ascii("INFO"), Chunk("INAM", false, Ascii("Funk loop\0")), Chunk("IART", false, Ascii("Studio\0")));
            byte[] afmd = Ascii("\0instrument\0Bass\0instrumentCategory\0Electric\0descriptors\0Dark\0Clean\0");
            // An odd-sized chunk whose pad byte is not zero, and a second AFmd chunk right after the
            // list, whose last text is odd-sized too.
            byte[] odd = Concat(Ascii("junk"), Le(3), Ascii("abcX"));
            // The odd-sized chunk has to be skipped by its padded size; otherwise the ACID, LIST
            // and AFmd chunks after it would be misread.
            string path = Write("funk.wav", Riff(Fmt(2, 44100, 16), odd, Acid(12, 4, 3, 96.04f), Chunk("LIST", false, info), Chunk("AFmd", false, Ascii("instrument\0Keys\0")),
                Chunk("AFmd", false, afmd), Chunk("data", false, new byte[8])));

            List<string> tags = Scan(path);

            // 96.04 is expected as TEMPO=96, and 12 beats in 3/4 make the 4 bars. Both AFmd chunks
            // add tags, which is why instrument appears twice.
            AssertTags(tags, "NB_CHANNELS=2", "SAMPLERATE=44100", "BITDEPTH=16", "TEMPO=96", "TIME_SIGNATURE=3/4", "BEATS=12", "BARS=4",
                "INAM=Funk loop", "IART=Studio", "instrument=Bass", "instrument=Keys", "instrumentCategory=Electric", "descriptors=Dark", "descriptors=Clean");
            // A chunk's id never becomes a tag key itself.
            Assert.DoesNotContain(tags, tag => tag.StartsWith("AFmd"));
        }

        [Fact]
        public void Aiff_TagsCommAuthorBascCategoriesAndIXml()
        {
            // 88202 frames at 22050.5 Hz last 4 seconds: 8 beats in them are 120 beats a minute.
            byte[] basc = Concat(Be(1, 8, (short)0, (short)0, (short)4, (short)4, (short)0));
            // The four 50-byte texts are expected in this order as instrument, instrumentCategory,
            // style and substyle, and the two texts after them as descriptors.
            byte[] cate = Concat(Be(1), Concat(new[] { "Drums", "Kit", "Rock", "Indie" }.Select(s => Ascii(s.PadRight(50, '\0'))).ToArray()),
                new byte[14], Be(2), Ascii("Punchy".PadRight(50, '\0')), Ascii("Dry".PadRight(50, '\0')));
            byte[] ixml = Ascii("<BWFXML><USER><ATTR><NAME>genre</NAME><VALUE>rock|pop</VALUE></ATTR></USER></BWFXML>");
            string path = Write("kit.aif", Form(Comm(2, 88202, 24), Chunk("AUTH", true, Ascii("ACME\0")), Chunk("basc", true, basc), Chunk("cate", true, cate), Chunk("iXML", true, ixml)));

            // 8 beats in 4/4 give BARS=2, and the iXML value "rock|pop" splits at '|' into two
            // genre tags.
            AssertTags(Scan(path), "NB_CHANNELS=2", "SAMPLERATE=22050.5", "BITDEPTH=24", "VENDOR=ACME", "TEMPO=120", "BARS=2", "TIME_SIGNATURE=4/4",
                "instrument=Drums", "instrumentCategory=Kit", "style=Rock", "substyle=Indie", "descriptors=Punchy", "descriptors=Dry", "genre=rock", "genre=pop");
            // A basc chunk whose time signature numerator is zero still gives the tempo, and no bars.
            List<string> noNumerator = Scan(Write("nonumerator.aif", Form(Comm(2, 88202, 24), Chunk("basc", true, Concat(Be(1, 8, (short)0, (short)0, (short)0, (short)4, (short)0))))));
            AssertTags(noNumerator, "TEMPO=120", "TIME_SIGNATURE=0/4");
            Assert.DoesNotContain(noNumerator, tag => tag.StartsWith("BARS"));
        }

        [Fact]
        public void RecycleAndRexFiles_TagTheirLoop()
        {
            byte[] recycle = Concat(Ascii("ReCy"), Be(0), new byte[] { 0, 0, 3, 4, 2, 6 }, Be(95500), new byte[8]);
            byte[] rex = Concat(Ascii("REX "), Be(0), new byte[2], Be(7680), new byte[2], Be(128000));

            // The expected tempos show tempo held in thousandths: 95500 gives 95.5 and 128000
            // gives 128. Six beats of 3/4 make 2 bars.
            AssertTags(Scan(Write("groove.rcy", Form(Chunk("APPL", true, recycle)))), "TEMPO=95.5", "BEATS=6", "BARS=2", "TIME_SIGNATURE=3/4");
            AssertTags(Scan(Write("break.rex", Form(Chunk("APPL", true, rex)))), "TEMPO=128", "BEATS=8");
        }

        [Fact]
        public void Rx2_TagsSampleInfoHeadAndGlobals()
        {
            byte[] sinf = Concat(new byte[2], Be(48000, 0, 0, 0));
            byte[] head = Concat(new byte[] { 0, 0, 0, 0, 0, 3 }, new byte[10]);
            string path = Write("synth.rx2", Rex2(Chunk("SINF", true, sinf), Chunk("HEAD", true, head), Glob(2, 6, 6, 8, 110250)));

            // 110250 gives TEMPO=110.25, the same thousandths as the ReCycle and REX files; 6
            // beats of 6/8 make 2 bars.
            AssertTags(Scan(path), "SAMPLERATE=48000", "BITDEPTH=24", "TEMPO=110.25", "BARS=2", "BEATS=6", "TIME_SIGNATURE=6/8");
        }

        [Fact]
        public void EveryFile_TagsPathTempoLengthAndCreationDate()
        {
            string path = Write("kick_98bpm.wav", Riff());
            // The folder takes5 has a digit in its name, so the second scan can show that only the
            // file name is searched for a tempo.
            Directory.CreateDirectory(Path.Combine(Folder, "take5"));
            List<string> tags = null;

            // The scan runs inside InGermanCulture, and the date must still come out in the
            // invariant pattern LibrariesDb also writes. FILE_LENGTH=12 is the bare RIFF header: 4
            // bytes of id, 4 of size and 4 of form type.
            InGermanCulture(() => tags = Scan(path));

            AssertTags(tags, "TEMPO=98", "FILE_LENGTH=12",
                "FILE_CREATION_DATE=" + string.Format(CultureInfo.InvariantCulture, "{0:yyyy/MM/dd HH:mm:ss}", new FileInfo(path).CreationTime));
            // No digit in the file name: the folder's number is no tempo.
            Assert.DoesNotContain(Scan(Write("take5/fast_bpm.wav", Riff())), tag => tag.StartsWith("TEMPO"));
        }

        [Fact]
        public void EnableLogInIni_LogsAChunkClampedAtTheEnd()
        {
            string ini = Path.Combine(Path.GetDirectoryName(typeof(Logger).Assembly.Location), "UniversalPatchFinder.ini");
            string path = Write("cut.wav", Riff(Fmt(1, 8000, 8), Acid(4, 4, 4, 100f)), Ascii("data"), Le(1000), new byte[4]);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // The ini file next to the Logger assembly turns logging on. Log lines go to the
            // console, which the test swaps for a StringWriter so it can read them.
            File.WriteAllText(ini, "[Settings]\nenableLog=True\n");
            try
            {
                Console.SetOut(output);
                List<string> tags = Scan(path);

                // The data chunk claims 1000 bytes where 4 remain; the chunks before it are still
                // tagged.
                Assert.Contains("WAV bad chunk size data size:1000 replaced by 4", output.ToString());
                AssertTags(tags, "SAMPLERATE=8000", "TEMPO=100");
            }
            finally
            {
                Console.SetOut(console);
                File.Delete(ini);
                // The console, the ini file and the logger are restored so later tests run without
                // logging.
                Logger.Instance.Enabled = false;
            }
        }

        [Theory]
        [InlineData("clamped.aif")]
        [InlineData("clamped.rx2")]
        public void ChunkRunningPastTheEnd_IsClampedAndTheChunksBeforeStillTagged(string name)
        {
            // The last chunk says it holds 500 bytes where the file has fewer.
            byte[] file = name.EndsWith(".aif")
                ? Concat(Form(Comm(1, 0, 16)), Ascii("AUTH"), Be(500), Ascii("ACME"))
                : Concat(Rex2(Chunk("SINF", true, Concat(new byte[2], Be(44100, 0, 0, 0)))), Ascii("GLOB"), Be(500), Glob(1, 4, 4, 4, 90000).Skip(8).ToArray());

            List<string> tags = Scan(Write(name, file));

            // Each clamped last chunk is still read up to the file's end, which gives VENDOR=ACME
            // and TEMPO=90.
            AssertTags(tags, name.EndsWith(".aif") ? new[] { "NB_CHANNELS=1", "VENDOR=ACME" } : new[] { "SAMPLERATE=44100", "TEMPO=90" });
        }

        [Fact]
        public void Rx2WithAnotherHeader_GivesOnlyFileFacts()
        {
            string path = Write("other.rx2", Ascii("FORM"), Be(20), Ascii("REX2"), Chunk("SINF", true, Concat(new byte[2], Be(44100, 0, 0, 0))));

            // Assert.Equal also checks order: only the two file facts come out, length first.
            Assert.Equal(new[] { "FILE_LENGTH", "FILE_CREATION_DATE" }, Scan(path).Select(tag => tag.Split('=')[0]));
        }

        [Fact]
        public void EmptyKeysAndValues_AreSkipped()
        {
            // "bpm" with no digits before it, and an INFO text that is empty.
            byte[] info = Concat(Ascii("INFO"), Chunk("INAM", false, new byte[2]));
            string path = Write("fast_bpm.wav", Riff(Chunk("LIST", false, info)));

            List<string> tags = Scan(path);

            Assert.DoesNotContain(tags, tag => tag.StartsWith("TEMPO") || tag.StartsWith("INAM") || tag.EndsWith("="));
        }

        [Fact]
        public void FileName_PicksTheReader()
        {
            // Matching ignores case and looks only at the last extension, so "loop.rx2.wav" is not
            // RX2; .rcy and .rex files go to the AIFF reader.
            Assert.True(REXReader.isRex2File("Loop.RX2"));
            Assert.False(REXReader.isRex2File("loop.rx2.wav"));
            Assert.True(AIFFReader.isAiffOrRecycleFile("loop.AIFF"));
            Assert.True(AIFFReader.isAiffOrRecycleFile("loop.rcy"));
            Assert.True(AIFFReader.isAiffOrRecycleFile("loop.rex"));
            Assert.False(AIFFReader.isAiffOrRecycleFile("loop.wav"));
            Assert.True(WAVReader.isWAVFile("Loop.WAV"));
            Assert.False(WAVReader.isWAVFile("loop.mp3"));
        }
    }
}
