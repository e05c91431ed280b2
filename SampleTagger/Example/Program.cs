using System;
using System.Collections.Generic;
using UPFPlugin;

namespace Example
{
	/// <summary>
	/// Does the part of the program that loads the plug-in: Init, Scan for each file named on the
	/// command line, Release, and prints each file's tags.
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			IUPFPlugin plugin = new SampleTagger.SampleTagger();
			plugin.Init(new UPFContext());
			foreach (string file in args)
			{
				UPFContext ctx = new UPFContext();
				ctx.Fullpath = file;
				try
				{
					plugin.Scan(ctx);
				}
				catch (Exception e)
				{
					Console.WriteLine(file + ": error " + e.Message);
				}
				foreach (KeyValuePair<string, string> tag in ctx.Tags)
				{
					Console.WriteLine(file + ": " + tag.Key + "=" + tag.Value);
				}
			}
			plugin.Release(new UPFContext());
		}
	}
}
