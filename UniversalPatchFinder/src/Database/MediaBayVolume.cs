/*
 * Holds three strings for a volume: an id, a root path and a name. Each has a plain getter and
 * setter with no checks, so any of them may stay null.
 */
using System.Data.SQLite;

namespace UniversalPatchFinder.Database
{
    public class MediaBayVolume
    {
        private string id;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        private string rootPath;

        public string RootPath
        {
            get { return rootPath; }
            set { rootPath = value; }
        }

        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

    }
}
