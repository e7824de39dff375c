using DCAppleLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using TDCOLib;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using System.Text.RegularExpressions;
using System.IO;

namespace ValidateFields.Rul
{
    /// <summary>
    /// View model for the main Settings window.
    /// </summary>
    public class SettingsControlVm : INotifyPropertyChanged
    {
        #region Private vars
        private IDCAppInfo _dcAppInfo = null;
        private IDCOSetup _dcoSetup = null;
        private XmlDocument _cachedSetupDCO = null;
        private Ruleset _ruleset = null;

        // Constant ValidateProperties objects
        internal CultureInfo culture = CultureInfo.CurrentCulture;
        private ValidateProperties defaultProperties = new ValidateProperties();
        private ValidateProperties disabledDefaultProperties;
        private Dictionary<string, ValidateProperties> fieldProperties = new Dictionary<string, ValidateProperties>();

        // Debug view
        private bool _debugViewEnabled = File.Exists(Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "ValidateFieldsDebugFlag.IBM"));

        // Date defaults for convenience
        private DateTime todaysDate = DateTime.Today;

        // Misc settings
        private string selectedField;
        private XmlDocument savedSettings = null;
        private bool _settingsHaveChanged = false;
        private bool _settingsLoaded = false;
        private bool _settingsRefreshing = false;
        private SettingsControlVm _scvmOrig = null;
        private bool _bSilent = false;

        // Cached lookups and/or variables for performance
        private List<string> _miscAllBoundFields;
        private string _miscErrorMsg = "";
        private SortedDictionary<string, string> _miscLookupSources;
        private List<string> _miscCachedFields;
        private string DebugView_PropName_ToString = "Misc_DebugView";
        #endregion

        #region Constructor/destructor/events
        /// <summary>
        /// Standard constructor.
        /// </summary>
        public SettingsControlVm(IDCAppInfo appInfo, IDCOSetup dcoSetup, Ruleset ruleset)
          : this(appInfo, dcoSetup, ruleset, false) { }

        /// <summary>
        /// Overloaded constructor for 'silent mode' (used to identify whether the user has changed settings during the validation form design process).
        /// </summary>
        public SettingsControlVm(IDCAppInfo appInfo, IDCOSetup dcoSetup, Ruleset ruleset, bool bSilent)
        {
            _bSilent = bSilent;

            // Set constant vars
            if (appInfo == null || dcoSetup == null || ruleset == null) return;
            // Reached only when all three arguments are non-null. Otherwise the instance keeps its
            // empty start state, with no DCO and disabledDefaultProperties null.
            _dcAppInfo = appInfo;
            _ruleset = ruleset;
            // Goes through the property setter so the DCO XML is parsed and cached.
            // fieldProperties is still empty here, so the selection is cleared.
            Misc_SetupDCO = dcoSetup;
            // Baseline for a field that carries no active settings: the rule is off and content,
            // date and numeric have no following function. Save drops fields equal to it, and
            // SettingsHaveChangedEx treats fields missing from the snapshot as unchanged when
            // equal to it.
            disabledDefaultProperties = new ValidateProperties();
            disabledDefaultProperties.rule.Enabled = false;
            disabledDefaultProperties.content_GoToNextFunction.Enabled = false;
            disabledDefaultProperties.date_GoToNextFunction.Enabled = false;
            disabledDefaultProperties.num_GoToNextFunction.Enabled = false;

            // Init dependent vars
            var locale = _ruleset.AppString("Locale");
            // A blank Locale keeps the current culture. An unknown culture name throws from
            // GetCultureInfo.
            culture = string.IsNullOrWhiteSpace(locale) ? culture : CultureInfo.GetCultureInfo(locale);
            var savedSettingsEncodedXML = _ruleset.AppString("XML");
            if (!string.IsNullOrWhiteSpace(savedSettingsEncodedXML))
                savedSettings = Dynamic.Global.FromEncodedXML(savedSettingsEncodedXML);
            // Runs after the culture is set, because Load parses the saved values with it.
            LoadAll();
        }

        /// <summary>
        /// Standard destructor
        /// </summary>
        ~SettingsControlVm()
        {
            _bSilent = true;
            _cachedSetupDCO = null;
            culture = null;
            _dcAppInfo = null;
            _dcoSetup = null;
            _debugViewEnabled = false;
            _ruleset = null;
            _scvmOrig = null;
            _settingsHaveChanged = false;
            _settingsLoaded = false;
            _settingsRefreshing = false;
            defaultProperties = null;
            disabledDefaultProperties = null;
            fieldProperties = null;
            PropertyChanged = null;
            savedSettings = null;
            selectedField = null;
        }
        #endregion

        #region XML settings I/O
        /// <summary>
        /// Loads the selected field's settings from the settings XML.
        /// </summary>
        private void LoadSelected()
        {
            Load(SelectedField, true);
            RefreshAll();
        }

        /// <summary>
        /// Loads the specified field's settings from the settings XML.
        /// </summary>
        private bool Load(string field, bool suppressError)
        {
            ValidateProperties p = null;
            try
            {
                p = (ValidateProperties)Dynamic.Global.FromXML(field, savedSettings, defaultProperties, culture);
            }
            catch (Exception ex)
            {
                // With errors suppressed, a failure returns false and leaves any existing entry
                // for the field as it was.
                if (suppressError) return false;
                throw ex;
            }
            // A null result also leaves the dictionary unchanged and reports false to the caller.
            if (p == null) return false;

            // Replaces any earlier entry, so each field has exactly one properties object.
            if (fieldProperties.ContainsKey(field))
                fieldProperties.Remove(field);
            fieldProperties.Add(field, p);
            return true;
        }

        /// <summary>
        /// Loads all fields' settings from the settings XML.
        /// </summary>
        internal void LoadAll()
        {
            // The flag and dictionary are cleared before the null check. With no saved XML every
            // field ends up unconfigured.
            _settingsHaveChanged = false;
            fieldProperties = new Dictionary<string, ValidateProperties>();
            if (savedSettings == null) return;
            // Error messages are reset only when saved settings exist. The "Misc_" name keeps this
            // from marking settings as changed.
            Misc_ErrorMsg = ""; // Reset current error messages

            // Iterates the fields named in the saved binding rules, not the DCO field list.
            foreach (var field in Misc_AllBoundFields)
            {
                try
                {
                    // Errors are thrown here rather than suppressed. A failing field gets its
                    // message collected and falls back to factory defaults, and the remaining
                    // fields still load.
                    Load(field, false);
                    // If field being loaded is the selected field, update UI fields to their saved/default values
                    if (field == SelectedField) RefreshAll();
                }
                catch (Exception ex)
                {
                    var cstrErrMsg = string.Format(Properties.Resources.msgBoxLoadErrorText, field, ex.Message);
                    // Each message is preceded by a blank line, including the first.
                    Misc_ErrorMsg += (Environment.NewLine + Environment.NewLine + cstrErrMsg);
                    DefaultField(field);
                }
            }
        }

