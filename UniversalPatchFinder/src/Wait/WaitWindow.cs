using System;
using System.Windows;

namespace UniversalPatchFinder.Wait
{
    /// <summary>
    /// Shown while a long task runs; the task closes it from its own thread.
    /// </summary>
    public class WaitWindow : Window
    {
        public WaitWindow()
        {
            Title = "Please wait";
            Content = "Please wait...";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        public void ThreadSafeClose()
        {
            Dispatcher.Invoke(new Action(Close));
        }
    }
}
