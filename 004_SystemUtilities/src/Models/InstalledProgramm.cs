using System.Windows.Media.Imaging;

namespace SystemUtilities.Models {
    /// <summary>
    /// Model to define an installed programm
    /// </summary>
    public class InstalledProgramm : BaseModel {
        private string name;
    private string uninstallString;
    private string registryKey; // is used to find the entry in the registry

    private string installLocation;

    /// <summary>
    /// Unit of the size is not fixed here; it is stored as a double and never converted by this
    /// class.
    /// </summary>
    private double estimatedSize;
    // is it a MSI programm? Only .msi uninstallers can be uninstalled without UI from SystemUtilities
    private bool uninstallerIsMsi;
        private BitmapSource icon;

        /// <summary>
        /// No property raises PropertyChanged, so values changed after binding are not shown until
        /// the view reloads.
        /// </summary>
        public string Name {
            get { return name; }
            set { name = value; }
        }
    public string UninstallString {
            get { return uninstallString; }
            set { uninstallString = value; }
        }
    public string RegistryKey {
            get { return registryKey; }
            set { registryKey = value; }
        }
    public string InstallLocation {
            get { return installLocation; }
            set { installLocation = value; }
        }
    public double EstimatedSize {
            get { return estimatedSize; }
            set { estimatedSize = value; }
        }
    public bool UninstallerIsMsi {
            get { return uninstallerIsMsi; }
            set { uninstallerIsMsi = value; }
        }
    public BitmapSource Icon {
            get { return icon; }
            set { icon = value; }
        }
    }
}
