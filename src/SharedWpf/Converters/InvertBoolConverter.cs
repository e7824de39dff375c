/*
 * Binding converter that negates a bool in both directions; a null or non-bool value throws from
 * the unboxing cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SharedWpf.Converters
{
	/// <summary>
	/// Converts booleans to inverted booleans.
	/// </summary>
	[ValueConversion(typeof(bool), typeof(bool))]
	public class InvertBoolConverter : IValueConverter
	{
		#region Public Functions

		#region Convert

		/// <summary>
		/// Convert and ConvertBack are identical, so a two-way binding round-trips.
		/// </summary>
		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}


		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}

		#endregion	// Convert

		#endregion	// Public Functions
	}
}
