using System;
using System.Globalization;
using System.Windows.Data;

namespace SharedWpf.Converters
{
	/// <summary>
	/// Converts string into boolean based on IsStringEmpty test.<para/>
	/// This intentionally prevents any conversion of boolean to string.
	/// </summary>
	[ValueConversion(typeof(string), typeof(bool))]
	public class StringToBoolConverter : IValueConverter
	{
		/// <summary>
		/// When true, whitespace will be trimmed resulting in whitepsace only being considered as EmptyString.
		/// </summary>
		public bool TrimText { get; set; }

		public StringToBoolConverter()
		{
			TrimText = false;
		}

		#region Public Functions

		#region Convert

		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			if (value != null && !(value is string))
			{
				// Non-string values throw rather than being converted with ToString.
				throw new ArgumentException("StringToBoolConverter only supports string to bool conversion.");
			}

			// Null is treated the same as an empty string.
			string str = value == null ? "" : (string)value;

			// Disabled by default.  
			// This will cause all my existing whitespace routes to be considered EmptyString.
			if (TrimText)
			{
				str = str.Trim();
			}

			// Auto null inherits default behavior of: return 'ISEMPTY' == true (null is empty);
			bool p = parameter is bool ? (bool)parameter : false;																

			// With no bool parameter, this returns true for non-empty text. Passing true returns
			// true for empty text. Whitespace counts as text unless TrimText is set.
			return (String.IsNullOrEmpty(str) == p);
		}


		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// The binding must be OneWay, because any write back throws.
			throw new InvalidOperationException("StringToBoolConverter can only be used OneWay.");
		}

		#endregion	// Convert

		#endregion	// Public Functions
	}
}
