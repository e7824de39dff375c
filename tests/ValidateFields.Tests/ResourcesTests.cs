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
        private const string SetupXml = "<S><F type=\"Amount\" /><F type=\"Date\" /></S>";

        [Fact]
        public void SavedSettingsMergeIntoTheRulesetTemplateOneRulePerField()
        {
            var amount = new ValidateProperties();
            amount.length_Max.StrParam = 12;
            amount.length_Max.Enabled = true;
            var settings = new Dictionary<string, object> { { "Amount", amount }, { "Date", new ValidateProperties() } };
            var encoded = Global.ToEncodedXML(settings, SetupXml, typeof(ValidateProperties), "F");

            XmlDocument ruleset = Global.ToRulesetXML(encoded, Resources.Ruleset);

            var rules = ruleset.SelectNodes("/ruleset/rule[@id!='0']").Cast<XmlNode>().ToList();
            Assert.Equal(new[] { "F:Amount,F=Amount", "F:Date,F=Date" }, rules.Select(r => r.Attributes["dcomap.open"].Value));
            Assert.All(rules, r => Assert.Null(r.Attributes["dynamic"]));
            var amountMax = rules[0].SelectSingleNode(".//a[@name='IsFieldLengthMax']");
            Assert.Equal("12", amountMax.SelectSingleNode("p[@name='StrParam']").Attributes["v"].Value);
            Assert.Null(amountMax.Attributes["disabled"]);
            Assert.Equal("True", rules[1].SelectSingleNode(".//a[@name='IsFieldLengthMax']").Attributes["disabled"].Value);
            Assert.Equal("True", rules[0].SelectSingleNode(".//a[@name='AllowOnlyChars']").Attributes["disabled"].Value);
        }

        [Fact]
        public void DateReformatListPairsEachFormatWithADistinctDisplayName()
        {
            var names = Consts.LIST_DATE_REFORMAT.Select(i => i.DisplayValue).ToList();

            Assert.Equal(18, names.Count);
            Assert.All(names, n => Assert.False(string.IsNullOrWhiteSpace(n)));
            Assert.Equal(18, names.Distinct().Count());
        }
    }
}
