using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace SharedWpf.Converters
{
	/// <summary>
	/// Shows numbers as text and parses typed text back into a double that is clamped and then
	/// rounded or truncated. The defaults are a range of 0 to 1, two decimals and truncation.
	/// </summary>
	public class RangedNumericConverter : IValueConverter
	{
		/// <summary>
		/// Determines whether the value returned from ConvertBack is constrained to the range MinValue - MaxValue.
		/// </summary>
		public bool EnforceRange { get; set; }

		/// <summary>
		/// Value returned from convert back is value entered can not be parsed.
		/// </summary>
		public double DefaultValue { get; set; }

		/// <summary>
		/// Min value to enforce.
		/// </summary>
		public double MinValue { get; set; }

		/// <summary>
		/// Max value to enforce.
		/// </summary>
		public double MaxValue { get; set; }

		/// <summary>
		/// Number of decimals to round to.  If not set, will round to whole number by default.
		/// </summary>
		public Int32 DecimalPrecision { get; set; }

		#region DecimalTruncateOnly																
		/// <summary>
		/// Determines whether decimal precision will be enforced using rounding or truncation.<para/>
		/// Note: This also works for stripping away trailing digits after the decimal precision.
		/// </summary>
		public bool DecimalTruncateOnly { get; set; }
		#endregion
		#region RegExMatchPattern																
		/// <summary>
		/// Specifies regex pattern to strip from right side value string prior to conversion.<para/>
		/// eg. Usage allows percent sign to be entered and stripped.
		/// </summary>
		public string RegExMatchPattern { get; set; }
		#endregion
		#region RegExReplaceWith																
		/// <summary>
		/// String to replace any RegEx matches with prior to conversion.<para/>
		/// </summary>
		public string RegExReplaceWith { get; set; }
		#endregion																
		#region StringFormat																
		/// <summary>
		/// This differs from fields above in that affects Convert rather than ConvertBack.  This is used to format value from binding as it appears in textbox.<para/>
		/// ie. What the user sees.<para/>
		/// Note: Pound '#' and Zeros '0' must be used for numeric digits when specifying StringFormat for the Convert operation.
		/// </summary>
		public string StringFormat { get; set; }
		#endregion

		/// <summary>
		/// Constructor sets default options for configuration.  User values are desired only.
		/// </summary>
		public RangedNumericConverter()
		{
			EnforceRange = true;
			DefaultValue = 0;
			MinValue = 0;
			MaxValue = 1;
			DecimalPrecision = 2;
			DecimalTruncateOnly = true;
			RegExMatchPattern = null;
			RegExReplaceWith = "";
		}


		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				// Null is shown as an empty box.
				return "";
			}
			
			if (StringFormat != null)
			{
				// This is a composite format, so it needs a placeholder such as "{0:0.##}".
				// Without one, the format text is shown in place of the value.
				return String.Format(StringFormat, value);
			}

			return value.ToString();
		}


		/// <summary>
		/// Converts value entered by user into requested format double.
		/// </summary>
		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// Perform regex
			string strVal = (value?.ToString());
			// Blank input returns DefaultValue directly, with no range or precision applied.
			if (String.IsNullOrWhiteSpace(strVal))
			{
				return DefaultValue;
			}
			else if (RegExMatchPattern != null)
			{
				strVal = Regex.Replace(strVal, RegExMatchPattern, RegExReplaceWith);
			}

			// Perform parse
			double result;
			// Unparsable text falls back to DefaultValue, which still goes through range and
			// precision. NumberStyles.Any also accepts the culture's currency symbol, group
			// separators and exponents.
			result = (!Double.TryParse(strVal, NumberStyles.Any, culture.NumberFormat, out result) ? DefaultValue : result);

			// Enforce numeric range
			if (EnforceRange)
			{
				// Max is applied before Min, so if MinValue exceeds MaxValue the result is always
				// MinValue.
				result = Math.Min(MaxValue, result);
				result = Math.Max(MinValue, result);
			}
			
			// Enforce precision
			if (DecimalPrecision < 1)
			{
				// A precision of zero or less returns an Int64 cut toward zero, so 0.9 becomes 0
				// whatever DecimalTruncateOnly says.
				return (Int64)result;
			}
			else if (!DecimalTruncateOnly)
			{
				// The default midpoint rule rounds to even, so 0.125 at two decimals gives 0.12.
				return Math.Round(result, DecimalPrecision);
			}
			else
			{
				// Cuts toward zero, so 0.987 becomes 0.98 and -0.987 becomes -0.98.
				return (Math.Truncate(result * Math.Pow(10d, DecimalPrecision)) / (Math.Pow(10d, DecimalPrecision)));
			}
		}
	}
}
