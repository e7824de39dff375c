/*
 * Models a named function with a disabled flag and an ordinal position, and writes it as an f
 * element or reads those flags back from one. Equality compares the name, the disabled flag and
 * the ordinal position. The object overload turns any argument that is not a DFunction into null,
 * so it compares as unequal.
 */
using System;
using System.Xml;

namespace Dynamic
{
	public class DFunction
	{
		#region Fields		                        																
		private string _name;
		private bool _disabled;                    													
		private int _ordinalPos;                    												
		#endregion	// Fields

		#region Constructors																		
		/// <summary>
		/// Defaults to enabled at ordinal position 0, which are the values ToXML leaves out.
		/// </summary>
		public DFunction(string name)
			: this(name, false, 0)
		{
		}

		public DFunction(string name, bool disabled)
			: this(name, disabled, 0)
		{
		}

		public DFunction(string name, bool disabled, int ordinalPos)
		{
			_name = name;
			_disabled = disabled;
			_ordinalPos = ordinalPos;
		}

		#endregion	// Constructors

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
		#endregion	// Properties

		#region Methods																			

		#region Core

		#region Equals (Statics)																
		public bool Equals(DFunction function)
		{
			return DFunction.Equals(this, function);
		}



		/// <summary>
		/// The as casts make an argument of another type null, which the typed overload reports as
		/// unequal instead of throwing.
		/// </summary>
		public static bool Equals(object obj1, object obj2)
		{
			return Equals(obj1 as DFunction, obj2 as DFunction);
		}

		public static bool Equals(DFunction function1, DFunction function2)
		{
			if (function1 == null || function2 == null)
			{
				return false;
			}

			return (function1.Name == function2.Name && function1.Disabled == function2.Disabled && function1.OrdinalPosition == function2.OrdinalPosition);
		}
		#endregion		// Equals (Statics)
		#endregion		// Core
		#region XmlHandler																										

		/// <summary>
		/// Reads only d and i; the name is not taken from the node and stays as given to the
		/// constructor. Both fields are reset first, so a missing attribute means enabled and
		/// position 0.
		/// </summary>
		public void FromXML(XmlNode functionNode)
		{
			_disabled = false;
			_ordinalPos = 0;

			if (functionNode.Attributes["d"] != null)
			{
				_disabled = Boolean.Parse(functionNode.Attributes["d"].Value);
			}
			if (functionNode.Attributes["i"] != null)
			{
				_ordinalPos = int.Parse(functionNode.Attributes["i"].Value);
			}
		}

		public override String ToString()
		{
			return ToXML().OuterXml;
		}

		public XmlDocument ToXML()
		{
			var xmlDoc = new XmlDocument();

			var functionNode = xmlDoc.CreateElement("f");
			xmlDoc.AppendChild(functionNode);

			var nameAttribute = functionNode.Attributes.Append(xmlDoc.CreateAttribute("n"));
			nameAttribute.Value = _name;

			if (_disabled)
			{
				var disabledAttribute = functionNode.Attributes.Append(xmlDoc.CreateAttribute("d"));
				disabledAttribute.Value = _disabled.ToString();
			}

			// Position 0 is left out, and FromXML restores it through its reset to 0 when i is
			// missing.
			if (_ordinalPos != 0)
			{
				var orderAttribute = functionNode.Attributes.Append(xmlDoc.CreateAttribute("i"));
				orderAttribute.Value = _ordinalPos.ToString();
			}

			return xmlDoc;
		}
		#endregion																

		#endregion																				
	}
}
