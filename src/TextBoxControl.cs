/*
 * Edits a text-type property, consisting of a disabled preview TextBox plus a properties panel
 * with a mode combo box (Text, Date, Yes/No) and a default-value combo box. Text changes in the
 * value box run through updateDefault into setDefault, which mirrors the text into the preview.
 * updateDefault also sets SWProp according to whether the value was chosen from the box's list.
 * setMode restyles the value box and normalizes or clears its text for the chosen mode.
 * defaultValueBox is assigned only in createPropertiesGrid, so setDefault, setMode and
 * updateDefault require that method to have run first.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;

namespace PropertiesManager
{
    class TextBoxControl : PropertyManagerControl
    {
        private string defaultValue;
        private ComboBox defaultValueBox;
        private int modeIndex;
        public bool SWProp;
        private bool valueListEnabled = true;
        private Style defaultDateTextBoxStyle;
        /// <summary>
        /// Display labels indexed by the TextBoxType values, read from the first window's resources
        /// when each instance is constructed.
        /// </summary>
        public string[] textBoxMode = {Application.Current.Windows[0].FindResource("textboxTypeText").ToString(),
                                       Application.Current.Windows[0].FindResource("textboxTypeDate").ToString(),
                                       Application.Current.Windows[0].FindResource("textboxTypeYN").ToString()};
        private ComboBox typeBox = new ComboBox();

        /// <summary>
        /// Mode values for setMode.
        /// </summary>
        public static class TextBoxType
        {
            public const int TEXT = 0;
            public const int DATE = 1;
            public const int YES_NO = 2;
        }

        /// <summary>
        /// The preview TextBox is disabled. Its TextChanged event also runs updateDefault, which
        /// reads defaultValueBox.
        /// </summary>
        public TextBoxControl(TextBox textBox) : base(Application.Current.Windows[0].FindResource("defaultTextboxName").ToString(), textBox, false)
        {
            TextBox control = this.control as TextBox;
            control.IsEnabled = false;
            defaultTextBoxStyle = (Style)resourceDictionary["TaskPane_TextBoxStyle"];
            defaultDateTextBoxStyle = (Style)resourceDictionary["Attribute_textboxlike_ComboBoxStyle"];
            control.Style = defaultTextBoxStyle;
            control.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(updateDefault));
                       
            setControlType(PropertyManagerControl.ControlType.TextBox);
        }

        public string getDefault()
        {
            return defaultValue;
        }

        public void setDefault(string newValue)
        {
            defaultValue = newValue;
            defaultValueBox.Text = newValue;
            (control as TextBox).Text = newValue;
        }

        /// <summary>
        /// SWProp follows the value box's selection: a selected index of 0 or more sets it, and
        /// typed text with no selection clears it. The value box text is then copied into the
        /// default.
        /// </summary>
        public void updateDefault(object sender, TextChangedEventArgs e)
        {
            if(defaultValueBox.SelectedIndex >= 0)
            {
                SWProp = true;
            }
            else
            {
                SWProp = false;
            }
            setDefault(defaultValueBox.Text);
        }

        /// <summary>
        /// In Yes/No mode every key is marked handled, so only Y, N, Backspace and Delete change
        /// the box, to "Yes", "No" or empty. Other modes leave typing untouched.
        /// </summary>
        public void yesNoTyping(object sender, KeyEventArgs e)
        {
            if (modeIndex == TextBoxType.YES_NO)
            {
                if (e.Key == Key.Y)
                {
                    defaultValueBox.Text = "Yes";
                }
                else if (e.Key == Key.N)
                {
                    defaultValueBox.Text = "No";
                }
                else if (e.Key == Key.Back || e.Key == Key.Delete)
                {
                    defaultValueBox.Text = "";
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Matching is case-insensitive: "y" or "YES" become "Yes", "n" or "no" become "No", and
        /// anything else is cleared.
        /// </summary>
        public void setYesNoDefualt()
        {
            if (defaultValueBox.Text.ToLower().Equals("y") || defaultValueBox.Text.ToLower().Equals("yes"))
            {
                defaultValueBox.Text = "Yes";
            }
            else if (defaultValueBox.Text.ToLower().Equals("n") || defaultValueBox.Text.ToLower().Equals("no"))
            {
                defaultValueBox.Text = "No";
            }
            else
            {
                defaultValueBox.Text = "";
            }
        }

        public int getMode()
        {
            return modeIndex;
        }

        /// <summary>
        /// Date mode clears a value picked from the list, along with any bracketed text such as
        /// "[X]". Text mode restores the drop-down style only while the value list is enabled.
        /// Yes/No mode normalizes the current text. An index outside 0 to 2 changes only modeIndex
        /// and the type box selection.
        /// </summary>
        public void setMode(int newMode)
        {
            modeIndex = newMode;
            typeBox.SelectedIndex = modeIndex;
            switch (modeIndex)
            {
                case TextBoxType.TEXT:
                    if (valueListEnabled)
                    {
                        defaultValueBox.Style = defaultComboBoxStyle;
                        
                    }
                    break;
                case TextBoxType.DATE:
                    if(defaultValueBox.SelectedIndex >= 0)
                    {
                        setDefault("");
                        SWProp = false;
                    }
                    defaultValueBox.Style = defaultDateTextBoxStyle;
                    if (defaultValueBox.Text.StartsWith("[") && defaultValueBox.Text.EndsWith("]"))
                    {
                        defaultValueBox.Text = "";
                    }
                    break;
                case TextBoxType.YES_NO:
                    defaultValueBox.Style = defaultDateTextBoxStyle;
                    setYesNoDefualt();
                    break;
            }
        }
        
        public void updateTypeIndex(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = (sender as ComboBox).SelectedIndex;
            setMode(selectedIndex);
        }

        /// <summary>
        /// The drop-down style is applied immediately only in Text mode. In other modes the flag
        /// lets a later switch to Text restore it.
        /// </summary>
        public void enableValueDropDown()
        {
            if (getMode() == TextBoxType.TEXT)
            {
                defaultValueBox.Style = defaultComboBoxStyle;
            }                
            valueListEnabled = true;            
        }

        /// <summary>
        /// Clears a default that was picked from the list, and shows the plain style whatever the
        /// current mode.
        /// </summary>
        public void disableValueDropDown()
        {
            valueListEnabled = false;
            if (defaultValueBox.SelectedIndex >= 0)
            {
                setDefault("");
                SWProp = false;
            }
            defaultValueBox.Style = defaultDateTextBoxStyle;
        }

        public override void createPropertiesGrid()
        {           
            base.createPropertiesGrid();

            Grid typeGrid = new Grid();

            Label typeLabel = new Label();
            typeLabel.Style = this.defaultLabelStyle;
            typeLabel.Content = Application.Current.Windows[0].FindResource("typeLabel").ToString();
            typeLabel.HorizontalAlignment = HorizontalAlignment.Left;
            typeLabel.VerticalAlignment = VerticalAlignment.Top;
            typeLabel.Height = 25;
            typeLabel.Margin = new Thickness(0, 5, 0, 0);



            typeBox.VerticalAlignment = VerticalAlignment.Top;
            typeBox.Style = this.defaultComboBoxStyle;
            typeBox.ItemContainerStyle = this.defaultComboBoxItemStyle;
            typeBox.Margin = new Thickness(defaultIndent, 8, 0, 0);

            foreach (string modeType in textBoxMode)
            {
                typeBox.Items.Add(modeType);
            }
            // The selection is set before the handler is attached, so building the grid does not
            // call setMode.
            typeBox.SelectedIndex = modeIndex;
            typeBox.AddHandler(ComboBox.SelectionChangedEvent, new SelectionChangedEventHandler(updateTypeIndex));
            typeGrid.Children.Add(typeLabel);
            typeGrid.Children.Add(typeBox);



            Label valueLabel = new Label();
            valueLabel.Style = this.defaultLabelStyle;
            valueLabel.Content = Application.Current.Windows[0].FindResource("valueLabel").ToString();
            // The top margins place the value row below the type row within the same grid.
            valueLabel.Margin = new Thickness(0, 34, 0, 0);

            defaultValueBox = getValueListControl();
            defaultValueBox.VerticalAlignment = VerticalAlignment.Top;

            defaultValueBox.Margin = new Thickness(defaultIndent, 37, 0, 0);
            defaultValueBox.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(updateDefault));
            // PreviewKeyDown lets yesNoTyping intercept keys before the editable combo box
            // processes them.
            defaultValueBox.AddHandler(ComboBox.PreviewKeyDownEvent, new KeyEventHandler(yesNoTyping));

            typeGrid.Children.Add(valueLabel);
            typeGrid.Children.Add(defaultValueBox);

            propertiesGrid.Children.Add(typeGrid);

        }
    }
}
