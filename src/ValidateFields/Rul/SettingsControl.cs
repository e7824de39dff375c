/*
 * Lets the user edit validation settings per field through WPF expanders, with one checkbox per
 * section, over a SettingsControlVm that holds the values. The control stays disabled until
 * Ruleset is assigned. That assignment creates the view model from the ruleset's application info
 * and setup document and makes it the data context. After that, the ruleset forwards the selected
 * setup node, setup document changes, reloads and saves. The control acts only on field nodes, and
 * reopens the first checked section when the selected field changes. Saving writes the view
 * model's XML back into the ruleset's application data.
 */
namespace ValidateFields.Rul
{
    using DCAppleLib;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using TDCOLib;
    using ValidateFields.Rul.Properties;
    
    public partial class SettingsControl : UserControl
    {
        /// <summary>
        /// Copy of the last node reported by the ruleset, kept so it can be applied once the view
        /// model exists; a null name with ObjectType -1 means nothing is selected.
        /// </summary>
        private class CurrentlySelectedNode
        {
            public string Name { get; set; }
            public int ObjectType { get; set; }

            public CurrentlySelectedNode()
                : this(null, -1)
            {
            }

            public CurrentlySelectedNode(string sName, int iObjectType)
            {
                Name = sName;
                ObjectType = iObjectType;
            }
        }

        private CurrentlySelectedNode selectedNode = new CurrentlySelectedNode();
        internal Ruleset ruleset;
        private SettingsControlVm scvm = null;
        /// <summary>
        /// When true, opening one section leaves the others as they were; the value is read from
        /// the UI_ExpandMulti application setting.
        /// </summary>
        private bool expandMulti = false;
        private List<Expander> listExpSections = null;
        private List<CheckBox> listChkSections = null;

        static SettingsControl()
        {
            try
            {
                // Makes tooltips stay open as long as possible for every element. OverrideMetadata
                // throws if that type's metadata was already overridden, and the empty catch keeps
                // this from failing the type initializer.
                ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(Int32.MaxValue));
            }
            catch
            { }
        }

        public SettingsControl()
        {
            InitializeComponent();

            // The two lists are parallel: the checkbox at an index belongs to the expander at the
            // same index, and CheckBox_Click and RefreshExpanders rely on this.
            listExpSections = new List<Expander>() { expCommon, expLength, expContent, expDate, expNum, expLookup, expCust };
            listChkSections = new List<CheckBox>() { chkCommon, chkLength, chkValueContent, chkDates, chkNumerics, chkLookup, chkCustomError };

            // Stays disabled until the Ruleset setter supplies a view model.
            MainUserControl.IsEnabled = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            scvm.SettingsLoaded();
        }

        ~SettingsControl()
        {
            this.expandMulti = false;
            this.listChkSections = null;
            this.listExpSections = null;
            this.ruleset = null;
            this.scvm = null;
            this.selectedNode = null;
        }

        private void AddCalcField_Click(object sender, RoutedEventArgs e)
        {
            string strSelected = ((string)lstCalcFields.SelectedValue);
            if (String.IsNullOrWhiteSpace(strSelected))
            {
                return;
            }

            string currentExpression = txtNumCalcExpr.Text;

            // An empty expression becomes just the quoted name, with the caret after the closing
            // quote: for X this gives 'X' with the caret at 3.
            if (currentExpression.Length == 0)
            {
                scvm.Num_Calc_Expr = String.Format("'{0}'", strSelected);
                if (txtNumCalcExpr.Focus())
                {
                    txtNumCalcExpr.CaretIndex = strSelected.Length + 2;
                }
                return;
            }

            int cursorPos = txtNumCalcExpr.CaretIndex;
            // A space is added only where the neighbouring character is not already one. With
            // "A+B" and the caret at 2, inserting X gives "A+ 'X' B", and the caret moves to 7,
            // just before B.
            string preSpace = ((cursorPos > 0) && (currentExpression.Substring(cursorPos - 1, 1) != " ")) ? " " : "";
            string postSpace = ((cursorPos < currentExpression.Length) && (currentExpression.Substring(cursorPos, 1) != " ")) ? " " : "";
            string textBeforeCursor = currentExpression.Substring(0, cursorPos);
            string textAfterCursor = currentExpression.Substring(cursorPos);
            scvm.Num_Calc_Expr = String.Format("{0}{1}'{2}'{3}{4}", textBeforeCursor, preSpace, strSelected, postSpace, textAfterCursor);

            if (txtNumCalcExpr.Focus())
            {
                // The two extra positions account for the quotes.
                txtNumCalcExpr.CaretIndex = (textBeforeCursor + preSpace + strSelected + postSpace).Length + 2;
            }
        }

