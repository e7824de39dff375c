/*
 * Hosts the validation control in a window and turns the ruleset's WinForms result into the WPF
 * dialog result when the window closes.
 */
using System.Windows;

namespace ValidateFields.Rul
{
    /// <summary>
    /// Interaction logic for frame.xaml
    /// </summary>
    public partial class Frame : Window
    {
        public Frame()
        {
            InitializeComponent();
        }

        public Frame(Ruleset ruleset)
        {
            InitializeComponent();
            // The control is pointed at the ruleset's node before it receives the ruleset.
            validateUI.OnSelectedDCONode(ruleset._dcoNode);
            validateUI.Ruleset = ruleset;
        }

        /// <summary>
        /// The result stays false unless the ruleset reports DialogResult.OK.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DialogResult = false;
            
            if (validateUI.Ruleset != null && validateUI.Ruleset.Result is System.Windows.Forms.DialogResult)
            {
                System.Windows.Forms.DialogResult result = (System.Windows.Forms.DialogResult)validateUI.Ruleset.Result;
                DialogResult = result == System.Windows.Forms.DialogResult.OK;
            }
        }
    }
}
