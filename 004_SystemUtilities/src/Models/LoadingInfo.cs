/*
 * Drives a progress indicator: Start() shows an indeterminate bar, Start(maxValue) shows a
 * determinate one with Value counting from zero, and Stop() ends loading. Each setter raises
 * PropertyChanged, so a bound view follows every step.
 */
namespace SystemUtilities.Models {
    /// <summary>
    /// Model to define a loading process view element
    /// </summary>
    public class LoadingInfo : BaseModel {
        private bool loading;
    private bool isIndeterminate;
    private int maxValue;
    private int value;

    public bool Loading {
            get { return loading; }
            set {
                loading = value;
                OnPropertyChanged("Loading");
            }
        }

    public bool IsIndeterminate {
            get { return isIndeterminate; }
            set {
                isIndeterminate = value;
                OnPropertyChanged("IsIndeterminate");
            }
        }

    public int MaxValue {
            get { return maxValue; }
            set {
                maxValue = value;
                OnPropertyChanged("MaxValue");
            }
        }

    public int Value {
            get { return value; }
            set {
                this.value = value;
                OnPropertyChanged("Value");
            }
        }

    /// <summary>
    /// Assigns through the properties, so events fire, but no handler can be attached yet.
    /// </summary>
    public LoadingInfo() {
            Loading = false;
            IsIndeterminate = true;
            MaxValue = 0;
            Value = 0;
        }

    public void Start() {
            Loading = true;
            IsIndeterminate = true;
            MaxValue = 0;
            Value = 0;
        }

    public void Start(int maxValue) {
            Loading = true;
            IsIndeterminate = false;
            MaxValue = maxValue;
            Value = 0;
        }

    /// <summary>
    /// Sets MaxValue and Value both to 100, so a determinate bar reads as full rather than empty
    /// once loading ends; this differs from the constructor's indeterminate zero state.
    /// </summary>
    public void Stop() {
            Loading = false;
            IsIndeterminate = false;
            MaxValue = 100;
            Value = 100;
        }
    }
}
