using System.Collections.Generic;

namespace UPFPlugin
{
	/// <summary>
	/// The type of a tag's value. The other names are the same values under the names some files use.
	/// </summary>
	public enum AttributeType
	{
		STRING,
		INT,
		FLOAT,
		DATE,
		BOOL,
		BOOLEAN = BOOL,
		INTEGER = INT,
		DotNetString = STRING,
		DotNetInt = INT,
		DotNetFloat = FLOAT,
	}

	/// <summary>
	/// One plug-in run: the file being scanned and the tags the plug-in created for it.
	/// </summary>
	public class UPFContext
	{
		private List<KeyValuePair<string, string>> tags = new List<KeyValuePair<string, string>>();

		public string Fullpath { get; set; }

		public List<KeyValuePair<string, string>> Tags { get { return tags; } }

		public void CreateTagWithoutType(string key, string value)
		{
			tags.Add(new KeyValuePair<string, string>(key, value));
		}
	}

	/// <summary>
	/// A plug-in is initialised once, scans one file a call, and is released at the end.
	/// </summary>
	public interface IUPFPlugin
	{
		void Init(UPFContext ctx);
		void Scan(UPFContext ctx);
		void Release(UPFContext ctx);
	}
}
