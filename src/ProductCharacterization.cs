/*
 * Keeps a list of timing samples for a product and exposes their mean adjusted apex and whether
 * any samples exist. The constructor subscribes to the sample collection, and each added sample is
 * subscribed in turn. Edits to the list, or to any sample in it, then raise change notifications
 * for the derived AverageAdjustedApex, so bound views refresh without recomputing by hand.
 */
namespace LaunchPad.Core {
    using System;
    using System.Xml.Serialization;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using LaunchPad.Core;
    using System.ComponentModel;
    using System.Linq;

    public class ProductCharacterization : INotifyPropertyChanged {

        public ProductCharacterization() {

            Samples = new ObservableCollection<ProductCharacterizationSample>();
            Samples.CollectionChanged += Samples_CollectionChanged;
        }

        void Samples_CollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e) {

            // Some collection actions carry no new or old items, hence the null checks.
            if(e.NewItems != null) {
                foreach(ProductCharacterizationSample sample in e.NewItems) {
                    sample.PropertyChanged += sample_PropertyChanged;
                }
            }

            if(e.OldItems != null) {
                foreach(ProductCharacterizationSample sample in e.OldItems) {
                    // Detaching removed samples keeps their later edits from raising notifications
                    // here.
                    sample.PropertyChanged -= sample_PropertyChanged;
                }
            }

            OnPropertyChanged("AverageAdjustedApex");
            OnPropertyChanged("AnySamples");
        }

        void sample_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            OnPropertyChanged("AverageAdjustedApex");
        }

        public ObservableCollection<ProductCharacterizationSample> Samples {
            get;
            set;
        }

        [XmlIgnore]
        public TimeSpan AverageAdjustedApex {
            get {
                // Average throws on an empty sequence, so no samples yields zero. Example:
                // adjusted apexes of 1000 ms and 1500 ms give 1250 ms.
                if(!AnySamples) {
                    return TimeSpan.Zero;
                }
                double ms = Samples.Average(sample => sample.AdjustedApex.TotalMilliseconds);
                return TimeSpan.FromMilliseconds(ms);
            }
        }

        [XmlIgnore]
        public bool AnySamples {
            get {
                return Samples.Any();
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string property) {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

    }

 
}
