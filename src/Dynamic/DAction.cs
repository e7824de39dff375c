/*
 * Models a named action with a disabled flag, an ordinal position and a dictionary of named
 * parameter values, and stores it as a single XML element. Index-based members first pass
 * IsIndexInBounds, then find the key at that position and hand off to the name-based overloads.
 * The static Equals overloads compare the name, the disabled flag and every parameter value.
 * FromXML needs a default action, whose existing values decide the type each attribute is parsed
 * into.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Dynamic
{
    public class DAction
    {
		#region Types
		public enum DefaultDisabled
		{
			Disabled = 1
		}

		#endregion

		#region Fields                        																
		private string _name;
		private bool _disabled;                    													
		private int _ordinalPos;                    												
		/// <summary>
		/// Starts empty so the name-based methods can add to it. The Parameters setter or the
		/// dictionary constructor may replace it, even with null, which is why several members
		/// check it for null.
		/// </summary>
		private Dictionary<string, object> _parameters = new Dictionary<string, object>();		
		#endregion

		#region Constructors																		
		public DAction(string name)
		{
			_name = name;
		}

		public DAction(string name, DefaultDisabled defaultDisabled)
		{
			_name = name;
			// The enum argument is not inspected; any value passed makes the action start
			// disabled.
			_disabled = true;
		}

		public DAction(string name, Object value)
			: this(name, value, false)
		{
		}

		public DAction(string name, Object value, bool disabled)
		{
			_name = name;
			_disabled = disabled;

			// Stores the single value under the StrParam key, which HasValue() and the StrParam
			// property read.
			_parameters.Add("StrParam", value);
		}

		public DAction(string name, bool disabled, Dictionary<string, object> parameters)
		{
			_name = name;
			_disabled = disabled;
			// Keeps the caller's dictionary reference, so later changes made through either side
			// are seen by both.
			_parameters = parameters;
		}

		public DAction(string name, KeyValuePair<string, Object> parameter, bool disabled)
		{
			_name = name;
			_disabled = disabled;
			_parameters.Add(parameter.Key, parameter.Value);
		}

		#endregion

		#region Properties																		
		public bool Disabled
		{
			get
			{
				return _disabled;
			}
			set
			{
				_disabled = value;
			}
		}
		public bool Enabled
		{
			get
			{
				return !_disabled;
			}
			set
			{
				_disabled = !value;
			}
		}

		/// <summary>
		/// The index follows the dictionary's key enumeration order; an index out of range, or a
		/// null dictionary, gives null rather than an exception.
		/// </summary>
		public string GetName(int paramIndex)
		{
			if (IsIndexInBounds(paramIndex))
			{
				return _parameters.Keys.ElementAt(paramIndex);
			}

			return null;
		}

		public object GetValue(int paramIndex)
		{
			if (IsIndexInBounds(paramIndex))
			{
				return GetValue(_parameters.Keys.ElementAt(paramIndex));
			}

			return null;
		}

		public object GetValue(string paramName)
		{
			if (_parameters == null || !_parameters.ContainsKey(paramName))
			{
				return null;
			}

			return _parameters[paramName];

		}

		public bool HasValue()
		{
			return HasValue("StrParam");
		}

		public bool HasValue(string paramName)
		{
			// Blank names are turned away here, before GetValue, whose ContainsKey lookup would
			// throw on a null name.
			if (String.IsNullOrWhiteSpace(paramName))
			{
				return false;
			}
			else
			{
				return (GetValue(paramName) != null);
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		public int OrdinalPosition
		{
			get
			{
				return _ordinalPos;
			}
			set
			{
				_ordinalPos = value;
			}
		}

		public Dictionary<string, object> Parameters
		{
			get
			{
				return _parameters;
			}
			set
			{
				_parameters = value;
			}
		}

		public bool Remove(int paramIndex)
		{
			return (IsIndexInBounds(paramIndex) && Remove(GetName(paramIndex)));
		}

		public bool Remove(string paramName)
		{
			if (paramName == null)
			{
				return false;
			}

			return _parameters.Remove(paramName);
		}

		public Object StrParam
		{
			get { return GetValue("StrParam"); }
			// This setter passes true for adding, so StrParam is created on first assignment,
			// while the other SetValue overloads only update keys that already exist.
			set { SetValue("StrParam", value, true); }
		}

		public bool SetValue(int paramIndex, Object paramValue)
		{
			return (IsIndexInBounds(paramIndex) && SetValue(_parameters.Keys.ElementAt(paramIndex), paramValue, false));
		}

		public bool SetValue(string paramName, Object paramValue)
		{
			return SetValue(paramName, paramValue, false);
		}

		/// <summary>
		/// Sets value of specified parameter.
		/// </summary>
		/// <param name="paramName">Name of the parameter. (Case insensitive)</param>
		/// <param name="paramValue">The desired value.</param>
		/// <param name="addIfNotPresent">If specified parameter is not found, immediately add new.</param>
		/// <returns></returns>
		public bool SetValue(string paramName, Object paramValue, bool addIfNotPresent)
		{
			// Failsafes
			if (_parameters == null || (!addIfNotPresent && !_parameters.ContainsKey(paramName)))
			{
				// Without the add flag, an unknown name is refused with false rather than created.
				return false;
			}

			// Check if parameter is present yet
			if (!_parameters.ContainsKey(paramName))
			{
				// Adds a null placeholder so the indexer assignment below always targets an
				// existing key.
				_parameters.Add(paramName, null);
			}

			// Don't throw exception if attempt to set unsuccessful
			try
			{
				_parameters[paramName] = paramValue;
			}
			catch
			{
				return false;
			}

			return true;
		}
		#endregion

		#region Methods																			

		#region Core

		#region Equals (Statics)

		public bool Equals(DAction action)
		{
			return Equals(this, action);
		}

		public static bool Equals(object obj1, object obj2)
		{
			return Equals((DAction)obj1, (DAction)obj2);
		}

		public static bool Equals(DAction action1, DAction action2)
		{
			return Equals(action1, action2, false);
		}

		/// <summary>
		/// With the flag on, values null and "" count as equal and the loop moves to the next key,
		/// while null and "x" still return false.
		/// </summary>
		public static bool Equals(DAction action1, DAction action2, bool ignoreNullEmptySpaceDiff)
		{
			if (action1 == null || action2 == null)
			{
				return false;
			}
			else if (action1.Name != action2.Name || action1.Disabled != action2.Disabled)
			{
				return false;
			}

			Dictionary<string, object> param1 = action1.Parameters;
			Dictionary<string, object> param2 = action2.Parameters;

			if (param1.Count != param2.Count)
			{
				return false;
			}

			foreach (string key in param1.Keys)
			{
				if ((!param2.ContainsKey(key)))
				{
					return false;
				}

				var val1 = param1[key];
				var val2 = param2[key];

				if (val1 != null || val2 != null)
				{
					if (val1 == null || val2 == null)
					{
						if (!ignoreNullEmptySpaceDiff)
						{
							return false;
						}
						else if ((val1 != null && String.IsNullOrEmpty(val1.ToString())) || (val2 != null && String.IsNullOrEmpty(val2.ToString())))
						{
							continue;
						}
						return false;
					}

					// Uses the value's own Equals, so a boxed int 1 and a boxed long 1 are not
					// equal.
					if (!val1.Equals(val2))
					{
						return false;
					}
				}
			}

			return true;
		}

		#endregion

		#region Helpers

		private bool IsIndexInBounds(int paramIndex)
		{
			// Valid indexes run from 0 to Count - 1; with three parameters, 0, 1 and 2 pass, while
			// 3 and -1 fail.
			return (_parameters != null && (paramIndex >= 0 && paramIndex <= (_parameters.Count - 1)));
		}

		#endregion

		#endregion

		#region XmlHandler																										
		public void FromXML(XmlNode actionNode, DAction defaultAction, CultureInfo culture)
		{
			// The n attribute is required; the indexer returns null when it is absent, and reading
			// Value then throws.
			_name = actionNode.Attributes["n"].Value;
			_disabled = false;                    															

			foreach (XmlAttribute a in actionNode.Attributes)
			{
				switch (a.Name)
				{
					case "n":
						break;
					case "d":
						_disabled = Boolean.Parse(a.Value);
						break;
					case "i":
						_ordinalPos = int.Parse(a.Value);
						break;
					default:
						// The matching value in the default action fixes the parse type. For
						// example, a default Count of int 5 and an attribute Count="7" give int 7;
						// an attribute with no default value is kept as a string.
						var type = (defaultAction.GetValue(a.Name) != null ? defaultAction.GetValue(a.Name).GetType() : typeof(string));
						// The two-argument SetValue only updates existing keys, so attributes
						// naming a parameter this action does not already hold are dropped.
						SetValue(a.Name, Convert.ChangeType(a.Value, type, culture));
						break;
				}
			}
		}

		public override String ToString()
		{
			return ToXML().OuterXml;
		}

		public XmlDocument ToXML()
		{
			var xmlDoc = new XmlDocument();

			var actionNode = xmlDoc.CreateElement("a");
			xmlDoc.AppendChild(actionNode);

			var nameAttribute = actionNode.Attributes.Append(xmlDoc.CreateAttribute("n"));
			nameAttribute.Value = _name;

			if (_disabled)
			{
				var disabledAttribute = actionNode.Attributes.Append(xmlDoc.CreateAttribute("d"));
				disabledAttribute.Value = _disabled.ToString();
			}

			if (_ordinalPos != 0)
			{
				var orderAttribute = actionNode.Attributes.Append(xmlDoc.CreateAttribute("i"));
				orderAttribute.Value = _ordinalPos.ToString();
			}

			foreach (var kvp in _parameters)
			{
				var paramAttribute = actionNode.Attributes.Append(xmlDoc.CreateAttribute(kvp.Key));
				// Null values are written as empty text, so reading the XML back does not restore
				// null.
				paramAttribute.Value = (kvp.Value != null ? kvp.Value.ToString() : "");
			}

			return xmlDoc;

		}
		#endregion																

		#endregion
	}
}
