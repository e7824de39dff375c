using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SharedWpf.Converters
{
	/// <summary>
	/// Converts booleans to Visibility value.  False will result in Collapsed.  It can be configured to work in reverse or to use Hidden instead of Collapsed.
	/// Caution: This should not be a OneWayToSource Binding (you'll get a Null Argument error).
	/// </summary>
	[ValueConversion(typeof(bool?), typeof(Visibility))]
	public class BoolToVisibilityConverter : IValueConverter
	{
		public Visibility IfTrue { get; set; }
		public Visibility IfFalse { get; set; }


		public BoolToVisibilityConverter()
		{
			IfTrue = Visibility.Visible;
			IfFalse = Visibility.Collapsed;
		}


		#region Public Functions

		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// A bool parameter of false inverts the test, so false shows IfTrue and true shows
			// IfFalse.
			bool p = true;
			if (parameter is bool)
			{
				p = (bool)parameter;
			}

			// Null and non-bool values count as false.
			bool b = false;
			if (value is bool)
			{
				b = (bool)value;
			}
			else if (value is bool?)
			{
				bool? nb = (bool?)value;
				b = nb.HasValue ? nb.Value : false;
			}

			return b == p ? IfTrue : IfFalse;
		}


		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			bool? output = null;

			if (value is Visibility)
			{
				Visibility v = (Visibility)value;

				// IfFalse is checked second, so it wins when both properties hold the same
				// Visibility; any other Visibility returns null.
				output = v == IfTrue ? true : output;
				output = v == IfFalse ? false : output;
			}

			return output;
		}

		#endregion
	}
}
