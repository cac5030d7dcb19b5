/*
 * A two-coordinate point that raises PropertyChanged only when X or Y actually changes, so bound
 * views follow edits. Both coordinates serialize as XML attributes, and the point converts to an
 * array, to a WPF Point, or to a Euclidean distance.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;

namespace LaunchPad.Core
{
    public class ObservablePoint : INotifyPropertyChanged
    {
        public ObservablePoint()
        {}

        public ObservablePoint(double x, double y)
        {
            _x = x;
            _y = y;
        }

        double _x;
        /// <summary>
        /// The horizontal axis component of this point (in virtual space)
        /// </summary>
        [XmlAttribute]
        public double X
        {
            get { return _x; }
            set
            {
                // Assigning an equal value raises no event.
                if (_x != value)
                {
                    _x = value;
                    OnPropertyChanged("X");
                }
            }
        }

        double _y;
        /// <summary>
        /// The vertical axis component of this point (in virtual space)
        /// </summary>
        [XmlAttribute]
        public double Y
        {
            get { return _y; }
            set
            {
                if (_y != value)
                {
                    _y = value;
                    OnPropertyChanged("Y");
                }
            }
        }

        public double Distance(ObservablePoint other)
        {
            // Example: from (0,0) to (3,4) gives sqrt(9 + 16) = 5.
            return Math.Sqrt(Math.Pow(other.X - X, 2) + Math.Pow(other.Y - Y, 2));
        }

        public double[] ToArray()
        {
            // Order is X then Y.
            return new double[] { X, Y };
        }

        public Point ToPoint()
        {
            return new Point(X, Y);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String propertyName)
        {
            // With no subscribers the event field is null, so nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
