/*
 * Round-trips field settings through Global's XML. ToXML and ToEncodedXML group fields into rules
 * bound by their setup node type, and FromEncodedXML with FromXML load one field's settings back.
 * SetupXml places Invoice under D, P and F, Page under P and F, and Amount and AmountDue under F.
 * The last argument of ToXML is the default type for fields missing from the setup. WithLengthMax,
 * also used by ResourcesTests, builds settings that differ from the default only by an enabled
 * length_Max with the given value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Dynamic;
using ValidateFields.Rul;
using Xunit;

namespace ValidateFields.Tests
{
    public class SettingsXmlTests
    {
        private const string SetupXml = "<S><D type=\"Invoice\" /><P type=\"Invoice\" /><F type=\"Invoice\" /><P type=\"Page\" /><F type=\"Page\" /><F type=\"Amount\" /><F type=\"AmountDue\" /></S>";

        internal static ValidateProperties WithLengthMax(int max)
        {
            var props = new ValidateProperties();
            props.length_Max.StrParam = max;
            props.length_Max.Enabled = true;
            return props;
        }

        [Fact]
        public void SavedFieldSettingsReadBackWithTheirValues()
        {
            var encoded = Global.ToEncodedXML(new Dictionary<string, object> { { "Amount", WithLengthMax(12) } }, SetupXml, typeof(ValidateProperties), "F");

            // The culture argument is fixed to InvariantCulture so that reading the stored number
            // does not depend on the machine's culture.
            var loaded = (ValidateProperties)Global.FromXML("Amount", Global.FromEncodedXML(encoded), new ValidateProperties(), CultureInfo.InvariantCulture);

            Assert.Equal(12, loaded.length_Max.StrParam);
            Assert.True(loaded.length_Max.Enabled);
        }

        [Fact]
        public void FieldsWithEqualSettingsShareOneRuleBoundByTheirSetupNodeType()
        {
            var settings = new Dictionary<string, object>
            {
                { "Invoice", new ValidateProperties() }, { "Page", new ValidateProperties() },
                { "Amount", new ValidateProperties() }, { "Other", new ValidateProperties() },
            };

            // All four fields have equal default settings, so they collapse into one rule r under
            // root rs. Its b attribute lists each binding as element:type followed by
            // element=type.
            XmlNodeList rules = Global.ToXML(settings, SetupXml, typeof(ValidateProperties), "X").SelectNodes("/rs/r");

            Assert.Equal(1, rules.Count);
            // Invoice binds as D and Page as P, the earliest node of each type. Other has no setup
            // node, so it takes the default type X.
            Assert.Equal("D:Invoice,D=Invoice,P:Page,P=Page,F:Amount,F=Amount,X:Other,X=Other", rules[0].Attributes["b"].Value);
        }

        [Fact]
        public void FieldWithNoSetupNodeAndNoDefaultTypeThrows()
        {
            var settings = new Dictionary<string, object> { { "Other", new ValidateProperties() } };

            // A null default type leaves Other with nothing to bind to, and ToXML throws a plain
            // Exception.
            Assert.Throws<Exception>(() => Global.ToXML(settings, SetupXml, typeof(ValidateProperties), null));
        }

        [Fact]
        public void LoadingPicksTheRuleThatBindsTheFieldExactly()
        {
            // AmountDue begins with Amount and has a different limit, so a match by prefix would
            // load the wrong value.
            var settings = new Dictionary<string, object> { { "AmountDue", WithLengthMax(5) }, { "Amount", WithLengthMax(12) } };
            XmlDocument saved = Global.FromEncodedXML(Global.ToEncodedXML(settings, SetupXml, typeof(ValidateProperties), "F"));

            var amount = (ValidateProperties)Global.FromXML("Amount", saved, new ValidateProperties(), CultureInfo.InvariantCulture);

            Assert.Equal(12, amount.length_Max.StrParam);
            // A name that is only a prefix of a bound field matches no rule, and FromXML returns
            // null.
            Assert.Null(Global.FromXML("Amoun", saved, new ValidateProperties(), CultureInfo.InvariantCulture));
        }

        [Fact]
        public void LoadingThrowsWhenTheRuleLacksAnAction()
        {
            XmlDocument saved = Global.ToXML(new Dictionary<string, object> { { "Amount", new ValidateProperties() } }, SetupXml, typeof(ValidateProperties), "F");
            // Removing one action element, found by its n attribute, leaves the saved rule without
            // an action that ValidateProperties has.
            XmlNode trim = saved.SelectSingleNode("//a[@n='TrimSpaces']");
            trim.ParentNode.RemoveChild(trim);

            // FromXML throws when a rule lacks one of the target type's actions, rather than
            // keeping that action's default.
            Assert.Throws<Exception>(() => Global.FromXML("Amount", saved, new ValidateProperties(), CultureInfo.InvariantCulture));
        }
    }
}
