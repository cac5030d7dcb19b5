/*
 * Holds the process-wide collection of products. Instance is created lazily by the nested class's
 * static constructor, which also registers a DefaultProduct, so the collection holds one product
 * on first use. Products are found by IdRef or by name, added only with a unique non-empty Id, and
 * removed by Id.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace LaunchPad.Core
{
    /// <summary>
    /// A repository for effect classes.  Effect classes only exist once a given show is loaded.
    /// This class is a singleton for practical simplicity during design time.  At some point this level of
    /// globaliztion may need to be broken in order to run multiple shows from a single application process.
    /// </summary>
    public sealed class ProductFactory : INotifyPropertyChanged
    {
        private ProductFactory()
        { }

        ProductCollection _products = new ProductCollection();
        public static ProductCollection Products
        {
            get { return Instance._products; }
            // The property is static, so replacing the collection is reported through Instance's
            // PropertyChanged.
            set
            {
                if (Instance._products != value)
                {
                    Instance._products = value;
                    Instance.OnPropertyChanged("Products");
                }
            }
        }

        private class Nested
        {
            static Nested()
            {
                instance = new ProductFactory();
                // The field is assigned first because Instance reads it here; in the other order
                // Instance would return null at this point.
                ProductFactory.Instance.AddProduct(new DefaultProduct());
            }

            internal static readonly ProductFactory instance;
        }

        public static ProductFactory Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool TryGetProduct(IdRef<Product> productReference, out Product product)
        {
            try
            {
                // First throws InvalidOperationException when no Id matches, and that is turned
                // into a false result with a null product.
                product = Products.First(p => p.Id == productReference.Id);
                return true;
            }
            catch (InvalidOperationException)
            {
                product = null;
                return false;
            }
        }

        public Product GetProduct(String name)
        {
            // Throws InvalidOperationException if no product has the name; with duplicate names
            // the earliest one is returned.
            return Products.First(ec => ec.Name == name);
        }

        public void AddProduct(Product product)
        {
            if (product.Id == Guid.Empty)
                throw new ArgumentException("Effect class must have a non-empty id value");

            if (Products.Any(ec => ec.Id == product.Id))
                throw new ArgumentException("Effect class with this id already exists");

            Products.Add(product);
        }

        public void RemoveProduct(Guid id)
        {
            // Matches are copied to a list first, since removing while enumerating the collection
            // would throw.
            var matches = Products.Where(p => p.Id == id).ToList();
            foreach (Product product in matches)
            {
                Products.Remove(product);
            }
        }

        private void OnPropertyChanged(String property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
