/*
 * Builds and drives the property editor for a checkbox field. It holds a disabled preview
 * checkbox, a default-state combo box, two text boxes with the values for the checked and
 * unchecked states, and two list boxes that name other controls tied to each state. Edits from the
 * combo box and the text boxes go into the fields, then out to containerCtrl so its children
 * refresh. Each visibility list stays paired with its list box. currentSelectingBox, set by a
 * mouse press or by setVisibleByCheckedState, decides which pair the add, remove and Delete-key
 * actions touch. Each list box row is the text "label (name)", and removal by row text parses the
 * name back out of it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Input;

namespace PropertiesManager
{
    class CheckBoxControl : PropertyManagerControl
    {
        /// <summary>
        /// Offers two ItemData entries, id 0 for unchecked and id 1 for checked, in that order, so
        /// the selected index equals the id.
        /// </summary>
        ComboBox defaultValueBox = new ComboBox();
        /// <summary>
        /// The default state; setDefault keeps it, the preview checkbox and defaultValueBox in
        /// step.
        /// </summary>
        bool defaultValue;
        /// <summary>
        /// These two stay null until a value is set, which lets createPropertiesGrid tell a first
        /// build, which gets the localized defaults, from a rebuild, which keeps the stored text.
        /// </summary>
        String checkedValue;
        String uncheckedValue;
        /// <summary>
        /// These boxes outlive grid rebuilds, and the advanced-options headers bind their labels to
        /// each box's Text.
        /// </summary>
        TextBox checkedText = new TextBox();
        TextBox uncheckedText = new TextBox();

        /// <summary>
        /// Both grids are reused on every rebuild, so createPropertiesGrid empties them before
        /// adding children.
        /// </summary>
        Grid middleGrid = new Grid();
        Grid stateGrid = new Grid();

        StackPanel visibilityGrid = new StackPanel();
        /// <summary>
        /// Each list is paired with the ListBox on the next line, which shows one "label (name)"
        /// row per entry.
        /// </summary>
        List<PropertyManagerControl> checkedVisibleElements = new List<PropertyManagerControl>();
        ListBox checkedVisibleBox = new ListBox();
        List<PropertyManagerControl> uncheckedVisibleElements = new List<PropertyManagerControl>();
        ListBox uncheckedVisibleBox = new ListBox();

        /// <summary>
        /// Passes the localized default name to the base, then puts the label inside the checkbox
        /// as a wrapping TextBlock with automatic height. The checkbox is disabled, so clicks never
        /// change it, and its state comes only from setDefault.
        /// </summary>
        public CheckBoxControl(CheckBox checkBox)
            : base(Application.Current.Windows[0].FindResource("defaultCheckboxName").ToString(), checkBox)
        {
            TextBlock labelTB = new TextBlock();
            labelTB.TextWrapping = TextWrapping.Wrap;
            labelTB.Text = getLabel();
            (control as CheckBox).Content = labelTB;
            (control as CheckBox).Height = Double.NaN;
            (control as CheckBox).IsEnabled = false;
            (control as CheckBox).Style = defaultCheckBoxControlStyle;

            // The label text already shows inside the checkbox, so the base label is hidden.
            label.Visibility = Visibility.Collapsed;
            setControlType(ControlType.CheckBox);

            createVisibilityPropertiesGrid();
        }

        public bool getDefault()
        {
            return defaultValue;
        }

        /// <summary>
        /// Setting SelectedIndex raises SelectionChanged, which calls updateDefault and so
        /// setDefault again with the same value. The index is then already correct, so the round
        /// trip stops there.
        /// </summary>
        public void setDefault(bool value)
        {
            defaultValue = value;
            (control as CheckBox).IsChecked = value;
            defaultValueBox.SelectedIndex = (value == true) ? 1 : 0;
        }

        /// <summary>
        /// Runs whenever the default combo box selection changes. That includes the Items.Clear and
        /// SelectedIndex calls inside createPropertiesGrid, which reselect the stored default.
        /// </summary>
        public void updateDefault(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 means nothing is selected, as right after Items.Clear, and the stored
            // default is left unchanged.
            if(defaultValueBox.SelectedIndex != -1)
            {
                // ItemId 1 is the checked entry, so a match means the default is true.
                setDefault(((ItemData)defaultValueBox.SelectedItem).ItemId == 1);
            }

            // With no container there are no children to refresh.
            if(containerCtrl != null)
            {
                containerCtrl.updateChildrenTaskPaneComboBoxesUsingExistingData(this);
            }
        }

        /// <summary>
        /// Reads the text boxes rather than checkedValue and uncheckedValue; setCheckedValue and
        /// updateStates keep the two equal. Example: a default of true with checked text "Yes"
        /// returns "Yes".
        /// </summary>
        public override String getSelectedItem()
        {
            return getDefault() == true ? checkedText.Text : uncheckedText.Text;
        }

        /// <summary>
        /// Appends the checked text and then the unchecked text after the base items, so these two
        /// state values are always the last two entries.
        /// </summary>
        public override List<String> getListOfItemsInControl()
        {
            List<String> listOfItems = base.getListOfItemsInControl();
            listOfItems.Add(checkedText.Text);
            listOfItems.Add(uncheckedText.Text);
            return listOfItems;
        }

        /// <summary>
        /// The visibility section is rebuilt and appended after the base rebuild has run.
        /// </summary>
        public override void recreateHeaderGrids()
        {
            base.recreateHeaderGrids();
            createVisibilityPropertiesGrid();
        }

        /// <summary>
        /// Expects sender to be the label TextBox. The preview shows the label through the
        /// TextBlock set in the constructor, so that block is updated directly. "Label" is the same
        /// name that dependant_PropertyChanged reacts to.
        /// </summary>
        public override void updateLabel(Object sender, TextChangedEventArgs e)
        {
            TextBox t = sender as TextBox;
            setLabel(t.Text);
            TextBlock tb = (control as CheckBox).Content as TextBlock;
            tb.Text = t.Text;
            Notify("Label");
        }

        public String getCheckedValue()
        {
            return checkedValue;
        }

        public String getUncheckedValue()
        {
            return uncheckedValue;
        }

        /// <summary>
        /// Writes the field and the box together so that readers of either one see the same value.
        /// </summary>
        public void setCheckedValue(String newValue)
        {
            checkedValue = newValue;
            checkedText.Text = newValue;
        }

        public void setUncheckedValue(String newValue)
        {
            uncheckedValue = newValue;
            uncheckedText.Text = newValue;
        }

        /// <summary>
        /// Shared TextChanged handler for both state boxes; the sender's identity decides which
        /// value is stored. After either change the container rebuilds its children's panel data,
        /// so they see the new state value.
        /// </summary>
        public void updateStates(object sender, TextChangedEventArgs e)
        {
            TextBox t = sender as TextBox;
            if (t == checkedText)
            {
                setCheckedValue(t.Text);
            }
            else if (t == uncheckedText)
            {
                setUncheckedValue(t.Text);
            }

            if (containerCtrl != null)
            {
                containerCtrl.recreateChildrenControlPanelData(this, true);
            }
        }

        public override void createPropertiesGrid()
        {
            // Clearing the reused grids first stops a rebuild from stacking a second copy of every
            // child.
            middleGrid.Children.Clear();
            stateGrid.Children.Clear();
            stateGrid.ColumnDefinitions.Clear();
            stateGrid.RowDefinitions.Clear();

            base.createPropertiesGrid();

            Label defaultLabel = new Label();
            defaultLabel.Style = defaultLabelStyle;
            defaultLabel.Content = Application.Current.Windows[0].FindResource("defaultLabel").ToString();
            defaultLabel.Margin = new Thickness(0, 5, 0, 0);

            defaultValueBox.Items.Clear();
            // Item order matters: index 0 holds id 0 (unchecked) and index 1 holds id 1 (checked),
            // which matches the index mapping in setDefault.
            defaultValueBox.Items.Add(new ItemData(0, Application.Current.Windows[0].FindResource("uncheckedText").ToString()));
            defaultValueBox.Items.Add(new ItemData(1, Application.Current.Windows[0].FindResource("checkedText").ToString()));
            defaultValueBox.SelectedIndex = (defaultValue == true) ? 1 : 0;
            defaultValueBox.VerticalAlignment = VerticalAlignment.Top;
            defaultValueBox.Margin = new Thickness(defaultIndent, 8, 0, 0);
            defaultValueBox.AddHandler(Selector.SelectionChangedEvent,
                new SelectionChangedEventHandler(updateDefault));
            defaultValueBox.Style = defaultComboBoxStyle;
            defaultValueBox.ItemContainerStyle = defaultComboBoxItemStyle;

            // middleGrid has no rows or columns, so the label, the combo box and stateGrid share
            // one cell; top margins of 5, 8 and 36 stack them vertically.
            middleGrid.Children.Add(defaultLabel);
            middleGrid.Children.Add(defaultValueBox);

            // Column 0 is 38 wide for the state icon and column 1 takes the rest for the value
            // box; row 0 holds the headers, row 1 the checked state and row 2 the unchecked state.
            ColumnDefinition c1 = new ColumnDefinition();
            c1.Width = new GridLength(38);

            ColumnDefinition c2 = new ColumnDefinition();
            stateGrid.ColumnDefinitions.Add(c1);
            stateGrid.ColumnDefinitions.Add(c2);
            
            RowDefinition r1 = new RowDefinition();
            stateGrid.RowDefinitions.Add(r1);
            RowDefinition r2 = new RowDefinition();
            stateGrid.RowDefinitions.Add(r2);
            RowDefinition r3 = new RowDefinition();
            stateGrid.RowDefinitions.Add(r3);

            stateGrid.VerticalAlignment = VerticalAlignment.Top;

            Label stateLabel = new Label();
            Label valueLabel = new Label();
            
            stateLabel.Style = defaultLabelStyle;
            stateLabel.Content = Application.Current.Windows[0].FindResource("stateLabel").ToString();
            Grid.SetRow(stateLabel, 0);
            Grid.SetColumn(stateLabel, 0);
            
            valueLabel.Style = defaultLabelStyle;
            valueLabel.Content = Application.Current.Windows[0].FindResource("checkboxValueLabel").ToString();
            Grid.SetRow(valueLabel, 0);
            Grid.SetColumn(valueLabel, 1);

            //Checked row of state grid.
            Image imgTrue = new Image();
            imgTrue.Stretch = Stretch.None;
            BitmapImage bmpTrue = new BitmapImage(new Uri("images\\AppToolCheck.png", UriKind.Relative));
            imgTrue.Source = bmpTrue;
            imgTrue.HorizontalAlignment = HorizontalAlignment.Left;
            imgTrue.VerticalAlignment = VerticalAlignment.Center;
            imgTrue.Margin = new Thickness(10, 0.5, 0, 0);
            Grid.SetRow(imgTrue, 1);
            Grid.SetColumn(imgTrue, 0);

            // A NaN width lets the box size itself to its column.
            checkedText.Width = Double.NaN;
            checkedText.AddHandler(TextBox.TextChangedEvent,
                new TextChangedEventHandler(this.updateStates));
            checkedText.Style = defaultTextBoxStyle;
            checkedText.Margin = new Thickness(0, 0.5, 0, 0);
            // The stored checked value is kept on a rebuild; only the first build shows the
            // localized default.
            checkedText.Text = (checkedValue != null) ? checkedValue : Application.Current.Windows[0].FindResource("checkedText").ToString();
            Grid.SetRow(checkedText, 1);
            Grid.SetColumn(checkedText, 1);            

            //Unchecked row of state grid.
            Image imgFalse = new Image();
            imgFalse.Stretch = Stretch.None;
            BitmapImage bmpFalse = new BitmapImage(new Uri("images\\AppToolunCheck.png", UriKind.Relative));
            imgFalse.Source = bmpFalse;
            imgFalse.HorizontalAlignment = HorizontalAlignment.Left;
            imgFalse.VerticalAlignment = VerticalAlignment.Center;
            imgFalse.Margin = new Thickness(10, 10, 0, 0);
            Grid.SetRow(imgFalse, 2);
            Grid.SetColumn(imgFalse, 0);

            uncheckedText.Width = Double.NaN;
            uncheckedText.AddHandler(TextBox.TextChangedEvent,
                new TextChangedEventHandler(this.updateStates));
            uncheckedText.Style = defaultTextBoxStyle;
            uncheckedText.Margin = new Thickness(0, 10, 0, 0);
            // Same as above for the unchecked value.
            uncheckedText.Text = (uncheckedValue != null) ? uncheckedValue : Application.Current.Windows[0].FindResource("uncheckedText").ToString();
            Grid.SetRow(uncheckedText, 2);
            Grid.SetColumn(uncheckedText, 1);
            
            stateGrid.Children.Add(stateLabel);
            stateGrid.Children.Add(valueLabel);
            stateGrid.Children.Add(imgTrue);
            stateGrid.Children.Add(checkedText);
            stateGrid.Children.Add(imgFalse);
            stateGrid.Children.Add(uncheckedText);
            
            stateGrid.Margin = new Thickness(0, 36, 0, 0);
            middleGrid.Children.Add(stateGrid);

            // middleGrid is added after whatever base.createPropertiesGrid placed in
            // propertiesGrid.
            propertiesGrid.Children.Add(middleGrid);
        }

        /**
         * Visibility methods
         */
        public List<PropertyManagerControl> getCheckVisibleList()
        {
            return checkedVisibleElements;
        }

        public List<PropertyManagerControl> getUncheckedVisibleList()
        {
            return uncheckedVisibleElements;
        }

        /// <summary>
        /// Any box other than checkedVisibleBox, including no box chosen yet, maps to the unchecked
        /// list.
        /// </summary>
        public override List<PropertyManagerControl> getCurrentVisibilityList()
        {
            if (currentSelectingBox == checkedVisibleBox)
            {
                return checkedVisibleElements;
            }
            else
            {
                return uncheckedVisibleElements;
            }
        }

        /// <summary>
        /// Undoes the glow and yellow border that selectVisible puts on the current box.
        /// </summary>
        public override void clearVisibilityHighlight()
        {
            currentSelectingBox.BitmapEffect = null;
            currentSelectingBox.BorderBrush = defaultListBoxBorderBrush;
        }

        /// <summary>
        /// Works as a toggle on the list of the current box: a control not yet listed is added
        /// along with a "label (name)" row, and one already listed is removed. Picking this control
        /// itself adds nothing and only sends the VisiblitySelection notice.
        /// </summary>
        public override void addDependant(PropertyManagerControl newDependant)
        {
            List<PropertyManagerControl> elementsList;
            if (currentSelectingBox == checkedVisibleBox)
            {
                elementsList = checkedVisibleElements;
            }
            else 
            {
                elementsList = uncheckedVisibleElements;
            }

            if (this != newDependant)
            {
                if (!elementsList.Contains(newDependant))
                {
                    elementsList.Add(newDependant);
                    currentSelectingBox.Items.Add(newDependant.getLabel() + " (" + newDependant.getName() + ")");
                    // Subscribing lets the lists react when the dependant is deleted or renamed.
                    // removeDependant unsubscribes it again.
                    newDependant.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(dependant_PropertyChanged);
                }
                else
                {
                    removeDependant(newDependant);
                }
            }
            else
            {
                Notify("VisiblitySelection");
            }
        }

        /// <summary>
        /// The list comes from currentSelectingBox, so callers set that box first. Unsubscribing
        /// with a new delegate works because delegates compare equal by target and method. The row
        /// is found by rebuilding its text, so the label and name must match those in the row.
        /// </summary>
        public override void removeDependant(PropertyManagerControl removeDependant)
        {
            List<PropertyManagerControl> elementsList;
            if (currentSelectingBox == checkedVisibleBox)
            {
                elementsList = checkedVisibleElements;
            }
            else
            {
                elementsList = uncheckedVisibleElements;
            }

            elementsList.Remove(removeDependant);
            removeDependant.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(dependant_PropertyChanged);
            currentSelectingBox.Items.Remove(removeDependant.getLabel() + " (" + removeDependant.getName() + ")");
            Notify("VisiblitySelection");
        }

        /// <summary>
        /// Takes a row's text from a list box and removes the dependant with that name from the
        /// current list.
        /// </summary>
        public void removeDependantByName(String dependant)
        {
            List<PropertyManagerControl> elementsList;
            if (currentSelectingBox == checkedVisibleBox)
            {
                elementsList = checkedVisibleElements;
            }
            else
            {
                elementsList = uncheckedVisibleElements;
            }

            PropertyManagerControl deletedDependant = null;
            //Get the name from the string "name (id)"
            // The name starts after the last " (", so a label such as "Width (mm)" is skipped.
            String name = dependant.Substring(dependant.LastIndexOf(" (") + 2,
                (dependant.LastIndexOf(")") - dependant.LastIndexOf(" (")- 2));

            // If several entries share the name, each one is unselected but only the last one
            // found is removed.
            foreach (PropertyManagerControl current in elementsList)
            {
                if (current.getName().Equals(name))
                {
                    current.unselect();
                    deletedDependant = current;
                }
            }

            if (deletedDependant != null)
            {
                removeDependant(deletedDependant);
            }
        }

        /// <summary>
        /// Subscribed once per dependant in addDependant. "Deleted" removes the control from both
        /// lists, whichever box is current. "Name" and "Label" rebuild every row, because the row
        /// text contains both.
        /// </summary>
        public override void dependant_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PropertyManagerControl control = sender as PropertyManagerControl;
            switch (e.PropertyName)
            {
                case "Deleted":

                    //Remove it from list and from rows in the dependant boxes. 
                    if (checkedVisibleElements.Contains(control))
                    {
                        checkedVisibleElements.Remove(control);
                        checkedVisibleBox.Items.Remove(control.getLabel() + " (" + control.getName() + ")");
                    }

                    if (uncheckedVisibleElements.Contains(control))
                    {
                        uncheckedVisibleElements.Remove(control);
                        uncheckedVisibleBox.Items.Remove(control.getLabel() + " (" + control.getName() + ")");
                    }
                    break;

                case "Name":
                    updateDependants();
                    break;

                case "Label":
                    updateDependants();
                    break;
            }
        }

        /// <summary>
        /// Regenerates every row from the lists, so the row text follows renamed or relabelled
        /// controls.
        /// </summary>
        public override void updateDependants()
        {
            checkedVisibleBox.Items.Clear();
            foreach (PropertyManagerControl current in checkedVisibleElements)
            {
                checkedVisibleBox.Items.Add(current.getLabel() + " (" + current.getName() + ")");
            }

            uncheckedVisibleBox.Items.Clear();
            foreach (PropertyManagerControl current in uncheckedVisibleElements)
            {
                uncheckedVisibleBox.Items.Add(current.getLabel() + " (" + current.getName() + ")");
            }
        }

        /// <summary>
        /// Chooses the target box without the highlight that selectVisible adds.
        /// </summary>
        public void setVisibleByCheckedState(bool checkedState)
        {
            if (checkedState)
            {
                currentSelectingBox = checkedVisibleBox;
            }
            else
            {
                currentSelectingBox = uncheckedVisibleBox;
            }
        }

        /// <summary>
        /// Runs on PreviewMouseDown, before the box handles the click. It first clears the
        /// highlight on the previous current box, then makes the clicked box current and marks it
        /// with a yellow glow and border.
        /// </summary>
        public void selectVisible(Object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBox)
            {
                clearVisibilityHighlight();

                //Set the selecting box to the clicks box. 
                currentSelectingBox = sender as ListBox;

                //Setup the glow on the box to show it was selected. 
                OuterGlowBitmapEffect glow = new OuterGlowBitmapEffect();
                glow.GlowSize = 5;
                glow.GlowColor = System.Windows.Media.Colors.Yellow;
                glow.Opacity = .4;
                currentSelectingBox.BitmapEffect = glow;
                currentSelectingBox.BorderBrush = System.Windows.Media.Brushes.Yellow;
                setVisibilitySelecting(true);
            }
        }

        /// <summary>
        /// Delete removes the selected rows, or every row when none is selected, always from
        /// currentSelectingBox. Each removal takes a row out of Items and SelectedItems, so the
        /// loops walk from the end to keep the remaining indices valid. Every key that reaches here
        /// is marked handled, not only Delete.
        /// </summary>
        public override void visibilityKeyboardCommands(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (currentSelectingBox.SelectedItems.Count > 0)
                {
                    for (int i = (currentSelectingBox.SelectedItems.Count - 1); i >= 0; i--)
                    {
                        String removal = currentSelectingBox.SelectedItems[i].ToString();
                        removeDependantByName(removal);
                    }
                }
                else
                {
                    for (int i = (currentSelectingBox.Items.Count - 1); i >= 0; i--)
                    {
                        String removal = currentSelectingBox.Items[i].ToString();
                        removeDependantByName(removal);
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds the advanced-options section: a title, a caption, then for each state a header
        /// row with the icon and that state's value, above the state's list box.
        /// </summary>
        public void createVisibilityPropertiesGrid()
        {
            visibilityGrid.Children.Clear();

            TextBlock titleLbl = new TextBlock();
            titleLbl.Text = Application.Current.Windows[0].FindResource("advancedOptionsTitle").ToString();
            Color tabColor = (Color)ColorConverter.ConvertFromString("#FF006497");
            titleLbl.Foreground = new SolidColorBrush(tabColor);
            titleLbl.Margin = new Thickness(0,10, 0, 5);

            visibilityGrid.Children.Add(titleLbl);

            TextBlock instr1TB = new TextBlock();
            instr1TB.Style = defaultTextBlockStyleWrap;
            instr1TB.Text = Application.Current.Windows[0].FindResource("advancedOptionsCheckboxCaption").ToString();
            instr1TB.Margin = new Thickness(0, 5, 0, 0);
            visibilityGrid.Children.Add(instr1TB);

            Grid checkedLabelPartGrid = new Grid();
            ColumnDefinition iconColumn = new ColumnDefinition();
            iconColumn.Width = new GridLength(24);
            ColumnDefinition valueColumn = new ColumnDefinition();               
            checkedLabelPartGrid.ColumnDefinitions.Add(iconColumn);
            checkedLabelPartGrid.ColumnDefinitions.Add(valueColumn);

            checkedLabelPartGrid.VerticalAlignment = VerticalAlignment.Top;
            checkedLabelPartGrid.Margin = new Thickness(0, 4.5, 0, 0);
            

            Image imgTrue = new Image();
            imgTrue.Stretch = Stretch.None;
            BitmapImage bmpTrue = new BitmapImage(new Uri("images\\AppToolCheck.png", UriKind.Relative));
            imgTrue.Source = bmpTrue;
            imgTrue.HorizontalAlignment = HorizontalAlignment.Left;
            imgTrue.VerticalAlignment = VerticalAlignment.Top;
            imgTrue.Margin = new Thickness(10, 5, 0, 0);
            Grid.SetColumn(imgTrue, 0);

            Label valueText = new Label();
            valueText.Style = defaultLabelStyle;
            // Binding to checkedText.Text keeps this header showing the current checked value
            // while the user types.
            Binding titleBinding = new Binding("Text");
            titleBinding.Source = checkedText;
            valueText.SetBinding(ContentControl.ContentProperty, titleBinding);
            Grid.SetColumn(valueText, 1);

            checkedLabelPartGrid.Children.Add(imgTrue);
            checkedLabelPartGrid.Children.Add(valueText);

            checkedVisibleBox.Height = 105;
            // Multiple selection lets a single Delete press remove several rows.
            checkedVisibleBox.SelectionMode = SelectionMode.Multiple;
            checkedVisibleBox.Margin = new Thickness(10, 5, 0, 0);
            // PreviewMouseDown makes this box current, and KeyDown sends Delete to the shared
            // handler.
            checkedVisibleBox.AddHandler(ListBox.PreviewMouseDownEvent,
                new MouseButtonEventHandler(this.selectVisible));
            checkedVisibleBox.AddHandler(ListBox.KeyDownEvent,
                new KeyEventHandler(this.visibilityKeyboardCommands));
            checkedVisibleBox.Style = defaultListBoxStyle;
            checkedVisibleBox.ItemContainerStyle = defaultListBoxItemStyle;

            Grid uncheckedLabelPartGrid = new Grid();
            ColumnDefinition iconColumn2 = new ColumnDefinition();
            iconColumn2.Width = new GridLength(24);
            ColumnDefinition valueColumn2 = new ColumnDefinition();               
            uncheckedLabelPartGrid.ColumnDefinitions.Add(iconColumn2);
            uncheckedLabelPartGrid.ColumnDefinitions.Add(valueColumn2);

            uncheckedLabelPartGrid.VerticalAlignment = VerticalAlignment.Top;
            uncheckedLabelPartGrid.Margin = new Thickness(0, 6, 0, 0);
            
            Image imgFalse = new Image();
            imgFalse.Stretch = Stretch.None;
            BitmapImage bmpFalse = new BitmapImage(new Uri("images\\AppToolunCheck.png", UriKind.Relative));
            imgFalse.Source = bmpFalse;
            imgFalse.HorizontalAlignment = HorizontalAlignment.Left;
            imgFalse.VerticalAlignment = VerticalAlignment.Top;
            imgFalse.Margin = new Thickness(10, 5, 0, 0);
            Grid.SetColumn(imgFalse, 0);

            Label valueText2 = new Label();
            valueText2.Style = defaultLabelStyle;
            Binding titleBinding2 = new Binding("Text");
            titleBinding2.Source = uncheckedText;
            valueText2.SetBinding(ContentControl.ContentProperty, titleBinding2);
            Grid.SetColumn(valueText2, 1);

            uncheckedLabelPartGrid.Children.Add(imgFalse);
            uncheckedLabelPartGrid.Children.Add(valueText2);

            uncheckedVisibleBox.Height = 105;
            uncheckedVisibleBox.SelectionMode = SelectionMode.Multiple;
            uncheckedVisibleBox.Margin = new Thickness(10, 5, 0, 0);
            uncheckedVisibleBox.AddHandler(ListBox.PreviewMouseDownEvent,
                new MouseButtonEventHandler(this.selectVisible));
            uncheckedVisibleBox.AddHandler(ListBox.KeyDownEvent,
                new KeyEventHandler(this.visibilityKeyboardCommands));
            uncheckedVisibleBox.Style = defaultListBoxStyle;
            uncheckedVisibleBox.ItemContainerStyle = defaultListBoxItemStyle;

            visibilityGrid.Children.Add(checkedLabelPartGrid);
            visibilityGrid.Children.Add(checkedVisibleBox);
            visibilityGrid.Children.Add(uncheckedLabelPartGrid);
            visibilityGrid.Children.Add(uncheckedVisibleBox);
            propertiesGrid.Children.Add(visibilityGrid);
        }
    }
}