        private void CalcFieldTypes_Loaded(object sender, RoutedEventArgs e)
        {
            ListBox lstBox = sender as ListBox;
            // Returns before the item count is used as a divisor, so an empty list or ungenerated
            // containers leave the height unchanged.
            if ((lstBox.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) || !lstBox.HasItems)
            {
                return;
            }
            // ActualHeight divided by the item count gives one row's height, and the list is sized
            // for NUM_DISPLAYED_CALC_FIELD_TYPES rows, capped at MaxHeight. For example, ten items
            // over 200 pixels give 20 pixels per row.
            lstBox.Height = Math.Min(lstBox.ActualHeight / lstBox.Items.Count * Consts.NUM_DISPLAYED_CALC_FIELD_TYPES, lstBox.MaxHeight);
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if ((sender == null) || (listExpSections == null))
            {
                return;
            }

            CheckBox chkApplied = (CheckBox)sender;

            // Checking a section opens its expander the same way a user expansion does; unchecking
            // changes nothing.
            if (chkApplied.IsChecked == true)
            {
                int index = listChkSections.IndexOf(chkApplied);
                Expander_Expanded(listExpSections[index], null);
            }
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            if ((sender == null) || (listExpSections == null))
            {
                return;
            }

            Expander expanded = (Expander)sender;
            foreach (Expander expander in listExpSections)
            {
                // The expander passed in is always opened. The others close unless expandMulti is
                // set, in which case they keep their current state.
                expander.IsExpanded = ((expander == expanded) || (expandMulti && expander.IsExpanded));
            }
        }

        private void RefreshExpanders()
        {
            // Opens only the first checked section and stops; if none is checked, nothing changes.
            for (int i = 0; i < listExpSections.Count; i++)
            {
                if (listChkSections[i].IsChecked == true)
                {
                    listExpSections[i].IsExpanded = true;
                    return;
                }
            }
        }

        private void PopupErrorClose_Click(object sender, RoutedEventArgs e)
        {
            scvm.Misc_ErrorMsg = "";
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            if (scvm == null)
            {
                return;
            }

            // Asks for confirmation naming the selected field; any answer but Yes leaves the
            // settings unchanged.
            if (MessageBoxResult.Yes == MessageBox.Show(String.Format(ValidateFields.Rul.Properties.Resources.msgBoxResetSettingsText, scvm.SelectedField),
                    ValidateFields.Rul.Properties.Resources.msgBoxResetSettingsTitle, MessageBoxButton.YesNo))
            {
                scvm.ResetSelected();
            }
        }

        private void ValidateField_Click(object sender, RoutedEventArgs e)
        {
            // Adding is allowed only while the last selected node is a field.
            if ((scvm == null) || ((selectedNode.Name == null) || (selectedNode.ObjectType != Consts.DCO_FIELD)))
            {
                return;
            }
            scvm.AddSelected();
        }

        internal void Load()
        {
            if (scvm == null)
            {
                return;
            }

            // After reloading, the selection is reapplied from the last reported node; a non-field
            // node clears it.
            scvm.LoadAll();

            if ((selectedNode.Name == null) || (selectedNode.ObjectType != Consts.DCO_FIELD))
            {
                scvm.SelectedField = null;
            }
            else
            {
                scvm.SelectedField = selectedNode.Name;
            }

            RefreshExpanders();
        }

