using System.Windows;

namespace UniversalPatchFinder.Utils
{
    /// <summary>
    /// Base of the program's child windows: each is owned by the main window.
    /// </summary>
    public class ChildWindow : Window
    {
        public ChildWindow()
        {
            Window main = Application.Current == null ? null : Application.Current.MainWindow;
            if (main != null && main != this)
                Owner = main;
        }
    }
}
