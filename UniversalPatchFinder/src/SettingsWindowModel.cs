using UniversalPatchFinder.model;

namespace UniversalPatchFinder
{
    /// <summary>
    /// The program's settings.
    /// </summary>
    public class SettingsWindowModel : ViewModel
    {
        private static SettingsWindowModel instance = new SettingsWindowModel();
        public static SettingsWindowModel Instance { get { return instance; } }

        private int? geistResolution = 16;

        /// <summary>
        /// Steps a bar of an exported step pattern.
        /// </summary>
        public int? GeistResolution
        {
            get { return geistResolution; }
            set { geistResolution = value; NotifyPropertyChanged("GeistResolution"); }
        }
    }
}
