/*
 * Models a rule made of a bindings string and a disabled flag, stored in an r element as the b and
 * d attributes. Equality compares the flag and, unless told to ignore them, the bindings text.
 */
using System;
using System.Xml;

namespace Dynamic
{
	public class DRule
	{
		#region Fields		                        																
		private string _bindings;					
		private bool _disabled;                    													
		#endregion	// Fields

		#region Constructors																		
		public DRule(string bindings)
			: this(bindings, false)
		{
		}

		public DRule(string bindings, bool disabled)
		{
			_bindings = bindings;
			_disabled = disabled;
		}

		#endregion	// Constructors

		#region Properties																		
		public string Bindings
		{
			get
			{
				return _bindings;
			}
		}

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
		#endregion	// Properties

		#region Methods																			
		#region Core
		#region Equals (Statics)																
		public bool Equals(DRule rule)
		{
			return DRule.Equals(this, rule);
		}



		public static bool Equals(object obj1, object obj2)
		{
			return Equals(obj1 as DRule, obj2 as DRule);
		}

		public static bool Equals(DRule rule1, DRule rule2)
		{
			return DRule.Equals(rule1, rule2, false);
		}

		/// <summary>
		/// With ignoreBindings true, two rules with different bindings but the same flag are equal.
		/// </summary>
		public static bool Equals(DRule rule1, DRule rule2, bool ignoreBindings)
		{
			if (rule1 == null || rule2 == null)
			{
				return false;
			}

			return ((ignoreBindings || (rule1.Bindings == rule2.Bindings)) && rule1.Disabled == rule2.Disabled);

		}
		#endregion		// Equals (Statics)
		#endregion

		#region XmlHandler																										
		public void FromXML(XmlNode ruleNode)
		{
			// The b attribute must exist; a missing one makes the indexer return null, and reading
			// Value then throws.
			_bindings = ruleNode.Attributes["b"].Value;
			_disabled = false;

			if (ruleNode.Attributes["d"] != null)
			{
				_disabled = Boolean.Parse(ruleNode.Attributes["d"].Value);
			}
		}

		public override String ToString()
		{
			return ToXML(_bindings).OuterXml;
		}

		/// <summary>
		/// The written bindings come from the argument, not the field, so a caller can write this
		/// rule under other bindings; ToString passes the rule's own.
		/// </summary>
		public XmlDocument ToXML(string bindings)
		{
			var xmlDoc = new XmlDocument();

			var ruleNode = xmlDoc.CreateElement("r");
			xmlDoc.AppendChild(ruleNode);

			var nameAttribute = ruleNode.Attributes.Append(xmlDoc.CreateAttribute("b"));
			nameAttribute.Value = bindings;

			// d is written only when true, matching FromXML, which treats its absence as enabled.
			if (_disabled)
			{
				var disabledAttribute = ruleNode.Attributes.Append(xmlDoc.CreateAttribute("d"));
				disabledAttribute.Value = _disabled.ToString();
			}
		
			return xmlDoc;
		}
		#endregion																

		#endregion																				
	}
}
