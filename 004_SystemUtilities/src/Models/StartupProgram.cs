/*
 * Holds one program registered to start with the system: its name, path, arguments, registry key,
 * icon and enabled state. KeyContext and KeyView record the registry hive and the 32-bit or 64-bit
 * registry view that Key belongs to. Only Enabled raises a change notification, so a bound view
 * updates when it is toggled, while later changes to the other properties are not pushed to
 * bindings.
 */
using Microsoft.Win32;
using System.Windows.Media.Imaging;

namespace SystemUtilities.Models
{
    public class StartupProgram : BaseModel
    {
        private string _name;
        private string _path;
        private string _args;
        private string _key;
        private bool _enabled;
        private BitmapSource _icon;
        private RegistryHive _keyContext;
        private RegistryView _keyView;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public string Args
        {
            get { return _args; }
            set { _args = value; }
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                // nameof keeps the notified name in step with the property if it is renamed.
                OnPropertyChanged(nameof(Enabled));
            }
        }

        public BitmapSource Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public RegistryHive KeyContext
        {
            get { return _keyContext; }
            set { _keyContext = value; }
        }

        public RegistryView KeyView
        {
            get { return _keyView; }
            set { _keyView = value; }
        }
    }
}
