/*
 * Holds one clean-up source for binding: its name, paths, icon, type, browser and size, plus
 * availability and selection flags. Only SomethingToClean, Selected and ByteSize raise
 * PropertyChanged; the other properties are plain storage, so a bound view sees only the value
 * present when it first reads them.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using SystemUtilities.Enums;

namespace SystemUtilities.Models {
    /// <summary>
    /// Model to define the source of clean-up events
    /// </summary>
    public class CleanupSource : BaseModel {
        private string name;
    private List<string> paths;
    private bool available;
    private bool somethingToClean;
    private bool selected;
    private BitmapSource icon;
    private CleanupSourceType type;
    private BrowserType browser;
    private long byteSize;

    public string Name {
            get { return name; }
            set { name = value; }
        }

    public List<string> Paths {
            get { return paths; }
            set { paths = value; }
        }

    public bool Available {
            get { return available; }
            set { available = value; }
        }

    /// <summary>
    /// Has the source something to clean
    /// </summary>
    public bool SomethingToClean {
            get { return somethingToClean; }
            set {
                somethingToClean = value;
                OnPropertyChanged("SomethingToClean");
            }
        }

    /// <summary>
    /// Is for clean-up selected 
    /// </summary>
    public bool Selected {
            get { return selected; }
            set {
                selected = value;
                OnPropertyChanged("Selected");
            }
        }

    public BitmapSource Icon {
            get { return icon; }
            set { icon = value; }
        }

    public CleanupSourceType Type {
            get { return type; }
            set { type = value; }
        }

    public BrowserType Browser {
            get { return browser; }
            set { browser = value; }
        }

    /// <summary>
    /// Also raises ByteSizeString, because that property is computed from byteSize and has no
    /// setter of its own; e.g. 1536 bytes shows as 1.50 KB.
    /// </summary>
    public long ByteSize {
            get { return byteSize; }
            set {
                byteSize = value;
                OnPropertyChanged("ByteSize");
                OnPropertyChanged("ByteSizeString");
            }
        }

    /// <summary>
    /// Recomputed on every read; values of 1024 GB or more stay in GB, since GB is the last unit.
    /// </summary>
    public string ByteSizeString => ConvertBytesToString(byteSize);
    }
}
