/*
 * Holds the state behind the wallpaper editor window: the library, the overlay bitmap, the font
 * and shadow choices, the list of layers with the selected layer's settings and id, and a fill
 * brush. Most setters store the value and then raise a change notification under the property's
 * name, so bound views refresh. The two drag properties are plain and raise nothing. ShadowType
 * describes one shadow option by its name, maximum value and default level, and it is offered
 * through ShadowTypes. The color-picker icon is a static image that is loaded on first use and
 * shared by all instances.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UniversalPatchFinder;
using UniversalPatchFinder.model;

namespace UniversalPatchFinder.WallpaperEditor
{
    public class ShadowType
    {
        double defaultShadowlevel;
        string name;
        int shadowMaxValue;
        /// <summary>
        /// The constructor does not check that defaultLevel falls within shadowMaxValue. Note that
        /// the default is a double while the maximum is an int.
        /// </summary>
        public ShadowType(string name, int shadowType, int shadowMaxValue, double defaultLevel)
        {
            this.name = name;
            this.shadowMaxValue = shadowMaxValue;
            this.defaultShadowlevel = defaultLevel;
        }
        public double DefaultShadowlevel { get { return defaultShadowlevel; } }
        public string Name { get { return name; } }
        public int ShadowMaxValue { get { return shadowMaxValue; } }
    }
    public class WallpaperEditorWindowModel : ViewModel 
    {
        Library library;
        BitmapSource overlay;
        System.Windows.Point dragStartPosition;
        bool dragForeground;
        ObservableCollection<TextFont> fonts;
        ObservableCollection<ShadowType> shadowTypes;
        LayerSettings currentLayerSettings;
        ObservableCollection<LayerSettings> layers;
        int currentLayerId;
        private SolidColorBrush fillColor;
        private static BitmapImage colorPickerIcon;

        public Library Library
        {
            get { return library; }
            set
            {
                library = value;
                NotifyPropertyChanged("Library");
            }
        }

        public BitmapSource Overlay
        {
            get { return overlay; }
            set
            {
                overlay = value;
                NotifyPropertyChanged("Overlay");
            }
        }

        /// <summary>
        /// DragStartPosition and DragForeground change without any notification, so a binding on
        /// them will not refresh when they are updated.
        /// </summary>
        public System.Windows.Point DragStartPosition
        {
            get { return dragStartPosition; }
            set { dragStartPosition = value; }
        }

        public bool DragForeground
        {
            get { return dragForeground; }
            set { dragForeground = value; }
        }

        public ObservableCollection<TextFont> Fonts
        {
            get { return fonts; }
            set
            {
                fonts = value;
                NotifyPropertyChanged("Fonts");
            }
        }

        public ObservableCollection<ShadowType> ShadowTypes
        {
            get { return shadowTypes; }
            set 
            {
                shadowTypes = value;
                NotifyPropertyChanged("ShadowTypes");
            }
        }

        /// <summary>
        /// Setting this does not change CurrentLayerId or Layers. Callers must keep the selected
        /// settings and the id consistent themselves.
        /// </summary>
        public LayerSettings CurrentLayerSettings
        {
            get { return currentLayerSettings; }
            set
            {
                currentLayerSettings = value;
                NotifyPropertyChanged("CurrentLayerSettings");
            }
        }

        public ObservableCollection<LayerSettings> Layers
        {
            get { return layers; }
            set 
            { 
                layers = value;
                NotifyPropertyChanged("Layers");
            }
        }

        public int CurrentLayerId
        {
            get { return currentLayerId; }
            set 
            {
                currentLayerId = value;
                NotifyPropertyChanged("CurrentLayerId");
            }
        }

        public SolidColorBrush FillColor
        {
            get { return fillColor; }
            set
            {
                fillColor = value;
                NotifyPropertyChanged("FillColor");
            }
        }
        
        public static BitmapImage ColorPickerIcon
        {
            get 
            {
                // The image is loaded on the first get and cached in the static field, so every
                // window model shares one image. If the loader returns null, the load runs again
                // on the next get.
                if (colorPickerIcon == null)
                {
                    colorPickerIcon = GetIconFromResources("color-picker.png");
                }
                return colorPickerIcon;
            }
        }
    }
}
