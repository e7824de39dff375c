namespace ValidateFields.Rul {
    using System;
    using System.Configuration;
    using System.IO;
    using System.Reflection;
    using System.Windows;

    /// <summary>
    /// Interface library for supporting rules.  This captures common events and actions required for
    /// most ruleset interfaces.
    /// 
    /// Override OnGet and OnSet to handle any custom conditions outside of those in this class.
    /// </summary>
    public abstract class RulesetBase : iRRX.iRSnet {
        // Local private variables
        private System.Configuration.Configuration cfg;     // App config of this assembly (or of the requested path)
        /// <summary>
        /// This is set only after the constructor finishes. If SetConfigBase throws there, the
        /// finalizer skips CleanUp.
        /// </summary>
        private bool bCreated;
        private Object oEvent;
        private EventHandler callBackHandler;

        // Base Get and Set use these various Abstract functions in a common way, these can therefore be called from
        // any subclass without custom processing in each sub-class
        public abstract bool CanCloseRS();     // Common Close event handler 
        public abstract string GetRuleset();         // Get the associated Ruleset
        public abstract object GetRulesetControl();  // Get the associated RulesetControl / UIControl
        public abstract object GetUIResult();        // Get the associated RulesetControl / UIControl 'Result'
        public abstract int ShowRuleset();           // Show the associated UIControl

        public RulesetBase() {
            SetConfigBase(null);
            this.bCreated = true;
        }

        // Return a setting string from the App.Config, or the default setting
        internal string AppString(string settingName) {
            try {
                KeyValueConfigurationElement appsetting;
                appsetting = cfg.AppSettings.Settings[settingName];
                if (null != appsetting)
                    return appsetting.Value;
                // The name is not in this file, so the compiled default is used. An unknown name
                // throws here and ends in the catch.
                return Properties.Settings.Default[settingName].ToString();
            } catch {
                // A missing name or any failure returns "", so an empty setting and an absent one
                // look the same.
                return "";
            }
        }

        // Update or add a setting in the App.Config and save it
        internal void AppData<TYPE>(string settingName, TYPE Value) {
            KeyValueConfigurationElement appsetting;
            // A null Value throws in ToString before the file is touched.
            appsetting = cfg.AppSettings.Settings[settingName];
            if (null != appsetting) {
                appsetting.Value = Value.ToString();
            } else {
                cfg.AppSettings.Settings.Add(settingName, Value.ToString());
            }
            // Every call writes the whole file to disk.
            cfg.Save();
        }

        // Load the configuration file from the requested path, or else the one beside the assembly
        private void SetConfigBase(string strPath = null) {
            // This is cleared first so a failed reload cannot keep the previous file. If both
            // opens fail, AppString returns "" and AppData throws.
            this.cfg = null;
            string strFile = Assembly.GetExecutingAssembly().Location;
            string strFileName = System.IO.Path.GetFileName(strFile);

            bool altConfig = true;          // True to fall back to the assembly's own configuration file

            // Load configuration file from requested path; if it fails, load the configuration file from the assembly
            try {
                // A null path, as passed by the constructor, goes straight to the assembly's own
                // file.
                if (null != strPath) {
                    // Strip the filename entry if it was included
                    if (strPath.EndsWith(strFileName, StringComparison.InvariantCultureIgnoreCase))
                        strPath = strPath.Substring(0, strPath.Length - strFileName.Length);

                    // Add a '\' to the end of path if not already there
                    if (!strPath.EndsWith(@"\\") && !strPath.EndsWith(@"/"))
                        strPath += @"\";

                    ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                    // A path of "C:\Rules" becomes "C:\Rules\" and then
                    // "C:\Rules\ValidateFields.Rul.dll.config" if the assembly file is
                    // ValidateFields.Rul.dll.
                    map.ExeConfigFilename = string.Format("{0}{1}.config", strPath, strFileName);
                    this.cfg = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                    altConfig = (null == this.cfg);     // Check whether the App Config file is accessible or valid to use; false, if config is okay
                }
            } catch {
                altConfig = true;
            }

            if (altConfig) {
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                // The fallback file sits beside this assembly, not the host executable. An
                // exception here is not caught and reaches the constructor or Set("ConfigBase").
                map.ExeConfigFilename = string.Format("{0}.config", strFile);
                this.cfg = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            }
        }

        // Release resources associated to this instance of the manager
        ~RulesetBase() {
            try {
                this.cfg = null;
                if (this.bCreated)
                    this.CleanUp();
            } catch { // Ignore exceptions for cleanup/garbage collection
            }
        }

        // Release resources; derived classes may extend this
        internal virtual void CleanUp() {
            this.Collect();
        }

        // Force garbage collection for cleanup, so that host process doesn't hold the ruleset dll after it should
        internal void Collect() {
            try {
                GC.Collect();
                GC.WaitForPendingFinalizers();  // ensure all finalizers have finished
            } catch {
            }
        }

        // Add and Remove Callback event handler support
        public event EventHandler CallBackEvent {
            add {
                EventHandler save;
                EventHandler current;

                // If another thread changes callBackHandler between the read and the swap, the loop
                // retries so that no handler is lost.
                do {
                    current = this.callBackHandler;
                    save = (EventHandler)Delegate.Combine(current, value);
                }
                while (current != System.Threading.Interlocked.CompareExchange(ref this.callBackHandler, save, current));
            }
            remove {
                EventHandler save;
                EventHandler current;

                do {
                    current = this.callBackHandler;
                    save = (EventHandler)Delegate.Remove(current, value);
                }
                while (current != System.Threading.Interlocked.CompareExchange(ref this.callBackHandler, save, current));
            }
        }

        internal void FireEvent(String strName, Object Data) {
            // oEvent must be set before handlers run, because the host reads it back through
            // Get("Event"). It holds the bare name, or a {name, Data} pair when Data is given.
            if (Data == null)
                this.oEvent = strName;
            else
                this.oEvent = new object[2] { strName, Data };

            // Notify the calling host of the event
            if (callBackHandler != null)
                this.callBackHandler(this, System.EventArgs.Empty);
        }

        // Override to handle custom Get requests
        public virtual Object OnGet(String strName) {
            return null;
        }

        // Handle Get request
        public Object Get(String strName) {
            // These names are answered here and never reach OnGet, so a subclass cannot replace
            // them.
            switch (strName) {
                case "CanClose":
                    return this.CanCloseRS();
                case "Event":
                    return this.oEvent;
                case "ObjectTypes":
                    // 'F' marks this as a Field ruleset.
                    return "F";     // Ruleset Type 'Field'
                case "Ruleset":
                    return this.GetRuleset();
                case "UIControl":
                    return this.GetRulesetControl();
                case "UIResult":
                    return this.GetUIResult();
            }

            // Add any custom/supplemental processing here
            return this.OnGet(strName);
        }

        // Override to handle custom Set requests
        public virtual void OnSet(String strName, Object oValue) {
        }

        // Handle Set request
        public void Set(String strName, Object oValue) {
            if (strName == "ConfigBase") {          // This is the full path to the XML configuration file
                // A value that is not a string is ignored, and the current configuration stays.
                if (oValue is string)
                    SetConfigBase((string)oValue);
                return;
            } else if (strName.StartsWith("DCOMapOpenRule:")) {
                return;
            } else if (strName.StartsWith("DCOMapCloseRule:")) {
                return;
            }

            // Add any custom/supplemental processing here
            this.OnSet(strName, oValue);
        }
    }
}
