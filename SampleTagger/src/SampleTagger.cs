/*
 * Tags scanned sample files for the plugin host. Init creates the readers once, and Release closes
 * the REX API only when useREXAPI is set. Scan picks a reader from the file name and turns every
 * field value into a tag. It then adds a tempo taken from "bpm" in the path, plus the file length
 * and creation time. The REX API is tried only when useREXAPI, which starts false, is true, and
 * LoadIniFile turns it off if opening the API fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UPFPlugin;
using SampleTagger.Log;
using SampleTagger.Parsers;

namespace SampleTagger
{
	public class SampleTagger : IUPFPlugin
	{
		private Utils.IniFile ini;
		private REXReader rex;
		private RexAPI rexapi;
		private AIFFReader aiff;
		private WAVReader wav;
		private bool useREXAPI = false;
		
		/// <summary>
		/// Any unrecognised string also gives STRING.
		/// </summary>
		private AttributeType AttributeTypeFromIni( String value )
		{
			if( value == "boolean" )
				return AttributeType.BOOLEAN;
			else if( value == "date" )
				return AttributeType.DATE;
			else if( value == "float" )
				return AttributeType.FLOAT;
			else if( value == "integer" )
				return AttributeType.INTEGER;
			else if( value == "string" )
				return AttributeType.STRING;
			
			return AttributeType.STRING;	
		}
		
		/// <summary>
		/// Looks for the ini file in the common data folder first, then the application folder.
		/// bool.Parse throws on text other than true or false, ignoring case, and "False" is the
		/// default when the key is absent.
		/// </summary>
		private void LoadIniFile() {
			ini = new Utils.IniFile();
			string path = Logger.CommonDataPath + @"\\UniversalPatchFinder.ini";
			if (!File.Exists(path))
				path = Logger.AppPath + @"\\UniversalPatchFinder.ini";
			ini.Load(path);
			
			bool enabled = bool.Parse(ini.GetValue("Settings", "enableLog", "False"));
			Logger.Instance.Enabled = enabled;
			
			rex = new REXReader();
			aiff = new AIFFReader();
			wav = new WAVReader();
			if (useREXAPI) {
				rexapi = new RexAPI();
				if (!rexapi.Open())
					useREXAPI = false;
			}
		}
		
		public void Init( UPFContext ctx )
		{
			LoadIniFile();
		}
		
		public void Scan( UPFContext ctx ) {
			SampleFileInfo info = null;
			if (useREXAPI) {
				if (RexAPI.isRexFile(ctx.Fullpath)) {
					info = rexapi.GetInfo(ctx.Fullpath);
				} else if (AIFFReader.isAiff(ctx.Fullpath)) {
					info = aiff.Parse(ctx.Fullpath);
				} else if (WAVReader.isWAVFile(ctx.Fullpath)) {
					info = wav.Parse(ctx.Fullpath);
				}
			} else {
				// The .rx2 test comes first; for a name that more than one test accepts, such as
				// "loop.rex.rx2", order decides which reader wins.
				if (REXReader.isRex2File(ctx.Fullpath) && rex != null) {
					info = rex.Parse(ctx.Fullpath);
				} else if (AIFFReader.isAiffOrRecycleFile(ctx.Fullpath)) {
					info = aiff.Parse(ctx.Fullpath);
				} else if (WAVReader.isWAVFile(ctx.Fullpath)) {
					info = wav.Parse(ctx.Fullpath);
				}
			}
			
			if (info != null) {
				foreach(string key in info.Fields.Keys) {
					HashSet<string> lst = info.Fields[key];
					foreach(string value in lst) {
						Tag(ctx, key, value);
					}
				}
			}
			
			
			// IndexOf finds the first "bpm", so a folder name containing it wins over the file
			// name.
			int bpmIndex = ctx.Fullpath.ToLower().IndexOf("bpm");
			if (bpmIndex != -1) {
				String tempo = "";
				// Try to read the number behind 'bpm', within its own file or folder name
				for(; bpmIndex > 0; bpmIndex--) {
					char c = ctx.Fullpath[bpmIndex];
					if ((c >= '0' && c <= '9') || c == '\\' || c == '/')
						break;
				}
				for(int i = bpmIndex; i > 0; i--) {
					char c = ctx.Fullpath[i];
					if (c < '0' || c > '9')
						break;
					
					// after the loop, tempo is a integer
					tempo = c + tempo;
				}
				String key = PredefinedPatchAttribute.TEMPO.ToString();
				Tag(ctx, key, tempo);
			}
			
			// File properties
			FileInfo finfo = new FileInfo(ctx.Fullpath);
			Tag(ctx, PredefinedPatchAttribute.FILE_LENGTH.ToString(), finfo.Length.ToString());
			// InvariantCulture keeps the date format and separators the same on every system
			// locale.
			Tag(ctx, PredefinedPatchAttribute.FILE_CREATION_DATE.ToString(), string.Format( CultureInfo.InvariantCulture, "{0:yyyy/MM/dd HH:mm:ss}", finfo.CreationTime ));
		}
		
		/// <summary>
		/// Drops any tag with an empty or null key or value.
		/// </summary>
		void Tag(UPFContext ctx, String key, String value) {
			if (value == null || value.Length == 0)
				return;
			if (key == null || key.Length == 0)
				return;
			ctx.CreateTagWithoutType(key, value);
		}

		public void Release( UPFContext ctx )
		{
			if (useREXAPI) {
				rexapi.Close();
			}
		}
		
		
	}
}
