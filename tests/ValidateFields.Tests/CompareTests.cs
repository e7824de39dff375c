/*
 * Checks how validation settings are compared. DAction.Equals and Global.Equals each have a soft
 * mode that treats null and empty strings as equal. Global.Unique drops settings equal to an
 * earlier one, and Global.GetMatch returns the stored instance equal to a probe.
 */
using System.Collections.Generic;
using Dynamic;
using ValidateFields.Rul;
using Xunit;

namespace ValidateFields.Tests
{
    public class CompareTests
    {
        [Fact]
        public void NullAndEmptyAreEqualOnlyInTheSoftCompare()
        {
            var withNull = new ValidateProperties();
            var withEmpty = new ValidateProperties();
            // The two objects differ only here: this parameter is null in withNull and an empty
            // string in withEmpty.
            withEmpty.common_AllowOnly.StrParam = "";

            Assert.False(DAction.Equals(withNull.common_AllowOnly, withEmpty.common_AllowOnly, false));
            // A third argument of true selects the soft compare, where null and "" count as equal;
            // false keeps them apart.
            Assert.True(DAction.Equals(withNull.common_AllowOnly, withEmpty.common_AllowOnly, true));
            Assert.False(Global.Equals(withNull, withEmpty));
            // Without the flag, Global.Equals compares strictly; passing true lets the
            // null-versus-empty difference through.
            Assert.True(Global.Equals(withNull, withEmpty, true));
        }

        [Fact]
        public void ADifferentParameterValueMakesSettingsUnequal()
        {
            var plain = new ValidateProperties();
            var limited = new ValidateProperties();
            limited.length_Max.StrParam = 5;
            var limitedToo = new ValidateProperties();
            limitedToo.length_Max.StrParam = 5;

            Assert.False(Global.Equals(plain, limited, true));
            // Unique keeps the first of each equal group, in order: limitedToo equals limited and
            // the fresh instance equals plain, so two of the four remain.
            Assert.Equal(new object[] { plain, limited }, Global.Unique(new List<object> { plain, limited, limitedToo, new ValidateProperties() }));
            // GetMatch returns the list's own instance, not the probe, so the test checks identity
            // with Same rather than equality.
            Assert.Same(limited, Global.GetMatch(new List<object> { plain, limited }, limitedToo));
        }
    }
}
