/*
 * Holds the default definition of one validation rule. It has a function for each settings section
 * (common, length, content, date, numeric, lookup, custom error), plus a skip-empty function, and
 * the actions inside them, each as a public field with its starting parameters. ToString
 * serializes the rule into an r element by reflecting over the public instance fields. It appends
 * the XML of every DAction and DFunction field in the order GetFields returns them. Adding a
 * public field of either type therefore puts it into the output with no further code.
 */
namespace ValidateFields.Rul
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    public class ValidateProperties
    {
        /// <summary>
        /// Only this DRule's Disabled value is written, as the d attribute; the field is neither a
        /// DAction nor a DFunction, so the reflection loop skips it.
        /// </summary>
        public Dynamic.DRule rule = new Dynamic.DRule("");
        /// <summary>
        /// The constructor disables this function, so new rules start without it.
        /// </summary>
        public Dynamic.DFunction func_Cond_SkipEmpty = new Dynamic.DFunction("Skip Empty Function");
        public Dynamic.DFunction function_Common = new Dynamic.DFunction("Common Function");
        public Dynamic.DAction common_AllowOnly = new Dynamic.DAction("AllowOnlyChars", null, true);
        public Dynamic.DAction common_CaseLower = new Dynamic.DAction("ConvertToLowerCase", Dynamic.DAction.DefaultDisabled.Disabled);
        public Dynamic.DAction common_CaseUpper = new Dynamic.DAction("ConvertToUpperCase", Dynamic.DAction.DefaultDisabled.Disabled);
        public Dynamic.DAction common_Filter = new Dynamic.DAction("FilterFieldSelectedChars", "", true);
        public Dynamic.DAction common_Overrideable = new Dynamic.DAction("SetIsOverrideable", true);
        public Dynamic.DAction common_Replace = new Dynamic.DAction("ReplaceChars", "", true);
        public Dynamic.DAction common_Trim = new Dynamic.DAction("TrimSpaces", Dynamic.DAction.DefaultDisabled.Disabled);
        public Dynamic.DAction common_GoToNextFunction = new Dynamic.DAction("GoToNextFunction");
        public Dynamic.DFunction function_Length = new Dynamic.DFunction("Length Function");
        public Dynamic.DAction length_Max = new Dynamic.DAction("IsFieldLengthMax", 1, true);
        public Dynamic.DAction length_Min = new Dynamic.DAction("IsFieldLengthMin", 1, false);
        public Dynamic.DAction length_OMRMax = new Dynamic.DAction("IsMaxOMRChecked", 1, true);
        public Dynamic.DAction length_OMRMin = new Dynamic.DAction("IsMinOMRChecked", 1, true);
        public Dynamic.DAction length_GoToNextFunction = new Dynamic.DAction("GoToNextFunction", Dynamic.DAction.DefaultDisabled.Disabled);
        public Dynamic.DFunction function_Content = new Dynamic.DFunction("Value Content Function", true);
        public Dynamic.DAction content_Exact = new Dynamic.DAction("IsFieldMatching", new KeyValuePair<string, object>("strParam", ""), true);
        public Dynamic.DAction content_Partial = new Dynamic.DAction("FieldContainsValue", "", true);
        public Dynamic.DAction content_RegEx = new Dynamic.DAction("IsPatternInField", "", true);
        public Dynamic.DAction content_GoToNextFunction = new Dynamic.DAction("GoToNextFunction");
        public Dynamic.DFunction function_Date = new Dynamic.DFunction("Date Function", true);
        public Dynamic.DAction date_Days = new Dynamic.DAction("IsFieldDateWithinXDays", 0, true);
        /// <summary>
        /// Defaults to a range from today to today: today's short date written twice, separated by
        /// a comma, in the culture that is current when the object is built.
        /// </summary>
        public Dynamic.DAction date_Range = new Dynamic.DAction("IsFieldDateWithinRange", string.Format("{0},{0}", DateTime.Today.Date.ToShortDateString()), true);
        public Dynamic.DAction date_Reformat = new Dynamic.DAction("IsFieldDateWithReformat", "", true);
        public Dynamic.DAction date_Simple = new Dynamic.DAction("IsFieldDate");
        public Dynamic.DAction date_UpToToday = new Dynamic.DAction("IsFieldDateUpToToday", Dynamic.DAction.DefaultDisabled.Disabled);
        public Dynamic.DAction date_GoToNextFunction = new Dynamic.DAction("GoToNextFunction");
        public Dynamic.DFunction function_Num = new Dynamic.DFunction("Currency and Numerics Function", true);
        /// <summary>
        /// Parameters are given by name: an empty Equation, DecimalDigits of 2 and PreserveStatus
        /// set to false.
        /// </summary>
        public Dynamic.DAction num_Calc = new Dynamic.DAction("CalculateFields", true, new Dictionary<string, object>() {{"Equation", ""}, {"DecimalDigits", 2}, {"PreserveStatus", false}});
        public Dynamic.DAction num_GreaterOrEqual = new Dynamic.DAction("IsFieldGreaterOrEqual", new KeyValuePair<string, object>("strParam", ""), true);
        public Dynamic.DAction num_IsCurrency = new Dynamic.DAction("IsFieldCurrency");
        public Dynamic.DAction num_LessOrEqual = new Dynamic.DAction("IsFieldLessOrEqual", new KeyValuePair<string, object>("strParam", ""), true);
        public Dynamic.DAction num_Percentage = new Dynamic.DAction("IsFieldPercentNumeric", 100, true);
        public Dynamic.DAction num_Sum = new Dynamic.DAction("SumFields", "", true);
        public Dynamic.DAction num_GoToNextFunction = new Dynamic.DAction("GoToNextFunction");
        public Dynamic.DFunction function_Lookup1 = new Dynamic.DFunction("Lookup Function", true);
        public Dynamic.DFunction function_Lookup2 = new Dynamic.DFunction("Lookup Function - Close Connection", true);
        public Dynamic.DAction lookup_Conn = new Dynamic.DAction("OpenConnection", new KeyValuePair<string, object>("strParam", "@APPVAR(*/lookupdb:cs)"), false);
        /// <summary>
        /// Parameters are given by name: an empty sStringIn and sPopulate set to false.
        /// </summary>
        public Dynamic.DAction lookup_SQL = new Dynamic.DAction("SmartSQL", true, new Dictionary<string, object>() { { "sStringIn", "" }, { "sPopulate", false } });
        public Dynamic.DAction lookup_GoToNextFunction = new Dynamic.DAction("GoToNextFunction");
        public Dynamic.DFunction function_ErrorMsg = new Dynamic.DFunction("Custom Error Function", true);
        public Dynamic.DAction custMsg_Error = new Dynamic.DAction("AddToErrorMsg", "", true);

        public ValidateProperties()
        {
            this.func_Cond_SkipEmpty.Enabled = false;
            // Each section's GoToNextFunction action gets its own OrdinalPosition, from 0 for the
            // common section up to 5 for lookup, following the order of the sections' functions.
            this.common_GoToNextFunction.OrdinalPosition = 0;
            this.length_GoToNextFunction.OrdinalPosition = 1;
            this.content_GoToNextFunction.OrdinalPosition = 2;
            this.date_GoToNextFunction.OrdinalPosition = 3;
            this.num_GoToNextFunction.OrdinalPosition = 4;
            this.lookup_GoToNextFunction.OrdinalPosition = 5;
        }

        public override string ToString()
        {
            // The opening tag carries the rule's Disabled value as string.Format renders it.
            string outerXml = string.Format("<r d='{0}'>", this.rule.Disabled);
            Type actionType = typeof(Dynamic.DAction);
            Type functionType = typeof(Dynamic.DFunction);
            // Only public instance fields are read; fields of any other type, including rule,
            // produce no output.
            FieldInfo[] fields = typeof(ValidateProperties).GetFields(BindingFlags.Public | BindingFlags.Instance);
            foreach (FieldInfo field in fields)
            {
                if (field.FieldType == actionType)
                {
                    Dynamic.DAction action = (Dynamic.DAction)field.GetValue(this);
                    // Each action's XML is appended right after the previous element, directly
                    // inside r, rather than nested in its function's element.
                    outerXml = outerXml + action.ToXML().OuterXml;
                }
                else if (field.FieldType == functionType)
                {
                    Dynamic.DFunction function = (Dynamic.DFunction)field.GetValue(this);
                    outerXml = outerXml + function.ToXML().OuterXml;
                }
            }
            outerXml = outerXml + "</r>";
            return outerXml;
        }
    }
}
