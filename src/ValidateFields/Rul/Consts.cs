/*
 * Holds constants shared by the rule UI: hierarchy level numbers, setting names, display limits
 * and the lists offered for decimal precision and date reformatting. The date reformat list pairs
 * each caret-delimited format code with display text and a tooltip taken from resource strings,
 * and is built once on first access.
 */
using System;
using System.Collections.Generic;

namespace ValidateFields.Rul
{
    public class Consts
    {
        /// <summary>
        /// Levels numbered from batch at 0 down to field at 3.
        /// </summary>
        public const int DCO_BATCH = 0;
        public const int DCO_DOCUMENT = 1;
        public const int DCO_PAGE = 2;
        public const int DCO_FIELD = 3;

        public const string DCOMAP_OPEN = "dcomap.open";

        public const string SAVED_CONFIG_FIELD_SETTING_NAME = "XML";
        // Note that this is the setting name for what is XML Track actually
        // calls a "setting".  This name has nothing to do with the C#
        // class Setting.  Sorry for any confusion.  (This setting is actually
        // sometimes called a "field" in XML Track.)
        public const string SAVED_CONFIG_PAGE_SETTING_NAME = "PageTypes";
        public const int NUM_DISPLAYED_CALC_FIELD_TYPES = 10;
        public const string SPACE = " ";
        public const string UI_MULTI_EXPAND_CONFIG_SETTING_NAME = "UI_ExpandMulti";
        public const string CULTURE_INFO_SETTING = "Locale";

        public const string DATE_TODAY = "TODAY";
        
        public const string DEBUG_FLAG_FILENAME = "ValidateFieldsDebugFlag.IBM";
        public const int MAX_SELECTED_FIELD_DISPLAY_LENGTH = 95;

        /// <summary>
        /// Holds a format code in ActualValue alongside the text shown for it and its tooltip; the
        /// parameterless constructor leaves all three null.
        /// </summary>
        public class DateReformatItem
        {
            private string _actualVal;
            private string _displayVal;
            private string _toolTip;

            public DateReformatItem() { }

            public DateReformatItem(string actualVal, string displayVal, string toolTip)
            {
                _actualVal = actualVal;
                _displayVal = displayVal;
                _toolTip = toolTip;
            }

            public string ActualValue
            {
                get { return _actualVal; }
                set { _actualVal = value; }
            }

            public string DisplayValue
            {
                get { return _displayVal; }
                set { _displayVal = value; }
            }

            public string ToolTipText
            {
                get { return _toolTip; }
                set { _toolTip = value; }
            }
        }

        public const string NUM_EMPTY_CONV_VALUE = "-1";
        /// <summary>
        /// Offers precisions 0 through 9.
        /// </summary>
        public static List<int> LIST_DECIMAL_PRECISION = new List<int>{ 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };

        /// <summary>
        /// 18 codes: three day, month and year patterns followed by single-letter .NET standard
        /// date and time format specifiers.
        /// </summary>
        private const string DATE_REFORMATS = "dd.mm.yyyy^mm.dd.yyyy^yyyy.mm.dd^d^D^f^F^g^G^M^O^R^s^t^T^u^U^Y";
        private static List<DateReformatItem> _dateFormats;
        public static List<DateReformatItem> LIST_DATE_REFORMAT
        {
            get
            {
                // The list is built once and cached, so every later call returns the same instance
                // and any change a caller makes to it persists.
                if (_dateFormats != null)
                    return _dateFormats;

                // Split the delimited dates value
                string[] dateItems = DATE_REFORMATS.Split('^');

                // Split the delimited display NTs value
                string[] displayItems = Properties.Resources.dateReformatCmbOptionsContent
                   .Trim().Split('^');

                // Split the delimited toolTip values 
                string[] toolTipItems = Properties.Resources.dateReformatCmbOptionsToolTip
                    .Trim().Split('^');

                _dateFormats = new List<DateReformatItem>();
                // The number of format codes sets the length; missing or blank display and tooltip
                // entries become empty strings, so if the display resource held only 10 items,
                // entries 10 through 17 would get "" as display text.
                for (var i = 0; i < dateItems.Length; ++i)
                {
                    _dateFormats.Add(new DateReformatItem(
                        dateItems[i],
                        i < displayItems.Length && !string.IsNullOrWhiteSpace(displayItems[i]) ?
                            displayItems[i] : "",
                        i < toolTipItems.Length && !string.IsNullOrWhiteSpace(toolTipItems[i]) ?
                            toolTipItems[i] : ""
                    ));
                }

                return _dateFormats;
            }
        }

        public const string SKIP_PROPERTIES_PREFIX = "Misc_";
    }
}
