/*
 * Wraps a loaded plugin as a row for a plugin list, working out from its path the companion .ini
 * file, whether it can be edited, and a shortened version string for display. The constructor
 * computes this derived state once. Edit later opens the plugin file or the .ini through explorer,
 * and assigning Plugin closes a current native plugin before replacing it.
 */
using System;
using System.Diagnostics;
using System.IO;
using UniversalPatchFinder.Plugins;
using UniversalPatchFinder.model;
using UPFPlugin;

namespace UniversalPatchFinder.Plugins
{
    //this is the class for the plugin list in the plugin settings dialog
    public class DisplayedPlugin : ViewModel
    {
        private string version;
        private string iniFilename;
        private string filename;
        private bool isEditable;
        private bool enabled = true;
        private IUPFPlugin plugin;
        private String name;
        private PluginType type;
        public DisplayedPlugin(IUPFPlugin plugin, String name, PluginType type, String filename, String version)
        {
            this.filename = filename;

            this.plugin = plugin;
            this.name = name;
            this.type = type;
            // The .ini sits beside the plugin file with the same base name, so "C:\p\foo.dll"
            // gives "C:\p\foo.ini".
            this.iniFilename = Path.GetDirectoryName(filename) + @"\" + Path.GetFileNameWithoutExtension(filename) + ".ini";
            // Editability is checked only here, so an .ini created later leaves IsEditable false
            // until the row is rebuilt or the property is set.
            if (type == PluginType.Native)
                isEditable = true;
            else
                isEditable = File.Exists(iniFilename);
            
            // An unknown version leaves the field null, so Version returns null.
            if (version == null || version == "0.0.0.0")
            {
                //plugin is version unknow
            }
            else
            {
                string[] parts_of_version = version.Split('.');
                if (parts_of_version.Length <= 1)
                {
                    this.version = version;
                }
                else if (parts_of_version.Length == 2)
                {
                    this.version = parts_of_version[0] + "." + parts_of_version[1];
                }
                else if (parts_of_version.Length == 3)
                {
                    this.version = parts_of_version[0] + "." + parts_of_version[1];
                    // For example "1.2.0" becomes "1.2", while "1.2.5" stays whole.
                    if (parts_of_version[2] != "0")
                        this.version += "." + parts_of_version[2];
                }
                else if (parts_of_version.Length == 4)
                {
                    this.version = parts_of_version[0] + "." + parts_of_version[1];
                    if (!(parts_of_version[2] == "0" && parts_of_version[3] == "0"))
                        this.version += "." + parts_of_version[2];
                    if (parts_of_version[3] != "0")
                        this.version += "." + parts_of_version[3];
                }
            }
        }
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                // Enabled is the only setter that raises a change notification, so bound views
                // refresh only for it.
                NotifyPropertyChanged("Enabled");
            }
        }
        public String Version
        {
            get { return version; }
            set
            {
                version = value;

            }
        }
        public String IniFilename
        {
            get { return iniFilename; }
            set { iniFilename = value; }
        }
        public String Filename
        {
            get { return filename; }
            set { filename = value; }
        }
        public Boolean IsEditable
        {
            get { return isEditable; }
            set { isEditable = value; }
        }
        public String TypeTitle
        {
            get
            {
                return type.ToString();
            }
        }
        public IUPFPlugin Plugin
        {
            get { return plugin; }
            set
            {
                // A native plugin is closed before the field is overwritten, so the old instance
                // is not left open.
                ReleaseCurrentPlugin();
                plugin = value;
            }
        }
        public String Name
        {
            get { return name; }
        }

        public PluginType Type
        {
            get { return type; }
        }
        private void ReleaseCurrentPlugin()
        {
            if (plugin != null && plugin is NativePlugin)
            {
                NativePlugin np = plugin as NativePlugin;
                np.Close();
            }

        }

        public void Edit()
        {
            // Native plugins open the plugin file itself. Other types open only their .ini, and if
            // that file is missing nothing happens.
            if (type == PluginType.Native)
            {
                //edit the main plugin file to see it's header, some info is there
                Process.Start("explorer", "/open, \"" + filename + "\"");
            }
            else
            {
                //open the INI
                if (File.Exists(iniFilename))
                {
                    Process.Start("explorer", "/open, \"" + iniFilename + "\"");
                }
            }
        }
    }
}
