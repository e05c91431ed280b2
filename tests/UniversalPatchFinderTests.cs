/*
 * Tests for the library database, tag filters, typed tag values, ordered collections, ACID slice
 * export, step pattern export, WAV writing and plugin entries, built on sample files and helpers
 * from Samples. Database tests open a fresh SQLite file through LibrariesDb.Instance, then check
 * its rows through a separate connection in Sql. LibrariesDb.Instance, MainPageModel.Instance and
 * PatchAttributesCache.Instance keep their state between steps, so the order of calls matters.
 * Open comes before any insert, and ForceLoadPatchAttributeInstances comes before a patch's map is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SampleTagger.Parsers;
using UniversalPatchFinder.Audio;
using UniversalPatchFinder.Database;
using UniversalPatchFinder.Main;
using UniversalPatchFinder.model;
using UniversalPatchFinder.Player;
using UniversalPatchFinder.Plugins;
using UniversalPatchFinder.TagManager;
using UniversalPatchFinder.Utils;
using UPFPlugin;
using Xunit;
using static Tests.Samples;

namespace Tests
{
    public class UniversalPatchFinderTests
    {
        /// <summary>
        /// Opens a new library database holding one library with patches 1 to count.
        /// </summary>
        static string NewDatabase(int count)
        {
            // A new file name for each call gives each test an empty database; the inserts below
            // rely on the LibraryPatch table that Open leaves in it, and the tests address these
            // rows by the ids 1 to count.
            string file = Path.Combine(Folder, Guid.NewGuid() + ".db");
            LibrariesDb.Instance.Open(file);
            for (int i = 1; i <= count; i++)
                Sql(file, "INSERT INTO LibraryPatch (LibraryId, Path) VALUES (1, 'patch" + i + ".wav')");
            return file;
        }

        /// <summary>
        /// Runs one statement on its own connection and collects the first column of each row as a
        /// long; an INSERT yields no rows, so it gives back an empty list.
        /// </summary>
        static List<long> Sql(string file, string sql)
        {
            List<long> ids = new List<long>();
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                using (SQLiteDataReader reader = new SQLiteCommand(sql, connection).ExecuteReader())
                    while (reader.Read())
                        ids.Add(reader.GetInt64(0));
            }
            return ids;
        }

        /// <summary>
        /// Only the Id is set; the patch's tags come from whichever file LibrariesDb.Instance has
        /// open when ForceLoadPatchAttributeInstances is called.
        /// </summary>
        static LibraryPatch Patch(long id)
        {
            return new LibraryPatch { Id = id };
        }

        [Fact]
        public void TagToggle_AddsTheValueToEachSelectedPatchThenRemovesIt()
        {
            string file = NewDatabase(4);
            LibraryPatch tagged = Patch(3);
            // Tagging patch 3 with a domain value creates the Genre attribute and its Rock value,
            // so the later calls reuse them instead of creating new ones.
            PatchAttributeInstance seed = LibrariesDb.Instance.AddPatchAttributeInstance(tagged, "Genre", "Rock", AttributeType.STRING, true);
            PatchAttributeDomainValue rock = seed.Attribute.GetPatchAttributeDomainValueById(seed.DomainValueId.Value);
            // Patch 3 is left out of the selection, so its tag must survive both toggles.
            MainPageModel.Instance.SelectedLibraryPatches = new List<LibraryPatch> { Patch(1), Patch(2) };

            // Ctrl and a click on a button that is not selected, as DomainValueToggleButton does it.
            foreach (LibraryPatch patch in MainPageModel.Instance.SelectedLibraryPatches)
            {
                patch.ForceLoadPatchAttributeInstances();
                LibrariesDb.Instance.AddPatchAttributeInstance(patch, rock.Attribute.Name, rock.Value, rock.Attribute.Type, true);
            }
            foreach (LibraryPatch patch in MainPageModel.Instance.SelectedLibraryPatches)
            {
                patch.ForceLoadPatchAttributeInstances();
                // Each selected patch now holds exactly one tag, and it points at the same Rock
                // domain value as the seed.
                Assert.Equal("Rock", patch.PatchAttributesMap.Single().Value);
                Assert.NotNull(patch.PatchAttributesMap.GetPatchAttributeInstance(rock));
            }

            // Ctrl and a click on the selected button; patch 4 has no such tag and is skipped.
            MainPageModel.Instance.SelectedLibraryPatches.Add(Patch(4));
            foreach (LibraryPatch patch in MainPageModel.Instance.SelectedLibraryPatches)
            {
                patch.ForceLoadPatchAttributeInstances();
                PatchAttributeInstance clicked = patch.PatchAttributesMap.GetPatchAttributeInstance(rock);
                if (clicked != null)
                    LibrariesDb.Instance.DeletePatchAttributeInstance(clicked);
                // The map is not reloaded after the delete, so this check holds only if the delete
                // also takes the tag out of the loaded map.
                Assert.Empty(patch.PatchAttributesMap);
            }
            // Only the seed's row is left, so the deletes removed the rows of patches 1 and 2 and
            // no other rows.
            Assert.Equal(new long[] { 3 }, Sql(file, "SELECT PatchId FROM PatchAttributeInstance"));
            // These names are added in no particular order so that the check on the cache's order
            // below means something.
            foreach (string name in new[] { "Style", "Tempo", "Gain", "Made", "Loop", "Name" })
                LibrariesDb.Instance.AddPatchAttributeInstance(Patch(4), name, "x", AttributeType.STRING, false);
            // The date is written in the slash form under a culture with another date order;
            // reading it back below shows the stored text does not depend on the culture.
            InGermanCulture(() => LibrariesDb.Instance.AddPatchAttributeInstance(Patch(4), "Added", "2020/03/05 12:30:00", AttributeType.DATE, false));

            // Opened again, the database gives back the attributes by name, the value and the patch's tag.
            LibrariesDb.Instance.Open(file);
            tagged.ForceLoadPatchAttributeInstances();
            Assert.Equal("Rock", tagged.PatchAttributesMap.Single().Value);
            LibraryPatch dated = Patch(4);
            dated.ForceLoadPatchAttributeInstances();
            Assert.Equal(new DateTime(2020, 3, 5, 12, 30, 0), dated.PatchAttributesMap.Single(tag => tag.Attribute.Name == "Added").DateValue);
            // The cache lists all eight attributes sorted by name, whatever order they were
            // created in.
            Assert.Equal(new[] { "Added", "Gain", "Genre", "Loop", "Made", "Name", "Style", "Tempo" }, PatchAttributesCache.Instance.PatchAttributes.Select(attribute => attribute.Name));
            Assert.True(PatchAttributesCache.Instance.GetPatchAttributeByName("Genre").UseDomainValues);
        }

        /// <summary>
        /// "o'brien" needs its quote escaped in the SQL and matches case-insensitively. "&gt;=8" on
        /// Bars gives 2,3, so the compare is numeric, not text, since "16" sorts before "8" as
        /// text. A bare date such as "2020/03/05" matches the whole day (patches 1 and 2), but
        /// "&lt;=05/03/2020" keeps only patch 1, because it compares with midnight.
        /// </summary>
        [Theory]
        [InlineData("Name", "funky", "1")]
        [InlineData("Name", "o'brien", "3")]
        [InlineData("Bars", ">=8", "2,3")]
        [InlineData("Bars", "4", "1")]
        [InlineData("Tempo", "<120,5", "1,2")]
        [InlineData("Created", ">2020/03/05 12:00:00", "2,3")]
        [InlineData("Created", "2020/03/05", "1,2")]
        [InlineData("Created", "!=2020/03/05", "3")]
        [InlineData("Created", ">=2020/03/06", "3")]
        [InlineData("Created", "<06/03/2020 00:00:00", "1,2")]
        [InlineData("Created", "05/03/2020", "1,2")]
        [InlineData("Created", "!=05/03/2020", "3")]
        [InlineData("Created", "<=05/03/2020", "1")]
        [InlineData("Loop", "yes", "1,3")]
        [InlineData("Loop", "0", "2")]
        [InlineData("Genre", "rock", "1,3")]
        public void TagSearchFilter_SelectsThePatchesWhoseTagsMatch(string attribute, string expression, string patches)
        {
            // Three patches, each getting one tag per row below; Tempo mixes "95.5" with "140,25",
            // so the stored text uses both decimal marks.
            string file = NewDatabase(3);
            string[,] tags =
            {
                { "Name", "Funky Drums", "Soft Pad", "O'Brien kit" },
                { "Bars", "4", "8", "16" },
                { "Tempo", "95.5", "120", "140,25" },
                { "Created", "2020/03/05 00:00:00", "2020/03/05 23:59:59", "2020/03/06 00:00:00" },
                { "Loop", "True", "False", "true" },
                { "Genre", "Rock", "Pop", "Rock" },
            };
            AttributeType[] types = { AttributeType.STRING, AttributeType.INT, AttributeType.FLOAT, AttributeType.DATE, AttributeType.BOOL, AttributeType.STRING };
            for (int row = 0; row < types.Length; row++)
                for (int patch = 1; patch <= 3; patch++)
                    LibrariesDb.Instance.AddPatchAttributeInstance(Patch(patch), tags[row, 0], tags[row, patch], types[row], row == 5);

            // The attribute comes from the cache, which the inserts above filled, so it carries
            // the id the instances were stored with.
            CompositeAttributeFilter filter = new CompositeAttributeFilter(PatchAttributesCache.Instance.GetPatchAttributeByName(attribute));
            filter.FilterExpression = expression;

            // SqlFilterExpression is a WHERE fragment over PatchAttributeInstance rows; DISTINCT
            // is needed because each patch has six rows, and the ids are joined as "1,2" to match
            // the InlineData.
            Assert.Equal(patches, string.Join(",", Sql(file, "SELECT DISTINCT PatchId FROM PatchAttributeInstance WHERE " + filter.SqlFilterExpression + " ORDER BY PatchId")));
        }

        [Theory]
        [InlineData(AttributeType.INT, "many")]
        [InlineData(AttributeType.FLOAT, "fast")]
        [InlineData(AttributeType.DATE, "2020-03-05")]
        [InlineData(AttributeType.BOOL, "maybe")]
        public void TagSearchFilter_RefusesTextOfAnotherType(AttributeType type, string expression)
        {
            // The attribute needs no database row: the setter parses the text at once and throws
            // FormatException when it does not fit the type. Dashed dates are refused here,
            // although slash dates are accepted in the search test.
            CompositeAttributeFilter filter = new CompositeAttributeFilter(new PatchAttribute { Id = 1, Name = "Tag", Type = type });

            Assert.Throws<FormatException>(() => filter.FilterExpression = expression);
        }

        [Fact]
        public void TypedTags_ParseTheirTextByType()
        {
            PatchAttributeInstance date = new PatchAttributeInstance { Attribute = new PatchAttribute { Type = AttributeType.DATE } };
            // "now" reads as the current time, which the range check below allows one minute of
            // slack for.
            date.Value = "now";
            PatchAttributeInstance number = new PatchAttributeInstance { Attribute = new PatchAttribute { Type = AttributeType.FLOAT } };
            // The comma is read as a decimal mark, giving 1.5.
            number.Value = "1,5";
            PatchAttributeInstance flag = new PatchAttributeInstance { Attribute = new PatchAttribute { Type = AttributeType.BOOL } };
            flag.Value = "TRUE";
            PatchAttributeDomainValue count = new PatchAttributeDomainValue { Attribute = new PatchAttribute { Type = AttributeType.INT } };
            count.Value = "42";

            Assert.InRange(date.DateValue.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Equal(1.5, number.FloatValue);
            Assert.True(flag.BoolValue);
            Assert.Equal(42, count.IntValue);
            // The day-first form the search filter takes is refused as a tag value.
            Assert.Throws<FormatException>(() => date.Value = "05/03/2020");
            // Even under the German culture, setting DateValue writes the year-first slash form
            // with seconds.
            InGermanCulture(() => date.DateValue = new DateTime(2020, 3, 5, 12, 30, 0));
            Assert.Equal("2020/03/05 12:30:00", date.Value);
            // Clearing the typed value also clears the text.
            count.IntValue = null;
            Assert.Null(count.Value);
            PatchAttributeInstance domain = new PatchAttributeInstance { Attribute = new PatchAttribute { Type = AttributeType.STRING, UseDomainValues = true } };
            // A domain-valued attribute refuses text assigned directly as a free value.
            Assert.ThrowsAny<Exception>(() => domain.Value = "free text");
        }

        [Fact]
        public void AttributeCache_FollowsTheCollectionsEvents()
        {
            // Assigning the collection makes the cache follow its Add and Remove events, so the
            // lookups below see mood and no longer see Genre.
            OrderedPatchAttributeCollection attributes = new OrderedPatchAttributeCollection(new[] { new PatchAttribute { Id = 1, Name = "Genre" } });
            PatchAttributesCache.Instance.PatchAttributes = attributes;
            PatchAttribute mood = new PatchAttribute { Id = 2, Name = "Mood" };

            attributes.Add(mood);
            attributes.RemoveAt(0);

            Assert.Same(mood, PatchAttributesCache.Instance.GetPatchAttributeById(2));
            Assert.False(PatchAttributesCache.Instance.ContainPatchAttributeName("Genre"));
            // After another collection replaces it, the cache stops following the old one, so
            // "Key" added to it is never found.
            PatchAttributesCache.Instance.PatchAttributes = new OrderedPatchAttributeCollection();
            attributes.Add(new PatchAttribute { Id = 3, Name = "Key" });
            Assert.Null(PatchAttributesCache.Instance.GetPatchAttributeByName("Key"));
        }

        [Fact]
        public void OrderedCollections_InsertInOrderAndRefuseDuplicates()
        {
            OrderedPatchAttributeCollection attributes = new OrderedPatchAttributeCollection();
            foreach (string name in new[] { "Mood", "Genre", "Key" })
                attributes.Add(new PatchAttribute { Name = name });
            PatchAttribute bars = new PatchAttribute { Type = AttributeType.INT, Name = "Bars" };
            OrderedPatchAttributeDomainValueCollection values = new OrderedPatchAttributeDomainValueCollection();
            OrderedPatchAttributeInstanceCollection tags = new OrderedPatchAttributeInstanceCollection();
            foreach (string value in new[] { "9", "10", "2" })
            {
                values.Add(new PatchAttributeDomainValue { Attribute = bars, Value = value });
                tags.Add(new PatchAttributeInstance { Attribute = bars, Value = value });
            }

            // Attributes sort by name as text.
            Assert.Equal(new[] { "Genre", "Key", "Mood" }, attributes.Select(a => a.Name));
            // Domain values of an INT attribute sort by number: 2, 9, 10.
            Assert.Equal(new[] { "2", "9", "10" }, values.Select(v => v.Value));
            // Tag instances sort by their text instead, so "10" comes before "2".
            Assert.Equal(new[] { "10", "2", "9" }, tags.Select(t => t.Value));
            // A repeated name and a repeated attribute with the same value are both refused.
            Assert.ThrowsAny<Exception>(() => attributes.Add(new PatchAttribute { Name = "Key" }));
            Assert.ThrowsAny<Exception>(() => tags.Add(new PatchAttributeInstance { Attribute = bars, Value = "9" }));
        }

        [Fact]
        public void AcidLoop_ExportsSlicesFromEachStartToTheNext()
        {
            // Mono, 44100 Hz, 8 beats in 176400 frames; slices start at frames 0, 44100 and 132300.
            byte[] strc = Concat(Le(0, 3, 0, 0, 0, 0, 0), Concat(new[] { 0L, 44100L, 132300L }.Select(pos => Concat(Le(0, 0, pos, 0L, 0, (short)0, (short)0))).ToArray()));
            // Mono 16-bit data of 352800 bytes holds 176400 frames, which is 4 seconds at 44100
            // Hz, the length of 8 beats at 120 bpm.
            string path = Write("slices.wav", Riff(Fmt(1, 44100, 16), Acid(8, 4, 4, 120f), Chunk("strc", false, strc), Chunk("data", false, new byte[352800])));
            ACIDApi acid = new ACIDApi();

            Assert.True(ACIDApi.isACIDFile(path));
            acid.Open(path);
            acid.GenerateGeistSlices();

            Assert.Equal("Original Tempo: 120 4/4 (ACID)", acid.GetInfo());
            XElement[] points = XDocument.Load(GeistApi.GeistSliceFilename(path)).Descendants("SlicePoint").Take(3).ToArray();
            // Each slice ends where the next starts, and the last ends at the frame count, 176400.
            Assert.Equal(new[] { "0-44100", "44100-132300", "132300-176400" }, points.Select(p => p.Attribute("Start").Value + "-" + p.Attribute("End").Value));
            // A WAV without the acid chunk is not taken as an ACID file.
            Assert.False(ACIDApi.isACIDFile(Write("plain.wav", Riff(Fmt(1, 44100, 16), Chunk("data", false, new byte[2])))));
        }

        [Fact]
        public void StepPattern_PutsEachSliceOnItsStep()
        {
            // The file is empty; only its path is used, to name the pattern file written beside
            // it.
            string path = Write("pattern.wav");
            // Slices start on beats 0 to 3, measured in ticks per quarter note.
            List<GeistSlice> slices = new[] { 0, 1, 2, 3 }.Select(beat => new GeistSlice { PPQBegin = beat * GeistApi.TICKPERQUARTER }).ToList();

            new GeistApi().ExportGeistPattern(path, 120f, 1, 4, slices);

            XElement pattern = XDocument.Load(GeistApi.GeistPatternFilename(path)).Root.Element("StepPattern");
            Assert.Equal("16", pattern.Attribute("PatternSteps").Value);
            // Beat n lands on step 4n, so each quarter note spans four of the 16 steps.
            Assert.Equal(new[] { "S0", "S4", "S8", "S12" }, pattern.Elements("Track").Take(4).Select(track => track.Element("Step").Attribute("name").Value));
        }

        [Fact]
        public void WavWriter_WritesAFileTheTaggerReadsBack()
        {
            string path = Path.Combine(Folder, "written.wav");
            WAVFileWriter writer = new WAVFileWriter();
            writer.Create(path, 2, 24, 48000f, 10);
            // The 60 bytes are ten frames of two 24-bit channels.
            writer.WriteSamples(new byte[60], 0, 60);
            // Close runs before the read, so the reader sees the file as Close leaves it.
            writer.Close();

            Dictionary<string, HashSet<string>> fields = new WAVReader().Parse(path).Fields;

            Assert.Equal(new[] { "2", "48000", "24" }, new[] { "NB_CHANNELS", "SAMPLERATE", "BITDEPTH" }.Select(key => fields[key].Single()));
        }

        [Theory]
        [InlineData("1.2.0.0", "1.2")]
        [InlineData("1.2.5", "1.2.5")]
        [InlineData("1.2.0", "1.2")]
        [InlineData("1.0.0.3", "1.0.0.3")]
        [InlineData("1.2.3.0", "1.2.3")]
        [InlineData("7", "7")]
        [InlineData("0.0.0.0", null)]
        [InlineData("1.2.3.4.5", null)]
        public void PluginEntry_ShowsTheVersionShort(string version, string shown)
        {
            Assert.Equal(shown, new DisplayedPlugin(null, "Tagger", PluginType.DotNet, Path.Combine(Folder, "tagger.dll"), version).Version);
        }

        [Fact]
        public void PluginEntry_OpensTheIniBesideItsModuleInExplorer()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Folder, "plugins")).FullName;
            string said = Path.Combine(folder, "explorer.txt");
            File.WriteAllText(Path.Combine(folder, "explorer"), "#!/bin/sh\nprintf %s \"$*\" > \"" + said + "\"\n");
            Process.Start("chmod", "+x \"" + Path.Combine(folder, "explorer") + "\"").WaitForExit();
            File.WriteAllText(Path.Combine(folder, "tagger.ini"), "[Settings]\n");
            string path = Environment.GetEnvironmentVariable("PATH");
            DisplayedPlugin withIni = new DisplayedPlugin(null, "Tagger", PluginType.DotNet, Path.Combine(folder, "tagger.dll"), "1.0");

            // The ini name comes from the module's name, joined to its folder with a backslash.
            Assert.Equal(folder + @"\tagger.ini", withIni.IniFilename);
            // A DotNet plugin is editable only when its ini exists, while a Native one is editable
            // even without an ini.
            Assert.True(withIni.IsEditable);
            Assert.False(new DisplayedPlugin(null, "Other", PluginType.DotNet, Path.Combine(folder, "other.dll"), "1.0").IsEditable);
            Assert.True(new DisplayedPlugin(null, "Native", PluginType.Native, Path.Combine(folder, "other.dll"), "1.0").IsEditable);
            try
            {
                // Putting the script's folder first on PATH makes Edit start the script; the
                // finally block restores PATH even if Edit throws.
                Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
                withIni.Edit();
                // Waits at most 100 × 50 ms, 5 seconds, for the script to create its file.
                for (int i = 0; i < 100 && !File.Exists(said); i++)
                    Thread.Sleep(50);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // The file can exist before printf has finished writing, so the test waits a little
            // more before reading it.
            Thread.Sleep(100);
            Assert.Equal("/open, " + folder + @"\tagger.ini", File.ReadAllText(said).Trim());
        }
    }
}