        /// <summary>
        /// Saves current field settings to the settings XML.
        /// </summary>
        /// <returns>Encoded XML string built from current field settings (using this.fieldProperties)</returns>
        public string Save()
        {
            // Fields are collected first and removed afterwards, because removing entries while
            // enumerating the dictionary throws.
            var fieldsToRemove = new List<string>();
            foreach (var item in fieldProperties)
            {
                var p = item.Value;
                // Fields that are disabled and otherwise equal to the disabled baseline are left
                // out of the saved XML altogether.
                if (p.rule.Disabled && Dynamic.Global.Equals(p, disabledDefaultProperties, true))
                    fieldsToRemove.Add(item.Key);
            }
            foreach (var field in fieldsToRemove)
            {
                fieldProperties.Remove(field);
            }

            Dictionary<string, object> settings = new Dictionary<string, object>();
            foreach (string field in fieldProperties.Keys)
            {
                settings.Add(field, fieldProperties[field]);
            }
            // Clearing the flag lets the next edit fire "Updated" again. Dropping the snapshot
            // makes SettingsHaveChangedEx rebuild it from the rule on its next call.
            _settingsHaveChanged = false;
            _scvmOrig = null;
            // Needs the DCO setup loaded by the constructor, since its XML goes into the encoded
            // settings.
            var xml = Dynamic.Global.ToEncodedXML(settings, _cachedSetupDCO.OuterXml, typeof(ValidateProperties), "F");
            // An empty result keeps the previous savedSettings. Otherwise the returned XML is
            // parsed back, and the bound-field list is rebuilt from it on its next read.
            if (!string.IsNullOrWhiteSpace(xml))
            {
                savedSettings = Dynamic.Global.FromEncodedXML(xml);
                Misc_AllBoundFields = null; // Wait for lazy evaluate
            }
            return xml;
        }

        /// <summary>
        /// Default settings for specified field.
        /// </summary>
        private void DefaultField(string fieldName)
        {
            // Blank names are ignored.
            if (string.IsNullOrWhiteSpace(fieldName)) return;
            if (fieldProperties.ContainsKey(fieldName))
                fieldProperties.Remove(fieldName);
            // Uses fresh factory defaults, not the saved values, and drops the previous entry.
            fieldProperties.Add(fieldName, new ValidateProperties());
            if (fieldName == SelectedField) RefreshAll();
        }

        /// <summary>
        /// Reset the selected field's settings back to their factory default values.
        /// </summary>
        public void ResetSelected()
        {
            Reset(SelectedField);
            RefreshAll();
        }

