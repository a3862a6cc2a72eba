/*
 * Builds a radio-button property control with ten radios created up front. The first two radios
 * always show, and the other eight are shown or collapsed by a quantity combo box. Each radio is
 * held in a RadioItem and paired with a label text box and a value text box; label text reaches
 * the radio caption through a data binding. An advanced section gives each radio a list box of
 * dependant controls. Clicking a list makes its radio current, and addDependant, removeDependant
 * and the Delete key then edit that radio's list. Edits are reported to containerCtrl when one is
 * set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Data;

namespace PropertiesManager
{
    // Stores a radio item
    internal class RadioItem
    {
        /// <summary>
        /// itemLabel and itemValue hold the text last copied in from the label and value boxes. The
        /// caption shown on itemRadio comes from its binding to the label box, not from itemLabel.
        /// </summary>
        private string itemLabel;
        private string itemValue;
        private RadioButton itemRadio;

        public string getItemLabel()
        {
            return itemLabel;
        }

        public void setItemLabel(string newLabel)
        {
            itemLabel = newLabel;
        }

        public string getItemValue()
        {
            return itemValue;
        }

        public void setItemValue(string newValue)
        {
            itemValue = newValue;
        }

        public RadioButton getItemRadio()
        {
            return itemRadio;
        }

        public void setItemRadio(RadioButton newRadio)
        {
            itemRadio = newRadio;
        }
    }

    // Controls a generic radio button control using a stack panel.

    internal class RadioControl : PropertyManagerControl
    {
        /// <summary>
        /// Only stored and returned by setDefault and getDefault; nothing else in this class reads
        /// it.
        /// </summary>
        private string defaultValue;
        // Keep track of text boxes and radio values in lists.
        private List<KeyValuePair<TextBox, RadioItem>> radioLabels = new List<KeyValuePair<TextBox, RadioItem>>();
        /// <summary>
        /// Both lists hold the two fixed radios first, then the optional radios now shown, in radio
        /// order. Entries at the same index share one RadioItem, and updateRadioQty rebuilds both
        /// tails.
        /// </summary>
        private List<KeyValuePair<TextBox, RadioItem>> radioValues = new List<KeyValuePair<TextBox, RadioItem>>();
        /// <summary>
        /// These three lists run in parallel and hold the boxes and items for radios 3 to 10, so
        /// index 0 is radio 3. They are only ever added to, which lets hidden radios come back.
        /// </summary>
        private List<TextBox> optionalLabelsList = new List<TextBox>();
        private List<TextBox> optionalValuesList = new List<TextBox>();
        private List<RadioItem> optionalItemsList = new List<RadioItem>();
        private Grid valuesGrid = new Grid();
        private ComboBox qtyComboBox = new ComboBox();
        /// <summary>
        /// Ten radios are always built; the quantity box offers counts from 2 to 10.
        /// </summary>
        private const int maxNumRadioButtons = 10;

        private StackPanel visibilityGrid = new StackPanel();
        /// <summary>
        /// Keyed by RadioItem and rebuilt from radioLabels by createVisibilityPropertiesGrid.
        /// currentVisibilityRadio picks which entry addDependant and removeDependant edit.
        /// </summary>
        private Dictionary<RadioItem, List<PropertyManagerControl>> radioVisibleElements = new Dictionary<RadioItem, List<PropertyManagerControl>>();
        private Dictionary<RadioItem, ListBox> radioVisibleList = new Dictionary<RadioItem, ListBox>();
        private RadioItem currentVisibilityRadio = null;

        private Grid middleGrid = new Grid();

        /// <summary>
        /// All ten radios get boxes and visibility lists before the quantity is applied;
        /// updateRadioQty then collapses those beyond numberOfRadios.
        /// </summary>
        public RadioControl(int numberOfRadios) : base(Application.Current.Windows[0].FindResource("defaultRadioName").ToString(), new StackPanel(), false)
        {
            StackPanel radioControl = control as StackPanel;
            // Alpha 0 gives a fully transparent brush rather than none, so the panel's empty space
            // still receives mouse hits.
            radioControl.Background = new SolidColorBrush(Color.FromScRgb(0, 255, 255, 255));

            for (int i = 1; i <= maxNumRadioButtons; i++)
            {
                // Create a radio item with a numbered default label
                RadioItem newRadioItem = createRadioItem(Application.Current.Windows[0].FindResource("defaultRadioPrefix").ToString() + i.ToString());

                // Place the radio item into the stack panel list,
                radioControl.Children.Add(newRadioItem.getItemRadio());

                RowDefinition rowDef = new RowDefinition();
                valuesGrid.RowDefinitions.Add(rowDef);

                TextBox LabelBox = createRadioLabelBox(newRadioItem);
                TextBox ValueBox = createRadioValueBox(newRadioItem);

                // Boxes go in rows 1 to 10, which leaves row 0 for the column headings added in
                // createPropertiesGrid.
                Grid.SetRow(LabelBox, i);
                Grid.SetColumn(LabelBox, 0);
                Grid.SetRow(ValueBox, i);
                Grid.SetColumn(ValueBox, 1);

                valuesGrid.Children.Add(LabelBox);
                valuesGrid.Children.Add(ValueBox);

                radioLabels.Add(new KeyValuePair<TextBox, RadioItem>(LabelBox, newRadioItem));
                radioValues.Add(new KeyValuePair<TextBox, RadioItem>(ValueBox, newRadioItem));

                if (i == 1)
                {
                    // Make the first radio item default to checked
                    newRadioItem.getItemRadio().IsChecked = true;
                }

                // Radios 3 and up are optional, so index i - 3 in the optional lists belongs to
                // radio i.
                if(i >= 3)
                {
                    // Space to set name and value
                    optionalLabelsList.Add(LabelBox);
                    optionalValuesList.Add(ValueBox);
                    optionalItemsList.Add(newRadioItem);
                }
            }

            // NaN lets the panel size itself to the radios it shows.
            radioControl.Height = double.NaN;

            setControlType(PropertyManagerControl.ControlType.RadioButton);

            // Fill in the visibility parameters
            createVisibilityPropertiesGrid();

            updateRadioQty(numberOfRadios);
            // Quantity items start at "2", so a count of 4 selects index 2, the item "4".
            qtyComboBox.SelectedIndex = numberOfRadios - 2;
        }

        /// <summary>
        /// Matches by reference against the shown pairs only, so a box belonging to a hidden radio
        /// gives null; the value lookup below works the same way.
        /// </summary>
        private RadioItem getRadioItemFromLabel(TextBox labelTxtBox)
        {
            foreach (KeyValuePair<TextBox, RadioItem> pair in radioLabels)
            {
                if (pair.Key == labelTxtBox)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        private RadioItem getRadioItemFromValue(TextBox valueTxtBox)
        {
            foreach (KeyValuePair<TextBox, RadioItem> pair in radioValues)
            {
                if (pair.Key == valueTxtBox)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        public override void recreateHeaderGrids()
        {
            base.recreateHeaderGrids();
            createVisibilityPropertiesGrid();
        }

        /**
         * Gets the selected radio option.
         */
        public override string getSelectedItem()
        {
            // Returns the label box text of the first checked radio among those shown, or an empty
            // string when none is checked.
            foreach (KeyValuePair<TextBox, RadioItem> pair in radioLabels)
            {
                if(pair.Value.getItemRadio().IsChecked.GetValueOrDefault())
                {
                    return pair.Key.Text;
                }
            }
            return string.Empty;
        }

        /**
         * Gets the list of items in the radio control. Includes the default items
         * in the list.
         * 
         * Returns list of string of items.
         */
        public override List<string> getListOfItemsInControl()
        {
            // Appends the label text of each shown radio, in order, after whatever the base list
            // holds.
            List<string> list = base.getListOfItemsInControl();
            foreach (KeyValuePair<TextBox, RadioItem> pair in radioLabels)
            {
                list.Add(pair.Key.Text);
            }
            return list;
        }

        public RadioItem createRadioItem(string name)
        {
            RadioItem item = new RadioItem();
            item.setItemLabel(name);
            RadioButton radioButton = new RadioButton();
            // Every radio's Checked event reports to the container through updateRadioDefault.
            radioButton.Checked += new RoutedEventHandler(updateRadioDefault);
            TextBlock radioText = new TextBlock();
            radioText.TextWrapping = TextWrapping.Wrap;
            radioText.Text = item.getItemLabel();
            radioButton.Content = radioText;
            item.setItemRadio(radioButton);

            return item;
        }

        public TextBox createRadioLabelBox(RadioItem radioItem)
        {
            TextBox labelBox = new TextBox();
            labelBox.Width = double.NaN;
            labelBox.Text = radioItem.getItemLabel();
            labelBox.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(updateRadioLabel));
            labelBox.Style = defaultTextBoxStyle;
            labelBox.Height = 18.6;

            // Binds the radio's caption to this box's Text, so typing a label renames the radio
            // without code. The mirror captions in the visibility section bind to that caption in
            // turn.
            Binding textBinding = new Binding("Text");
            textBinding.Source = labelBox;

            (radioItem.getItemRadio().Content as TextBlock).SetBinding(TextBlock.TextProperty, textBinding);

            labelBox.Margin = new Thickness(3, -0.5, 0, 0);

            return labelBox;
        }

        public TextBox createRadioValueBox(RadioItem radioItem)
        {
            TextBox valueBox = new TextBox();
            // A new RadioItem has no value yet, so the box starts with no text.
            valueBox.Text = radioItem.getItemValue();
            valueBox.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(updateRadioValue));
            valueBox.Margin = new Thickness(-1, -1, 0, 0);
            valueBox.Style = defaultTextBoxStyle;

            return valueBox;
        }

        public void loadRadios(NameValueCollection labelsAndValues)
        {
            // The boxes are copied in radioLabels order, so only shown radios can be filled. The
            // collection must have no more keys than radios shown.
            int j = 0;
            TextBox[] labels = new TextBox[maxNumRadioButtons];
            foreach (KeyValuePair<TextBox, RadioItem> pair in radioLabels)
            {
                labels[j] = pair.Key;
                j++;
            }
            TextBox[] values = new TextBox[maxNumRadioButtons];
            j = 0;
            foreach (KeyValuePair<TextBox, RadioItem> pair in radioValues)
            {
                values[j] = pair.Key;
                j++;
            }

            int i = 0;
            // Keys are taken in the collection's order, and the i-th key fills the i-th label and
            // value boxes. NameValueCollection merges a repeated key into one entry whose value is
            // its values joined by commas.
            foreach (string key in labelsAndValues.Keys)
            {
                TextBox labelBox = labels[i];
                RadioItem item = getRadioItemFromLabel(labelBox);
                item.setItemLabel(key);
                // Setting the text raises updateRadioLabel, which also writes the label into the
                // item and asks the container to refresh.
                labelBox.Text = key;
                
                string value = labelsAndValues[key];
                TextBox valueBox = values[i];
                valueBox.Text = value;
                // The label box is paired with the same RadioItem as the value box at this index.
                item.setItemValue(value);

                // Add in the "defaults" (the first two entries) because they are always there
                if (i >= 2)
                {
                    // The constructor already listed the boxes for radios 3 to 10, so Contains
                    // keeps them from being listed twice.
                    if (!optionalLabelsList.Contains(labelBox))
                    {
                        optionalLabelsList.Add(labelBox);
                        optionalValuesList.Add(valueBox);
                        optionalItemsList.Add(item);
                    }
                }

                i++;
            }
        }

        public string getDefault()
        {
            return defaultValue;
        }

        public void setDefault(string value)
        {
            defaultValue = value;
        }

        /**
         * Updates the combo box or text box in the control panel to
         * display the currently selected option.
         */
        public void updateRadioDefault(object sender, RoutedEventArgs e)
        {
            // Runs each time any radio becomes checked. With no container set, it does nothing.
            if (containerCtrl != null)
            {
                containerCtrl.updateChildrenTaskPaneComboBoxesUsingExistingData(this);
            }
        }

        public List<RadioItem> getRadioValues()
        {
            // Returns the RadioItems of the shown radios in order; this local list hides the field
            // of the same name.
            List<RadioItem> radioValues = new List<RadioItem>();
            foreach(KeyValuePair<TextBox, RadioItem> pair in radioLabels)
            {
                radioValues.Add(pair.Value);
            }
            return radioValues;
        }
        public void updateRadioLabel(object sender, TextChangedEventArgs e)
        {
            TextBox txtThis = sender as TextBox;
            // Only boxes of shown radios are found, so only they update an item's label. The
            // container is told to rebuild in every case.
            if (getRadioItemFromLabel(txtThis) != null)
            {
                getRadioItemFromLabel(txtThis).setItemLabel(txtThis.Text);
            }
            if(containerCtrl != null)
            {
                containerCtrl.recreateChildrenControlPanelData(this, true, false);
            }
        }

        public void updateRadioValue(object sender, TextChangedEventArgs e)
        {
            TextBox txtThis = sender as TextBox;
            // Value edits are stored in the item without notifying the container.
            if (getRadioItemFromValue(txtThis) != null)
            {
                getRadioItemFromValue(txtThis).setItemValue(txtThis.Text);
            }            
        }

        public void updateRadioQty(int size)
        {
            // The first two radios are always shown, so a size of 4 gives two optional radios.
            int numOptionalRadio = size - 2;

            // Remove the user populated radio buttons from the radio list here and add back later
            // Restores them to their default if the user changes the number of buttons
            if (radioLabels.Count > 2)
            {
                // Keeps the two fixed pairs and drops the rest. The loop below appends the shown
                // optional pairs back in radio order.
                radioLabels.RemoveRange(2, radioLabels.Count - 2);
                radioValues.RemoveRange(2, radioValues.Count - 2);
            }

            // Set all optional fields invisible except for the ones we want.
            for (int i = 1; i <= optionalLabelsList.Count; i++)
            {
                // With size 4, radios 3 and 4 are shown, their label text is reset from their
                // items, and their pairs are appended. Radios 5 to 10 are collapsed and their
                // label text is cleared.
                if (i <= numOptionalRadio)
                {
                    optionalLabelsList[i - 1].Visibility = Visibility.Visible;
                    optionalLabelsList[i - 1].Text = optionalItemsList[i - 1].getItemLabel();
                    optionalValuesList[i - 1].Visibility = Visibility.Visible;

                    optionalItemsList[i - 1].getItemRadio().Visibility = Visibility.Visible;

                    radioLabels.Add(new KeyValuePair<TextBox, RadioItem>(optionalLabelsList[i - 1], optionalItemsList[i - 1]));
                    radioValues.Add(new KeyValuePair<TextBox, RadioItem>(optionalValuesList[i - 1], optionalItemsList[i - 1]));
                }
                else
                {
                    optionalLabelsList[i - 1].Visibility = Visibility.Collapsed;
                    // This radio's pair was removed above, so the TextChanged from Clear finds no
                    // item and the stored label survives. Showing the radio again restores that
                    // label from the item.
                    optionalLabelsList[i - 1].Clear();
                    optionalValuesList[i - 1].Visibility = Visibility.Collapsed;

                    optionalItemsList[i - 1].getItemRadio().Visibility = Visibility.Collapsed;
                }
            }
        }

        public void updateQty(object sender, SelectionChangedEventArgs e)
        {
            // The combo items are strings such as "5", so the selected value parses to the radio
            // count.
            updateRadioQty(int.Parse(qtyComboBox.SelectedValue.ToString()));

            if (containerCtrl != null)
            {
                containerCtrl.recreateChildrenControlPanelData(this, true, false);
            }
        }

        public void setRadioButtonCount(int count)
        {
            // Selects by matching text, so a count outside 2 to 10 matches no item.
            qtyComboBox.SelectedItem = count.ToString();
        }

        public override void createPropertiesGrid()
        {
            // Cleared first so the reused quantity box and values grid can be added to middleGrid
            // again; a WPF element can have only one parent.
            middleGrid.Children.Clear();
            base.createPropertiesGrid();

            // Create the quantity controls on a grid panel.
            Label quantityLabel = new Label();
            quantityLabel.Style = defaultLabelStyle;
            quantityLabel.Content = Application.Current.Windows[0].FindResource("quantityLabel").ToString(); 
            quantityLabel.Margin = new Thickness(0, 5, 0, 0);

            // The box keeps its items and handler across rebuilds, so both are added only once.
            for (int i = qtyComboBox.Items.Count + 2; i <= maxNumRadioButtons; i++)
            {
                // The first call adds "2" through "10", nine items. Later calls start at 11 and
                // add nothing.
                qtyComboBox.Items.Add(i.ToString());
            }
            qtyComboBox.VerticalAlignment = VerticalAlignment.Top;
            qtyComboBox.Margin = new Thickness(defaultIndent, 8, 0, 0);
            qtyComboBox.RemoveHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(updateQty));
            qtyComboBox.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(updateQty));
            qtyComboBox.Style = defaultComboBoxStyle;

            middleGrid.Children.Add(quantityLabel);
            middleGrid.Children.Add(qtyComboBox);

            // Create the list of default radio button labels.
            Label radioLabelText = new Label();
            Label radioValueText = new Label();

            ColumnDefinition column1 = new ColumnDefinition();
            ColumnDefinition column2 = new ColumnDefinition();

            // Cleared first so a rebuild does not add more columns.
            valuesGrid.ColumnDefinitions.Clear();
            valuesGrid.ColumnDefinitions.Add(column1);
            valuesGrid.ColumnDefinitions.Add(column2);

            RowDefinition row = new RowDefinition();
            // Each call adds one more row. The first call gives radio 10's boxes, placed in row
            // 10, a row of their own.
            valuesGrid.RowDefinitions.Add(row);

            valuesGrid.VerticalAlignment = VerticalAlignment.Top;

            radioLabelText.Content = Application.Current.Windows[0].FindResource("radioLabelText").ToString();
            radioLabelText.Style = defaultLabelStyle;

            Grid.SetRow(radioLabelText, 0);
            Grid.SetColumn(radioLabelText, 0);

            radioValueText.Content = Application.Current.Windows[0].FindResource("radioValueText").ToString();
            radioValueText.Style = defaultLabelStyle;

            Grid.SetRow(radioValueText, 0);
            Grid.SetColumn(radioValueText, 1);

            valuesGrid.Children.Add(radioLabelText);
            valuesGrid.Children.Add(radioValueText);

            // The top margin of 35 places the values grid below the quantity row, which shares
            // middleGrid's single cell.
            valuesGrid.Margin = new Thickness(0, 35, 0, 0);
            middleGrid.Children.Add(valuesGrid);

            propertiesGrid.Children.Add(middleGrid);
        }

        /**
         * Returns the list of dependants for a particular radio button.
         */
        public List<PropertyManagerControl> getRadioVisibleList(RadioItem anItem)
        {
            // Throws KeyNotFoundException for an item with no list, such as a radio that was
            // hidden when the lists were last rebuilt.
            return radioVisibleElements[anItem];
        }

        /**
         * Returns the currently selected visibility list.
         */
        public override List<PropertyManagerControl> getCurrentVisibilityList()
        {
            // Reads the list of the radio whose list box was last clicked or named in
            // setRadioVisible, so currentVisibilityRadio must be set first.
            return radioVisibleElements[currentVisibilityRadio];
        }

        /**
         * Unhighlights the currently selected radio item.
         */
        public override void clearVisibilityHighlight()
        {
            // Removes the glow and yellow border set by selectRadioVisible.
            if (currentVisibilityRadio != null)
            {
                ListBox visibilityList = radioVisibleList[currentVisibilityRadio];
                visibilityList.BitmapEffect = null;
                visibilityList.BorderBrush = defaultListBoxBorderBrush;
            }
        }

        public override void addDependant(PropertyManagerControl newDependant)
        {
            // Choosing a control that is already a dependant of the current radio removes it, so
            // selection toggles. Choosing this control itself adds nothing and only raises the
            // notification.
            List<PropertyManagerControl> visibilityList = radioVisibleElements[currentVisibilityRadio];

            if (!Equals(newDependant))
            {
                if (!visibilityList.Contains(newDependant))
                {
                    visibilityList.Add(newDependant);
                    // Each entry is shown as label (name). removeDependant, updateDependants, the
                    // Deleted case and removeDependantByName all rely on this exact form.
                    currentSelectingBox.Items.Add(newDependant.getLabel() + " (" + newDependant.getName() + ")");

                    // Listens for a recently added control to change names (and all changes), updates visibility code upon name change
                    // removeDependant unsubscribes it again.
                    newDependant.PropertyChanged += new PropertyChangedEventHandler(dependant_PropertyChanged);
                }
                else
                {
                    // Handles the situation where a user selects a control to
                    // make visible but then decides to clear the selection.
                    // Unhighlights.
                    removeDependant(newDependant);
                }
            }
            else
            {
                Notify("VisiblitySelection");
            }
        }

        public override void removeDependant(PropertyManagerControl removeDependant)
        {
            // The text to remove is built from the dependant's current label and name, so it must
            // match what the list box shows. The ListBox removes the first equal string.
            radioVisibleElements[currentVisibilityRadio].Remove(removeDependant);
            removeDependant.PropertyChanged -= new PropertyChangedEventHandler(dependant_PropertyChanged);

            currentSelectingBox.Items.Remove(removeDependant.getLabel() + " (" + removeDependant.getName() + ")");

            Notify("VisiblitySelection");
        }

        /**
         * Removes a dependant from the visibility list by name. Finds it in the list, unhighlights it,
         * and removes it from relevant data structures that keep track of it.
         */
        public void removeDependantByName(string dependant)
        {
            List<PropertyManagerControl> visibilityList = radioVisibleElements[currentVisibilityRadio];

            PropertyManagerControl dependantToRemove = null;
            // The name is taken between the last " (" and the last ")", e.g. "Width (mm) (txt1)"
            // gives "txt1", so labels may contain parentheses.
            string dependantName = dependant.Substring(
                dependant.LastIndexOf(" (") + 2,
                dependant.LastIndexOf(")") - dependant.LastIndexOf(" (") - 2);

            // Every entry with that name is unselected, and the last match is the one removed.
            foreach (PropertyManagerControl entry in visibilityList)
            {
                if (entry.getName().Equals(dependantName))
                {
                    entry.unselect();
                    dependantToRemove = entry;
                }
            }

            // A name with no match leaves the lists unchanged.
            if (dependantToRemove != null)
            {
                removeDependant(dependantToRemove);
            }
        }

        public override void dependant_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyManagerControl dependant = sender as PropertyManagerControl;
            switch (e.PropertyName)
            {
                // Name and label both appear in the shown text, so either change refills every
                // radio's list box from the stored lists.
                case "Name":
                    updateDependants();
                    break;
                case "Label":
                    updateDependants();
                    break;
                case "Deleted":
                    // A deleted control is removed from every radio's list, not only the current
                    // one.
                    foreach (KeyValuePair<RadioItem, List<PropertyManagerControl>> pair in radioVisibleElements)
                    {
                        if(pair.Value.Contains(dependant))
                        {
                            pair.Value.Remove(dependant);
                            radioVisibleList[pair.Key].Items.Remove(dependant.getLabel() + " (" + dependant.getName() + ")");
                        }
                    }
                    break;          
                default:
                    break;
            }
        }

        public override void updateDependants()
        {
            // Each list box is cleared and refilled in stored order, so its text follows the
            // dependants' current labels and names.
            foreach (KeyValuePair<RadioItem, ListBox> pair in radioVisibleList)
            {
                List<PropertyManagerControl> dependants = radioVisibleElements[pair.Key];
                ListBox visibilityList = pair.Value;
                visibilityList.Items.Clear();
                foreach (PropertyManagerControl dependant in dependants)
                {
                    visibilityList.Items.Add(dependant.getLabel() + " (" + dependant.getName() + ")");
                }
            }
        }

        public void setRadioVisible(string itemLabel)
        {
            // Matches by label box text without breaking out of the loop, so with two equal labels
            // the last one wins. An unmatched label leaves the current radio unchanged.
            foreach(KeyValuePair<TextBox, RadioItem> pair in radioLabels)
            {
                if(pair.Key.Text.Equals(itemLabel))
                {
                    currentVisibilityRadio = pair.Value;
                    currentSelectingBox = radioVisibleList[currentVisibilityRadio];
                }
            }
        }

        public void selectRadioVisible(object sender, MouseButtonEventArgs e)
        {
            // Registered for PreviewMouseDown with handled events included, so it runs even when
            // the clicked list item handles the press. It moves the highlight to this list and
            // makes its radio current.
            if (sender is ListBox)
            {
                ListBox selectedList = sender as ListBox;
        
                clearVisibilityHighlight();

                foreach (KeyValuePair<RadioItem, ListBox> pair in radioVisibleList)
                {
                    if (selectedList.Equals(pair.Value))
                    {
                        currentVisibilityRadio = pair.Key;
                        currentSelectingBox = radioVisibleList[currentVisibilityRadio];
                        OuterGlowBitmapEffect boxGlow = new OuterGlowBitmapEffect();
                        boxGlow.GlowSize = 5;
                        boxGlow.GlowColor = Colors.Yellow;
                        boxGlow.Opacity = 0.4;
                        selectedList.BitmapEffect = boxGlow;
                        selectedList.BorderBrush = Brushes.Yellow;
                        setVisibilitySelecting(true);
                    }
                }
            }
        }

        public override void visibilityKeyboardCommands(object sender, KeyEventArgs e)
        {
            // Delete removes the selected entries, or every entry when none is selected. The loops
            // run backwards because each removal shrinks the collection being indexed. Every key
            // is marked handled, not only Delete.
            if (e.Key == Key.Delete)
            {
                if (currentSelectingBox.SelectedItems.Count > 0)
                    for (int i = currentSelectingBox.SelectedItems.Count - 1; i >= 0; i--)
                    {
                        removeDependantByName(currentSelectingBox.SelectedItems[i].ToString());
                    }
                else
                    for (int i = currentSelectingBox.Items.Count - 1; i >= 0; i--)
                    {
                        removeDependantByName(currentSelectingBox.Items[i].ToString());
                    }
            }
            e.Handled = true;
        }

        /**
         * Loads up the grid that is used to make control panels visible.
         */
        public void createVisibilityPropertiesGrid()
        {
            // The same StackPanel is reused, so it is emptied before its heading and lists are
            // added again.
            visibilityGrid.Children.Clear();

            TextBlock heading = new TextBlock();
            heading.Text = Application.Current.Windows[0].FindResource("advancedOptionsTitle").ToString();
            Color advancedColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF006497");
            heading.Foreground = new SolidColorBrush(advancedColor);
            heading.Margin = new Thickness(0, 10, 0, 5);

            TextBlock headingCaption = new TextBlock();
            headingCaption.Style = defaultTextBlockStyleWrap;
            headingCaption.Text = Application.Current.Windows[0].FindResource("advancedOptionsRadioCaption").ToString();
            headingCaption.Margin = new Thickness(0, 5, 0, 0);

            visibilityGrid.Children.Add(heading);
            visibilityGrid.Children.Add(headingCaption);

            // Clearing both maps drops all earlier lists and their dependants. New lists are made
            // only for radios in radioLabels, so radios hidden at this point get none.
            radioVisibleList.Clear();
            radioVisibleElements.Clear();

            foreach (KeyValuePair<TextBox, RadioItem> pair in radioLabels)
            {
                RadioItem item = pair.Value;

                RadioButton mirrorButton = new RadioButton();
                
                TextBlock radioText = new TextBlock();
                radioText.TextWrapping = TextWrapping.Wrap;
                mirrorButton.Content = radioText;

                mirrorButton.IsChecked = true;

                // The mirror caption binds to the real radio's caption, which itself follows the
                // label box, so label edits reach it too. The visibility binding hides the mirror
                // and its list box whenever the radio is collapsed.
                Binding textBinding = new Binding("Text");
                textBinding.Source = item.getItemRadio().Content as TextBlock;

                radioText.SetBinding(TextBlock.TextProperty, textBinding);

                Binding visBinding = new Binding("Visibility");
                visBinding.Source = item.getItemRadio();

                mirrorButton.SetBinding(RadioButton.VisibilityProperty, visBinding);
                mirrorButton.Margin = new Thickness(10, 5, 0, 0);

                mirrorButton.Style = defaultRadioButtonStyle;

                radioVisibleList.Add(item, new ListBox());
                radioVisibleElements.Add(item, new List<PropertyManagerControl>());
                radioVisibleList[item].Height = 65;
                // Multiple selection lets Delete remove several dependants at once. Click
                // selection and keyboard handling are wired to every list.
                radioVisibleList[item].SelectionMode = SelectionMode.Multiple;
                radioVisibleList[item].Margin = new Thickness(10, 5, 0, 0);
                radioVisibleList[item].AddHandler(UIElement.PreviewMouseDownEvent, new System.Windows.Input.MouseButtonEventHandler(selectRadioVisible), true);
                radioVisibleList[item].AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(visibilityKeyboardCommands));
                radioVisibleList[item].SetBinding(RadioButton.VisibilityProperty, visBinding);

                radioVisibleList[item].Style = defaultListBoxStyle;
                radioVisibleList[item].ItemContainerStyle = defaultListBoxItemStyle;

                visibilityGrid.Children.Add(mirrorButton);
                visibilityGrid.Children.Add(radioVisibleList[item]);
            }

            propertiesGrid.Children.Add(visibilityGrid);
        }    
    }    
}
