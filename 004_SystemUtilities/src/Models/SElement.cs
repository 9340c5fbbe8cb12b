/*
 * Represents a file or folder node in the size tree built by the space scanner. A folder's size
 * either comes straight from disk through CalculateFolderSize or is accumulated from its children.
 * AddSubElement subscribes to each child, and when a child sets ByteIncrement, the parent adds
 * that amount to its own ByteSize and republishes it as its own ByteIncrement, so one increment
 * climbs to the root. ReCalculateFolderSize instead replaces the size with a sum over the
 * children.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using SystemUtilities.Enums;

namespace SystemUtilities.Models {
    /// <summary>
    /// Model to define an element of the (folder) space scanner
    /// </summary>
    public class SElement : BaseModel {
        private SElementType type;
    private string path;
    private string name;
    private long byteSize;
    /// <summary>
    /// Last size delta this element reported; parents listen for changes to this value, not to
    /// ByteSize.
    /// </summary>
    private long byteIncrement;
    // was there an error accessing the item
    private bool authError;
    private bool insideError;
    private bool opened; // whether the element was opened in the user interface

    private bool isRoot;
    private ObservableCollection<SElement> subElements;
    private int subFolderCount;
    private int subFileCount;

    public SElementType Type {
            get { return type; }
            set {
                type = value;
                OnPropertyChanged("Type");
            }
        }

    public string Path {
            get { return path; }
            set {
                path = value;
                OnPropertyChanged("Path");
            }
        }

    public string Name {
            get { return name; }
            set {
                name = value;
                OnPropertyChanged("Name");
            }
        }

    public long ByteSize {
            get { return byteSize; }
            set {
                byteSize = value;
                OnPropertyChanged("ByteSize");
                OnPropertyChanged("ByteSizeString");
            }
        }

    public string ByteSizeString => ConvertBytesToString(byteSize);

    public long ByteIncrement {
            get { return byteIncrement; }
            set {
                byteIncrement = value;
                OnPropertyChanged("ByteIncrement");
            }
        }

    public bool AuthError {
            get { return authError; }
            set {
                authError = value;
                OnPropertyChanged("AuthError");
            }
        }

    public bool InsideError {
            get { return insideError; }
            set {
                insideError = value;
                OnPropertyChanged("InsideError");
            }
        }

    public bool Opened {
            get { return opened; }
            set {
                opened = value;
                OnPropertyChanged("Opened");
            }
        }

    public bool IsRoot {
            get { return isRoot; }
            set {
                isRoot = value;
                OnPropertyChanged("IsRoot");
            }
        }

    public ObservableCollection<SElement> SubElements {
            get { return subElements; }
            set { subElements = value; }
        }

    public int SubFolderCount {
            get { return subFolderCount; }
            set {
                subFolderCount = value;
                OnPropertyChanged("SubFolderCount");
            }
        }

    public int SubFileCount {
            get { return subFileCount; }
            set {
                subFileCount = value;
                OnPropertyChanged("SubFileCount");
            }
        }

    public SElement(SElementType type, string path) {
            Type = type;
            Path = path;
            // GetFileName returns an empty string for a drive root such as C:\, so the full path
            // serves as the name in that case.
            Name = System.IO.Path.GetFileName(path);
            if (string.IsNullOrWhiteSpace(Name)) {
                Name = path;
            }

            if (type == SElementType.Folder) {
                // True only when the path equals its own root, e.g. C:\ against root C:\; C:\Users
                // has root C:\ and gives false. Files always keep false.
                IsRoot = path == System.IO.Path.GetPathRoot(path);
            }

            ByteSize = 0;
            AuthError = false;
            InsideError = false;
            SubElements = new ObservableCollection<SElement>();
        }

    /// <summary>
    /// Method to calculate the folder size
    /// </summary>
    public void CalculateFolderSize() {
            try {
                // GetFiles builds the whole recursive list before the loop runs, so one unreadable
                // subfolder throws before any size is added and ByteSize keeps its prior value.
                // Sizes are added to the existing value, not assigned.
                foreach (var filePath in Directory.GetFiles(Path, "*.*", SearchOption.AllDirectories)) {
                    try {
                        var fileInfo = new FileInfo(filePath);
                        // A file deleted between listing and reading throws FileNotFoundException
                        // and is left out of the total.
                        ByteSize += fileInfo.Length;
                    } catch (FileNotFoundException) {
                        // fail silently, skip file 
                    }
                }
            } catch (UnauthorizedAccessException) {
                InsideError = true;
            }
        }

    /// <summary>
    /// Method to recalculate the folder size based on the subelements.
    /// Is used for folders with AuthErrors that are scanned ignoring the AuthErrors
    /// </summary>
    public void ReCalculateFolderSize() {
            // Acts only when InsideError is set and AuthError is not; otherwise ByteSize is
            // untouched. E.g. children of 100 and 250 bytes give 350.
            if (InsideError && !AuthError) {
                long size = 0;
                for(int index = 0; index < SubElements.Count; index++) {
                    size += SubElements[index].ByteSize;
                }
                
                ByteSize = size;
            }
        }

    /// <summary>
    /// Method to add a subelement to a folder. A listener is added to accumulate the size of the subelements
    /// </summary>
    /// <param name="subElement">child element</param>
    public void AddSubElement(SElement subElement) {
            // Subscribing before adding lets the child's later ByteIncrement changes reach this
            // folder; ByteSize changes on the child do not propagate.
            subElement.PropertyChanged += OnSubElementPropertyChanged;
            SubElements.Add(subElement);
        }

    private void OnSubElementPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "ByteIncrement") {
                ByteSize += ((SElement)sender).ByteIncrement;
                // Setting ByteIncrement raises this element's own event, so its parent repeats the
                // step; e.g. a child increment of 4096 adds 4096 to the parent, then to the
                // grandparent. The setter has no equality check, so the same value reported twice
                // is added twice.
                ByteIncrement = ((SElement)sender).ByteIncrement;
            }
        }
    }
}