        /// <summary>
        /// Reset the specified field's settings back to their factory default values.
        /// </summary>
        public void Reset(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName)) return;
            // The last saved settings take priority. Factory defaults are used only when Load
            // fails or finds nothing for the field.
            if (Load(fieldName, true)) return;
            DefaultField(fieldName);
        }

        /// <summary>
        /// Reset all fields' settings back to their factory default values.
        /// </summary>
        public void ResetAll()
        {
            _settingsHaveChanged = false; // Clear the settings changed flag
            // Walks the DCO field list and resets only those already in fieldProperties. The UI is
            // refreshed only where DefaultField is reached for the selected field.
            foreach (var f in Misc_Fields)
            {
                if (fieldProperties.ContainsKey(f)) Reset(f);
            }
        }

        /// <summary>
        /// Events to execute whenever settings are changed by the user.
        /// </summary>
        private void SettingsChanged()
        {
            // "Updated" fires once per unsaved period. LoadAll, Save and ResetAll clear the flag,
            // and a silent instance never fires it.
            if (_settingsHaveChanged || _bSilent) return;
            _settingsHaveChanged = true;
            _ruleset.FireEvent("Updated", null);
        }

        /// <summary>
        /// Indicates whether settings have changed (since last save event).
        /// </summary>
        /// <returns></returns>
        public bool SettingsHaveChanged()
        {
            return _settingsHaveChanged;
        }

        /// <summary>
        /// Indicates whether settings have changed, ignoring UI refresh events.
        /// </summary>
        /// <returns></returns>
        public bool SettingsHaveChangedEx()
        {
            // The snapshot is a silent instance built from the same app info, setup and rule. It
            // reloads the saved settings without raising UI events or firing "Updated", and is
            // reused until Save clears it.
            if (_scvmOrig == null) _scvmOrig = new SettingsControlVm(_dcAppInfo, _dcoSetup, _ruleset, true);
            foreach (var field in fieldProperties.Keys.ToList())
            {
                var p = fieldProperties[field];
                // A field added since the snapshot counts as a change only if its rule is enabled
                // or it differs from the disabled baseline.
                if (!_scvmOrig.fieldProperties.ContainsKey(field))
                {
                    if (p.rule.Enabled)
                        return true;
                    else if (!Dynamic.Global.Equals(p, disabledDefaultProperties, true))
                        return true;
                }
                else
                {
                    if (!Dynamic.Global.Equals(_scvmOrig.fieldProperties[field], p, true))
                        return true;
                }
            }
            // Only fields present now are compared. A field that exists only in the snapshot does
            // not count as a change.
            return false;
        }

        /// <summary>
        /// Fires when configuration settings have been loaded.
        /// </summary>
        public void SettingsLoaded()
        {
            // Until this is called, no property notification marks the settings as changed, so
            // values pushed by bindings during the initial load do not count.
            _settingsLoaded = true;
        }
        #endregion

        #region Field modifiers
        /// <summary>
        /// Falls back to the shared defaultProperties when no field is selected or the selected
        /// field has not been added. Every setter compares against it by reference and returns, so
        /// UI edits do not land in the shared default.
        /// </summary>
        private ValidateProperties ActiveProp
        {
            get
            {
                if (SelectedField != null && fieldProperties.ContainsKey(SelectedField))
                    return fieldProperties[SelectedField];
                return defaultProperties;
            }
        }

        /// <summary>
        /// Add the selected field to the validation rule set (if not already present).
        /// </summary>
        public void AddSelected()
        {
            AddField(SelectedField, true);
        }

        /// <summary>
        /// Add specified field to the validation rule set (if not already present).
        /// </summary>
        public void AddField(string fieldName, bool setSelected)
        {
            // An existing field keeps its settings. The change event still fires below.
            if (!fieldProperties.ContainsKey(fieldName))
                fieldProperties.Add(fieldName, new ValidateProperties());
            // Setting SelectedField also refreshes the whole UI.
            if (setSelected)
                SelectedField = fieldName;
            SettingsChanged();
        }
        #endregion

        #region INotifyPropertyChanged interface
        /// <summary>
        /// Property change notification event handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the name of the specified property.
        /// </summary>
        private static string PropNameToString<T>(Expression<Func<T>> expression)
        {
            // Works only for a lambda whose body is a plain member access, such as () =>
            // SelectedField. Any other shape throws InvalidCastException.
            return ((MemberExpression)expression.Body).Member.Name;
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> expression)
        {
            string propName = PropNameToString(expression);

            // Normal raise property changed
            if (propName != DebugView_PropName_ToString)
            {
                RaisePropertyChanged(propName);
                if (_debugViewEnabled && !_bSilent) RaisePropertyChanged(DebugView_PropName_ToString);
            }
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        protected void RaisePropertyChanged(string propName)
        {
            // Silent instances raise nothing and track no changes.
            if (_bSilent) return; // Do nothing when in 'silent' mode

            // Listeners are always notified first. The notification then counts as a user change
            // only after SettingsLoaded has been called, outside RefreshAll, while nothing is
            // unsaved yet, and for neither SelectedField nor any name starting with "Misc_". A
            // real setting property given a "Misc_" prefix would therefore stop marking the rule
            // as changed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));

            // Raise settings changed event
            if (_settingsLoaded && !_settingsRefreshing && !_settingsHaveChanged &&
                propName != PropNameToString(() => SelectedField) && !propName.StartsWith("Misc_"))
                SettingsChanged();
        }
        #endregion

        #region Properties
        /// <summary>
        /// The currently selected field's name.
        /// </summary>
        public string SelectedField
        {
            get { return selectedField; }
            set
            {
                // There is no equality check, so setting the same field again still refreshes
                // every bound property.
                selectedField = value;
                RaisePropertyChanged(() => SelectedField);
                // The caption text depends on the selected field's name.
                RaisePropertyChanged(() => Misc_ValidateFieldMsg);
                RefreshAll();
            }
        }

        /// <summary>
        /// Determines whether a field is currently selected.
        /// </summary>
        public bool IsFieldSelected
        {
            get { return SelectedField != null; }
        }

        /// <summary>
        /// Enables or disables app settings for the currently selected field.
        /// </summary>
        public bool IsValidationEnabled
        {
            // Reads false for a field that has not been added. The setter is then a no-op, so
            // AddField must run first.
            get { return SelectedField != null && ActiveProp != defaultProperties && ActiveProp.rule.Enabled; }
            set
            {
                if (SelectedField == null || ActiveProp == defaultProperties) return;
                ActiveProp.rule.Enabled = value;
                RaisePropertyChanged(() => IsValidationEnabled);
            }
        }
        /// <summary>
        /// Indicates whether validation is enabled for the given field name.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns>true if validation is enabled on the given field name, otherwise false</returns>
        public bool IsValidationEnabledByFieldName(string fieldName)
        {
            if (!fieldProperties.ContainsKey(fieldName)) return false;
            return fieldProperties[fieldName].rule.Enabled;
        }

        // GENERAL settings
        /// <summary>
        /// Element value restricting characters allowed in this field (all others are filtered out).
        /// </summary>
        public string Common_AllowOnly
        {
            get { return (string)ActiveProp.common_AllowOnly.StrParam; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.common_AllowOnly.StrParam = value;
                // The check is on only for non-blank text. Whitespace-only text is stored but
                // stays disabled. Filter, the content values, Num_Sum and Lookup_SQL follow the
                // same rule.
                ActiveProp.common_AllowOnly.Enabled = !string.IsNullOrWhiteSpace(value);
                RaisePropertyChanged(() => Common_AllowOnly);
            }
        }

        /// <summary>
        /// Element value indicating whether the text in this field should be changed to lowercase characters.
        /// </summary>
        public bool Common_CaseLower
        {
            get { return ActiveProp.common_CaseLower.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.common_CaseLower.Enabled = value;
                RaisePropertyChanged(() => Common_CaseLower);
            }
        }

        /// <summary>
        /// Element value indicating whether the text in this field should not be changed in any way.
        /// </summary>
        public bool Common_CaseNone
        {
            // The Lower and Upper setters do not clear each other. This reads true only when
            // neither is on.
            get { return !Common_CaseLower && !Common_CaseUpper; }
        }

        /// <summary>
        /// Element value indicating whether the text in this field should be changed to uppercase characters.
        /// </summary>
        public bool Common_CaseUpper
        {
            get { return ActiveProp.common_CaseUpper.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.common_CaseUpper.Enabled = value;
                RaisePropertyChanged(() => Common_CaseUpper);
            }
        }

        /// <summary>
        /// RegEx pattern indicating characters that should be filtered out of this field.
        /// </summary>
        public string Common_Filter
        {
            get { return (string)ActiveProp.common_Filter.StrParam; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.common_Filter.StrParam = value;
                ActiveProp.common_Filter.Enabled = !string.IsNullOrWhiteSpace(value);
                RaisePropertyChanged(() => Common_Filter);
            }
        }

        /// <summary>
        /// Determines whether the [UD_] Common functions should run.
        /// </summary>
        public bool Common_IsEnabled
        {
            get { return ActiveProp.function_Common.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.function_Common.Enabled = value;
                RefreshFunctions();
            }
        }

        /// <summary>
        /// Element value indicating whether the end-user can override this field's value (when possible).
        /// </summary>
        public bool Common_Overrideable
        {
            // StrParam holds a bool for this element, so the cast fails for any other stored type.
            get { return (bool)ActiveProp.common_Overrideable.StrParam; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.common_Overrideable.StrParam = value;
                RaisePropertyChanged(() => Common_Overrideable);
            }
        }

        private string Common_ReplaceParam_Helper(int paramNum, string origValue)
        {
            origValue = origValue.Trim();
            if (string.IsNullOrWhiteSpace(origValue) || origValue.Length < 3) return "";
            var bParam1Only = origValue.StartsWith("@STRING");
            var bParam1Plus = origValue.IndexOf(",@STRING") >= 0;
            if (paramNum == 1)
            {
                if (!bParam1Only) return "";
                string param1 = origValue.Substring("@STRING(".Length);
                if (!bParam1Plus)
                    return param1.Substring(0, param1.Length - 4);
                else
                    return param1.Substring(0, param1.IndexOf("),@STRING("));
            }
            else if (paramNum == 2)
            {
                if (!bParam1Plus) return "";
                string param2 = origValue.Substring(origValue.IndexOf(",@STRING") + ",@STRING(".Length);
                return param2.Substring(0, param2.Length - 3);
            }
            else
            {
                throw new ArgumentException("Invalid parameter number supplied");
            }
        }

        /// <summary>
        /// First pattern of characters in this field to be replaced with second pattern of characters.
        /// </summary>
        public string Common_ReplaceChars_Param1
        {
            get { return Common_ReplaceParam_Helper(1, ActiveProp.common_Replace.StrParam.ToString()); }
            set
            {
                if (ActiveProp == defaultProperties) return;
                // Commas are stripped because the helper finds the parts by the ",@STRING"
                // separator, so a comma inside a pattern would break the split.
                var param1 = value.Replace(",", "");
                var curValue = (string)ActiveProp.common_Replace.StrParam;
                var param2 = Common_ReplaceParam_Helper(2, curValue);
                // Rebuilds the whole parameter while keeping the other half as parsed. Both halves
                // empty store ",,*", which reads back as "" for each.
                if (param2 == "")
                    ActiveProp.common_Replace.StrParam = (param1 == "" ? ",,*" : string.Format(@"@STRING({0}),,*", param1));
                else
                    ActiveProp.common_Replace.StrParam = (param1 == "" ? string.Format(@",@STRING({0}),*", param2) : string.Format(@"@STRING({0}),@STRING({1}),*", param1, param2));
                ActiveProp.common_Replace.Enabled = !string.IsNullOrWhiteSpace(param1) || !string.IsNullOrWhiteSpace(param2);
                RaisePropertyChanged(() => Common_ReplaceChars_Param1);
            }
        }

        /// <summary>
        /// Second pattern of characters in this field to replace the first pattern of characters with.
        /// </summary>
        public string Common_ReplaceChars_Param2
        {
            get { return Common_ReplaceParam_Helper(2, ActiveProp.common_Replace.StrParam.ToString()); }
            set
            {
                if (ActiveProp == defaultProperties) return;
                var param2 = value.Replace(",", "");
                var curValue = (string)ActiveProp.common_Replace.StrParam;
                var param1 = Common_ReplaceParam_Helper(1, curValue);
                if (param1 == "")
                    ActiveProp.common_Replace.StrParam = (param2 == "" ? ",,*" : string.Format(@",@STRING({0}),*", param2));
                else
                    ActiveProp.common_Replace.StrParam = (param2 == "" ? string.Format(@"@STRING({0}),,*", param1) : string.Format(@"@STRING({0}),@STRING({1}),*", param1, param2));
                ActiveProp.common_Replace.Enabled = !string.IsNullOrWhiteSpace(param1) || !string.IsNullOrWhiteSpace(param2);
                RaisePropertyChanged(() => Common_ReplaceChars_Param2);
            }
        }

        /// <summary>
        /// Element value indicating whether leading and trailing spaces should be trimmed from the value of this field.
        /// </summary>
        public bool Common_Trim
        {
            get { return ActiveProp.common_Trim.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.common_Trim.Enabled = value;
                RaisePropertyChanged(() => Common_Trim);
            }
        }

        // CONDITIONAL (function) settings
        /// <summary>
        /// Determines whether to skip this function when this field's element value is empty.
        /// </summary>
        public bool Conditional_SkipIfEmpty
        {
            get { return ActiveProp.func_Cond_SkipEmpty.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.func_Cond_SkipEmpty.Enabled = value;
                RefreshFunctions();
            }
        }

        // LENGTH (function) settings
        /// <summary>
        /// Determines whether the [length_] functions should run.
        /// </summary>
        public bool Length_IsEnabled
        {
            get { return ActiveProp.function_Length.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.function_Length.Enabled = value;
                RefreshFunctions();
            }
        }

        /// <summary>
        /// Maximum value of the data length of this field before failing validation.
        /// </summary>
        public string Length_Max
        {
            get
            {
                if (!ActiveProp.length_Max.Enabled) return "";
                return ActiveProp.length_Max.StrParam.ToString();
            }
            set
            {
                if (ActiveProp == defaultProperties) return;
                // Blank input is stored as -1 and disabled, and the getter shows "" while
                // disabled, so the sentinel never reaches the UI. Typing "12" stores 12 and
                // enables the check. Typing "-1" disables it. Other negatives stay enabled.
                // Non-numeric text makes int.Parse throw FormatException.
                ActiveProp.length_Max.StrParam = string.IsNullOrWhiteSpace(value) ? -1 : int.Parse(value);
                ActiveProp.length_Max.Enabled = !string.IsNullOrWhiteSpace(value) && value != "-1";
                RaisePropertyChanged(() => Length_Max);
                // Length counts as active only while a limit is set, so the go-to-next flags are
                // recomputed.
                RefreshFunctions();
            }
        }

        /// <summary>
        /// Minimum value of the data length of this field before failing validation.
        /// </summary>
        public string Length_Min
        {
            get
            {
                if (!ActiveProp.length_Min.Enabled) return "";
                return ActiveProp.length_Min.StrParam.ToString();
            }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.length_Min.StrParam = string.IsNullOrWhiteSpace(value) ? -1 : int.Parse(value);
                ActiveProp.length_Min.Enabled = !string.IsNullOrWhiteSpace(value) && value != "-1";
                RaisePropertyChanged(() => Length_Min);
                RefreshFunctions();
            }
        }

        /// <summary>
        /// Maximum data length of this field's data in OMR addressable characters (not actual image address).
        /// </summary>
        public string Length_OMR_Max
        {
            get
            {
                if (!ActiveProp.length_OMRMax.Enabled) return "";
                return ActiveProp.length_OMRMax.StrParam.ToString();
            }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.length_OMRMax.StrParam = string.IsNullOrWhiteSpace(value) ? -1 : int.Parse(value);
                ActiveProp.length_OMRMax.Enabled = !string.IsNullOrWhiteSpace(value) && value != "-1";
                RaisePropertyChanged(() => Length_OMR_Max);
                RefreshFunctions();
            }
        }

        /// <summary>
        /// Minimum data length of this field's data in OMR addressable characters (not actual image address).
        /// </summary>
        public string Length_OMR_Min
        {
            get
            {
                if (!ActiveProp.length_OMRMin.Enabled) return "";
                return ActiveProp.length_OMRMin.StrParam.ToString();
            }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.length_OMRMin.StrParam = string.IsNullOrWhiteSpace(value) ? -1 : int.Parse(value);
                ActiveProp.length_OMRMin.Enabled = !string.IsNullOrWhiteSpace(value) && value != "-1";
                RaisePropertyChanged(() => Length_OMR_Min);
                RefreshFunctions();
            }
        }

        // CONTENT (function) settings
        /// <summary>
        /// Specific data to validate this field against (will fail validation if this string is not the exact data content).
        /// </summary>
        public string Content_Exact
        {
            get { return (string)ActiveProp.content_Exact.GetValue(0); }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.content_Exact.SetValue(0, value);
                ActiveProp.content_Exact.Enabled = !string.IsNullOrWhiteSpace(value);
                RaisePropertyChanged(() => Content_Exact);
                RefreshFunctions();
            }
        }

        /// <summary>
        /// Determines whether the [content_] functions should run.
        /// </summary>
        public bool Content_IsEnabled
        {
            get { return ActiveProp.function_Content.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.function_Content.Enabled = value;
                RefreshFunctions();
            }
        }

        /// <summary>
        /// Data to validate this field against that is not the complete content (e.g. the pattern starts with this data, with any following content allowed).
        /// </summary>
        public string Content_Partial
        {
            get { return (string)ActiveProp.content_Partial.StrParam; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.content_Partial.StrParam = value;
                ActiveProp.content_Partial.Enabled = !string.IsNullOrWhiteSpace(value);
                RaisePropertyChanged(() => Content_Partial);
                RefreshFunctions();
            }
        }

        /// <summary>
        /// RegEx pattern to validate this field against (the content of the field will fail if it does not match the pattern).
        /// </summary>
        public string Content_RegEx
        {
            get { return (string)ActiveProp.content_RegEx.StrParam; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.content_RegEx.StrParam = value;
                ActiveProp.content_RegEx.Enabled = !string.IsNullOrWhiteSpace(value);
                RaisePropertyChanged(() => Content_RegEx);
                RefreshFunctions();
            }
        }

        // DATE (function) settings
        /// <summary>
        /// Element value indicating whether to test if this field contains 8 digits (zero-padded month/date, any year).
        /// </summary>
        public bool Date_CheckSimple
        {
            get { return ActiveProp.date_Simple.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.date_Simple.Enabled = value;
                RaisePropertyChanged(() => Date_CheckSimple);
            }
        }

        /// <summary>
        /// Maximum number of days in the past or future to pass validation.
        /// </summary>
        public int Date_Days
        {
            get { return (int)ActiveProp.date_Days.StrParam; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                // Negative input is stored as 0, and the notification makes the UI show the
                // clamped value.
                ActiveProp.date_Days.StrParam = Math.Max(0, value); // Cannot be negative
                RaisePropertyChanged(() => Date_Days);
            }
        }

        /// <summary>
        /// Element value indicating whether this field is required to be no more than (or greater than) the 'Date_Days' property days.
        /// </summary>
        public bool Date_Days_Enabled
        {
            get { return ActiveProp.date_Days.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.date_Days.Enabled = value;
                RaisePropertyChanged(() => Date_Days_Enabled);
            }
        }

        /// <summary>
        /// Determines whether the [date_] functions should run.
        /// </summary>
        public bool Date_IsEnabled
        {
            get { return ActiveProp.function_Date.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.function_Date.Enabled = value;
                RefreshFunctions();
            }
        }

        /// <summary>
        /// Element value indicating whether 'today' should be the latest date allowed for this field.
        /// </summary>
        public bool Date_Past
        {
            get { return ActiveProp.date_UpToToday.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.date_UpToToday.Enabled = value;
                RaisePropertyChanged(() => Date_Past);
            }
        }

        private string Date_Range_Helper(int paramNum)
        {
            // The stored range is "begin,end" and is uppercased so "today" matches "TODAY". A
            // missing end part reads as "".
            string[] vals = ActiveProp.date_Range.StrParam.ToString().ToUpperInvariant().Split(',');
            if (paramNum == 1)
                return vals[0];
            else if (paramNum == 2)
                return vals.Length > 1 ? vals[1] : "";
            else
                throw new ArgumentException("Invalid parameter number specified");
        }

        /// <summary>
        /// Earliest date that this field's value can be.
        /// </summary>
        public DateTime Date_Range_Begin
        {
            get
            {
                var val = Date_Range_Helper(1);
                // A blank, "TODAY" or unparseable begin reads as the date captured when this
                // instance was created.
                if (string.IsNullOrWhiteSpace(val) || val == "TODAY") return todaysDate;
                if (!DateTime.TryParse(val, culture, DateTimeStyles.None, out DateTime result)) return todaysDate;
                return result;
            }
            set
            {
                // Ignored while the begin date is tied to TODAY.
                if (ActiveProp == defaultProperties || Date_Range_Begin_IsToday) return;
                DateTime endDate = Date_Range_End;
                // A begin after the end is moved to the day before the end. A begin equal to the
                // end is kept.
                var newBeginDate = value <= endDate ? value : endDate.Subtract(new TimeSpan(1, 0, 0, 0));
                // The other end keeps its TODAY marker rather than being frozen to a date.
                var endStr = !Date_Range_End_IsToday ? endDate.Date.ToString("d", culture) : "TODAY";
                ActiveProp.date_Range.StrParam = string.Concat(newBeginDate.Date.ToString("d", culture), ",", endStr);
                RaisePropertyChanged(() => Date_Range_Begin);
            }
        }

        /// <summary>
        /// Element value indicating whether the 'Date_Range_Begin' property is being kept in sync with the current date (begin param = 'TODAY').
        /// </summary>
        public bool Date_Range_Begin_IsToday
        {
            get { return Date_Range_Helper(1) == "TODAY"; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                // Turning TODAY off freezes the currently resolved begin date as a literal date.
                // Date_Range_Begin is raised because its value may change.
                var beginStr = value ? "TODAY" : Date_Range_Begin.Date.ToString("d", culture);
                var endStr = !Date_Range_End_IsToday ? Date_Range_End.Date.ToString("d", culture) : "TODAY";
                ActiveProp.date_Range.StrParam = string.Concat(beginStr, ",", endStr);
                RaisePropertyChanged(() => Date_Range_Begin);
                RaisePropertyChanged(() => Date_Range_Begin_IsToday);
            }
        }

        /// <summary>
        /// Latest date that this field's value can be.
        /// </summary>
        public DateTime Date_Range_End
        {
            get
            {
                var val = Date_Range_Helper(2);
                if (string.IsNullOrWhiteSpace(val) || val == "TODAY") return todaysDate;
                if (!DateTime.TryParse(val, culture, DateTimeStyles.None, out DateTime result)) return todaysDate;
                return result;
            }
            set
            {
                if (ActiveProp == defaultProperties || Date_Range_End_IsToday) return;
                DateTime beginDate = Date_Range_Begin;
                // An end before the begin is moved to the day after the begin. An end equal to the
                // begin is kept.
                var newEndDate = value >= beginDate ? value : beginDate.AddDays(1);
                var beginStr = !Date_Range_Begin_IsToday ? beginDate.Date.ToString("d", culture) : "TODAY";
                ActiveProp.date_Range.StrParam = string.Concat(beginStr, ",", newEndDate.Date.ToString("d", culture));
                RaisePropertyChanged(() => Date_Range_End);
            }
        }

        /// <summary>
        /// Element value indicating whether the 'Date_Range_End' property is being kept in sync with the current date (end param = 'TODAY').
        /// </summary>
        public bool Date_Range_End_IsToday
        {
            get { return Date_Range_Helper(2) == "TODAY"; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                var beginStr = !Date_Range_Begin_IsToday ? Date_Range_Begin.Date.ToString("d", culture) : "TODAY";
                // Turning TODAY off freezes the currently resolved end date as a literal date.
                var endStr = value ? "TODAY" : Date_Range_End.Date.ToString("d", culture);
                ActiveProp.date_Range.StrParam = string.Concat(beginStr, ",", endStr);
                RaisePropertyChanged(() => Date_Range_End);
                RaisePropertyChanged(() => Date_Range_End_IsToday);
            }
        }

        /// <summary>
        /// Element value indicating whether the value of this field must be within a date range.
        /// </summary>
        public bool Date_Range_Enabled
        {
            get { return ActiveProp.date_Range.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.date_Range.Enabled = value;
                RaisePropertyChanged(() => Date_Range_Enabled);
            }
        }

        /// <summary>
        /// Element value indicating how the value of this field should be formatted into a date or a sequence (if the field is numeric).
        /// </summary>
        public string Date_Reformat
        {
            get
            {
                // The stored value is the list's ActualValue and the UI shows its DisplayValue.
                // Values not in the list pass through unchanged in both directions, so custom
                // formats are kept.
                var sVal = ((string)ActiveProp.date_Reformat.StrParam);
                var item = (from a in Misc_DateReformat where a.ActualValue == sVal select a).FirstOrDefault();
                return item != null ? item.DisplayValue : sVal;
            }
            set
            {
                if (ActiveProp == defaultProperties) return;
                var item = (from a in Misc_DateReformat where a.DisplayValue == value select a).FirstOrDefault();
                var sVal = item != null ? item.ActualValue : value;
                ActiveProp.date_Reformat.StrParam = sVal;
                ActiveProp.date_Reformat.Enabled = !string.IsNullOrWhiteSpace(sVal);
                RaisePropertyChanged(() => Date_Reformat);
            }
        }

        // NUMERIC (function) settings
        /// <summary>
        /// Expression to evaluate the current field's value against.
        /// </summary>
        public string Num_Calc_Expr
        {
            // num_Calc holds the expression at index 0, the precision at index 1 and the
            // preserve-status flag at index 2.
            get { return (string)ActiveProp.num_Calc.GetValue(0); }
            set
            {
                if (ActiveProp == defaultProperties) return;
                // The expression is stored trimmed, and the check is on only when the trimmed text
                // is non-empty.
                ActiveProp.num_Calc.SetValue(0, value.Trim());
                ActiveProp.num_Calc.Enabled = !string.IsNullOrWhiteSpace(value.Trim());
                RaisePropertyChanged(() => Num_Calc_Expr);
                RefreshFunctions();
            }
        }

        /// <summary>
        /// The decimal precision used when evaluating the calc expression.
        /// </summary>
        public int Num_Calc_Precision
        {
            get { return (int)ActiveProp.num_Calc.GetValue(1); }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.num_Calc.SetValue(1, value);
                RaisePropertyChanged(() => Num_Calc_Precision);
                RefreshFunctions();
            }
        }

        /// <summary>
        /// Element value indicating whether the current field's status should be preserved when evaluating the calc expression.
        /// </summary>
        public bool Num_Calc_PreserveStatus
        {
            get { return (bool)ActiveProp.num_Calc.GetValue(2); }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.num_Calc.SetValue(2, value);
                RaisePropertyChanged(() => Num_Calc_PreserveStatus);
                RefreshFunctions();
            }
        }

        /// <summary>
        /// Element value indicating if this field is monetary or not (removes all non-numeric characters from the value).
        /// </summary>
        public bool Num_IsCurrency
        {
            get { return ActiveProp.num_IsCurrency.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.num_IsCurrency.Enabled = value;
                RaisePropertyChanged(() => Num_IsCurrency);
                RefreshFunctions();
            }
        }

        /// <summary>
        /// Determines whether the [num_] functions should run.
        /// </summary>
        public bool Num_IsEnabled
        {
            get { return ActiveProp.function_Num.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.function_Num.Enabled = value;
                RefreshFunctions();
            }
        }

        /// <summary>
        /// Minimum numeric value this field's value must be greater than or equal to.
        /// </summary>
        public string Num_GreaterOrEqual
        {
            get
            {
                if (!ActiveProp.num_GreaterOrEqual.Enabled) return "";
                return ActiveProp.num_GreaterOrEqual.GetValue(0).ToString();
            }
            set
            {
                if (ActiveProp == defaultProperties) return;
                // Stored as trimmed text at index 0. The getter shows "" while the check is off.
                ActiveProp.num_GreaterOrEqual.SetValue(0, value.Trim());
                ActiveProp.num_GreaterOrEqual.Enabled = !string.IsNullOrWhiteSpace(value);
                RaisePropertyChanged(() => Num_GreaterOrEqual);
                RefreshFunctions();
            }
        }

        /// <summary>
        /// Maximum numeric value this field's value must be less than or equal to.
        /// </summary>
        public string Num_LessOrEqual
        {
            get
            {
                if (!ActiveProp.num_LessOrEqual.Enabled) return "";
                return ActiveProp.num_LessOrEqual.GetValue(0).ToString();
            }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.num_LessOrEqual.SetValue(0, value.Trim());
                ActiveProp.num_LessOrEqual.Enabled = !string.IsNullOrWhiteSpace(value);
                RaisePropertyChanged(() => Num_LessOrEqual);
                RefreshFunctions();
            }
        }

        /// <summary>
        /// Element value indicating the percentage check applied to this field's value.
        /// </summary>
        public string Num_Percent
        {
            get
            {
                if (!ActiveProp.num_Percentage.Enabled) return "";
                return ActiveProp.num_Percentage.StrParam.ToString();
            }
            set
            {
                if (ActiveProp == defaultProperties) return;
                // Uses the same -1 sentinel as the length limits: blank stores -1 and disables the
                // check.
                ActiveProp.num_Percentage.StrParam = string.IsNullOrWhiteSpace(value) ? -1 : int.Parse(value);
                ActiveProp.num_Percentage.Enabled = !string.IsNullOrWhiteSpace(value) && value != "-1";
                RaisePropertyChanged(() => Num_Percent);
                RefreshFunctions();
            }
        }

        /// <summary>
        /// The sum of all characters in the field must equal this value.
        /// </summary>
        public string Num_Sum
        {
            get { return (string)ActiveProp.num_Sum.StrParam; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.num_Sum.StrParam = value;
                ActiveProp.num_Sum.Enabled = !string.IsNullOrWhiteSpace(value);
                RaisePropertyChanged(() => Num_Sum);
                RefreshFunctions();
            }
        }

        // LOOKUP (function) settings
        /// <summary>
        /// The database connection used for this field's lookups.
        /// </summary>
        public string Lookup_DB
        {
            get { return (string)ActiveProp.lookup_Conn.GetValue(0); }
            set
            {
                if (ActiveProp == defaultProperties) return;
                // Only the connection is stored. Whether lookups run is set by Lookup_IsEnabled
                // and Lookup_SQL.
                ActiveProp.lookup_Conn.SetValue(0, value);
                RaisePropertyChanged(() => Lookup_DB);
            }
        }

        /// <summary>
        /// Determines whether the [lookup_] functions should run.
        /// </summary>
        public bool Lookup_IsEnabled
        {
            get { return ActiveProp.function_Lookup1.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.function_Lookup1.Enabled = value;
                // Both lookup functions are switched together. The getter reads only the first.
                ActiveProp.function_Lookup2.Enabled = value;
                RefreshFunctions();
            }
        }

        /// <summary>
        /// Element value indicating whether to populate this field's value with data from the database.
        /// </summary>
        public bool Lookup_Populate
        {
            // The populate flag sits at index 1 of the SQL element, after the query at index 0.
            get { return (bool)ActiveProp.lookup_SQL.GetValue(1); }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.lookup_SQL.SetValue(1, value);
                RaisePropertyChanged(() => Lookup_Populate);
            }
        }

        /// <summary>
        /// The SQL query returning the database records to populate the field's value with (first column only).
        /// </summary>
        public string Lookup_SQL
        {
            get { return (string)ActiveProp.lookup_SQL.GetValue(0); }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.lookup_SQL.SetValue(0, value.Trim());
                ActiveProp.lookup_SQL.Enabled = !string.IsNullOrWhiteSpace(value);
                RaisePropertyChanged(() => Lookup_SQL);
            }
        }

        // CUSTOM MSG (function) settings
        /// <summary>
        /// Determines whether the [custMsg_] function should run.
        /// </summary>
        public bool CustomMsg_IsEnabled
        {
            get { return ActiveProp.function_ErrorMsg.Enabled; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.function_ErrorMsg.Enabled = value;
                RefreshFunctions();
            }
        }

        /// <summary>
        /// The text message that appears as the error code on validatation failure of this field's element value.
        /// </summary>
        public string CustomMsg_Text
        {
            get { return (string)ActiveProp.custMsg_Error.StrParam; }
            set
            {
                if (ActiveProp == defaultProperties) return;
                ActiveProp.custMsg_Error.StrParam = value.Trim();
                // Stored trimmed. Whitespace-only text clears the message and disables it.
                ActiveProp.custMsg_Error.Enabled = !string.IsNullOrEmpty(value.Trim());
                RaisePropertyChanged(() => CustomMsg_Text);
            }
        }

        // MISC settings
        /// <summary>
        /// Array of fields that can be validated (based on the current form 'type').
        /// </summary>
        public List<string> Misc_AllBoundFields
        {
            get
            {
                // Return saved field list (don't refresh) if possible
                if (_miscAllBoundFields != null) return _miscAllBoundFields;
                _miscAllBoundFields = new List<string>();
                if (savedSettings == null) return _miscAllBoundFields;

                // Read rules from settings XML
                XmlNodeList rules = savedSettings.SelectNodes(".//r");
                // Matches "F=name" or "f=name" tokens up to the next comma. For
                // b="P=Main,F=Total,F=Date" the matches are "F=Total," and "F=Date". Dropping the
                // first two characters and the comma gives "Total" and "Date".
                const string strFields = "[Ff]\\=[^\\,]+[\\,]?$?";
                foreach (XmlNode rule in rules)
                {
                    // Every "r" node is expected to carry a "b" attribute. A missing one throws
                    // here.
                    var strRule = rule.Attributes["b"].Value;
                    if (string.IsNullOrWhiteSpace(strRule)) continue;
                    var fields = Regex.Matches(strRule, strFields);
                    foreach (Match subRule in fields)
                    {
                        var f = subRule.Value.Substring(2).Replace(",", string.Empty);
                        // Duplicates are skipped, so the list keeps first-seen order with each
                        // field once.
                        if (!_miscAllBoundFields.Contains(f))
                            _miscAllBoundFields.Add(f);
                    }
                }
                return _miscAllBoundFields;
            }
            set
            {
                // Only null has an effect: it drops the cache so the next read rebuilds the list
                // from savedSettings. Any other value leaves the cache as it is.
                _miscAllBoundFields = (value == null) ? null : _miscAllBoundFields;
            }
        }

        /// <summary>
        /// List of valid values for the decimal precision calculation control.
        /// </summary>
        public List<int> Misc_CalcPrecision
        {
            get { return Consts.LIST_DECIMAL_PRECISION; }
        }

        /// <summary>
        /// List of valid values for the date reformat control.
        /// </summary>
        public List<Consts.DateReformatItem> Misc_DateReformat
        {
            get { return Consts.LIST_DATE_REFORMAT; }
        }

        /// <summary>
        /// List of valid database lookup values for the lookup control.
        /// </summary>
        public SortedDictionary<string, string> Misc_DBs
        {
            get
            {
                if (_miscLookupSources != null) return _miscLookupSources;
                // Without app info, a new one-entry list is returned on each call and nothing is
                // cached.
                if (_dcAppInfo == null) return _miscLookupSources ?? new SortedDictionary<string, string>() { { "", "" } };
                _miscLookupSources = new SortedDictionary<string, string>();
                XmlDocument dcaSetupXML = new XmlDocument();
                dcaSetupXML.LoadXml(_dcAppInfo.FullXML);
                foreach (XmlNode sourceNode in dcaSetupXML.DocumentElement.SelectNodes(".//k/k[@cs]"))
                {
                    var sourceName = sourceNode.Attributes["name"].Value;
                    var parentName = sourceNode.ParentNode.Attributes["name"].Value;
                    var grandparentNode = sourceNode.ParentNode.ParentNode;
                    // A parent key named with a "dco_" prefix (any case) is shortened and joined
                    // to the child. Parent "dco_Main" with child "Db1" gives the key "Main:Db1".
                    // Otherwise the child name alone is the key.
                    var key = parentName.ToLowerInvariant().StartsWith("dco_") ? parentName.Substring(4) + ":" + sourceName : sourceName;
                    // The grandparent name is included only when it is also a "k" node.
                    // Grandparent "G", parent "dco_Main" and child "Db1" give
                    // "@APPVAR(G/dco_Main/Db1:cs)".
                    var val = string.Format("@APPVAR({0}{1}/{2}:cs)", (grandparentNode.Name == "k" ? grandparentNode.Attributes["name"].Value + "/" : ""), parentName, sourceName);
                    // On a repeated key the first source found wins.
                    if (!_miscLookupSources.ContainsKey(key)) _miscLookupSources.Add(key, val);
                }
                return _miscLookupSources;
            }
        }

        /// <summary>
        /// Current error message while loading settings.
        /// </summary>
        public string Misc_ErrorMsg
        {
            // Reads "" rather than null.
            get { return _miscErrorMsg ?? ""; }
            set
            {
                _miscErrorMsg = value;
                RaisePropertyChanged(() => Misc_ErrorMsg);
            }
        }

        /// <summary>
        /// Array of fields in the DCO file.
        /// </summary>
        public List<string> Misc_Fields
        {
            get
            {
                // Built once from the DCO field types and sorted, and rebuilt only after
                // Misc_SetupDCO clears the cache.
                if (_miscCachedFields != null) return _miscCachedFields;
                _miscCachedFields = new List<string>();
                foreach (XmlNode n in _cachedSetupDCO.SelectNodes("/S/F"))
                {
                    _miscCachedFields.Add(n.Attributes["type"].Value);
                }
                _miscCachedFields.Sort();
                return _miscCachedFields;
            }
        }

        /// <summary>
        /// Binding rules for the selected field.
        /// </summary>
        public string Misc_ParentBindings
        {
            get
            {
                var parentTypes = new List<string>();
                var parentNodeNames = new string[] { "B", "D", "P" };
                foreach (string key in fieldProperties.Keys)
                {
                    if (IsValidationEnabledByFieldName(key))
                    {
                        foreach (var nodeName in parentNodeNames)
                        {
                            // Looks for each enabled field under batch, document and page nodes of
                            // the DCO. Entries are kept as "node|type" so the sort below groups
                            // them by node letter, then by type.
                            var parentNodes = _cachedSetupDCO.SelectNodes(string.Format(@"/S/{0}[F/@type = '{1}']", nodeName, key));
                            foreach (XmlNode pNode in parentNodes)
                            {
                                var strVal = string.Format("{0}|{1}", nodeName, pNode.Attributes["type"].Value);
                                if (!parentTypes.Contains(strVal)) parentTypes.Add(strVal);
                            }
                        }
                    }
                }

                // Sort by node name, then by node type
                parentTypes.Sort();

                // Translate to binding rule text
                string strBinds = "";
                foreach (var parentType in parentTypes)
                {
                    var parentNodeName = parentType.Split('|')[0];
                    var parentTypeName = parentType.Split('|')[1];
                    // Batch (B) parents are written as a bare "B,". Document and page parents
                    // become "X:type,X=type,". An enabled field "Total" under document type "Doc"
                    // and page type "Inv", with PageTypes "F=Extra", yields
                    // "D:Doc,D=Doc,P:Inv,P=Inv,F=Extra".
                    strBinds += (parentNodeName == parentNodeNames[0] ? "B," : string.Format("{0}:{1},{0}={1},", parentNodeName, parentTypeName));
                }

                // Add in any conditional-only settings from the DCA rule
                var pageTypes = _ruleset.AppString("PageTypes").Trim();
                // "B," is added from the rule's PageTypes only when no batch binding came from the
                // fields, so it is not written twice by this step.
                if (!strBinds.StartsWith("B,") && !strBinds.Contains(",B,"))
                    if (pageTypes.StartsWith("B") || pageTypes.Contains(",B,")) strBinds += "B,";
                const string strFields = "[BDPFbdpf]\\=[^\\,]+[\\,]?$?";
                var matches = Regex.Matches(pageTypes, strFields);
                foreach (Match m in matches)
                {
                    var s = m.Value.Replace(",", string.Empty);
                    // Copies B/D/P/F "=name" tokens from PageTypes unless the same token is
                    // already present, either followed by a comma or at the end.
                    if (!strBinds.Contains(s + ",") && !strBinds.EndsWith(s))
                        strBinds += (s + ",");
                }

                // Drops the trailing comma. No bindings at all give "".
                return (strBinds == "") ? "" : strBinds.Substring(0, strBinds.Length - 1);
            }
        }

        /// <summary>
        /// The DCO setup currently associated with this UI object (can be changed mid-stream and will reload the field list).
        /// </summary>
        public IDCOSetup Misc_SetupDCO
        {
            get { return _dcoSetup; }
            set
            {
                // The same setup object is ignored.
                if (_dcoSetup == value) return;
                _dcoSetup = value;
                // Clearing to null keeps the previously cached XML and field list.
                if (_dcoSetup == null) return;
                _cachedSetupDCO = new XmlDocument();
                _cachedSetupDCO.LoadXml(_dcoSetup.XML);
                // The selection is kept only if the field exists in the new DCO and has settings.
                // Otherwise it is cleared, which refreshes the UI.
                var bFieldInDco = _cachedSetupDCO.SelectSingleNode("/S/F[@type = '" + SelectedField + "']") != null;
                SelectedField = (SelectedField != null && bFieldInDco && fieldProperties.ContainsKey(SelectedField)) ? SelectedField : null;
                // Drops the cached field list so it is rebuilt from the new DCO.
                _miscCachedFields = null;
                RaisePropertyChanged(() => Misc_Fields);
                RefreshAll();
            }
        }

        /// <summary>
        /// Validation caption for the selected field, cut to 95 characters plus "..." when longer.
        /// </summary>
        public string Misc_ValidateFieldMsg
        {
            get
            {
                // Underscores are doubled so WPF shows them literally instead of treating one as
                // an access-key marker.
                var msg = string.IsNullOrWhiteSpace(SelectedField) ? Properties.Resources.genValidateFieldChkContent : string.Format("{0}, {1}", Properties.Resources.genValidateFieldChkContent, SelectedField.Replace("_", "__"));
                // A message over 95 characters becomes its first 95 characters plus "...", 98 in
                // all.
                msg = (msg.Length > Consts.MAX_SELECTED_FIELD_DISPLAY_LENGTH) ? msg.Substring(0, Consts.MAX_SELECTED_FIELD_DISPLAY_LENGTH) + "..." : msg;
                return msg;
            }
        }

        /// <summary>
        /// Refreshes all UI fields (in the event different fields are selected).
        /// </summary>
        private void RefreshAll()
        {
            // Silent instances skip all UI refreshes.
            if (_bSilent) return; // Do nothing when in 'silent' mode

            // Refresh settings "lock" flags
            _settingsRefreshing = true;

            // The notifications below run under the refreshing flag, so re-reading values for a
            // newly selected field does not mark settings as changed.
            RaisePropertyChanged(() => IsFieldSelected);
            RaisePropertyChanged(() => IsValidationEnabled);

            RaisePropertyChanged(() => Misc_CalcPrecision);
            RaisePropertyChanged(() => Misc_DateReformat);
            RaisePropertyChanged(() => Misc_DBs);

            RaisePropertyChanged(() => Common_AllowOnly);
            RaisePropertyChanged(() => Common_CaseLower);
            RaisePropertyChanged(() => Common_CaseNone);
            RaisePropertyChanged(() => Common_CaseUpper);
            RaisePropertyChanged(() => Common_Filter);
            RaisePropertyChanged(() => Common_Overrideable);
            RaisePropertyChanged(() => Common_ReplaceChars_Param1);
            RaisePropertyChanged(() => Common_ReplaceChars_Param2);
            RaisePropertyChanged(() => Common_Trim);

            RaisePropertyChanged(() => Length_Max);
            RaisePropertyChanged(() => Length_Min);
            RaisePropertyChanged(() => Length_OMR_Max);
            RaisePropertyChanged(() => Length_OMR_Min);

            RaisePropertyChanged(() => Content_Exact);
            RaisePropertyChanged(() => Content_Partial);
            RaisePropertyChanged(() => Content_RegEx);

            RaisePropertyChanged(() => Date_CheckSimple);
            RaisePropertyChanged(() => Date_Days);
            RaisePropertyChanged(() => Date_Days_Enabled);
            RaisePropertyChanged(() => Date_Past);

            RaisePropertyChanged(() => Date_Range_Enabled);
            RaisePropertyChanged(() => Date_Range_Begin);
            RaisePropertyChanged(() => Date_Range_Begin_IsToday);
            RaisePropertyChanged(() => Date_Range_End);
            RaisePropertyChanged(() => Date_Range_End_IsToday);

            RaisePropertyChanged(() => Date_Reformat);

            RaisePropertyChanged(() => Num_Calc_Expr);
            RaisePropertyChanged(() => Num_Calc_Precision);
            RaisePropertyChanged(() => Num_Calc_PreserveStatus);
            RaisePropertyChanged(() => Num_GreaterOrEqual);
            RaisePropertyChanged(() => Num_IsCurrency);
            RaisePropertyChanged(() => Num_LessOrEqual);
            RaisePropertyChanged(() => Num_Percent);
            RaisePropertyChanged(() => Num_Sum);

            RaisePropertyChanged(() => Lookup_DB);
            RaisePropertyChanged(() => Lookup_Populate);
            RaisePropertyChanged(() => Lookup_SQL);

            RaisePropertyChanged(() => CustomMsg_Text);

            // Set/update dependency (grayed out) properties
            RefreshFunctions();

            // Clear UI refresh flag
            _settingsRefreshing = false;
        }

        /// <summary>
        /// Refreshes all UI fields for functions (in the event different fields or settings are selected).
        /// </summary>
        private void RefreshFunctions()
        {
            // Get dependency data
            var bLenOn = Length_IsEnabled && (Length_Max.Length > 0 || Length_Min.Length > 0 || Length_OMR_Max.Length > 0 || Length_OMR_Min.Length > 0);
            // Length, numeric and content count as active only when their switch is on and at
            // least one of their values is set. Date and lookup count by their switch alone.
            var bNumOn = Num_IsEnabled && (Num_Calc_Expr.Length > 0 || Num_GreaterOrEqual.Length > 0 || Num_LessOrEqual.Length > 0 || Num_Percent.Length > 0 || Num_Sum.Length > 0 || Num_IsCurrency);
            var bContOn = Content_IsEnabled && (Content_Exact.Length > 0 || Content_Partial.Length > 0 || Content_RegEx.Length > 0);

            // Toggle IsEnabled properties
            ActiveProp.common_GoToNextFunction.Enabled = bLenOn || bContOn || Date_IsEnabled || bNumOn || Lookup_IsEnabled;
            // Each function's go-to-next flag is on when any function after it in the order
            // common, length, content, date, num, lookup is active. The common line above follows
            // the same rule. With only Num on and Num_Sum "10", common, length, content and date
            // get true and num gets false. Lookup's flag is always true.
            ActiveProp.length_GoToNextFunction.Enabled = bContOn || Date_IsEnabled || bNumOn || Lookup_IsEnabled;
            ActiveProp.content_GoToNextFunction.Enabled = Date_IsEnabled || bNumOn || Lookup_IsEnabled;
            ActiveProp.date_GoToNextFunction.Enabled = bNumOn || Lookup_IsEnabled;
            ActiveProp.num_GoToNextFunction.Enabled = Lookup_IsEnabled;
            ActiveProp.lookup_GoToNextFunction.Enabled = true;

            // When RefreshFunctions runs from a setter rather than from RefreshAll, these
            // notifications pass the change check. The *_IsEnabled setters raise nothing
            // themselves, so this is how toggling a function marks settings as changed.
            RaisePropertyChanged(() => Common_IsEnabled);
            RaisePropertyChanged(() => Conditional_SkipIfEmpty);

            RaisePropertyChanged(() => Length_IsEnabled);

            RaisePropertyChanged(() => Content_IsEnabled);

            RaisePropertyChanged(() => Date_IsEnabled);

            RaisePropertyChanged(() => Num_IsEnabled);

            RaisePropertyChanged(() => Lookup_IsEnabled);

            RaisePropertyChanged(() => CustomMsg_IsEnabled);
        }
        #endregion

        #region Debug view
        /// <summary>
        /// Text version of settings (for debugging).
        /// </summary>
        public string Misc_DebugView
        {
            get
            {
                // The first line always ends in "\r\n", so the final trim below always has two
                // characters to remove.
                string str = string.Format("'{0}'", SelectedField ?? "None selected");
                str += "\r\n";
                foreach (string field in fieldProperties.Keys)
                {
                    ValidateProperties p = fieldProperties[field];
                    // Each field's properties text is parsed as XML and re-indented for display.
                    str += string.Format("{0}\r\n{1}\r\n", field, System.Xml.Linq.XDocument.Parse(p.ToString()).ToString(System.Xml.Linq.SaveOptions.None));
                }
                return str.Substring(0, str.Length - 2);
            }
        }

        /// <summary>
        /// Determines whether the debug view option should display.
        /// </summary>
        public bool Misc_DebugView_IsEnabled
        {
            get { return _debugViewEnabled; }
        }
        #endregion
    }
}
