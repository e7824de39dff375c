using System.Collections.Generic;
using System.Globalization;
using Dynamic;
using ValidateFields.Rul;
using Xunit;

namespace ValidateFields.Tests
{
    public class SettingsXmlTests
    {
        private const string SetupXml = "<S><F type=\"Amount\" /><F type=\"Date\" /><P type=\"Invoice\"><F type=\"Amount\" /></P></S>";

        [Fact]
        public void SavedFieldSettingsReadBackWithTheirValues()
        {
            var props = new ValidateProperties();
            props.length_Max.StrParam = 12;
            props.length_Max.Enabled = true;
            var encoded = Global.ToEncodedXML(new Dictionary<string, object> { { "Amount", props } }, SetupXml, typeof(ValidateProperties), "F");

            var loaded = (ValidateProperties)Global.FromXML("Amount", Global.FromEncodedXML(encoded), new ValidateProperties(), CultureInfo.InvariantCulture);

            Assert.Equal(12, loaded.length_Max.StrParam);
            Assert.True(loaded.length_Max.Enabled);
        }
    }
}
