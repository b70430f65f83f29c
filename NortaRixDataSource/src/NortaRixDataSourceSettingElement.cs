/*
 * Describes the settings a data source shows in a UI. Each element has a fixed label and a list of
 * controls. Each control has a name, text, kind, checked state, size and rules for empty values.
 */
using System;
using System.Collections.Generic;
using static NortaRix.NortaRixDataSourceSettingControl;

namespace NortaRix
{
    public class NortaRixDataSourceSettingElement
    {

        public NortaRixDataSourceSettingElement(string label)
        {
            Label = label;
        }

        public string Label { get; private set; }
        /// <summary>
        /// Not initialized here, so it stays null until assigned.
        /// </summary>
        public List<NortaRixDataSourceSettingControl> controlList { get; set; }
    }
    public class NortaRixDataSourceSettingControl
    {
        public enum NortaRixDataSourceSettingControlType
        {
            CheckBox, RadioButton, Combobox, TextBlock, TextBox, Bool
        }

        public NortaRixDataSourceSettingControl(string name, string text, NortaRixDataSourceSettingControlType type)
        {
            Name = name;
            Text = text;
            Type = type;
        }

        public string Name { get; set; }
        public string Text { get; set; }
        public NortaRixDataSourceSettingControlType Type { get; set; }
        public bool IsChecked { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool AllowEmpty { get; set; }
        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public string TipIfEmpty { get; set; } = "";
    }
}
