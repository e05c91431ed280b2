/*
 * Writes two XML text files next to an audio file: a step pattern that places each slice on one of
 * 16 pad tracks, and a slice list giving each slice's sample start and end. Output names come from
 * the input path with everything from its last dot replaced by a new extension. Timing uses a
 * fixed count of ticks per quarter note, and the pattern export also reads its step resolution
 * from the settings singleton.
 */
using System;
using SampleTagger.Log;
using System.Collections.Generic;
using System.IO;

namespace UniversalPatchFinder.Player
{
	public class GeistApi
	{
	    // A quarter note is made of how many ticks ?
	    public static int TICKPERQUARTER = 30720;
		
	    /// <summary>
	    /// The name must contain a dot, because otherwise LastIndexOf gives -1 and Substring throws
	    /// ArgumentOutOfRangeException.
	    /// </summary>
	    public static string GeistPatternFilename(string filename)
		{
			int position = filename.LastIndexOf('.');
			string geistFilename = filename.Substring(0, position) + ".geistpattern"; 
			return geistFilename;
		}
		
		public static string GeistSliceFilename(string filename)
		{
			int position = filename.LastIndexOf('.');
			string geistFilename = filename.Substring(0, position) + ".gsa";
			return geistFilename;
		}
		
		/// <summary>
		/// Gives seconds per tick, so 120 BPM yields 60 / (120 * 30720) = 1/61440 s.
		/// </summary>
		public float TickDuration(float BPM)
		{
			return 60.0f / (BPM * TICKPERQUARTER);
		}
		
		/// <summary>
		/// Divides seconds by the tick length, so 0.5 s at 120 BPM gives 0.5 * 61440 = 30720 ticks,
		/// one quarter note.
		/// </summary>
		public float SecToPPQ(float sec, float tempo)
		{
			return sec / TickDuration(tempo);
		}
		
