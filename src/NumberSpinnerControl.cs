namespace PropertiesManager
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    internal class NumberSpinnerControl : PropertyManagerControl
    {
        private TextBox numberTextBox;
        /// <summary>
        /// The default is kept as text, and up and down treat it as a long.
        /// </summary>
        private string defaultValue = "0";
        private TextBox defaultValueBox = new TextBox();

        public NumberSpinnerControl(Grid numberSpinner) : base(Application.Current.Windows[0].FindResource("defaultNumberName").ToString(), numberSpinner, false)
        {
            //Text Box Style
            Style textBoxStyle = (Style)this.resourceDictionary["TaskPane_TextBoxStyle"];
            //Set Height of numberSpinner
            numberSpinner.Height = 20;
            //Show Number Part of Spinner
            this.numberTextBox = new TextBox();
            // The box is enabled and disabled several times while being set up; only the last
            // setting, disabled, counts.
            this.numberTextBox.IsEnabled = false;
            this.numberTextBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.numberTextBox.Width = Double.NaN;
            this.numberTextBox.Margin = new Thickness(0, 0, 14, 0);
            this.numberTextBox.Style = textBoxStyle;
            this.numberTextBox.IsEnabled = true;
            // The key handler added next reads and writes defaultValueBox, not this box, so typing
            // here edits the properties grid value.
            this.numberTextBox.Text = defaultValue;

            //Allow for text input and format check
            this.numberTextBox.AddHandler(UIElement.PreviewKeyDownEvent, new System.Windows.Input.KeyEventHandler(this.updateDefault));

            //Up buttons
            Button upButton = (Button)this.resourceDictionary["upButton"];
            // The buttons are taken straight from the resource dictionary, so each control gets
            // the same stored instance unless the resource is marked as not shared.
            upButton.Name = "up";
            //Down Buttons
            Button downButton = (Button)this.resourceDictionary["downButton"];
            downButton.Name = "down";
            //Add Button Event Handlers
            upButton.AddHandler(Button.PreviewMouseDownEvent, new System.Windows.RoutedEventHandler(this.increment));
            downButton.AddHandler(Button.PreviewMouseDownEvent, new System.Windows.RoutedEventHandler(this.decrement));

            this.numberTextBox.IsEnabled = false;

            //Add Elements to numberSpinner
            numberSpinner.Children.Add(this.numberTextBox);
            numberSpinner.Children.Add(upButton);
            numberSpinner.Children.Add(downButton);

            //Set PropertyManagerControl type
            this.setControlType(ControlType.NumericCtrl);
        }

        //Gets the default value
        public string getDefault()
        {
            return this.defaultValue;
        }

        //Sets the default
        public void setDefault(string value)
        {
            this.defaultValue = value;
            this.numberTextBox.Text = value;
            this.defaultValueBox.Text = value;
        }

        //Updates the default when changes made to the combo box
        public void updateDefault(object sender, SelectionChangedEventArgs e)
        {
            // Throws if the sender is not a ComboBox or has nothing selected.
            this.setDefault((sender as ComboBox).SelectedValue.ToString());
        }

        //Updates the default number based on text input in the number box directly (only allow vaild input)
        public void updateDefault(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //New value of the label
            string newVal = this.defaultValueBox.Text;
            //Cursor position index
            int caret = this.defaultValueBox.CaretIndex;

            // Cursor, shift and Tab keys go through unchanged so the caret, selection and focus can move.
            if (e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Up && e.Key != Key.Down && e.Key != Key.RightShift && e.Key != Key.LeftShift && e.Key != Key.End && e.Key != Key.Home && e.Key != Key.Tab) //Ignore character movements action
            {
                //Clear the 0 when typing
                if (newVal.Equals("0"))
                {
                    newVal = "";
                    caret = 0;
                }

                // The names of the digit keys are scanned for a digit, so D5 and NumPad5 both give
                // '5'; other keys, such as "Back" or "F5", are only marked handled.
                string keyName = e.Key.ToString();
                int j = 0;
                for (; j < keyName.Length; j++)
                {
                    char key = keyName[j];

                    //Only allow numbers
                    if (!Char.IsNumber(key) || !((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)))
                    {
                        // Marking the key handled stops the text box from adding the raw key; this
                        // method writes the text itself.
                        e.Handled = true;
                    }
                    else
                    {
                        //Add selected characters to text box at cursor position
                        if (this.defaultValueBox.SelectedText.Length > 0)
                        {
                            // A digit typed over a selection replaces the selected text.
                            newVal = this.defaultValueBox.Text.Substring(0, this.defaultValueBox.SelectionStart) + key.ToString() + this.defaultValueBox.Text.Substring(this.defaultValueBox.SelectionStart + this.defaultValueBox.SelectionLength);
                        }
                        else
                        {
                            newVal = newVal.Insert(caret, key.ToString());
                        }
                        caret++;
                    }
                }
                //Check minuses (only accept minus for first character)
                if (e.Key == Key.Subtract && !newVal.StartsWith("-"))
                {
                    // Minus is put at the front wherever the caret is, once; a value that is
                    // already negative keeps its one minus.
                    newVal = "-" + newVal;
                    caret++;
                }

                //Backspace
                if (e.Key == Key.Back)
                {
                    //If Selected chars, delete them
                    if (this.defaultValueBox.SelectedText.Length > 0)
                    {
                        // Built from the box text rather than newVal, so a selection over a lone
                        // "0" still deletes correctly after the "0" was cleared above.
                        newVal =
                            this.defaultValueBox.Text.Substring(0, this.defaultValueBox.SelectionStart) +
                            this.defaultValueBox.Text.Substring(this.defaultValueBox.SelectionStart + this.defaultValueBox.SelectionLength);
                    }
                    else if (caret > 0) //Remove Char only if selection is not zero
                    {
                        newVal = newVal.Remove(caret - 1, 1);
                        caret--;
                    }
                }
                //Delete
                else if (e.Key == Key.Delete)
                {
                    //If Selected chars, delete them
                    if (this.defaultValueBox.SelectedText.Length > 0)
                    {
                        newVal =
                            this.defaultValueBox.Text.Substring(0, this.defaultValueBox.SelectionStart) +
                            this.defaultValueBox.Text.Substring(this.defaultValueBox.SelectionStart + this.defaultValueBox.SelectionLength);
                    }
                    else if (caret < newVal.Length) //Remove Char only if selection is not at the end
                    {
                        newVal = newVal.Remove(caret, 1);
                    }
                }

                //Check length of new value
                if (newVal.Length > 0)
                {
                    //set the new default
                    this.setDefault(newVal);
                }
                else //nothing left. set to zero
                {
                    // An empty box shows as empty while the stored default goes back to "0".
                    this.defaultValue = "0";
                    this.numberTextBox.Clear();
                    this.defaultValueBox.Text = "";
                }

                //Adjust cursor as default number box resets it to the end
                this.defaultValueBox.CaretIndex = caret;
            }
        }

        //Method called when up button is pressed
        public void increment(object sender, RoutedEventArgs e)
        {
            //Parse int: incremenet or default out of range errors
            try
            {
                // Text that is not a whole number, such as a date picked from the combo box, is
                // reset to "0" rather than stepped.
                this.defaultValue = checked(long.Parse(this.defaultValue) + 1).ToString();
            }
            catch (FormatException)
            {
                this.defaultValue = "0";
            }
            catch (OverflowException)
            {
                // At long.MaxValue the value is left unchanged after the message.
                MessageBox.Show(Application.Current.Windows[0].FindResource("numberTooLargeError").ToString(), Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
            }
            this.numberTextBox.Text = this.defaultValue;
            this.defaultValueBox.Text = this.defaultValue;
        }

        //Method called when down button is pressed
        public void decrement(object sender, RoutedEventArgs e)
        {
            //Parse int: decrement or default out of range errors
            try
            {
                this.defaultValue = checked(long.Parse(this.defaultValue) - 1).ToString();
            }
            catch (FormatException)
            {
                this.defaultValue = "0";
            }
            catch (OverflowException)
            {
                // At long.MinValue the value is left unchanged after the message.
                MessageBox.Show(Application.Current.Windows[0].FindResource("numberTooSmallError").ToString(), Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
            }
            this.numberTextBox.Text = this.defaultValue;
            this.defaultValueBox.Text = this.defaultValue;
        }

        //Sets up propertiesGrid for number spinner
        public override void createPropertiesGrid()
        {
            base.createPropertiesGrid();

            //Base container for panel
            Grid numberPanel = new Grid();

            //Value Label
            Label valueLabel = new Label();
            valueLabel.Style = this.defaultLabelStyle;
            valueLabel.Content = Application.Current.Windows[0].FindResource("valueLabel").ToString();
            valueLabel.Margin = new Thickness(0, 5, 0, 0);

            //Set Default Value
            this.defaultValueBox.Style = this.defaultTextBoxStyle;
            this.defaultValueBox.Text = this.getDefault();
            this.defaultValueBox.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            this.defaultValueBox.Margin = new Thickness(this.defaultIndent, 8, 0, 0);
            //Number checks
            this.defaultValueBox.AddHandler(UIElement.PreviewKeyDownEvent, new System.Windows.Input.KeyEventHandler(this.updateDefault));
            //Allow non-number stuff like dates
            this.defaultValueBox.AddHandler(ComboBox.SelectionChangedEvent, new SelectionChangedEventHandler(this.updateDefault));


            numberPanel.Children.Add(valueLabel);
            numberPanel.Children.Add(this.defaultValueBox);

            //Add to the propertiesGrid
            this.propertiesGrid.Children.Add(numberPanel);
        }
    }
}
