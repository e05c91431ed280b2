/*
 * Keeps one shared logger that, once Enabled is set, prints each message with a thread-and-time
 * prefix to the console and appends it to log.txt under the machine-wide application data folder.
 * Enabled starts false, so nothing is written until a caller turns it on.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace SampleTagger.Log
{
	public class Logger
	{
		private static Logger singleton = new Logger();
		private bool enabled;
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}
		public static string AppPath
		{
			get
			{
				string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				return path;
			}
		}
		public static string CommonDataPath
		{
			get
			{
				string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
					+@"\Hypercube Softwares\Universal Patch Finder";
				return path;
			}
		}
		public static string CommonTempPath
		{
			get
			{
				string path = CommonDataPath+@"\Temp";
				return path;
			}
		}
		public static Logger Instance {
			get
			{
				return singleton;
			}
		}
		string Filename
		{
			get
			{
				string path = CommonDataPath+@"\log.txt";
				return path;
			}
		}
		string Header()
		{
			DateTime d = DateTime.Now;
			// The thread id is printed as eight hex digits, so thread 10 gives 0000000A, followed
			// by day/month/year and 24-hour time.
			var text = string.Format("{6:X8} {0:00}/{1:00}/{2:0000} {3:00}:{4:00}:{5:00} [SampleTagger] ", d.Day, d.Month, d.Year, d.Hour, d.Minute, d.Second, Thread.CurrentThread.ManagedThreadId);
			return text;
		}
		public void Log(string msg)
		{
			if(!Enabled)
			{
				return;
			}
			// Concurrent callers are serialised so their lines don't interleave. Any console or
			// file error is swallowed, so logging never throws to the caller.
			lock(this)
			{
				try
				{
					Console.WriteLine(Header() + msg);
					File.AppendAllText(Filename, Header() + msg + "\n");
				}
				catch(Exception)
				{
				}
			}
		}
		public void Log(Exception e)
		{
			Log (e.ToString ());
		}
		/// <summary>
		/// Unlike Log, this does not check Enabled and does not catch errors from File.Delete.
		/// </summary>
		public void Delete()
		{
			if(File.Exists(Filename))
			{
				File.Delete(Filename);
			}
		}
	}
}
