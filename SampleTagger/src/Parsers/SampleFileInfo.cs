using System.Collections.Generic;

namespace SampleTagger.Parsers
{
	public class SampleFileInfo
	{
		private Dictionary<string, HashSet<string>> fields = new Dictionary<string, HashSet<string>>();
		public Dictionary<string, HashSet<string>> Fields { get { return fields; } }

		/// <summary>
		/// Null, empty key and empty text values are ignored. Values are stored as strings in a
		/// set, so duplicates collapse.
		/// </summary>
		public void AddField(string key, object value)
		{
			if(key == null /* not precisely needed but matches*/
			   || key.Length == 0
			   || value == null
			   || value.ToString().Length == 0 /* not needed but matches */)
			{
				return ;
			}
			
			if(!fields.ContainsKey(key))
			{
				fields.Add(key, new HashSet<string>());
			}
			fields[key].Add(value.ToString());
		}
		/// <summary>
		/// The field name is the enum member's name.
		/// </summary>
		public void AddField(PredefinedPatchAttribute field, object value)
		{
			// compiler enforce enum to be a string here, thanks to https://stackoverflow.com/questions/10105844/can-you-make-c-sharp-enum-with-string-values 
			string fieldString = field.ToString();
			AddField(fieldString, value);
		}
	}
}
