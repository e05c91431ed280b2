using System;
using System.IO;
using System.Windows;
using SampleTagger.Log;
using UniversalPatchFinder.Database;
using UniversalPatchFinder.Stats;

namespace UniversalPatchFinder
{
    /// <summary>
    /// Opens the library database in the common data folder and shows the statistics of all
    /// libraries; the program ends when that window closes.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            Directory.CreateDirectory(Logger.CommonDataPath);
            LibrariesDb.Instance.Open(Logger.CommonDataPath + @"\libraries.db");
            App app = new App();
            app.Startup += (sender, e) => new StatsWindow().InitThenShow();
            app.Run();
        }
    }
}
