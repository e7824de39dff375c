// Stand-in for the host program (the rule designer) that loads this plug-in: it creates the
// ruleset and drives it the way the host does, with host objects read from sample files.
// Usage: Host.exe <config folder> <application XML file> <DCO setup XML file> <field name>
using System;
using System.IO;
using ValidateFields.Rul;

namespace Host
{
    internal class AppInfo : DCAppleLib.IDCAppInfo
    {
        public string FullXML { get; set; }
    }

    internal class DcoSetup : TDCOLib.IDCOSetup
    {
        public string XML { get; set; }
    }

    internal class DcoSetupNode : TDCOLib.IDCOSetupNode
    {
        public string Name { get; set; }
        public int ObjectType { get; set; }
    }

    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var ruleset = new Ruleset();
            ruleset.CallBackEvent += (sender, e) =>
            {
                var ev = ruleset.Get("Event");
                Console.WriteLine("Event: " + (ev is object[] ? string.Join(", ", (object[])ev) : ev));
            };

            ruleset.Set("ConfigBase", args[0]);
            ruleset.Set("Application", new AppInfo { FullXML = File.ReadAllText(args[1]) });
            ruleset.Set("SetupDCO", new DcoSetup { XML = File.ReadAllText(args[2]) });
            ruleset.Set("CurrentSetupDCO", new DcoSetupNode { Name = args[3], ObjectType = Consts.DCO_FIELD });
            Console.WriteLine("ObjectTypes: " + ruleset.Get("ObjectTypes"));

            if (ruleset.ShowRuleset() == 1)
            {
                Console.WriteLine(ruleset.Get("Ruleset"));
            }
        }
    }
}
