/*
 * Checks how field settings encoded by Global.ToEncodedXML are merged into the Resources.Ruleset
 * template by Global.ToRulesetXML. The MergedRules helper parses the merged document and returns
 * every rule except the one with id 0, in document order, and the tests index rules by that
 * position. The tests cover per-field bindings, disabled flags on rules and their functions, rule
 * names built from the bindings, an empty input that leaves the template unchanged, and the date
 * reformat list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Dynamic;
using ValidateFields.Rul;
using ValidateFields.Rul.Properties;
using Xunit;

namespace ValidateFields.Tests
{
    public class ResourcesTests
    {
        /// <summary>
        /// Both setup nodes sit under element F, so Amount and Date bind as F.
        /// </summary>
        private const string SetupXml = "<S><F type=\"Amount\" /><F type=\"Date\" /></S>";

        [Fact]
        public void SavedSettingsMergeIntoTheRulesetTemplateOneRulePerField()
        {
            var settings = new Dictionary<string, object> { { "Amount", SettingsXmlTests.WithLengthMax(12) }, { "Date", new ValidateProperties() } };
            var encoded = Global.ToEncodedXML(settings, SetupXml, typeof(ValidateProperties), "F");

            var rules = MergedRules(encoded);
            // The two fields have different settings, so they give two rules; each dcomap.open
            // value pairs F:name with F=name.
            Assert.Equal(new[] { "F:Amount,F=Amount", "F:Date,F=Date" }, rules.Select(r => r.Attributes["dcomap.open"].Value));
            Assert.All(rules, r => Assert.Null(r.Attributes["dynamic"]));
            var amountMax = rules[0].SelectSingleNode(".//a[@name='IsFieldLengthMax']");
            Assert.Equal("12", amountMax.SelectSingleNode("p[@name='StrParam']").Attributes["v"].Value);
            Assert.Null(amountMax.Attributes["disabled"]);
            // Date keeps length_Max at its default, which is marked disabled, while Amount enabled
            // it through WithLengthMax.
            Assert.Equal("True", rules[1].SelectSingleNode(".//a[@name='IsFieldLengthMax']").Attributes["disabled"].Value);
            // Amount only turned on length_Max, so its other functions, such as AllowOnlyChars,
            // stay disabled.
            Assert.Equal("True", rules[0].SelectSingleNode(".//a[@name='AllowOnlyChars']").Attributes["disabled"].Value);
        }

        [Fact]
        public void RulesWithEveryFunctionDisabledAreDisabled()
        {
            var ruleOff = new ValidateProperties();
            ruleOff.rule.Enabled = false;
            var functionsOff = new ValidateProperties();
            foreach (var field in typeof(ValidateProperties).GetFields())
                if (field.FieldType == typeof(DFunction))
                    ((DFunction)field.GetValue(functionsOff)).Enabled = false;
            var settings = new Dictionary<string, object> { { "Amount", ruleOff }, { "Date", functionsOff }, { "Total", new ValidateProperties() } };

            // With the empty setup "<S />", every field binds through the default type F.
            var rules = MergedRules(Global.ToEncodedXML(settings, "<S />", typeof(ValidateProperties), "F"));

            Assert.All(rules[0].SelectNodes("func").Cast<XmlNode>(), f => Assert.Equal("True", f.Attributes["disabled"].Value));
            // A rule counts as disabled either when rule.Enabled is false (Amount) or when every
            // function is off (Date). The rule carries lowercase "true" while its funcs carry
            // "True", and the assertions match each case exactly.
            Assert.Equal("true", rules[0].Attributes["disabled"].Value);
            Assert.Equal("true", rules[1].Attributes["disabled"].Value);
            // Default settings leave at least one function enabled, so Total's rule is not
            // disabled.
            Assert.Null(rules[2].Attributes["disabled"]);
        }

        [Fact]
        public void RuleNamesListTheBindingsAndEndInDotsPastTheGraceLength()
        {
            var fields = Enumerable.Range(1, 20).Select(i => "Field" + i.ToString("00")).ToList();
            // All of these fields share equal default settings, so each dictionary merges into one
            // rule whose name lists its bindings.
            var few = fields.Take(2).ToDictionary(f => f, f => (object)new ValidateProperties());
            var many = fields.ToDictionary(f => f, f => (object)new ValidateProperties());

            var fewName = MergedRules(Global.ToEncodedXML(few, "<S />", typeof(ValidateProperties), "F"))[0].Attributes["name"].Value;
            var manyName = MergedRules(Global.ToEncodedXML(many, "<S />", typeof(ValidateProperties), "F"))[0].Attributes["name"].Value;

            Assert.Equal("ValidateField 1: Field01, Field02", fewName);
            // With twenty bindings, the name lists only the first twelve and then ends in ", ...".
            Assert.Equal("ValidateField 1: " + string.Join(", ", fields.Take(12)) + ", ...", manyName);
        }

        [Fact]
        public void WithNoSavedSettingsTheTemplateComesBackAsItIs()
        {
            var template = new XmlDocument();
            template.LoadXml(Resources.Ruleset);

            // An empty encoded string returns the template unchanged, compared by OuterXml after
            // the same parsing.
            Assert.Equal(template.OuterXml, Global.ToRulesetXML("", Resources.Ruleset).OuterXml);
        }

        private static List<XmlNode> MergedRules(string encodedSettings)
        {
            // The rule with id 0 is excluded; the remaining rules keep document order so callers
            // can index them.
            return Global.ToRulesetXML(encodedSettings, Resources.Ruleset).SelectNodes("/ruleset/rule[@id!='0']").Cast<XmlNode>().ToList();
        }

        [Fact]
        public void DateReformatListPairsEachFormatWithADistinctDisplayName()
        {
            var names = Consts.LIST_DATE_REFORMAT.Select(i => i.DisplayValue).ToList();

            // There are eighteen entries, each with a non-blank display name, and no name is
            // repeated.
            Assert.Equal(18, names.Count);
            Assert.All(names, n => Assert.False(string.IsNullOrWhiteSpace(n)));
            Assert.Equal(18, names.Distinct().Count());
        }
    }
}
