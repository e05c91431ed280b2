/*
 * Pairs one library patch with a Found flag that starts out false. Both properties can be read and
 * replaced freely, and nothing here changes Found except its setter.
 */
using UniversalPatchFinder.model;

namespace UniversalPatchFinder.Database
{    
    internal class MediaBayPathSearch
    {
        private LibraryPatch libraryPatch;

        public MediaBayPathSearch(LibraryPatch libraryPatch)
        {
            this.libraryPatch = libraryPatch;
            this.Found = false;
        }

        public LibraryPatch LibraryPatch
        {
            get { return libraryPatch; }
            set { libraryPatch = value; }
        }

        private bool found;

        public bool Found
        {
            get { return found; }
            set { found = value; }
        }
    }
}