		public void ExportGeistPattern(string filename, float tempo, int nbBars, int nbBeats, List<GeistSlice> slices)
		{
			
			int position = filename.LastIndexOf('.');
			string name = Path.GetFileName(filename.Substring(0, position));
			string geistFilename = filename.Substring(0, position) + ".geistpattern";
			
			// FileMode.Create replaces any existing file of the same name.
			StreamWriter f = new StreamWriter(new FileStream(geistFilename, FileMode.Create, FileAccess.Write));
			
			
			// For example, 2 bars at resolution 16 give 32 steps, and 8 beats give 245760 ticks.
			int resolution = SettingsWindowModel.Instance.GeistResolution.Value;
			int looplength_in_steps = nbBars * resolution;
			int looplength_in_ticks = nbBeats * TICKPERQUARTER;
			Logger.Instance.Log("looplength_in_ticks:" + looplength_in_ticks);
			
			f.WriteLine("<root>");
			f.WriteLine("\t<StepPattern name=\"StepPattern\" Ver=\"2\" LockState=\"false\" PatternSteps=\"" + looplength_in_steps + "\" MonoModeActive=\"false\" SyncMode=\"Slave\" Resolution=\"1/" + resolution + "\">");
			f.WriteLine("\t\t<FixedString name=\"PatternName\" string=\"" + System.Security.SecurityElement.Escape(name) + "\" />");
			
			// Each slice is recomputed for each of the 16 tracks, but it is written only on track
			// j % 16.
			for(int i=0; i<16; i++)
			{
				f.WriteLine("\t\t<Track name=\"Track" + i + "\" Ver=\"2.2\" LockState=\"false\" Gain=\"0.793701\" Pan=\"0.5\" Mute=\"false\" Solo=\"false\" NumberOfSteps=\"" + looplength_in_steps + "\">");
				for(int j=0; j<slices.Count; j++)
				{
					GeistSlice s = slices[j];
					// Scales the slice start to steps, so 51840 ticks * 32 / 245760 = 6.75, which
					// rounds to step 7 with a layer offset of -0.25.
					float f_step = ((float)(s.PPQBegin * looplength_in_steps) / looplength_in_ticks);
					int step = (int) f_step;
					float layer = f_step - step;
					if(layer > 0.5)
					{
						step++;
						layer--;
					}
					
					
					// A step past the loop end stops the scan of the remaining slices for this
					// track.
					if(step > looplength_in_steps)
						break;
					int pad = j%16;
					int lay = j/16;
					string slayer, spad;
					// Each group of 16 slices gets the next eighth, so slices 0 to 15 give 0.125
					// and slices 16 to 31 give 0.25.
					float newLay = (lay + 1)/ 8.0f;
					// Swapping the comma for a dot keeps the decimal point under cultures that
					// write a comma.
					slayer = newLay.ToString().Replace(',', '.');
					// The offset, which stays between -0.5 and 0.5, maps to a Shift between 0.25
					// and 0.75, with 0.5 on the grid; -0.25 gives 0.375.
					spad = ((layer + 1) / 2.0f).ToString().Replace(',', '.');
					
					if(pad == i)
					{
						f.WriteLine("\t\t\t<Step name=\"S" + step + "\" Ver=\"2\" State=\"true\" Velocity=\"0.995\" Shift=\"" + spad + "\" ForceLayer=\"" + slayer + "\" />");
					}
				}
				f.WriteLine("\t\t</Track>");
			}
			f.WriteLine("\t</StepPattern>");
			f.WriteLine("</root>");
			
			f.Close();
		}
		public void ExportGeistSlices(string filename, float tempo, int nbBars, List<GeistSlice> slices)
		{
			int position = filename.LastIndexOf('.');
			string name = Path.GetFileName(filename.Substring(0, position));
			string geistFilename = filename.Substring(0, position) + ".gsa";
						
			StreamWriter f = new StreamWriter(new FileStream(geistFilename, FileMode.Create, FileAccess.Write));
			int totalBeats = 0;
			f.WriteLine("<root>");
			// The same slice list and metadata are written twice, once under "Orig" and once under
			// "Curr".
			f.WriteLine("\t<SliceAnalysis name=\"Orig\" Ver=\"2.1\">");
			f.WriteLine("\t<VObjectArray name=\"Slices\" count=\"" + slices.Count + "\">");
			foreach(GeistSlice s in slices)
			{
				f.WriteLine("\t\t<SlicePoint Ver=\"2\" Start=\"" + s.SampleBegin + "\" End=\"" + s.SampleEnd + "\" Locked=\"false\" Deleted=\"false\" Pos=\"0\" Type=\"No type\" />");
			}
			f.WriteLine("\t</VObjectArray>");
			f.WriteLine("\t\t<AudioFileMetaData name=\"Meta\" Ver=\"2\" BPM=\"" + tempo.ToString().Replace(',', '.') + "\" Beats=\"" + totalBeats + "\" Bars=\"" + nbBars + "\" Pitch=\"440\">");
			f.WriteLine("\t\t\t<FixedString name=\"Name\" string=\"\" />");
			f.WriteLine("\t\t\t<FixedString name=\"Author\" string=\"\" />");
			f.WriteLine("\t\t\t<FixedString name=\"Desc\" string=\"\" />");
			f.WriteLine("\t\t</AudioFileMetaData>");
			f.WriteLine("\t<VArrayBase name=\"ZX\" />");
			f.WriteLine("\t</SliceAnalysis>");
			
			
			f.WriteLine("\t<SliceAnalysis name=\"Curr\" Ver=\"2.1\">");
			f.WriteLine("\t<VObjectArray name=\"Slices\" count=\"" + slices.Count + "\">");
			foreach(GeistSlice s in slices)
			{
				f.WriteLine("\t\t<SlicePoint Ver=\"2\" Start=\"" + s.SampleBegin + "\" End=\"" + s.SampleEnd + "\" Locked=\"false\" Deleted=\"false\" Pos=\"0\" Type=\"No type\" />");
			}
			f.WriteLine("\t</VObjectArray>");
			f.WriteLine("\t\t<AudioFileMetaData name=\"Meta\" Ver=\"2\" BPM=\"" + tempo.ToString().Replace(',', '.') + "\" Beats=\"" + totalBeats + "\" Bars=\"" + nbBars + "\" Pitch=\"440\">");
			f.WriteLine("\t\t\t<FixedString name=\"Name\" string=\"\" />");
			f.WriteLine("\t\t\t<FixedString name=\"Author\" string=\"\" />");
			f.WriteLine("\t\t\t<FixedString name=\"Desc\" string=\"\" />");
			f.WriteLine("\t\t</AudioFileMetaData>");
			f.WriteLine("\t<VArrayBase name=\"ZX\" />");
			f.WriteLine("\t</SliceAnalysis>");
			
			f.WriteLine("</root>");
			
			f.Close();
		}
	}
}
