/*
 * Reads a simple INI file into comment-free, trimmed lines. Lookups then scan the lines of a named
 * section for keys, values or bare entries. Writes go through the Windows profile API to the file
 * last given to Load, then reload it. Load must therefore run before any write, and before reads
 * return anything. List values are stored as one comma-joined string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Utils
{
	/// <summary>
	/// Create a New INI file to store or load data
	/// </summary>
	public class IniFile
	{
		private string filename;
		private string[] lines;


		[DllImport("kernel32")]
		private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

		public bool Load(string filename)
		{
			this.filename = filename;
			if(File.Exists(filename))
			{
				List<string> nolinecomment = new List<string>();
				var all = File.ReadAllLines(filename);
				bool bComment = false;
				foreach(string unfiltered_l in all)
				{
					string l = unfiltered_l;
					int markerIndex = unfiltered_l.IndexOf("//");
					if(markerIndex != -1)
					{
						l = unfiltered_l.Substring(0, markerIndex);
					}
					markerIndex = unfiltered_l.IndexOf("/*");
					if(markerIndex != -1)
					{
						l = unfiltered_l.Substring(0, markerIndex);
						nolinecomment.Add(l);
						bComment = true;
					}
					markerIndex = unfiltered_l.IndexOf("*/");
					if(markerIndex != -1)
					{
						l = unfiltered_l.Substring(markerIndex+2);
						bComment = false;
					}
					if(!bComment && l.Length >0)
					{
						l = l.Replace('	',' ');
						l = l.Trim();
						nolinecomment.Add(l);
					}
				}
				lines = nolinecomment.ToArray();
				return true;
			}
			return false;
		}

		/// <summary>
		/// For example, ["a","b"] is stored as "a,b", and GetValues splits it back. A value that
		/// itself contains a comma comes back as several values.
		/// </summary>
		public void WriteValue(string Section, string Key, List<string> values)
		{
			string concat = "";
			foreach(string v in values)
			{
				if(concat.Length >0)
				{
					concat+=",";
				}
				concat+=v;
			}
			WriteValue(Section, Key, concat);
		}
		public List<string> GetValues(string section, string key)
		{
			List<string> values = new List<string>();
			string conca = GetValue(section, key, null);
			if(conca == null || conca.Length == 0)
			{
				return values;
			}
			foreach(string val in conca.Split(','))
			{
				values.Add(val);
			}
			return values;
		}
		/// <summary>
		/// Reloading right after the write keeps lines in step with the file, so later reads see
		/// the new value.
		/// </summary>
		public void WriteValue(string Section, string Key, string Value)
		{
			WritePrivateProfileString(Section, Key, Value, filename);
			Load(filename);
		}
		private bool isSectionName(string l)
		{
			return l.StartsWith("[") && l.EndsWith("]");
		}
		public List<string> GetKeys(string section)
		{
			return GetKeysOrValues(section, null);
		}
		public List<string> GetValues(string section)
		{
			return GetKeysOrValues(section, "*");
		}
		/// <summary>
		/// Read Data Value From the Ini File
		/// </summary>
		public string GetValue(string section, string key, string defaultValue)
		{
			List<string> l = GetKeysOrValues(section, key);
			// Any count other than one gives the default. Suppose a section holds a bare line
			// "foo" and then "foo=bar". Asking for foo collects both "foo" and "bar", so the
			// default is returned.
			if(l.Count == 1)
			{
				return l[0];
			}
			return defaultValue;
		}
		

		/// <summary>
		/// requestedKey null returns keys and bare lines, "*" returns every key=value value, and
		/// any other key returns its first non-empty value. Lines with more than one '=' are
		/// skipped. Before Load the result is empty.
		/// </summary>
		private List<string> GetKeysOrValues(string section, string requestedKey = null)
		{
			List<string> val = new List<string>();
			if(lines != null)
			{
				bool bInSection = false;
				foreach (var l in lines)
				{
					// The header must match exactly, including case and spaces. A repeated section
					// is entered again, so its entries are merged.
					if(isSectionName(l) && l == ("["+section+"]"))
					{
						bInSection = true;
						continue;
					}
					if( isSectionName(l))
					{
						bInSection = false;
						continue;
					}
					if(!isSectionName(l) && bInSection)
					{
						if( l.IndexOf('=') != -1 ) // there is a = for key value
						{
							string[] s = l.Split('=');
							if(s != null && s.Length == 2)
							{
								string key = s[0].Trim();
								string sval = s[1].Trim();
								if(requestedKey == null)
								{
									if(key.Length>0)
									{
										val.Add(key);
									}
								}
								else if(requestedKey == "*")
								{
									if(sval.Length>0)
									{
										val.Add(sval);
									}
								}
								else if(key == requestedKey && sval.Length > 0)
								{
									val.Add(sval);
									break;
								}
							}
							else
							{
								continue;
							}
						}
						else // no = then only values
						{
							// With "*", a bare line is included only if it is literally "*".
							string key = l.Trim();
							if(requestedKey == null || requestedKey == key)
							{
								if(key.Length>0)
								{
									val.Add(key);
								}
							}
						}
					}
				}
			}
			return val;
		}
	}
}
