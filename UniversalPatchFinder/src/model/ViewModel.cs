using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace UniversalPatchFinder.model
{
    /// <summary>
    /// Base of the models that views bind to; also loads the program's own resources.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied first so that a handler removed between the null check and the
            // call cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public static Cursor GetCursorFromResources(string name)
        {
            return new Cursor(Application.GetResourceStream(ResourceUri(name)).Stream);
        }

        public static BitmapImage GetIconFromResources(string name)
        {
            return new BitmapImage(ResourceUri(name));
        }

        private static Uri ResourceUri(string name)
        {
            return new Uri("pack://application:,,,/Resources/" + name);
        }
    }
}
