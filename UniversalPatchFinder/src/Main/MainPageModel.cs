using System.Collections.Generic;
using UniversalPatchFinder.model;

namespace UniversalPatchFinder.Main
{
    /// <summary>
    /// The main page's model: the patches selected in its list are the ones tags apply to.
    /// </summary>
    public class MainPageModel : ViewModel
    {
        private static MainPageModel instance = new MainPageModel();
        public static MainPageModel Instance { get { return instance; } }

        private List<LibraryPatch> selectedLibraryPatches = new List<LibraryPatch>();

        public List<LibraryPatch> SelectedLibraryPatches
        {
            get { return selectedLibraryPatches; }
            set { selectedLibraryPatches = value; NotifyPropertyChanged("SelectedLibraryPatches"); }
        }
    }
}
