/*
 * Connects the host's ruleset calls to the WPF settings control. The host passes in the
 * application info, the setup document and the selected node through OnSet. Once the control
 * exists and the first two have arrived, the control is bound to this ruleset. Saving in the
 * control stores the locale, page types and ruleset XML as application data and sets the UI
 * result. GetRuleset later rebuilds the ruleset text from that stored XML, dropping disabled
 * functions and actions, and ShowRuleset shows the same settings in a modal frame.
 */
namespace ValidateFields.Rul
{
    using DCAppleLib;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Windows.Forms;
    using TDCOLib;
    using ValidateFields.Rul.Properties;

    public class Ruleset : RulesetBase
    {
        internal DCAppleLib.IDCAppInfo _appInfo = null;
        internal TDCOLib.IDCOSetup _dcoSetup = null;
        internal TDCOLib.IDCOSetupNode _dcoNode = null;
        private SettingsControl _sc = null;
        /// <summary>
        /// Set to true by CheckSettingsLoaded, and reset only in the finalizer, so the control is
        /// bound to this ruleset at most once.
        /// </summary>
        private bool settingsLoaded = false;
        /// <summary>
        /// Holds the value that GetUIResult returns; SettingsControl.SaveClick sets it to
        /// DialogResult.OK through Result.
        /// </summary>
        internal object UIResult;

        public Ruleset()
        {
        }

        ~Ruleset()
        {
            this._appInfo = null;
            this._dcoNode = null;
            this._dcoSetup = null;
            this._sc = null;
            this.settingsLoaded = false;
        }

        public override bool CanCloseRS()
        {
            // Without a settings control there are no unsaved edits, so closing is allowed;
            // otherwise the control may ask the user and can refuse.
            return ((this._sc == null) || this._sc.OnCanCloseRS());
        }

        private bool CheckSettingsLoaded()
        {
            // Binding needs the control, the application info and the setup document, because
            // assigning the control's Ruleset builds its view model from _appInfo and _dcoSetup.
            // Whichever of GetRulesetControl, Application or SetupDCO arrives last triggers the
            // binding, and a control that already has a ruleset is not rebound.
            if ((!this.settingsLoaded && (this._sc != null)) && ((this._sc.Ruleset == null) && (this._appInfo != null) && (this._dcoSetup != null)))
            {
                this._sc.Ruleset = this;
                this.settingsLoaded = true;
            }
            return this.settingsLoaded;
        }

        public override string GetRuleset()
        {
            XmlDocument document = Dynamic.Global.ToRulesetXML(AppString("XML"), ValidateFields.Rul.Properties.Resources.Ruleset);
            document.DocumentElement.Attributes["name"].Value = ValidateFields.Rul.Properties.Resources.rulesetName;
            document.DocumentElement.Attributes["qi"].Value = ValidateFields.Rul.Properties.Resources.rulesetDesc;
            document.DocumentElement.FirstChild.Attributes["dcomap.open"].Value = AppString("PageTypes");
            XmlNodeList childNodes = document.DocumentElement.ChildNodes;
            // count is the number of child nodes of child 1, the first child after the one
            // carrying dcomap.open. A rule whose disabled function count equals it is left
            // untouched: with 7 children there and 7 disabled functions in a rule, nothing is
            // removed from that rule.
            int count = childNodes[1].ChildNodes.Count;
            for (int i = 1; i < childNodes.Count; i++)
            {
                XmlNode ruleNode = childNodes[i];
                // Selects functions whose disabled attribute has a four-character value; each one
                // is removed from the rule node itself, so such functions are expected as its
                // direct children.
                XmlNodeList disabledFuncs = ruleNode.SelectNodes(".//func[@disabled and string-length(@disabled)=4]");
                if (disabledFuncs.Count != count)
                {
                    foreach (XmlNode disabledFunc in disabledFuncs)
                    {
                        ruleNode.RemoveChild(disabledFunc);
                    }
                    foreach (XmlNode funcNode in ruleNode.SelectNodes(".//func"))
                    {
                        XmlNodeList disabledActions = funcNode.SelectNodes(".//a[@disabled and string-length(@disabled)=4]");
                        // The matches are copied to a list before removal, so removing nodes
                        // cannot disturb the enumeration.
                        foreach (XmlNode disabledAction in disabledActions.Cast<XmlNode>().ToList())
                        {
                            funcNode.RemoveChild(disabledAction);
                        }
                    }
                }
            }
            // Reparsing through XDocument returns the XML as indented text.
            return XDocument.Parse(document.OuterXml).ToString(SaveOptions.None);
        }

        public override object GetRulesetControl()
        {
            this._sc = this._sc ?? new SettingsControl();
            CheckSettingsLoaded();
            return this._sc;
        }

        internal object Result
        {
            get
            {
                return this.UIResult;
            }
            set
            {
                this.UIResult = value;
            }
        }

        public override object GetUIResult()
        {
            return this.Result;
        }

        public override object OnGet(string strName)
        {
            return base.OnGet(strName);
        }

        public override void OnSet(string strName, object oValue)
        {
            base.OnSet(strName, oValue);
            switch (strName)
            {
                case "Application":
                    // A value of another type leaves the previous application info in place, but
                    // the binding check still runs.
                    if (oValue is DCAppleLib.IDCAppInfo)
                    {
                        this._appInfo = oValue as DCAppleLib.IDCAppInfo;
                    }
                    CheckSettingsLoaded();

                    break;

                // Reloads every setting into the bound control; nothing happens until binding has
                // taken place.
                case "Close":
                    if (CheckSettingsLoaded())
                    {
                        this._sc.Load();
                    }
                    break;

                case "SetupDCO":
                    if (oValue is TDCOLib.IDCOSetup)
                    {
                        this._dcoSetup = oValue as TDCOLib.IDCOSetup;
                    }
                    if (CheckSettingsLoaded())
                    {
                        // A null value clears the control's setup document while _dcoSetup keeps
                        // the previous one; a value of another type passes along the stored one.
                        this._sc.RefreshSetupDCO(oValue == null ? null : _dcoSetup);
                    }
                    break;

                case "DCOLocking":
                    if (this._sc != null)
                    {
                        // Clears the setup document whether or not binding has happened;
                        // RefreshSetupDCO itself ignores the call until the view model exists.
                        this._dcoSetup = null;
                        this._sc.RefreshSetupDCO(this._dcoSetup);
                    }
                    break;

                case "CurrentSetupDCO":
                    // A null value is accepted so that deselecting a node clears the selection;
                    // values of other types keep the previous node.
                    if ((oValue == null) || (oValue is TDCOLib.IDCOSetupNode))
                    {
                        this._dcoNode = oValue as TDCOLib.IDCOSetupNode;
                    }
                    if (this.CheckSettingsLoaded())
                    {
                        this._sc.OnSelectedDCONode(this._dcoNode);
                    }
                    break;

                case "Save":
                    if (this._sc != null)
                    {
                        // Uses the control's own save method, so the ruleset data and UI result
                        // change only when the view model produces XML.
                        this._sc.SaveClick(null, null);
                    }
                    break;
            }
        }

        public override int ShowRuleset()
        {
            Frame frame = new Frame(this);
            bool? dialogResult = frame.ShowDialog();
            // Returns 1 when the dialog reports true, and 2 for false or no result.
            return (dialogResult == true ? 1 : 2);
        }
    }
}
