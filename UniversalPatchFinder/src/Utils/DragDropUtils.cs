/*
 * Runs a blocking copy drag-and-drop and logs whether it was dropped or cancelled, and pumps
 * queued dispatcher work by pushing a nested frame that a Background-priority callback ends.
 */
using System.Windows;
using SampleTagger.Log;
using System.Windows.Threading;


namespace UniversalPatchFinder.Utils
{
    public class DragDropUtils
    {
        public static void AsyncDoDragDrop(System.Runtime.InteropServices.ComTypes.IDataObject data, DependencyObject pDropSource)
        {
            // Blocks until the drag ends; None means the drop was cancelled or refused.
            DragDropEffects lDragAction = DragDrop.DoDragDrop(pDropSource, data, DragDropEffects.Copy);


            if (lDragAction == DragDropEffects.None)
            {
                Logger.Instance.Log("DoDragDrop cancelled");
            }
            else
            {
                Logger.Instance.Log("DoDragDrop done");
            }

        }

        static private DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);
        private static object ExitFrame(object state)
        {
            DispatcherFrame frame = state as DispatcherFrame;

            frame.Continue = false;
            return null;
        }

        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            // At Background priority, ExitFrame runs only after higher-priority queued work has
            // been processed, then clears Continue so PushFrame returns.
            DispatcherOperation exitOperation = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, exitFrameCallback, frame);

            Dispatcher.PushFrame(frame);

            // If the frame ended some other way, the callback is still queued, so it is aborted
            // rather than left to run later.
            if (exitOperation.Status != DispatcherOperationStatus.Completed)
            {
                exitOperation.Abort();
            }
        }
    }
}
