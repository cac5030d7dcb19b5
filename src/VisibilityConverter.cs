/*
 * Maps a bool to Visible or Collapsed for WPF bindings, and maps back so that only Visible gives
 * true and both Hidden and Collapsed give false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace LaunchPad.Core
{
	public class VisibilityConverter : IValueConverter
	{
		#region IValueConverter Members
		public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			// Any value that is not a bool, null included, makes this cast throw.
			var val = (bool)value;
			return val ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			var val = (Visibility)value;
			return val == Visibility.Visible;
		}
		#endregion
	}
}