        internal bool OnCanCloseRS()
        {
            // With no parent, ruleset or view model there can be no unsaved changes, so closing is
            // allowed.
            if ((this.Parent == null) || (this.ruleset == null) || (this.scvm == null))
            {
                return true;
            }


            bool canClose = true;

            if (this.scvm.SettingsHaveChangedEx())
            {
                MessageBoxResult mbResult = MessageBox.Show(ValidateFields.Rul.Properties.Resources.msgBoxSaveChangesText, ValidateFields.Rul.Properties.Resources.msgBoxSaveChangesTitle, MessageBoxButton.YesNoCancel);
                // Yes saves, No reloads the stored settings to drop the edits, and only Cancel
                // stops the close.
                if (mbResult == MessageBoxResult.Yes)
                {
                    this.SaveClick(null, null);
                }
                else if (mbResult == MessageBoxResult.No)
                {
                    this.Load();
                }
                canClose = (mbResult != MessageBoxResult.Cancel);
            }
            return canClose;
        }

        internal void OnSelectedDCONode(TDCOLib.IDCOSetupNode node)
        {
            // The node is recorded even before the view model exists, so the Ruleset setter can
            // apply it later.
            this.selectedNode.Name = ((node == null) ? null : node.Name);
            this.selectedNode.ObjectType = ((node == null) ? -1 : node.ObjectType);
            if (scvm == null)
            {
                return;
            }

            // The expanders are refreshed only when the selected field actually changes;
            // reselecting the same field, or moving between non-field nodes, returns early.
            if ((selectedNode.Name == null) || (selectedNode.ObjectType != Consts.DCO_FIELD))
            {
                if (scvm.SelectedField == null)
                {
                    return;
                }
                scvm.SelectedField = null;
            }
            else if (scvm.SelectedField != selectedNode.Name)
            {
                scvm.SelectedField = selectedNode.Name;
            }
            else
            {
                return;
            }

            this.RefreshExpanders();
        }

        internal void RefreshSetupDCO(TDCOLib.IDCOSetup setupDCO)
        {
            if (scvm != null)
            {
                scvm.Misc_SetupDCO = setupDCO;
            }
        }

        internal void SaveClick(object sender, RoutedEventArgs e)
        {
            if (scvm == null)
            {
                return;
            }

            // When Save returns a blank result, nothing is stored and no Save event is raised.
            string strRuleset = scvm.Save();
            if (!String.IsNullOrWhiteSpace(strRuleset))
            {
                // The locale that the dates were written in is stored with the XML, so that they
                // are read back in the same format.
                ruleset.AppData<System.Globalization.CultureInfo>("Locale", scvm.culture);
                // PageTypes and XML are what Ruleset.GetRuleset reads back through AppString when
                // it rebuilds the ruleset.
                ruleset.AppData<string>("PageTypes", scvm.Misc_ParentBindings);
                ruleset.AppData<string>("XML", strRuleset);
                // Ruleset.GetUIResult returns this value.
                ruleset.Result = System.Windows.Forms.DialogResult.OK;

                this.Ruleset.FireEvent("Save", System.Windows.Forms.DialogResult.OK);
            }
        }

        internal Ruleset Ruleset
        {
            get
            {
                return ruleset;
            }
            set
            {
                ruleset = value;
                // A blank UI_ExpandMulti keeps the current value; any other text goes through
                // Boolean.Parse, which throws unless it reads true or false.
                expandMulti = String.IsNullOrWhiteSpace(ruleset.AppString("UI_ExpandMulti")) ? expandMulti : Boolean.Parse(ruleset.AppString("UI_ExpandMulti"));
                // The view model is created on the first assignment only and reused by later ones.
                scvm = scvm ?? new SettingsControlVm(ruleset._appInfo, ruleset._dcoSetup, ruleset);

                // Applies a field that was selected before the control was bound.
                if ((selectedNode.Name != null) && ((selectedNode.ObjectType == Consts.DCO_FIELD) && (scvm.SelectedField != selectedNode.Name)))
                {
                    scvm.SelectedField = selectedNode.Name;
                }
                this.DataContext = scvm;
                MainUserControl.IsEnabled = true;
            }
        }
    }
}
