/*
 * Holds one shared instance whose setters each raise PropertyChanged with the property's name so
 * bound views refresh. Statistics and Total have the shapes LibrariesDb.CollectStatistics returns:
 * counts by extension and a "Total: N patches" text. Only assigning a new dictionary notifies the
 * view; changing the current dictionary in place raises nothing.
 */
using System.Collections.Generic;
using UniversalPatchFinder.model;

namespace UniversalPatchFinder.Stats
{
    /// <summary>
    /// What the statistics window shows: the number of patches of each file type in its libraries.
    /// </summary>
    public class StatsWindowModel : ViewModel
    {
        private static StatsWindowModel instance = new StatsWindowModel();
        public static StatsWindowModel Instance { get { return instance; } }

        private List<Library> libraries;
        private Dictionary<string, long> statistics;
        private string total;
        private string count;

        public List<Library> Libraries
        {
            get { return libraries; }
            set { libraries = value; NotifyPropertyChanged("Libraries"); }
        }

        public Dictionary<string, long> Statistics
        {
            get { return statistics; }
            set { statistics = value; NotifyPropertyChanged("Statistics"); }
        }

        public string Total
        {
            get { return total; }
            set { total = value; NotifyPropertyChanged("Total"); }
        }

        public string Count
        {
            get { return count; }
            set { count = value; NotifyPropertyChanged("Count"); }
        }
    }
}
