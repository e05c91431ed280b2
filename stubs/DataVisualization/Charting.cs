// Stand-in for the WPF Toolkit's charting assembly, which no package registry here serves: a Chart
// that shows its title above its series, and a BarSeries that draws one bar an item.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// In the WPF Toolkit a Chart takes XAML children into its Series collection and draws axes and
    /// a legend; here the single child becomes Content and is shown below the title, with neither
    /// drawn.
    /// </summary>
    public class Chart : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Chart));

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Chart()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
            FrameworkElementFactory title = new FrameworkElementFactory(typeof(ContentPresenter));
            title.SetValue(DockPanel.DockProperty, Dock.Top);
            title.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            title.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(TitleProperty));
            panel.AppendChild(title);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(Chart)) { VisualTree = panel };
        }
    }

    public class BarSeries : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(BarSeries), new PropertyMetadata(Redraw));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(BarSeries), new PropertyMetadata(Redraw));

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string IndependentValuePath { get; set; }
        public string DependentValuePath { get; set; }

        private static void Redraw(DependencyObject series, DependencyPropertyChangedEventArgs e)
        {
            ((BarSeries)series).Draw();
        }

        /// <summary>
        /// A path that names no property throws here, while the toolkit's bindings just give no
        /// value. A change inside ItemsSource is not redrawn either, though the toolkit follows
        /// collection changes.
        /// </summary>
        private object Read(object item, string path)
        {
            return item.GetType().GetProperty(path).GetValue(item, null);
        }

        private void Draw()
        {
            StackPanel bars = new StackPanel();
            bars.Children.Add(new TextBlock { Text = Convert.ToString(Title) });
            double max = 0;
            if (ItemsSource != null)
            {
                foreach (object item in ItemsSource)
                    max = Math.Max(max, Convert.ToDouble(Read(item, DependentValuePath)));
                foreach (object item in ItemsSource)
                {
                    double value = Convert.ToDouble(Read(item, DependentValuePath));
                    DockPanel bar = new DockPanel();
                    bar.Children.Add(new TextBlock { Text = Read(item, IndependentValuePath) + " (" + value + ")", Width = 150 });
                    bar.Children.Add(new Rectangle { Fill = Brushes.SteelBlue, Height = 16, Width = 300 * value / max, HorizontalAlignment = HorizontalAlignment.Left });
                    bars.Children.Add(bar);
                }
            }
            Content = bars;
        }
    }
}
