/*
 * Holds one product stock line: a total count, a count in the show, and the stock left, derived as
 * their difference. Only Total and a reference to the product are written to XML, and on load the
 * reference is resolved through ProductFactory to a product instance. Equality and hashing go by
 * the product alone.
 */
namespace LaunchPad.Core {
    using System;
    using System.Xml.Serialization;
    using System.ComponentModel;

    public class ProductInfo : INotifyPropertyChanged, IEquatable<ProductInfo> {
        #region Constructors
        public ProductInfo() {
        }

        /// <summary>
        /// Sets the field directly, so no change notification is raised.
        /// </summary>
        public ProductInfo(Product product) {
            _product = product;
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string property) {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region Data Members
        private int _total;
        private Product _product;
        private int _inShow;
        #endregion

        #region Properties
        /// <summary>
        /// Not serialized directly; ProductReference stands in for it in XML.
        /// </summary>
        [XmlIgnore]
        public Product Product {
            get {
                return _product;
            }
            set {
                if(_product != value) {
                    _product = value;
                    OnPropertyChanged("Product");
                }
            }
        }

        [XmlAttribute]
        public int Total {
            get {
                return _total;
            }
            set {
                if(_total != value) {
                    _total = value;
                    OnPropertyChanged("Total");
                    OnPropertyChanged("InStock");
                }
            }
        }

        /// <summary>
        /// InShow is not serialized, so after loading it is zero and InStock equals Total.
        /// </summary>
        [XmlIgnore]
        public int InShow {
            get {
                return _inShow;
            }
            set {
                if(_inShow != value) {
                    _inShow = value;
                    OnPropertyChanged("InShow");
                    OnPropertyChanged("InStock");
                }
            }
        }

        [XmlIgnore]
        public int InStock {
            get {
                // Example: Total 10 and InShow 3 give InStock 7.
                return Total - InShow;
            }
            set {
                // Setting the stock changes Total, not InShow: with InShow 3, setting InStock 5
                // makes Total 8, which raises Total and InStock.
                Total = InShow + value;
            }
        }

        [XmlElement("ProductRef")]
        public IdRef<Product> ProductReference {
            get {
                if(Product == null) {
                    // A null reference makes XmlSerializer leave out the ProductRef element.
                    return null;
                }
                return new IdRef<Product>(Product);    
            }
            set {
                Product product;
                // If the reference is null or cannot be resolved, Product keeps its current value
                // and nothing is raised.
                if(value != null
                    && ProductFactory.Instance.TryGetProduct(value, out product)) {
                    Product = product;
                    OnPropertyChanged("ProductReference");
                }
            }
        }
        #endregion

        #region Equals
        /// <summary>
        /// Matches on Product by Product.Equals (its Id), as the hash does, so a line matches
        /// the same product loaded again. other must be non-null.
        /// </summary>
        public bool Equals(ProductInfo other) {
            return Equals(Product, other.Product);
        }
        #endregion

        #region Overrides
        public override bool Equals(object obj) {
            // The static Equals handles nulls, so two lines with no product compare equal.
            return (obj is ProductInfo)
                && Equals(Product, (obj as ProductInfo).Product);
        }

        public override int GetHashCode() {
            // Lines with no product are all equal, so they share one hash.
            if(Product == null) {
                return 0;
            }
            else {
                return Product.GetHashCode();
            }
        }
        #endregion
    }
}
