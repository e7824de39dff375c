/*
 * Exercises RulesetBase through TestRuleset, a subclass whose overrides return fixed values and
 * only record the names passed to OnSet. The tests cover config files saved under ConfigBase and
 * read by a second instance, and the defaults for unset settings. They also cover names that Set
 * keeps away from OnSet, the ObjectTypes answer, and events fired with FireEvent and read back
 * through Get("Event").
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValidateFields.Rul;
using Xunit;

namespace ValidateFields.Tests
{
    public class RulesetBaseTests
    {
        private class TestRuleset : RulesetBase
        {
            /// <summary>
            /// Records each name that OnSet receives, in order, for the tests to compare.
            /// </summary>
            public List<string> Sets = new List<string>();
            public override bool CanCloseRS() { return true; }
            public override string GetRuleset() { return null; }
            public override object GetRulesetControl() { return null; }
            public override object GetUIResult() { return null; }
            public override int ShowRuleset() { return 0; }
            public override void OnSet(string strName, object oValue) { Sets.Add(strName); }
        }

        // Ends in '/': SetConfigBase otherwise appends a backslash, a separator only on Windows.
        private static string NewConfigFolder()
        {
            // Each test gets a fresh GUID-named folder, so config files written by one test are
            // never read by another.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder + "/";
        }

        [Fact]
        public void SettingsSavedUnderConfigBaseAreReadByANewInstance()
        {
            string folder = NewConfigFolder();
            var writer = new TestRuleset();
            writer.Set("ConfigBase", folder);
            writer.AppData("XML", "<rs />");

            var reader = new TestRuleset();
            reader.Set("ConfigBase", folder);
            // A non-string ConfigBase follows the string one; the read below shows the earlier
            // folder still in effect.
            reader.Set("ConfigBase", 42);

            // The settings file is named after the plug-in assembly and sits directly in the
            // ConfigBase folder.
            Assert.True(File.Exists(folder + "ValidateFields.Rul.dll.config"));
            Assert.Equal("<rs />", reader.AppString("XML"));
        }

        [Fact]
        public void UnsetSettingsReadTheCompiledDefaultOrEmpty()
        {
            var ruleset = new TestRuleset();
            ruleset.Set("ConfigBase", NewConfigFolder());

            // PageTypes falls back to a compiled default of "P", and an unknown key reads as an
            // empty string rather than null or an exception.
            Assert.Equal("P", ruleset.AppString("PageTypes"));
            Assert.Equal("", ruleset.AppString("NoSuchSetting"));
        }

        [Fact]
        public void DcoMapRuleNamesNeverReachOnSet()
        {
            var ruleset = new TestRuleset();

            ruleset.Set("DCOMapOpenRule:Amount", "x");
            ruleset.Set("Close", null);

            // Names starting with "DCOMapOpenRule:" are handled before OnSet, while "Close" with a
            // null value still reaches it.
            Assert.Equal(new[] { "Close" }, ruleset.Sets);
        }

        [Fact]
        public void ObjectTypesIsAFieldRuleset()
        {
            // The ruleset reports the object type F, so it applies to fields.
            Assert.Equal("F", new TestRuleset().Get("ObjectTypes"));
        }

        [Fact]
        public void FiredEventsReachTheHandlersAndAreReadBackWithGetEvent()
        {
            var ruleset = new TestRuleset();
            var seen = new List<object>();
            // The handler reads Event during the callback, so each entry is the value current at
            // that firing.
            ruleset.CallBackEvent += (sender, e) => seen.Add(ruleset.Get("Event"));

            // With a null argument, Event reads back as just the name; with an argument, it reads
            // back as an object array of the name and the argument.
            ruleset.FireEvent("Updated", null);
            ruleset.FireEvent("Save", 1);

            Assert.Equal("Updated", seen[0]);
            Assert.Equal(new object[] { "Save", 1 }, (object[])seen[1]);
        }
    }
}
