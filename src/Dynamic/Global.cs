/*
 * Converts between in-memory property objects and two XML forms: a compact "rs/r/a/f"
 * configuration, and a full ruleset document built from a default template. Property objects are
 * inspected by reflection, and only their DAction, DFunction and DRule fields take part. ToXML
 * groups equal objects through Unique and Equals and writes one "r" element per group, whose "b"
 * attribute lists every binding mapped to that group; ToEncodedXML wraps the result in CDATA.
 * FromEncodedXML strips that wrapper, after which FromXML rebuilds an object for one binding and
 * ToRulesetXML expands each "r" into a copy of the template's dynamic rule.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Dynamic
{
    public static class Global
    {
        /// <summary>
        /// Public instance fields only; Equals and FromXML use these flags, whereas ToXML calls
        /// GetFields() with its default flags.
        /// </summary>
        public static BindingFlags FIELD_FLAGS = BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        /// Field types are compared with ==, so a field whose declared type derives from one of
        /// these types is skipped by every reflection loop here.
        /// </summary>
        public static Type ACTION_TYPE = typeof(DAction);
        public static Type FUNCTION_TYPE = typeof(DFunction);
        public static Type RULE_TYPE = typeof(DRule);

        /// <summary>
        /// Strict comparison: softCompare is false.
        /// </summary>
        public static bool Equals(object prop1, object prop2)
        {
            return Equals(prop1, prop2, false);
        }

        /// <summary>
        /// Walks the public instance fields of prop1's type, compares only DAction, DFunction and
        /// DRule fields, and returns false at the first unequal pair. Fields of any other type are
        /// ignored, so two objects that differ only in such fields count as equal. softCompare is
        /// passed to action and rule comparison but not to function comparison.
        /// </summary>
        public static bool Equals(object prop1, object prop2, bool softCompare)
        {
            // Null on either side is treated as an error rather than as inequality; Unique passes
            // its elements straight in, so a null element there makes it throw.
            if (prop1 == null || prop2 == null)
                throw new NullReferenceException("Properties not instantiated");

            Type type = prop1.GetType();
            FieldInfo[] fields = type.GetFields(FIELD_FLAGS);
            foreach (FieldInfo field in fields)
            {
                Type fieldType = field.FieldType;

                if (fieldType == ACTION_TYPE)
                {
                    DAction action1 = (DAction)field.GetValue(prop1);
                    DAction action2 = (DAction)field.GetValue(prop2);
                    if (!DAction.Equals(action1, action2, softCompare))
                        return false;
                }
                else if (fieldType == FUNCTION_TYPE)
                {
                    DFunction function1 = (DFunction)field.GetValue(prop1);
                    DFunction function2 = (DFunction)field.GetValue(prop2);
                    if (!DFunction.Equals(function1, function2))
                        return false;
                }
                else if (fieldType == RULE_TYPE)
                {
                    DRule rule1 = (DRule)field.GetValue(prop1);
                    DRule rule2 = (DRule)field.GetValue(prop2);
                    if (!DRule.Equals(rule1, rule2, softCompare))
                        return false;
                }
            }
            return true;
        }

        public static XmlDocument FromEncodedXML(string encodedXML)
        {
            if (string.IsNullOrWhiteSpace(encodedXML))
                return null;
            // The CDATA wrapper written by ToEncodedXML is removed from each end separately, so
            // text carrying only one of the markers is still parsed.
            if (encodedXML.StartsWith("<![CDATA["))
                encodedXML = encodedXML.Substring("<![CDATA[".Length);
            if (encodedXML.EndsWith("]]>"))
                encodedXML = encodedXML.Substring(0, encodedXML.Length - 3);

            XmlDocument doc = new XmlDocument();
            // LoadXml throws XmlException on malformed text rather than returning null.
            doc.LoadXml(encodedXML);
            return doc;
        }

        public static object FromXML(string nodeName, string configXML, object defaultProp,
            CultureInfo culture)
        {
            // Returns null for blank input; defaultProp supplies both the type to create and the
            // defaults handed to each action.
            if (string.IsNullOrWhiteSpace(nodeName) || string.IsNullOrWhiteSpace(configXML)
                || defaultProp == null)
                return null;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(configXML);

            return FromXML(nodeName, doc, defaultProp, culture);
        }

        /// <summary>
        /// Builds a new object of defaultProp's type from the first "r" element whose binding names
        /// nodeName, filling each action, function and rule field from that element; returns null
        /// when no "r" matches.
        /// </summary>
        public static object FromXML(string nodeName, XmlDocument configDoc, object defaultProp,
            CultureInfo culture)
        {
            if (string.IsNullOrWhiteSpace(nodeName) || configDoc == null || defaultProp == null)
                return null;

            Type type = defaultProp.GetType();
            FieldInfo[] fields = type.GetFields(FIELD_FLAGS);

            // The type needs a public parameterless constructor, and that constructor must
            // populate the action and function fields, because their Name and OrdinalPosition are
            // read below to locate the matching XML.
            object prop = Activator.CreateInstance(type);
            XmlNodeList ruleNodes = configDoc.SelectNodes(".//r");
            XmlNode matchingRuleNode = null;
            foreach (XmlNode ruleNode in ruleNodes)
            {
                string ruleBinding = ruleNode.Attributes["b"] != null ? ruleNode.Attributes["b"].Value : null;
                // Example: nodeName "Amount" gives "(?([\=\:]Amount\,)|[\=\:]Amount$)", which
                // matches a binding such as "D:Amount,D=Amount" because ":Amount," occurs in it,
                // and also any binding ending in "=Amount"; a binding containing only
                // "=AmountDue," does not match.
                string bindRegex = string.Format(BINDING_MATCH_REGEX, nodeName);
                // The first matching rule wins; later "r" elements with the same binding are
                // ignored.
                if (!string.IsNullOrWhiteSpace(ruleBinding) && Regex.IsMatch(ruleBinding, bindRegex))
                {
                    matchingRuleNode = ruleNode;
                    break;
                }
            }
            if (matchingRuleNode == null)
                return null;

            foreach (FieldInfo field in fields)
            {
                Type fieldType = field.FieldType;

                if (fieldType == ACTION_TYPE)
                {
                    DAction action = (DAction)field.GetValue(prop);
                    DAction defaultAction = (DAction)field.GetValue(defaultProp);
                    // Actions sharing a name are told apart by OrdinalPosition: 1 picks the second
                    // "a" with that n. An index past the end of the list yields null, which is
                    // reported as a configuration mismatch.
                    XmlNode actionNode = matchingRuleNode.SelectNodes(".//a[@n='" + action.Name + "']")[action.OrdinalPosition];
                    if (actionNode == null)
                        throw new Exception("Configurations missing action definition, potential synchronization issue");
                    // Actions receive their defaults and the culture; functions below receive only
                    // their node.
                    action.FromXML(actionNode, defaultAction, culture);
                }
                else if (fieldType == FUNCTION_TYPE)
                {
                    DFunction function = (DFunction)field.GetValue(prop);
                    XmlNode functionNode = matchingRuleNode.SelectNodes(".//f[@n='" + function.Name + "']")[function.OrdinalPosition];
                    if (functionNode == null)
                        throw new Exception("Configurations missing function definition, potential synchronization issue");
                    function.FromXML(functionNode);
                }
                else if (fieldType == RULE_TYPE)
                {
                    DRule rule = (DRule)field.GetValue(prop);
                    // The rule field reads from the whole matched "r" element, not from a child
                    // node.
                    rule.FromXML(matchingRuleNode);
                }
            }

            return prop;
        }

        /// <summary>
        /// Returns the first element of props that strictly Equals propToMatch, or null when none
        /// does or the input is null or empty.
        /// </summary>
        public static object GetMatch(ICollection<object> props, object propToMatch)
        {
            if (props == null || propToMatch == null || props.Count == 0)
                return null;

            foreach (var prop in props)
            {
                if (Equals(prop, propToMatch))
                    return prop;
            }

            return null;
        }

        public static string ToEncodedXML(Dictionary<string, object> dcoPropMappings, string setupDCOXML,
            Type propType, string defaultBindNodeType)
        {
            return ToEncodedXML(dcoPropMappings, setupDCOXML, propType, defaultBindNodeType, false);
        }

        /// <summary>
        /// Produces the ToXML document as a CDATA-wrapped string that FromEncodedXML accepts back;
        /// with formatted true the indented XDocument rendering is wrapped instead of the compact
        /// OuterXml.
        /// </summary>
        public static string ToEncodedXML(Dictionary<string, object> dcoPropMappings, string setupDCOXML,
            Type propType, string defaultBindNodeType, bool formatted)
        {
            if (dcoPropMappings == null || string.IsNullOrWhiteSpace(setupDCOXML) || 
                propType == null || dcoPropMappings.Count == 0)
                return null;

            // Xml Document
            string originalXml = ToXML(dcoPropMappings, setupDCOXML, propType, defaultBindNodeType).OuterXml;            
            // This parse runs even when formatted is false, so the compact form also has to be
            // well-formed for XDocument.
            string formattedXml = XDocument.Parse(originalXml).ToString(SaveOptions.None);

            return formatted ? "<![CDATA[" + formattedXml + "]]>" : "<![CDATA[" + originalXml + "]]>";
        }

        /// <summary>
        /// A blank configXML makes FromEncodedXML return null, which the overload below answers
        /// with the default document.
        /// </summary>
        public static XmlDocument ToRulesetXML(string configXML, string defaultRulesetXML)
        {
            if (string.IsNullOrWhiteSpace(defaultRulesetXML))
                return null;

            XmlDocument defaultRulesetDoc = new XmlDocument();
            defaultRulesetDoc.LoadXml(defaultRulesetXML);

            XmlDocument configDoc = FromEncodedXML(configXML);

            return ToRulesetXML(configDoc, defaultRulesetDoc);
        }

        // Assumed the default doc represents all actions.
        public static XmlDocument ToRulesetXML(XmlDocument configXML, XmlDocument defaultRulesetXML)
        {
            // When there is nothing to merge, or the template has no open/close rule, the caller
            // receives the defaultRulesetXML instance itself, not a copy, so changing the result
            // changes the input.
            if ((configXML == null && defaultRulesetXML == null) || defaultRulesetXML == null)
                return null;
            else if (configXML == null || !configXML.HasChildNodes)
                return defaultRulesetXML;

            // Initialize
            XmlDocument doc = new XmlDocument();
            // The whole default ruleset is deep-copied into a new document, so the edits below
            // leave defaultRulesetXML untouched.
            XmlNode rulesetNode = doc.AppendChild(doc.ImportNode(defaultRulesetXML.DocumentElement, true));
            // Ids of added rules continue from this count: with 3 default rules the first added
            // rule gets id 3 and the next 4, while the template counted among the 3 is removed at
            // the end.
            int numDefaultRules = rulesetNode.SelectNodes(".//rule").Count;
            // The first rule marked dynamic open or close is the template; each configured "r"
            // gets a deep clone of it.
            XmlNode dynamicPropNode = rulesetNode
                .SelectSingleNode(".//rule[@dynamic='open' or @dynamic='close']");
            if (dynamicPropNode == null)
                return defaultRulesetXML;
            XmlNodeList ruleNodes = configXML.SelectNodes(".//r");
            
            // Iterate.  Add each rule.
            int numUsedRules = numDefaultRules;
            foreach (XmlNode ruleNode in ruleNodes)
            {
                XmlNode rulesetRuleNode = dynamicPropNode.CloneNode(true);
                rulesetRuleNode.Attributes["id"].Value = (numUsedRules++).ToString();
                // bool.Parse accepts only "true" or "false" in any letter case and throws on
                // anything else; ToXML writes "True".
                bool ruleDisabled = ruleNode.Attributes["d"] != null && bool.Parse(ruleNode.Attributes["d"].Value);

                // Append attributes
                XmlAttribute dynamicPropAttr = rulesetRuleNode.Attributes["dynamic"];
                // Named dcomap.open or dcomap.close after the template's dynamic value, this
                // attribute carries the configured binding string unchanged.
                XmlAttribute dcoMapAttr = doc.CreateAttribute("dcomap." + (dynamicPropAttr.Value == "open" ? "open" : "close"));
                dcoMapAttr.Value = ruleNode.Attributes["b"].Value;

                // Create name.
                string name = rulesetRuleNode.Attributes["name"].Value + " " + (numUsedRules - numDefaultRules) + ": ";
                // Add first X bindings
                MatchCollection bindingMatches = Regex.Matches(dcoMapAttr.Value, RULE_NAME_BINDING_MATCH_REGEX);
                // Example: template name "Open", binding "D:Amount,D=Amount,P:Total,P=Total",
                // first added rule. The regex finds "=Amount," and "=Total"; dropping each "="
                // gives "Open 1: Amount, Total". With no bindings the name is "Open 1:" and the
                // trailing colon is cut below.
                for (int i = 0; i < bindingMatches.Count; i++)
                {
                    name += bindingMatches[i].Value.Substring(1) + " ";
                    // The length limit is checked only after a binding is added, so a name can
                    // exceed it by one binding plus "..."; the ellipsis is added only when
                    // bindings remain.
                    if (name.Length >= RULE_NAME_MAX_GRACE_LENGTH && i < bindingMatches.Count - 1)
                    {
                        name += "...";
                        break;
                    }
                }
                name = name.Trim();
                rulesetRuleNode.Attributes["name"].Value = name.EndsWith(",") || name.EndsWith(":") ? 
                    name.Substring(0, name.Length - 1).Trim() : name;

                // An attribute of the same name already on the template is overwritten instead of
                // duplicated.
                if (rulesetRuleNode.Attributes[dcoMapAttr.Name] == null)
                    rulesetRuleNode.Attributes.Append(dcoMapAttr);
                else
                    rulesetRuleNode.Attributes[dcoMapAttr.Name].Value = dcoMapAttr.Value;

                // The added rule is written without the dynamic marker that identified the
                // template.
                rulesetRuleNode.Attributes.Remove(dynamicPropAttr);

                // Append action parameters
                foreach (XmlNode actionNode in ruleNode.SelectNodes(".//a"))
                {
                    string actionName = actionNode.Attributes["n"].Value;
                    bool actionDisabled = actionNode.Attributes["d"] != null && bool.Parse(actionNode.Attributes["d"].Value);
                    int actionOrdinalPosition = actionNode.Attributes["i"] == null ? 0 : int.Parse(actionNode.Attributes["i"].Value);
                    // The ordinal from "i" picks among same-named actions in the cloned rule, 0
                    // when absent; an action name missing from the template leaves rsActionNode
                    // null and the next line throws NullReferenceException.
                    XmlNode rsActionNode = rulesetRuleNode.SelectNodes(".//a[@name='" + actionName + "']")[actionOrdinalPosition];
                    XmlAttribute disabledRsAttr = rsActionNode.Attributes["disabled"];

                    // Enabled actions lose any disabled attribute inherited from the template,
                    // disabled ones get disabled="True"; the rule-level d flag is not applied to
                    // actions.
                    if (!actionDisabled && disabledRsAttr != null)
                    {
                        rsActionNode.Attributes.Remove(disabledRsAttr);                        
                    }
                    else if (actionDisabled)
                    {
                        disabledRsAttr = disabledRsAttr ?? rsActionNode.Attributes.Append(doc.CreateAttribute("disabled"));
                        disabledRsAttr.Value = actionDisabled.ToString();
                    }
                    // Every other attribute of the configured action is a parameter: its name
                    // selects a "p" element in the ruleset action and its value replaces that
                    // element's "v" attribute.
                    foreach (XmlAttribute paramAttr in actionNode.Attributes)
                    {
                        if (paramAttr.Name == "n" || paramAttr.Name == "d" || paramAttr.Name == "i")
                            continue;

                        XmlNode paramNode = rsActionNode
                            .SelectSingleNode(".//p[@name='" + paramAttr.Name + "']");
                        paramNode.Attributes["v"].Value = paramAttr.Value;
                    }
                }

                // Append function parameters
                foreach (XmlNode functionNode in ruleNode.SelectNodes(".//f"))
                {
                    string funcName = functionNode.Attributes["n"].Value;
                    // Unlike actions, functions inherit the rule's disabled flag.
                    bool functionDisabled = ruleDisabled || (functionNode.Attributes["d"] != null && 
                        bool.Parse(functionNode.Attributes["d"].Value));
                    int functionOrdinalPosition = functionNode.Attributes["i"] == null ? 0 : int.Parse(functionNode.Attributes["i"].Value);
                    XmlNode funcNode = rulesetRuleNode.SelectNodes(".//func[@name='" + funcName + "']")[functionOrdinalPosition];
                    XmlAttribute disabledRsAttr = funcNode.Attributes["disabled"];

                    if (!functionDisabled && disabledRsAttr != null)
                    {
                        funcNode.Attributes.Remove(disabledRsAttr);
                    }
                    else if (functionDisabled)
                    {
                        disabledRsAttr = disabledRsAttr ?? funcNode.Attributes.Append(doc.CreateAttribute("disabled"));
                        disabledRsAttr.Value = functionDisabled.ToString();
                    }
                }

                // string-length 4 counts only "True" or "true", not "False". When that count
                // equals the number of direct children of the rule, for example a rule whose only
                // two children are funcs and both are disabled, the whole rule is marked disabled.
                if (rulesetRuleNode.SelectNodes(".//func[@disabled and string-length(@disabled)=4]").Count == rulesetRuleNode.ChildNodes.Count)
                {
                    // The whole open/close rule is disabled because every function is disabled
                    XmlAttribute attr = doc.CreateAttribute("disabled");
                    attr.Value = "true";
                    rulesetRuleNode.Attributes.Append(attr);
                }

                // Added rules follow the default rules in configured order.
                rulesetNode.AppendChild(rulesetRuleNode);
            }

            // Remove default open-close rule
            rulesetNode.RemoveChild(dynamicPropNode);

            return doc;
        }

        /// <summary>
        /// Builds the compact "rs" document: one "r" element per distinct object among the
        /// mapping's values, whose "b" lists every key mapped to an equal object, followed by the
        /// object's action and function elements and d="True" when its rule is disabled.
        /// </summary>
        public static XmlDocument ToXML(Dictionary<string, object> dcoPropMappings, 
            string setupXML, Type propType, string defaultBindNodeType)
        {
            if (dcoPropMappings == null || string.IsNullOrEmpty(setupXML) || propType == null 
                || dcoPropMappings.Count == 0)
            {
                return null;
            }
            
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.CreateElement("rs");
            doc.AppendChild(root);

            // GetFields() without flags returns public instance and static fields.
            FieldInfo[] fields = propType.GetFields();

            Dictionary<string, object>.KeyCollection keys = dcoPropMappings.Keys;
            Dictionary<string, object>.ValueCollection values = dcoPropMappings.Values;

            // Filter duplicate props
            ICollection<object> props = Unique(values);

            XmlDocument setupDoc = new XmlDocument();
            setupDoc.LoadXml(setupXML);

            foreach (object prop in props)
            {
                XmlNode bindingRuleNode = doc.CreateElement("r");
                XmlAttribute binding = bindingRuleNode.Attributes.Append(doc.CreateAttribute("b"));
                // Every key is scanned for each distinct object, so the work grows with keys times
                // distinct objects.
                foreach (string id in keys)
                {
                    if (Equals(dcoPropMappings[id], prop))
                    {
                        // Idenfity the binding type
                        XmlNode idNode = setupDoc.SelectSingleNode("/S/D[@type='" + id + "']");
                        XmlNode propNode = setupDoc.SelectSingleNode("/S/P[@type='" + id + "']");
                        XmlNode funcNode = setupDoc.SelectSingleNode("/S/F[@type='" + id + "']");
                        // The setup document is searched under /S for a D, then a P, then an F
                        // element whose type equals the key; the first found names the binding
                        // type, otherwise defaultBindNodeType is used, and with neither the method
                        // throws.
                        XmlNode bindNode = idNode != null ? idNode : propNode != null ? propNode : 
                            funcNode != null ? funcNode : null;
                        
                        if (bindNode == null && string.IsNullOrWhiteSpace(defaultBindNodeType))
                            throw new Exception("Unable to identify binding for node '" + id + "'");

                        // Example: key "Amount" found as a D element gives "D:Amount,D=Amount"; a
                        // second key "Total" found as P and mapped to an equal object extends it
                        // to "D:Amount,D=Amount,P:Total,P=Total". FromXML's binding regex and
                        // ToRulesetXML's name regex both read this format.
                        string bindingValue = string.Format("{0}:{1},{0}={1}", 
                            bindNode == null ? defaultBindNodeType : bindNode.Name, id);

                        binding.Value += string.IsNullOrWhiteSpace(binding.Value) ? 
                            bindingValue : "," + bindingValue;
                    }
                }

                // Append action nodes
                foreach (FieldInfo field in fields)
                {
                    Type fieldType = field.FieldType;

                    if (fieldType == ACTION_TYPE)
                    {
                        DAction action = (DAction)field.GetValue(prop);
                        // ImportNode with deep false copies the root element and its attributes
                        // but not its child nodes.
                        XmlNode actionNode = doc.ImportNode(action.ToXML().DocumentElement, false);
                        bindingRuleNode.AppendChild(actionNode);
                    }
                    else if (fieldType == FUNCTION_TYPE)
                    {
                        DFunction function = (DFunction)field.GetValue(prop);
                        XmlNode functionNode = doc.ImportNode(function.ToXML().DocumentElement, false);
                        bindingRuleNode.AppendChild(functionNode);
                    }
                    else if (fieldType == RULE_TYPE)
                    {
                        DRule rule = (DRule)field.GetValue(prop);
                        // Only the rule's Disabled flag is recorded, as the "d" attribute that
                        // ToRulesetXML reads back.
                        if (rule.Disabled)
                        {
                            XmlAttribute disabled = bindingRuleNode.Attributes.Append(doc.CreateAttribute("d"));
                            disabled.Value = true.ToString();
                        }
                    }
                }

                // Append this rule            
                root.AppendChild(bindingRuleNode);
            }

            return doc;
        }

        /// <summary>
        /// Keeps the first object of each group that Equals finds equal, in input order, by
        /// comparing every object against those already kept; the work grows with the square of the
        /// count.
        /// </summary>
        public static ICollection<object> Unique(ICollection<object> props)
        {
            if (props == null)
                return null;

            List<object> uniqueProps = new List<object>();

            foreach (object prop in props)
            {
                bool propFound = false;
                foreach (object uniqueProp in uniqueProps)
                {
                    if (Equals(prop, uniqueProp))
                    {
                        propFound = true;
                        break;
                    }
                }
                if (!propFound)
                {
                    uniqueProps.Add(prop);
                }
            }

            return uniqueProps;
        }

        /// <summary>
        /// Formatted with a node name in FromXML: the conditional group matches ":name," or
        /// "=name," anywhere in a binding, or ":name" or "=name" at its end.
        /// </summary>
        public static string BINDING_MATCH_REGEX = @"(?([\=\:]{0}\,)|[\=\:]{0}$)";
        /// <summary>
        /// Matches each "=id" part of a binding together with its trailing comma; ToRulesetXML
        /// turns these into the rule name.
        /// </summary>
        public static string RULE_NAME_BINDING_MATCH_REGEX = @"\=[^\,]+[\,]?$?";
        /// <summary>
        /// A threshold checked after each binding is appended, not a hard cap on the name length.
        /// </summary>
        public static int RULE_NAME_MAX_GRACE_LENGTH = 125;
    }
}
