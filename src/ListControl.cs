/*
 * Edits a drop-down list property whose items come from typed values, a .csv or .txt file, or a
 * cell range in an Excel workbook, and can narrow those items by the selections of parent
 * controls. createPropertiesGrid builds the editing panels. The type selector, path button, range
 * box and value boxes then drive setSourceType, populateListFromFile and updateListItems, which
 * refill the task-pane combo that the base class holds in control. When parent controls exist,
 * values are kept per parent key in uniqueKeyAndParentItemDataMap, filled from a grid of
 * per-column boxes or from Excel ranges, and modifyTaskPaneComboBoxBasedOnParentSelection shows
 * the set matching the parents' current selections. Inside a ListGroupControl the control instead
 * shows one column of the group's Excel range. Excel cells are read in one block per range and
 * cached through Window1, and the fields range and m_SheetIndex carry the last parsed range and
 * sheet from one call to the next.
 */
namespace PropertiesManager
{
    using System;
    using System.Reflection;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.IO;

    using UI = System.Windows.Controls;
    using Excel = Microsoft.Office.Interop.Excel;
    using Microsoft.Win32;

    class ListControl : PropertyManagerControl
    {
        /// <summary>
        /// Selector whose entries are the source-type names from textBoxType, or, when the control
        /// sits in a ListGroupControl, the column letters of the group's Excel range; getColumnName
        /// returns its selected text.
        /// </summary>
        private ComboBox typeBox = new ComboBox();
        /// <summary>
        /// Display names of the three source types, looked up once from the first window's
        /// resources. Their positions are indexed by Window1.defaultComboBoxValue, and the selected
        /// typeBox text is compared against them by string, so the order here and the enum must
        /// agree.
        /// </summary>
        private string[] textBoxType = { Application.Current.Windows[0].FindResource("listTypeList").ToString(), Application.Current.Windows[0].FindResource("listTypeTextFile").ToString(), Application.Current.Windows[0].FindResource("listTypeExcel").ToString() };
        /// <summary>
        /// Holds one TextBox per typed value in the flat list. recreateValuePanel swaps in a new
        /// StackPanel, and the key handlers move focus by the order of its children.
        /// </summary>
        private StackPanel valuesBox = new StackPanel();
        private Grid valuePanel = new Grid();
        private Label typeLabel = new Label();
        private int defaultValue;
        /// <summary>
        /// Path of the source file. It is set only through setExternalPath, which requires the file
        /// to exist; every Excel and text read uses it, and it is also part of the key of Window1's
        /// Excel value cache.
        /// </summary>
        private string externalPath;
        /// <summary>
        /// Cell range without its sheet part, for example "A1:A5", as last parsed by
        /// validateRangeAndIndex or set by setRange. The block reads and the column loops use this
        /// field rather than a parameter, so it must hold the intended range before they run.
        /// </summary>
        private string range;
        private Grid excelPanel = new Grid();
        private System.Windows.Controls.TextBox rangeTextBox = new TextBox();
        /// <summary>
        /// One-based index into the workbook's Sheets collection, starting at the first sheet;
        /// together with externalPath and a cell name it forms the cache key.
        /// </summary>
        private int m_SheetIndex = 1;
        /// <summary>
        /// While true, range text is parsed as the saved "Sheet&lt;index&gt;(&lt;range&gt;)" form
        /// and shown with the sheet's name; updatePanels turns it on only around one read.
        /// </summary>
        private bool m_IsReading = false;
        private Grid filePathPanel = new Grid();
        private TextBox filePathBox = new TextBox();
        private Button filePathButton = new Button();
        private Grid middleGrid = new Grid();
        /// <summary>
        /// Grid of parent column titles (row 0) and value boxes (rows 1 and up). It stays null
        /// until a panel is built with parents present, and recreateExcelPanel and
        /// recreateValuePanel each replace it, so it always points at the grid built last.
        /// </summary>
        Grid parentAndCurrentValuesGrid = null;

        private CheckBox allowCustom = new CheckBox();

        /// <summary>
        /// Raw selected index of typeBox. Under parents the text-file index stands for the Excel
        /// entry, and setSourceType and setupExternalSource remap it.
        /// </summary>
        private int typeIndex;

        /// <summary>
        /// Source types as saved in a template: STATIC is a typed list ("List"), LINKED a text
        /// file ("Text", or "Excel" under parents), MIXED an Excel range. EXTERNAL is the list
        /// group's only source, Excel.
        /// </summary>
        public static class SourceType
        {
            public const int STATIC = 0;
            public const int LINKED = 1;
            public const int MIXED = 2;
            public const int EXTERNAL = 0;
        }

        /// <summary>
        /// Takes the default list name from resources and hooks three handlers: a selection change
        /// in the task-pane combo lets the container refresh its children, leaving the range box
        /// re-reads the file, and the path button opens the file dialog.
        /// </summary>
        public ListControl(ComboBox listBox):
            base(Application.Current.Windows[0].FindResource("defaultListName").ToString(), listBox, true)
        {
            ComboBox thisCombo = control as ComboBox;
            thisCombo.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(updateTaskPaneComboBox));
            rangeTextBox.AddHandler(TextBox.LostFocusEvent, new RoutedEventHandler(updateListFromFile));
            filePathButton.AddHandler(Button.ClickEvent, new RoutedEventHandler(setupExternalSource));
            Style li = (Style)resourceDictionary["TaskPane_ListStyle"];
            thisCombo.Style = li;
            setControlType(PropertyManagerControl.ControlType.ComboBox);
        }

        public int getDefault()
        {
            return defaultValue;
        }

        public void setDefault(int value)
        {
            defaultValue = value;
        }

        public string getExternalPath()
        {
            return externalPath;
        }

        /// <summary>
        /// Accepts only a file that exists. Otherwise the stored path is left unchanged, a message
        /// box is shown and false is returned; on success the path box shows the new path as well.
        /// </summary>
        public bool setExternalPath(string newPath)
        {
            if (File.Exists(newPath))
            {
                externalPath = newPath;
                filePathBox.Text = newPath;
                return true;
            }
            System.Windows.MessageBox.Show(Application.Current.Windows[0].FindResource("invalidListFile").ToString(), Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
            return false;
        }

        public void setSelectionInTypeBox(string strToSelect)
        {
            typeBox.SelectedItem =  strToSelect;
        }

        /// <summary>
        /// Returns null both when the combo is empty and when nothing is selected, so callers check
        /// for null rather than for an empty string.
        /// </summary>
        public override string getSelectedItem()
        {
            ComboBox thisCombo = control as ComboBox;
            if (thisCombo.Items.Count > 0)
            {
                if (thisCombo.SelectedItem != null)
                {
                    return thisCombo.SelectedItem.ToString();
                }
            }
            return null;
        }

        public void clearItemsInList()
        {
            ComboBox thisCombo = control as ComboBox;
            thisCombo.Items.Clear();
        }

        /// <summary>
        /// Starts from the base class's list and appends each non-null combo item not already
        /// present, keeping order: a base list ["a"] and items "a", "b" give ["a", "b"].
        /// </summary>
        public override List<string> getListOfItemsInControl()
        {
            List<string> listOfItemsInControl = base.getListOfItemsInControl();
            ComboBox thisCombo = control as ComboBox;
            foreach(object item in thisCombo.Items)
            {
                if (item != null)
                {
                    if (listOfItemsInControl.IndexOf(item.ToString()) == -1)
                    {
                        listOfItemsInControl.Add(item.ToString());
                    }
                }
            }
            return listOfItemsInControl;
        }

        public int getSourceType()
        {
            return typeIndex;
        }

        /// <summary>
        /// Stores the index and shows the panels for that source: text files need only the path
        /// row, Excel needs the path row and the range panel, and a typed list shows only the value
        /// boxes.
        /// </summary>
        public void setSourceType(int newTypeIndex)
        {
            int panelTypeIndex = newTypeIndex;

            // Under parents recreateThisControlPanelData removes the text-file entry from typeBox,
            // so the Excel entry moves up to the text-file index. The panel choice is remapped to
            // Excel while typeIndex keeps the raw index.
            if (validParentExists)
            {
                if (newTypeIndex == (int)Window1.defaultComboBoxValue.TEXTFILE)
                {
                    panelTypeIndex = (int)Window1.defaultComboBoxValue.EXCEL;
                }
            }

            typeIndex = newTypeIndex;
            typeBox.SelectedIndex = newTypeIndex;

            switch (panelTypeIndex)
            {
                case ((int)Window1.defaultComboBoxValue.LIST):
                    filePathPanel.Visibility = Visibility.Hidden;
                    valuePanel.Visibility = Visibility.Visible;
                    excelPanel.Visibility = Visibility.Hidden;
                    break;
                case ((int)Window1.defaultComboBoxValue.TEXTFILE):
                    filePathPanel.Visibility = Visibility.Visible;
                    valuePanel.Visibility = Visibility.Hidden;
                    excelPanel.Visibility = Visibility.Hidden;
                    break;
                case ((int)Window1.defaultComboBoxValue.EXCEL):
                    filePathPanel.Visibility = Visibility.Visible;
                    valuePanel.Visibility = Visibility.Hidden;
                    excelPanel.Visibility = Visibility.Visible;
                    break;
                // An index outside the three types leaves all panel visibility as it was.
                default:
                    break;
            }
        }


        /// <summary>
        /// SelectionChanged handler for typeBox; the event arguments are not used.
        /// </summary>
        public void updateTypeIndex(object sender, SelectionChangedEventArgs e)
        {
            processUpdateTypeIndex();
        }
        /// <summary>
        /// Reacts to a new typeBox choice. In a group the choice is a column letter to read from
        /// the group's Excel range; outside a group it is the source type. It ends by picking a
        /// default Excel file when none is set yet.
        /// </summary>
        public void processUpdateTypeIndex()
        {
            if (null != typeBox.SelectedItem)
            {
                ListGroupControl grpCtrl = containerCtrl as ListGroupControl;
                if (null != grpCtrl)
                {
                    ComboBox thisCombo = control as ComboBox;

                    // Only an external group source is read, and the group range must have exactly
                    // one colon, as in "A1:D20"; otherwise neither the column is read nor the
                    // group asked to refresh.
                    if (grpCtrl.getSourceType() == SourceType.EXTERNAL)
                    {
                        string parentRange = grpCtrl.getRange();
                        string[] result = parentRange.Split(':');
                        if (result.Length == 2)
                        {
                            string columnRange = grpCtrl.getExcelRange();
                            // readUsedCellsInColumn makes the read take this control's selected
                            // column over the group range's rows, into per-parent-key sets or,
                            // without parents, straight into the combo. The group is then asked to
                            // rebuild its children's panel data with both flags off.
                            readAndFillDataFromExcel(columnRange, thisCombo, false, true);
                            grpCtrl.recreateChildrenControlPanelData(this, false, false);
                        }
                    }
                }
                else
                {
                    // Outside a group the selection is the source type itself, so it is stored and
                    // the panels for it rebuilt.
                    setSourceType(typeBox.SelectedIndex);
                    updatePanels();
                }
            }
            else if(null != containerCtrl as ListGroupControl)
            {
                // With no column chosen in a group, every parent key's item set is emptied so
                // values of an earlier column are not kept.
                if (null != uniqueKeyAndParentItemDataMap)
                {
                    foreach (var keyAndParentData in uniqueKeyAndParentItemDataMap)
                    {
                        keyAndParentData.Value.itemStrHash.Clear();
                    }
                }
            }
            
            // When no file is set, the first .xls file found in the folder from getSWOPtionPath is
            // taken, or else the first .xlsx; these paths come from a directory listing, so
            // setExternalPath finds them existing.
            if (null == externalPath)
            {
                string swOptPath = getSWOPtionPath();
                if (Directory.Exists(swOptPath))
                {
                    string[] excelFiles = Directory.GetFiles(swOptPath, "*.xls");
                    if (excelFiles.Length > 0)
                    {
                        setExternalPath(excelFiles[0]);
                    }
                    else
                    {
                        excelFiles = Directory.GetFiles(swOptPath, "*.xlsx");
                        if (excelFiles.Length > 0)
                        {
                            setExternalPath(excelFiles[0]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selection-change handler of the task-pane combo: lets the container refill the children
        /// that depend on this control, from data already held.
        /// </summary>
        public void updateTaskPaneComboBox(object sender, SelectionChangedEventArgs e)
        {
            if (null != containerCtrl)
            {
                containerCtrl.updateChildrenTaskPaneComboBoxesUsingExistingData(this);
            }
        }

        /// <summary>
        /// Refills the task-pane combo with the item set stored for the parents' current
        /// selections. It acts only when parents exist and are valid; getUniqueKeyFromParentCtrls
        /// supplies the lookup key.
        /// </summary>
        public void modifyTaskPaneComboBoxBasedOnParentSelection(bool forceSelectToFirst = false)
        {
            if (parentCtrlsList.Count > 0 && validParentExists)
            {
                string matchingString = getUniqueKeyFromParentCtrls();
                ParentItemData matchingParentItemData = null;

                ComboBox thisCombo = control as ComboBox;
                // The combo is cleared before the lookup, so an empty key, a missing map or a key
                // with no entry all leave it empty.
                thisCombo.Items.Clear();
                if (null != uniqueKeyAndParentItemDataMap)
                {
                    if (!string.IsNullOrEmpty(matchingString))
                    {
                        if (uniqueKeyAndParentItemDataMap.TryGetValue(matchingString, out matchingParentItemData))
                        {
                            foreach (var axisValue in matchingParentItemData.itemStrHash)
                            {
                                // Empty strings in the stored set are not shown as items.
                                if (!string.IsNullOrEmpty(axisValue))
                                {
                                    thisCombo.Items.Add(axisValue);
                                }
                            }

                            // First-item selection happens only when the key matched.
                            if (forceSelectToFirst == true)
                            {
                                thisCombo.SelectedIndex = 0;
                            }
                        }
                    }
                }                
            }
            
        }

        /// <summary>
        /// Turns a 1-based column number into Excel letters by bijective base 26. For 28: (28-1)%26
        /// = 1 gives "B" and dividend (28-1)/26 = 1; then 0 gives "A" and dividend 0, so the result
        /// is "AB". Zero or a negative number gives an empty string.
        /// </summary>
        private string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = String.Empty;
            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }
            return columnName;
        }

        /// <summary>
        /// Inverse of GetExcelColumnName, case-insensitive: "ab" becomes "AB", then 0*26+1 = 1 and
        /// 1*26+2 = 28. A null or empty name throws ArgumentNullException; other characters are not
        /// checked.
        /// </summary>
        public static int excelColumnNameToNumber(string columnName)
        {
            if (string.IsNullOrEmpty(columnName)) throw new ArgumentNullException("columnName");

            columnName = columnName.ToUpperInvariant();

            int sum = 0;

            for (int i = 0; i < columnName.Length; i++)
            {
                sum *= 26;
                sum += (columnName[i] - 'A' + 1);
            }

            return sum;
        }

        /// <summary>
        /// PreviewKeyDown handler shared by the flat value boxes and the grid boxes. Up and Down
        /// move along valuesBox; Return adds or moves to the next value; Backspace and Delete on an
        /// empty flat box remove it.
        /// </summary>
        public void textboxKeyAction(object sender, KeyEventArgs e)
        {
            ComboBox thisCombo = control as ComboBox;
            TextBox thisBox = sender as TextBox;

            if (e.Key == Key.Up)
            {
                // Up and Down stop at the ends of valuesBox; the index is the box's position among
                // its children.
                int index = valuesBox.Children.IndexOf(thisBox) - 1;
                if (index >= 0)
                {
                    valuesBox.Children[index].Focus();
                }
            }

            else if (e.Key == Key.Down)
            {
                int index = valuesBox.Children.IndexOf(thisBox) + 1;
                if (index < valuesBox.Children.Count)
                {
                    valuesBox.Children[index].Focus();
                }
            }

            else if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // With a parent grid and the typed-list source, Return or Tab adds an empty box
                // below this one in its column (unless one already waits there) and the key is
                // left to its default handling.
                if (validParentExists && isParentGridNeeded() && null != parentAndCurrentValuesGrid && null != typeBox.SelectedItem)
                {
                    if (typeBox.SelectedItem.ToString() == textBoxType[0])
                    {
                        addNewTextBoxToGrid(thisBox);
                        return;
                    }
                }
                else if (e.Key != Key.Tab)
                {
                    int index = valuesBox.Children.IndexOf(thisBox) + 1;

                    // Items are rebuilt from the boxes on focus loss, so item count + 1 >= box
                    // count means no spare empty box follows: with 3 items and 4 boxes a new box
                    // is inserted after this one and focused, while with 2 items and 4 boxes focus
                    // just moves to the next box.
                    if ((thisCombo.Items.Count + 1) >= valuesBox.Children.Count)
                    {
                        TextBox newTextBox = addChoiceTextBox("");
                        valuesBox.Children.Insert(index, newTextBox);
                        newTextBox.Focus();
                    }

                    else if (index < valuesBox.Children.Count)
                    {
                        valuesBox.Children[index].Focus();
                    }
                }
            }

            else if (e.Key == Key.Back)
            {
                // Backspace removes a box only in the flat list and only when the box is already
                // empty; otherwise it deletes a character as usual.
                if (!validParentExists || !isParentGridNeeded() || null == parentAndCurrentValuesGrid) 
                {
                    StackPanel parentPanel = thisBox.Parent as StackPanel;
                    int previousPos = parentPanel.Children.IndexOf(thisBox) - 1;

                    if (thisBox.Text.Length == 0)
                    {
                        parentPanel.Children.Remove(thisBox);
                        // At least four boxes are kept, so removing one from four appends a fresh
                        // empty box at the end.
                        if (parentPanel.Children.Count < 4)
                        {
                            parentPanel.Children.Add(addChoiceTextBox(""));
                        }

                        // Focus goes to the previous box with the caret at its end, as if the
                        // deletion continued into it.
                        if (previousPos >= 0)
                        {
                            TextBox previousChild = parentPanel.Children[previousPos] as TextBox;
                            previousChild.Focus();
                            previousChild.CaretIndex = previousChild.Text.Length;
                        }
                        else
                        {
                            // The removed box is no longer a child, so IndexOf returns -1 and -1 +
                            // 1 picks the box now first in the panel.
                            TextBox nextBox = parentPanel.Children[parentPanel.Children.IndexOf(thisBox) + 1] as TextBox;
                            nextBox.Focus();
                            nextBox.CaretIndex = 0;
                        }

                        // Marking the key handled keeps the Backspace from acting again in the box
                        // that receives focus.
                        e.Handled = true;
                        return;
                    }
                }
            }

            else if (e.Key == Key.Delete)
            {
                // Like Backspace, Delete removes boxes only in the flat list.
                if (thisBox.Text.Length < 1 && (!validParentExists || !isParentGridNeeded() || null == parentAndCurrentValuesGrid))
                {
                    // The position is taken before removal, so focus lands on the box that moves
                    // into it, or on the last box when the removed one was last: removing index 4
                    // of 5 leaves 4 boxes and focuses index 3.
                    int currpos = valuesBox.Children.IndexOf(thisBox);
                    valuesBox.Children.Remove(thisBox);
                    if (valuesBox.Children.Count < 4)
                    {
                        valuesBox.Children.Add(addChoiceTextBox(""));
                    }

                    int nextPosition = currpos;
                    if (valuesBox.Children.Count <= currpos)
                    {
                        nextPosition = valuesBox.Children.Count - 1;
                    }
                    TextBox nextChild = valuesBox.Children[nextPosition] as TextBox;
                    nextChild.Focus();
                    nextChild.CaretIndex = 0;
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// LostFocus handler of every value box. For a typed list without parents it rebuilds the
        /// task-pane items from the boxes; in every case it then refreshes the parent sets and the
        /// combo through fillItemStrHashForGroupControl.
        /// </summary>
        public void updateListItems(object sender, EventArgs e)
        {
            TextBox thisBox = sender as TextBox;
            if (null != thisBox)
            {
                if (null != typeBox.SelectedItem)
                {
                    if ((typeBox.SelectedItem.ToString() == textBoxType[0]) && validParentExists == false)
                    {
                        ComboBox thisCombo = control as ComboBox;
                        thisCombo.Items.Clear();

                        // A box left empty is dropped when it loses focus, with the list padded
                        // back to four boxes, so blank boxes don't pile up; the combo is then
                        // rebuilt from the remaining non-empty boxes in order.
                        if (thisBox.Text.Length < 1)
                        {
                            valuesBox.Children.Remove(thisBox);
                            if (valuesBox.Children.Count < 4)
                            {
                                valuesBox.Children.Add(addChoiceTextBox(""));
                            }
                        }

                        foreach (TextBox child in valuesBox.Children)
                        {
                            if (!child.Text.Equals(""))
                            {
                                thisCombo.Items.Add(child.Text);
                            }
                        }
                    }
                }
            }
            // Runs for any source type and even when sender is not a TextBox; a plain flat-list
            // box is not a PropManagerTextBox, so under Excel it leads to the all-columns re-read.
            fillItemStrHashForGroupControl(thisBox);
        }

        /// <summary>
        /// Pads valuesBox with empty boxes up to size and never removes any; call it before
        /// addListItem so the box for each item exists.
        /// </summary>
        public void initializeList(int size)
        {
            while (valuesBox.Children.Count < size)
            {
                valuesBox.Children.Add(addChoiceTextBox(""));
            }
        }

        /// <summary>
        /// Appends the item to the combo and writes it into the box whose index equals the new item
        /// count minus one, so the first item goes to box 0. This needs an empty combo at the start
        /// (clearItemsInList) and enough boxes from initializeList; empty strings are skipped and
        /// take no box.
        /// </summary>
        public void addListItem(string item)
        {
            if (item == string.Empty)
                return;
            ComboBox thisCombo = control as ComboBox;
            thisCombo.Items.Add(item);

            (valuesBox.Children[thisCombo.Items.Count - 1] as TextBox).Text = item;
        }

        /// <summary>
        /// Keeps the combo's IsEditable and the allow-custom checkbox in step. Setting IsChecked to
        /// the value it already has raises no Checked or Unchecked event, so the round trip through
        /// updateEditable ends there.
        /// </summary>
        public void setEditable(bool editable)
        {
            ComboBox thisCombo = control as ComboBox;
            thisCombo.IsEditable = editable;
            allowCustom.IsChecked = editable;
        }

        public void updateEditable(object sender, EventArgs e)
        {
            setEditable((bool)(allowCustom.IsChecked));
        }

        /// <summary>
        /// Opens a file dialog filtered for the effective source: .csv and .txt for text files,
        /// .xls and .xlsx for Excel; under parents the text-file index means Excel, as in
        /// setSourceType. For the typed-list source no filter or title is set.
        /// </summary>
        public void setupExternalSource(object sender, EventArgs e) 
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            int switchVal = typeIndex;
            if (validParentExists)
            {
                if (typeIndex == (int)Window1.defaultComboBoxValue.TEXTFILE)
                {
                    switchVal = (int)Window1.defaultComboBoxValue.EXCEL;
                }
            }

            switch (switchVal)
            {
                case ((int)Window1.defaultComboBoxValue.TEXTFILE):
                    openFileDialog1.Filter = Application.Current.Windows[0].FindResource("csvFileFilterText").ToString() + " (*.csv;*.txt)|*.csv;*.txt";
                    openFileDialog1.Title = Application.Current.Windows[0].FindResource("csvOpenTitle").ToString();
                    break;
                case ((int)Window1.defaultComboBoxValue.EXCEL):
                    openFileDialog1.Filter = Application.Current.Windows[0].FindResource("excelFileFilterText").ToString() + " (*.xls;*.xlsx)|*.xls;*.xlsx;";
                    openFileDialog1.Title = Application.Current.Windows[0].FindResource("excelOpenTitle").ToString();
                    break;
            }

            // ShowDialog returns a nullable bool; only an explicit true, when the user picks a
            // file, goes on.
            if (true == openFileDialog1.ShowDialog())
            {
                setExternalPath(openFileDialog1.FileName);
                
                // Only the raw text-file index reads the new file at once; an Excel source without
                // parents is read when the range box loses focus.
                if (typeIndex == (int)Window1.defaultComboBoxValue.TEXTFILE)
                {
                    populateListFromFile();
                }
            }
        }

        /// <summary>
        /// Returns the trimmed text of one cell such as "C7", or an empty string. Window1's cache
        /// is asked first, keyed by externalPath, m_SheetIndex and the cell name, so after
        /// readExcelAllCellValuesInSingleCallForRange has run most calls need no Excel call.
        /// </summary>
        private string getCellValue(Excel.Worksheet excel_worksheet, string cellNumber)
        {
            string retVal = string.Empty;
            string originalCellNumber = cellNumber;

            if (null != excel_worksheet)
            {
                string cachedVal = string.Empty;
                if (Window1.isExcelValueCached(externalPath, m_SheetIndex, cellNumber, ref cachedVal))
                {
                    // Cached values from the block read are stored untrimmed, which is why callers
                    // trim the result again.
                    return cachedVal;
                }

                // A one-cell range such as "C7:C7" is requested; only a non-empty trimmed value
                // replaces the empty default.
                cellNumber = cellNumber + ":" + cellNumber;
                Excel.Range excel_cell = excel_worksheet.get_Range(cellNumber, Type.Missing);
                foreach (Excel.Range cell in excel_cell)
                {
                    object val = cell.Value2;
                    if (val != null)
                    {
                        string valStr = val.ToString();
                        valStr = valStr.Trim();
                        if (!string.IsNullOrEmpty(valStr))
                        {
                            retVal = valStr;
                        }                        
                    }
                }
            }

            // The result is cached even when empty or when there is no worksheet, so the same cell
            // is not asked for again for this path and sheet.
            Window1.cacheExcelValue(externalPath, m_SheetIndex, originalCellNumber, retVal);

            return retVal;
        }

        /// <summary>
        /// Normalises range text typed by the user or saved in a template, returns the text to
        /// display and sets range and m_SheetIndex as side effects; textValue receives the
        /// normalised input. With a null workbook the text comes back unchanged and nothing is set.
        /// </summary>
        private string  validateRangeAndIndex(Excel.Workbook workBook, string excelRange, ref string textValue)
        {
            if (null != workBook)
            {
                // Lets "A1-A5" be entered as well as "A1:A5". A sheet name before "(" keeps its
                // dashes.
                int rangeStart = excelRange.IndexOf("(") + 1;
                excelRange = excelRange.Substring(0, rangeStart) + excelRange.Substring(rangeStart).Replace("-", ":");
                textValue = excelRange;

                string sheetName = string.Empty;
                // Reading mode trusts range and m_SheetIndex as already set and only builds the
                // display form: with sheet index 2 and range "A1:A5" it returns the second sheet's
                // name followed by "(A1:A5)".
                if (IsReading())
                {
                    if (m_SheetIndex > 0)
                    {
                        sheetName = ((Excel.Worksheet)workBook.Sheets[m_SheetIndex]).Name;
                        if (sheetName != string.Empty)
                        {
                            excelRange = sheetName + "(" + range + ")";
                        }
                    }
                }
                else
                {
                    // Text with brackets is split into sheet name and range: "Sheet1(A1:A5)" has
                    // its first "(" at 6, so the sheet name is "Sheet1", the brackets are removed
                    // to give "Sheet1A1:A5", and everything from position 6 on, "A1:A5", becomes
                    // range.
                    int firstBracket = textValue.IndexOf("(");
                    int lastBracket = textValue.IndexOf(")");
                    if (firstBracket != -1 || lastBracket != -1)
                    {
                        // A lone ")" leaves no sheet name: "A1:A5)" is range "A1:A5".
                        firstBracket = Math.Max(firstBracket, 0);
                        sheetName = textValue.Substring(0, firstBracket);
                        textValue = textValue.Replace("(", "");
                        textValue = textValue.Replace(")", "");
                        range = textValue.Substring(firstBracket);
                        // The first sheet is the default; the sheets are compared by name ignoring
                        // case, and a name that matches none also leaves sheet 1.
                        m_SheetIndex = 1;
                        if (sheetName != string.Empty)
                        {
                            int totalSheetCount = workBook.Sheets.Count;
                            for (int i = 1; i <= totalSheetCount; i++)
                            {
                                string currentName = ((Excel.Worksheet)workBook.Sheets[i]).Name;
                                if (0 == string.Compare(sheetName, currentName, StringComparison.OrdinalIgnoreCase))
                                {
                                    m_SheetIndex = i;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without brackets the whole text is the range on the first sheet, for
                        // example "B2:B9".
                        range = textValue;
                        m_SheetIndex = 1;
                    }
                }
            }
            // Returns the dash-normalised text, or in reading mode the sheet-name display form.
            return excelRange;
        }

        /// <summary>
        /// Returns false only when an exception was caught and its message shown. It returns true,
        /// having read nothing, when there is no path, no range and no list, or a path not ending
        /// in .xls or .xlsx, in any case.
        /// </summary>
        private bool readAndFillDataFromExcel(string excelRange, ComboBox comboToFill, bool readOnlyColumnNames = false, bool readUsedCellsInColumn = false,
            HashSet<string> strListToFill = null, List<KeyValuePair<string, ParentItemData>> listOfRangeAndStrHash = null)
        {
            if (!string.IsNullOrEmpty(externalPath))
            {
                if (null != listOfRangeAndStrHash || !string.IsNullOrEmpty(excelRange))
                {
                    if (externalPath.EndsWith(".xls", StringComparison.OrdinalIgnoreCase) || externalPath.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // The workbook comes from Window1's store for this path. Everything
                            // after this, including parsing errors from bad range text, is inside
                            // the try, so any exception ends in the error message and a false
                            // result.
                            Excel.Workbook workBook = Window1.getStoredExcelWorkbook(externalPath);
                            
                            // List mode: each pair holds the range text typed in one parent column
                            // and the item set to fill for that column's key.
                            if (null != listOfRangeAndStrHash)
                            {
                                foreach(var parentData in listOfRangeAndStrHash)
                                {
                                    string srcRangeAndStrHash = parentData.Key;
                                    string textValue = string.Empty;
                                    if (IsReading())
                                    {
                                        // In reading mode a key of the saved form
                                        // "Sheet<index>(<range>)" is parsed directly: for
                                        // "Sheet3(B2:B8)" the five letters of "Sheet" are skipped,
                                        // giving sheet index 3 and range "B2:B8". A non-numeric
                                        // index makes Convert.ToInt32 throw, which ends in the
                                        // error message.
                                        if (srcRangeAndStrHash.StartsWith("Sheet"))
                                        {
                                            int firstBracket = srcRangeAndStrHash.IndexOf('(');
                                            int lastBracket = srcRangeAndStrHash.IndexOf(')');
                                            if (firstBracket != -1 && lastBracket != -1 &&
                                                lastBracket > firstBracket)
                                            {
                                                string sheetIndexStr = srcRangeAndStrHash.Substring(5, firstBracket - 5);
                                                m_SheetIndex = Convert.ToInt32(sheetIndexStr);
                                                range = srcRangeAndStrHash.Substring(firstBracket + 1, lastBracket - firstBracket - 1);
                                            }
                                        }
                                    }
                                    // Outside reading mode this parses the typed text, with or
                                    // without a sheet name, into range and m_SheetIndex; in
                                    // reading mode it builds the display form from the values just
                                    // parsed.
                                    string modifiedExcelRange = validateRangeAndIndex(workBook, srcRangeAndStrHash, ref textValue);
                                    // Pairs that left no range, no valid sheet index or no set to
                                    // fill are skipped.
                                    if (!string.IsNullOrEmpty(range) && m_SheetIndex > 0 && null != parentData.Value)
                                    {
                                        if (IsReading())
                                        {
                                            string colTitleOfParentData = getColTitleFromParentItemData(parentData.Value);
                                            // While reading, the box of this parent column is
                                            // overwritten with the display form, so a saved
                                            // "Sheet3(B2:B8)" is shown under the sheet's real
                                            // name.
                                            processAddingValueInTextBox(colTitleOfParentData, modifiedExcelRange, true);
                                        }

                                        // The range and sheet are kept with the set so
                                        // updatePanels can write them back later as
                                        // "Sheet<n>(<range>)". Every non-null cell value is added
                                        // as it stands, untrimmed; FillItemStrHashFromInputText
                                        // has already emptied the set.
                                        parentData.Value.rangeAndSheetIndexPair = new KeyValuePair<string, int>(range, m_SheetIndex);
                                        Excel.Worksheet excel_worksheet = (Excel.Worksheet)workBook.Sheets[m_SheetIndex];
                                        if (null != excel_worksheet)
                                        {
                                            foreach (Excel.Range cell in excel_worksheet.get_Range(range, Type.Missing))
                                            {
                                                object val = cell.Value2;
                                                if (val != null)
                                                {
                                                    parentData.Value.itemStrHash.Add(val.ToString());
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Single-range mode: the range comes from excelRange, and the
                                // result goes to comboToFill and/or strListToFill depending on the
                                // flags.
                                string textValue = string.Empty;
                                string modifiedExcelRange = validateRangeAndIndex(workBook, excelRange, ref textValue);
                                if (IsReading())
                                {
                                    // In reading mode the range box shows the sheet-name form
                                    // rather than the saved one.
                                    rangeTextBox.Text = modifiedExcelRange;
                                }

                                Excel.Worksheet excel_worksheet = (Excel.Worksheet)workBook.Sheets[m_SheetIndex];
                                if (null != excel_worksheet)
                                {
                                    if (null != comboToFill)
                                    {
                                        // The target combo is emptied before any of the three ways
                                        // below fills it.
                                        comboToFill.Items.Clear();
                                    }

                                    // Column-name mode lists the letters of the range's columns
                                    // once each: "B2:D9" gives "B", "C", "D". It needs a combo to
                                    // fill.
                                    if (readOnlyColumnNames && null != comboToFill)
                                    {
                                        // Read the entire range provided and take the column part from it
                                        Excel.Range excel_cells = excel_worksheet.get_Range(range, Type.Missing);
                                        if (null != excel_cells)
                                        {                                            
                                            foreach (Excel.Range cell in excel_cells.Columns)
                                            {
                                                int columnNumber = cell.Column;
                                                comboToFill.Items.Add(GetExcelColumnName(columnNumber));
                                            }
                                        }
                                    }
                                    else if (readUsedCellsInColumn)
                                    {
                                        // createParentItemDataMapFromParentValues is called before
                                        // the column is read; the read then fills sets found in
                                        // uniqueKeyAndParentItemDataMap.
                                        createParentItemDataMapFromParentValues();
                                        fillItemStrHashForListGroupFromExcel(excel_worksheet, comboToFill);
                                    }
                                    else
                                    {
                                        // Every cell of the range is read row by row, left to
                                        // right: "A1:B2" gives A1, B1, A2, B2. Non-empty trimmed
                                        // values go to the combo, duplicates included, and to
                                        // strListToFill, where a HashSet keeps each value once.
                                        // The ref arguments come back in ascending order, so
                                        // "B2:A1" is read like "A1:B2".
                                        string startColName = string.Empty;
                                        string endColName = string.Empty;
                                        int startRowNum = 0;
                                        int endRowNum = 0;

                                        getRowAndColNumbersFromRange(range, out startColName, out endColName, out startRowNum, out endRowNum);
                                        readExcelAllCellValuesInSingleCallForRange(excel_worksheet, ref startColName, ref endColName, ref startRowNum, ref endRowNum);
                                        int startColNum = excelColumnNameToNumber(startColName);
                                        int endColNum = excelColumnNameToNumber(endColName);

                                        // parse all the columns
                                        for (int curRow = startRowNum; curRow <= endRowNum; curRow++)
                                        {
                                            for (int curCol = startColNum; curCol <= endColNum; curCol++)
                                            {
                                                string curColName = GetExcelColumnName(curCol);
                                                string cellNumber = curColName + curRow.ToString();
                                                //Excel read individually
                                                string val = getCellValue(excel_worksheet, cellNumber);
                                                val = val.Trim();
                                                if (val != string.Empty)
                                                {
                                                    if (null != comboToFill)
                                                    {
                                                        comboToFill.Items.Add(val);
                                                    }

                                                    if (null != strListToFill)
                                                    {
                                                        strListToFill.Add(val);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(Application.Current.Windows[0].FindResource("listExternalFileError").ToString(), Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the current file into the task-pane combo. Excel files go through
        /// readAndFillDataFromExcel with the range box text. .csv and .txt files are split into
        /// items here; a file with any other extension leaves the combo empty.
        /// </summary>
        public void populateListFromFile()
        {
            if (null != externalPath)
            {
                ComboBox thisCombo = control as ComboBox;
                if (externalPath.EndsWith(".xls", StringComparison.OrdinalIgnoreCase) || externalPath.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    // An Excel source needs a range. With the range box empty, only the parent
                    // sets are refreshed, and only when parents exist.
                    if (rangeTextBox.Text != string.Empty)
                    {
                        readAndFillDataFromExcel(rangeTextBox.Text, thisCombo);
                        fillItemStrHashForGroupControl();
                    }
                    else
                    {
                        if (validParentExists)
                        {
                            fillItemStrHashForGroupControl();
                        }
                    }
                }
                else
                {
                    thisCombo.Items.Clear();
                    // The whole file is read at once; a missing or locked file throws from
                    // File.ReadAllText here, outside any catch.
                    string allText = File.ReadAllText(externalPath);
                    if (externalPath.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                    {
                        // Commas split first and newlines within each piece second, so "a,b\nc,d"
                        // gives "a", then "b" and "c", then "d". Pieces without a newline are
                        // added untrimmed, while pieces split at newlines are trimmed, which also
                        // drops a "\r" from Windows line ends.
                        if (allText.Contains(','))
                        {
                            foreach (string data in allText.Split(','))
                            {
                                //if ',' is not end of line, then check for new line within the data. If found then split by '\n'
                                //Otherwise add directly to the drop-down list.
                                if (data.Contains('\n'))
                                {
                                    foreach (string newLineData in data.Split('\n'))
                                    {
                                        // An empty piece ends the lines of that comma field.
                                        if (newLineData == "")
                                            break;
                                        thisCombo.Items.Add(newLineData.Trim());
                                    }
                                }
                                else
                                {
                                    thisCombo.Items.Add(data);
                                }
                            }
                        }
                        else if (allText.Contains('\n'))
                        {
                            //This case when other data apart from ',' or '\n' doesnot exists in the read data.
                            //Then check directly for carriage return ('\n') and split the data to populate in drop-down.
                            foreach (var dt in allText.Split('\n'))
                            {
                                // With no commas each line is an item, trimmed, up to the first
                                // empty line: "x\r\ny\r\n" gives "x" and "y".
                                if (dt == "")
                                    break;
                                if (null != dt)
                                {
                                    thisCombo.Items.Add(dt.Trim());
                                }
                            }
                        }
                    }
                    //for txt files, only carriage operation will be operated for items in the drop-down pick list.
                    else if (externalPath.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
                    {
                        // Unlike the .csv branch, the .txt branch does not stop at an empty line;
                        // every line is trimmed and added.
                        foreach (var dt in allText.Split('\n'))
                        {
                            if (null != dt)
                            {
                                thisCombo.Items.Add(dt.Trim());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// LostFocus handler of the range box, so a newly typed range is read as soon as the user
        /// leaves the box.
        /// </summary>
        public void updateListFromFile(object sender, EventArgs e)
        {
            populateListFromFile();
        }

        public int getSheetIndex()
        {
            return m_SheetIndex;
        }

        public void setSheetIndex(int index)
        {
            m_SheetIndex = index;
        }

        /// <summary>
        /// Reading mode makes range text parse as the saved "Sheet&lt;index&gt;(&lt;range&gt;)"
        /// form; see updatePanels.
        /// </summary>
        public bool IsReading()
        {
            return m_IsReading;
        }

        public void SetReading(bool reading)
        {
            m_IsReading = reading;
        }

        public string getRange()
        {
            return range;
        }

        /// <summary>
        /// Sets both the parsed range and the range box text. A reading-mode read builds its
        /// display form from this field, so it must be set before such a read.
        /// </summary>
        public void setRange(string newRange)
        {
            range = newRange;
            rangeTextBox.Text = newRange;
        }

        /// <summary>
        /// In a group this is the selected column letter, which callers join with a row number to
        /// name a cell, "C" and 7 giving "C7"; outside a group it is the selected source-type name.
        /// Empty string when nothing is selected.
        /// </summary>
        public string getColumnName()
        {
            if (null != typeBox.SelectedItem)
            {
                return typeBox.SelectedItem.ToString();
            }
            return string.Empty;
        }

       

        /// <summary>
        /// Rebuilds this control's panel data after its parents or its group have changed. In a
        /// group it reloads the column letters from the group's Excel range; outside a group it
        /// adds or removes the text-file entry to match whether parents exist. Returns false only
        /// when the group read fails.
        /// </summary>
        public override bool recreateThisControlPanelData(bool updateListGrpColEntries = true, bool listGrpOnlyRowNumsChanged = false)
        {
            // The base rebuild always runs with true, whatever value updateListGrpColEntries has.
            base.recreateThisControlPanelData(true);
            ListGroupControl grpCtrl = containerCtrl as ListGroupControl;
            if (null != grpCtrl)
            {
                string anExtPath = grpCtrl.getExternalPath();
                if (!string.IsNullOrEmpty(anExtPath))
                {
                    if (updateListGrpColEntries)
                    {
                        // The group's file becomes this control's file, so the reads below use the
                        // same workbook.
                        setExternalPath(anExtPath);
                        string previouslySelectedItemStr = string.Empty;
                        if (null != typeBox.SelectedItem)
                        {
                            // The column choice is carried over only when the caller says only row
                            // numbers changed, so the column letters still mean the same columns.
                            if (listGrpOnlyRowNumsChanged)
                            {
                                previouslySelectedItemStr = typeBox.SelectedItem.ToString();
                            }
                        }
                        // The selection is cleared before the refill; a previous column is chosen
                        // again only if it is still among the new letters, so "C" survives a
                        // change from "A1:D10" to "A1:D20".
                        typeBox.SelectedIndex = -1;

                        if (grpCtrl.getSourceType() == SourceType.EXTERNAL)
                        {
                            typeLabel.Content = "Column: ";
                            
                            string excelRange = grpCtrl.getExcelRange();
                            if (false == readAndFillDataFromExcel(excelRange, typeBox, true))
                            {
                                // A failed read returns false at once, skipping
                                // processUpdateTypeIndex.
                                return false;
                            }
                            if (string.Empty != previouslySelectedItemStr)
                            {
                                if (-1 != typeBox.Items.IndexOf(previouslySelectedItemStr))
                                {
                                    typeBox.SelectedItem = previouslySelectedItemStr;
                                }
                            }
                        }

                        // With no column selected the task-pane combo has nothing to show, so it
                        // is emptied.
                        if (typeBox.SelectedIndex == -1)
                        {
                            ComboBox thisCombo = control as ComboBox;
                            thisCombo.Items.Clear();
                        }
                    }
                    // Runs whenever the group has a path, even when updateListGrpColEntries is
                    // false and typeBox was left as it was.
                    processUpdateTypeIndex();
                }
            }
            else
            {
                // Outside a group the text-file entry exists only without parents. One entry short
                // of the full count means it is gone and is put back at its index; a full list
                // with parents present means it is removed, with a Text selection moved to List
                // first since the selected entry is about to disappear.
                if (validParentExists == false)
                {
                    if (typeBox.Items.Count == ((int)Window1.defaultComboBoxValue.TEXTFILE + 1))
                    {
                        typeBox.Items.Insert(((int)Window1.defaultComboBoxValue.TEXTFILE), textBoxType[(int)Window1.defaultComboBoxValue.TEXTFILE]);
                    }
                }
                else
                {
                    if (typeBox.Items.Count == ((int)Window1.defaultComboBoxValue.EXCEL + 1))
                    {
                        if (typeBox.SelectedIndex == (int)Window1.defaultComboBoxValue.TEXTFILE)
                        {
                            typeBox.SelectedIndex = (int)Window1.defaultComboBoxValue.LIST;
                        }
                        typeBox.Items.RemoveAt((int)Window1.defaultComboBoxValue.TEXTFILE);
                    }
                }
                // Adding or removing the entry moves the selection without a SelectionChanged, so
                // the source type is taken from it again.
                if (typeBox.SelectedIndex != -1)
                {
                    typeIndex = typeBox.SelectedIndex;
                }
                // The panels are rebuilt after the entry change, so a Text or Excel panel matches
                // the list now shown.
                updatePanels();
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the value or Excel panel for the selected source type and writes the stored
        /// parent data back into the new grid boxes. It does nothing while no type is selected.
        /// </summary>
        private void updatePanels()
        {
            if (null != typeBox.SelectedItem)
            {
                // The copy holds the same ParentItemData objects under the keys present before the
                // rebuild, so the stored data can be found again once the panels, and the map
                // behind them, are set up afresh.
                Dictionary<string, ParentItemData> mapDataCopy = null;
                if (null != uniqueKeyAndParentItemDataMap)
                {
                    mapDataCopy = new Dictionary<string, ParentItemData>(uniqueKeyAndParentItemDataMap);
                }

                if (typeBox.SelectedItem.ToString() == textBoxType[(int)Window1.defaultComboBoxValue.LIST])
                {
                    recreateValuePanel();
                }
                else if (typeBox.SelectedItem.ToString() == textBoxType[(int)Window1.defaultComboBoxValue.EXCEL])
                {
                    recreateExcelPanel();
                }

                if (null != mapDataCopy)
                {
                    bool excelDetailAdded = false;
                    // colTitleToUniqueStringList pairs each parent column title (Item1) with its
                    // unique key (Item2); titles with an empty key are skipped.
                    foreach(var titlestr in colTitleToUniqueStringList)
                    {
                        ParentItemData parentItemDataForKey = null;
                        if (!string.IsNullOrEmpty(titlestr.Item2))
                        {
                            if (mapDataCopy.TryGetValue(titlestr.Item2, out parentItemDataForKey))
                            {
                                if (typeBox.SelectedItem.ToString() == textBoxType[(int)Window1.defaultComboBoxValue.LIST])
                                {
                                    // For a typed list every stored value goes into a box of its
                                    // column; each fill adds an empty box below, so the column
                                    // grows as values come in.
                                    foreach (string itemStrHashData in parentItemDataForKey.itemStrHash)
                                    {
                                        processAddingValueInTextBox(titlestr.Item1, itemStrHashData);
                                    }
                                    fillItemStrHashForGroupControl();
                                }
                                else if (typeBox.SelectedItem.ToString() == textBoxType[(int)Window1.defaultComboBoxValue.EXCEL])
                                {
                                    // An Excel set is shown as one range text, and only when a
                                    // range was recorded for it.
                                    if (!string.IsNullOrEmpty(parentItemDataForKey.rangeAndSheetIndexPair.Key))
                                    {
                                        // Stored as "Sheet<index>(<range>)", for example
                                        // "Sheet2(A1:A5)". The read after the loop parses the
                                        // index back out of this form.
                                        string excelDetail = "Sheet" + parentItemDataForKey.rangeAndSheetIndexPair.Value.ToString() + "(" + parentItemDataForKey.rangeAndSheetIndexPair.Key + ")";
                                        processAddingValueInTextBox(titlestr.Item1, excelDetail);
                                        excelDetailAdded = true;
                                    }
                                }
                            }
                        }
                    }
                    // One read once every box holds the "Sheet<n>" form. Reading mode makes it
                    // parse that form and show sheet names. It is switched off straight after,
                    // so later user edits are parsed as names.
                    if (excelDetailAdded)
                    {
                        SetReading(true);
                        fillItemStrHashForGroupControl();
                        SetReading(false);
                    }
                }
            }
        }
        
        /// <summary>
        /// Fills each parent key's set from the worksheet: for every row of range, the parents'
        /// cells in that row form the key, and this control's cell in the same row is added to that
        /// key's set.
        /// </summary>
        private void fillItemStrHashForListGroup(Excel.Worksheet excel_worksheet, List<PropertyManagerControl> parentCtrlsList)
        {
            if (parentCtrlsList.Count > 0)
            {
                string startColName = string.Empty;
                string endColName = string.Empty;
                int startRowNum = 0;
                int endRowNum = 0;

                getRowAndColNumbersFromRange(range, out startColName, out endColName, out startRowNum, out endRowNum);
                // Loads the whole range into the cache first, so the per-cell reads below mostly
                // come from the cache; the row numbers come back in ascending order.
                readExcelAllCellValuesInSingleCallForRange(excel_worksheet, ref startColName, ref endColName, ref startRowNum, ref endRowNum);

                // parse all the parent column
                for (int curRow = startRowNum; curRow <= endRowNum; curRow++)
                {
                    string matchingString = string.Empty;
                    ParentItemData matchingParentItemData = null;
                    // Each parent must be a ListControl, since the foreach casts; its selected
                    // column letter and the row number name the cell, "B" and row 7 giving "B7".
                    foreach (ListControl parentCtrl in parentCtrlsList)
                    {
                        string parentColName = parentCtrl.getColumnName();
                        string cellNumber = parentColName + curRow.ToString();

                        //Excel read individually
                        string val = getCellValue(excel_worksheet, cellNumber);
                        val = val.Trim();

                        // Parent values are joined with "_" in parent order: parents reading "Red"
                        // and "L" in a row give the key "Red_L".
                        if (matchingString == string.Empty)
                        {
                            matchingString = val;
                        }
                        else
                        {
                            matchingString = matchingString + "_" + val;
                        }
                    }

                    if (null != uniqueKeyAndParentItemDataMap)
                    {
                        if (!string.IsNullOrEmpty(matchingString))
                        {
                            uniqueKeyAndParentItemDataMap.TryGetValue(matchingString, out matchingParentItemData);
                        }
                    }

                    // Only rows whose key is already in the map contribute; this control's own
                    // cell in that row, trimmed and non-empty, joins that key's set, and repeated
                    // values are kept once.
                    if (null != matchingParentItemData)
                    {
                        string curColName = getColumnName();
                        string cellNumber = curColName + curRow.ToString();
                        string val = getCellValue(excel_worksheet, cellNumber);
                        val = val.Trim();
                        if (val != string.Empty)
                        {
                            matchingParentItemData.itemStrHash.Add(val);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits a range such as "B3:D10" into column names "B" and "D" and rows 3 and 10 by
        /// stripping digits or letters from each end. Text without exactly one colon gives empty
        /// names and zero rows; an end without digits, such as "A:B", makes int.Parse throw.
        /// </summary>
        private void getRowAndColNumbersFromRange(string excelRange, out string startColName, 
            out string endColName, out int startRowNum, out int endRowNum)
        {
            startColName = endColName = string.Empty;
            startRowNum = endRowNum = 0;
            string[] result = excelRange.Split(':');
            if (result.Length == 2)
            {
                string startRange = result[0];
                string endRange = result[1];
                System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(@"[a-zA-Z]");
                startRowNum = int.Parse(rgx.Replace(startRange, ""));
                endRowNum = int.Parse(rgx.Replace(endRange, ""));
                System.Text.RegularExpressions.Regex rgx2 = new System.Text.RegularExpressions.Regex(@"[0-9]");
                startColName = rgx2.Replace(startRange, "");
                endColName = rgx2.Replace(endRange, "");
            }
        }

        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        /// <summary>
        /// Reads the whole rectangle of cells in one Value2 call and caches each cell's text for
        /// getCellValue. The corners are first put in ascending order, and the ref parameters hand
        /// that order back: "D10:B3" becomes B..D by 3..10, 8 rows by 3 columns, 24 cells cached.
        /// </summary>
        private void readExcelAllCellValuesInSingleCallForRange(Excel.Worksheet excel_worksheet, ref string startColName, 
            ref string endColName, ref int startRowNum, ref int endRowNum)
        {
            int startColNum = excelColumnNameToNumber(startColName);
            int endColNum = excelColumnNameToNumber(endColName);
            if (startColNum > endColNum)
            {
                Swap<string>(ref startColName, ref endColName);
                Swap<int>(ref startColNum, ref endColNum);
            }

            if (startRowNum > endRowNum)
            {
                Swap<int>(ref startRowNum, ref endRowNum);
            }

            int numberOfRows = endRowNum - startRowNum + 1;
            int numberOfColumns = endColNum - startColNum + 1;

            object[,] cellValues = null;
            // The block starts at the top-left cell and is resized to the row and column counts.
            Excel.Range excel_cells = excel_worksheet.Cells[startRowNum, startColNum];

            // A one-cell Value2 is a plain value rather than an array, so a 2x2 array is built and
            // the value put at [1, 1] to match the 1-based indexing the loop uses for larger
            // blocks.
            if (numberOfRows == 1 && numberOfColumns == 1)
            {
                cellValues = new object[2, 2];
                cellValues[1, 1] = excel_cells.Value2;
            }
            else
            {
                excel_cells = excel_cells.get_Resize(numberOfRows, numberOfColumns);
                cellValues = (object[,])excel_cells.Value2;
            }
            int curRow = startRowNum;

            // parse all the columns
            for (int i = 1; i <= numberOfRows; i++)
            {
                int curCol = startColNum;
                for (int j = 1; j <= numberOfColumns; j++)
                {
                    string curColName = GetExcelColumnName(curCol);
                    string cellNumber = curColName + curRow.ToString();

                    object val = cellValues[i, j];
                    string valStr = string.Empty;
                    if (val != null)
                    {
                        valStr = val.ToString();
                    }
                    // Empty cells are cached as empty strings, so getCellValue doesn't go back to
                    // Excel for them.
                    Window1.cacheExcelValue(externalPath, m_SheetIndex, cellNumber, valStr);
                    ++curCol;
                }
                ++curRow;
            }
        }
        /// <summary>
        /// With valid parents it fills the per-key sets and then shows the set for the parents'
        /// current selections; without parents it puts the distinct non-empty values of this
        /// control's column, over the range's rows, straight into comboToFill.
        /// </summary>
        private void fillItemStrHashForListGroupFromExcel(Excel.Worksheet excel_worksheet, ComboBox comboToFill)
        {
            if (null != excel_worksheet)
            {
                if (isValidParentDefined())
                {
                    // The loop runs over a copy, so changes to parentCtrlsList while cells are
                    // read do not disturb it.
                    List<PropertyManagerControl> parentCtrlsListCopy = new List<PropertyManagerControl>(parentCtrlsList);
                    fillItemStrHashForListGroup(excel_worksheet, parentCtrlsListCopy);
                    modifyTaskPaneComboBoxBasedOnParentSelection();
                }
                else
                {
                    string startColName = string.Empty;
                    string endColName = string.Empty;
                    int startRowNum = 0;
                    int endRowNum = 0;

                    getRowAndColNumbersFromRange(range, out startColName, out endColName, out startRowNum, out endRowNum);
                    readExcelAllCellValuesInSingleCallForRange(excel_worksheet, ref startColName, ref endColName, ref startRowNum, ref endRowNum);                    

                    // parse all the columns
                    for (int curRow = startRowNum; curRow <= endRowNum; curRow++)
                    {
                        // Only the rows of range are used; the column is always this control's
                        // selected column, even when that column lies outside range, in which case
                        // getCellValue reads each cell from Excel.
                        string curColName = getColumnName();
                        string cellNumber = curColName + curRow.ToString();
                        
                        //Excel read individually
                        string val = getCellValue(excel_worksheet, cellNumber);
                        val = val.Trim();

                        if (!string.IsNullOrEmpty(val) && null != comboToFill)
                        {
                            // IndexOf keeps each value once in the combo, in the order first met.
                            if (comboToFill.Items.IndexOf(val) == -1)
                            {
                                comboToFill.Items.Add(val);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds each parent column's item set from the boxes in parentAndCurrentValuesGrid.
        /// Without a list, each column's non-empty box texts become its items; with a list, a
        /// column holding exactly one value is handed back as a (range text, set) pair for an Excel
        /// read, and the set is left empty.
        /// </summary>
        private void FillItemStrHashFromInputText(List<KeyValuePair<string, ParentItemData>> retListOfParentDataAndRange = null)
        {
            if (null != parentAndCurrentValuesGrid)
            {
                int colCount = parentAndCurrentValuesGrid.ColumnDefinitions.Count;
                for (int j = 0; j < colCount; j++)
                {
                    List<string> valueStrList = new List<string>();
                    UIElementCollection gridElements = parentAndCurrentValuesGrid.Children;
                    TextBox nonEmptyTextBox = null;
                    TextBlock nonEmptyColTitle = null;
                    string parentColTitle = null;
                    // Each grid cell is a Border around a TextBlock title (row 0) or a TextBox
                    // value; cells are matched to column j by Grid.GetColumn.
                    foreach (var elem in gridElements)
                    {
                        Border border = elem as Border;
                        if (null != border)
                        {
                            nonEmptyTextBox = border.Child as TextBox;
                            UIElement container = border.Child;
                            if (null != nonEmptyTextBox)
                            {
                                if ((nonEmptyTextBox.Text != string.Empty) && (Grid.GetColumn(border) == j))
                                {
                                    valueStrList.Add(nonEmptyTextBox.Text);
                                }
                            }

                            nonEmptyColTitle = container as TextBlock;
                            if (null != nonEmptyColTitle)
                            {
                                if (nonEmptyColTitle.Text != string.Empty)
                                {
                                    if (Grid.GetColumn(border) == j)
                                    {
                                        parentColTitle = nonEmptyColTitle.Text;
                                    }
                                }
                            }
                        }
                    }

                    // The column's title is mapped to its parent key; a column with no title
                    // passes null to getUniqueKeyFromColTitle.
                    string matchingString = getUniqueKeyFromColTitle(parentColTitle);

                    if (matchingString != string.Empty)
                    {
                        ParentItemData matchingParentItemData = null;
                        if (null != uniqueKeyAndParentItemDataMap)
                        {
                            if (!string.IsNullOrEmpty(matchingString))
                            {
                                if (uniqueKeyAndParentItemDataMap.TryGetValue(matchingString, out matchingParentItemData))
                                {
                                    // The set is cleared before refilling, so values deleted from
                                    // the boxes don't survive.
                                    matchingParentItemData.itemStrHash.Clear();
                                    if (null != retListOfParentDataAndRange && valueStrList.Count == 1)
                                    {
                                        KeyValuePair<string, ParentItemData> tempPair = new KeyValuePair<string, ParentItemData>(valueStrList[0], matchingParentItemData);
                                        retListOfParentDataAndRange.Add(tempPair);
                                    }
                                    else
                                    {
                                        foreach (string parentItemDataElem in valueStrList)
                                        {
                                            if (!string.IsNullOrEmpty(parentItemDataElem))
                                            {
                                                matchingParentItemData.itemStrHash.Add(parentItemDataElem);
                                            }
                                        }
                                    }                                    
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the parent sets from the current panel, then lets the container rebuild
        /// children that depend on this control and refreshes this control's combo. The set refresh
        /// happens only with valid parents and a selected type.
        /// </summary>
        public void fillItemStrHashForGroupControl(TextBox modifiedTextBox = null)
        {
            if (validParentExists && null != typeBox.SelectedItem)
            {
                if (typeBox.SelectedItem.ToString() == textBoxType[(int)Window1.defaultComboBoxValue.LIST])
                {
                    // A typed list takes the values straight from the grid boxes.
                    FillItemStrHashFromInputText(null);
                }
                else if (typeBox.SelectedItem.ToString() == textBoxType[(int)Window1.defaultComboBoxValue.EXCEL])
                {
                    // When the changed box is a grid box, only its own column is re-read from the
                    // range typed in it, and that column's range and sheet are recorded.
                    PropManagerTextBox manTextBox = modifiedTextBox as PropManagerTextBox;
                    if (null != manTextBox)
                    {
                        string colTitle = manTextBox.colTitle;
                        string matchingString;
                        matchingString = getUniqueKeyFromColTitle(colTitle);
                        ParentItemData matchingParentItemData = null;
                        if (null != uniqueKeyAndParentItemDataMap)
                        {
                            if (!string.IsNullOrEmpty(matchingString))
                            {
                                if (uniqueKeyAndParentItemDataMap.TryGetValue(matchingString, out matchingParentItemData))
                                {
                                    matchingParentItemData.itemStrHash.Clear();
                                    // Read all datas from this range and fill into matchingParentItemData's itemStrHash
                                    readAndFillDataFromExcel(manTextBox.Text, null, false, false, matchingParentItemData.itemStrHash);
                                    matchingParentItemData.rangeAndSheetIndexPair = new KeyValuePair<string, int>(range, m_SheetIndex);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a specific box, every column holding a single range text is
                        // collected and all of them are read from Excel in one list-mode call.
                        List<KeyValuePair<string, ParentItemData>> listToFill = new List<KeyValuePair<string, ParentItemData>>();
                        FillItemStrHashFromInputText(listToFill);
                        readAndFillDataFromExcel(string.Empty, null, false, false, null, listToFill);
                    }
                }
            }
            if (null != containerCtrl)
            {
                containerCtrl.recreateChildrenControlPanelData(this);
            }
            modifyTaskPaneComboBoxBasedOnParentSelection();
        }

        /// <summary>
        /// Builds this control's part of the properties grid after the base part. In a group only a
        /// column selector is shown; otherwise a type selector, path row, Excel range panel, value
        /// panel and allow-custom checkbox. Each call clears the panels first, so it can run again.
        /// </summary>
        public override void createPropertiesGrid()
        {
            ListGroupControl grpCtrl = containerCtrl as ListGroupControl;

            middleGrid.Children.Clear();
            filePathPanel.Children.Clear();
            excelPanel.Children.Clear();
            valuePanel.Children.Clear();

            ComboBox thisCombo = control as ComboBox;
            base.createPropertiesGrid();

            // A group supplies the file and the source, so only the column choice is made here;
            // recreateThisControlPanelData fills typeBox with the column letters.
            if (grpCtrl != null)
            {
                // Create middle group
                RowDefinition typeRow = new RowDefinition();
                RowDefinition excelRow = new RowDefinition();

                middleGrid.RowDefinitions.Add(typeRow);
                middleGrid.RowDefinitions.Add(excelRow);

                typeLabel.Content = "Column: ";
                typeLabel.Style = defaultLabelStyle;
                typeLabel.HorizontalAlignment = HorizontalAlignment.Left;
                typeLabel.VerticalAlignment = VerticalAlignment.Top;
                typeLabel.Height = 25;
                typeLabel.Margin = new Thickness(0, 5, 0, 0);
                typeBox.VerticalAlignment = VerticalAlignment.Top;
                typeBox.Margin = new Thickness(defaultIndent, 8, 0, 0);
                typeBox.Style = defaultComboBoxStyle;
                typeBox.ItemContainerStyle = defaultComboBoxItemStyle;
                typeBox.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(updateTypeIndex));
                middleGrid.Children.Add(typeLabel);
                middleGrid.Children.Add(typeBox);

                propertiesGrid.Children.Add(middleGrid);
            }
            else
            {
                // Create middle group
                RowDefinition typeRow = new RowDefinition();
                RowDefinition pathRow = new RowDefinition();

                middleGrid.RowDefinitions.Add(typeRow);
                middleGrid.RowDefinitions.Add(pathRow);

                typeLabel.Content = "Type: ";
                typeLabel.Style = defaultLabelStyle;
                typeLabel.HorizontalAlignment = HorizontalAlignment.Left;
                typeLabel.VerticalAlignment = VerticalAlignment.Top;
                typeLabel.Height = 25;
                typeLabel.Margin = new Thickness(0, 5, 0, 0);
                typeBox.VerticalAlignment = VerticalAlignment.Top;
                typeBox.Margin = new Thickness(defaultIndent, 8, 0, 0);
                typeBox.Style = defaultComboBoxStyle;
                typeBox.ItemContainerStyle = defaultComboBoxItemStyle;
                typeBox.Items.Clear();

                // The Excel entry is offered only when Office is present, so without it typeBox
                // holds the list and text-file entries only.
                if (Window1.isOfficePresent())
                {
                    foreach (string item in textBoxType)
                    {
                        typeBox.Items.Add(item);
                    }
                }
                else
                {
                    typeBox.Items.Add(textBoxType[(int)Window1.defaultComboBoxValue.LIST]);
                    typeBox.Items.Add(textBoxType[(int)Window1.defaultComboBoxValue.TEXTFILE]);
                }

                typeBox.SelectedIndex = typeIndex;
                typeBox.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(updateTypeIndex));
                middleGrid.Children.Add(typeLabel);
                middleGrid.Children.Add(typeBox);

                Label pathLabel = new Label();
                pathLabel.Content = Application.Current.Windows[0].FindResource("pathLabel").ToString();
                pathLabel.Style = defaultLabelStyle;
                pathLabel.VerticalAlignment = VerticalAlignment.Top;

                filePathBox.Style = defaultTextBoxStyle;
                filePathBox.VerticalAlignment = VerticalAlignment.Top;
                filePathBox.Margin = new Thickness(defaultIndent, 3, 30, 0);

                filePathButton.HorizontalAlignment = HorizontalAlignment.Right;
                filePathButton.VerticalAlignment = VerticalAlignment.Top;
                filePathButton.Content = "...";
                filePathButton.Height = 20;
                filePathButton.Width = 24;
                filePathButton.Style = defaultButtonStyle;
                filePathButton.Margin = new Thickness(defaultIndent, 2, 0, 0);

                // The path row, Excel panel and value panel share the first row of middleGrid,
                // separated by top margins, and setSourceType shows the ones for the current type.
                filePathPanel.Margin = new Thickness(0, 34, 0, 0);
                filePathPanel.Children.Add(pathLabel);
                filePathPanel.Children.Add(filePathBox);
                filePathPanel.Children.Add(filePathButton);
                filePathPanel.Visibility = Visibility.Hidden;
                if (middleGrid.Children.Contains(filePathPanel) == false)
                {
                    middleGrid.Children.Add(filePathPanel);
                }

                // The Excel panel is built before the value panel; with parents both build a
                // parent grid, and parentAndCurrentValuesGrid ends up pointing at the value
                // panel's grid.
                recreateExcelPanel();
                excelPanel.Visibility = Visibility.Hidden;
                excelPanel.Margin = new Thickness(0, 60, 0, 0);
                middleGrid.Children.Add(excelPanel);

                recreateValuePanel();
                valuePanel.Visibility = Visibility.Visible;
                middleGrid.Children.Add(valuePanel);

                allowCustom.IsChecked = thisCombo.IsEditable;
                allowCustom.Content = Application.Current.Windows[0].FindResource("allowCustomText").ToString();
                allowCustom.Margin = new Thickness(defaultIndent, 10, 0, 0);
                allowCustom.AddHandler(CheckBox.CheckedEvent, new RoutedEventHandler(updateEditable));
                allowCustom.AddHandler(CheckBox.UncheckedEvent, new RoutedEventHandler(updateEditable));
                allowCustom.Style = defaultCheckBoxStyle;
                // The checkbox sits in the second row, below the stacked panels.
                Grid.SetRow(allowCustom, 1);
                middleGrid.Children.Add(allowCustom);

                propertiesGrid.Children.Add(middleGrid);
            }
        }

        /// <summary>
        /// Builds the range input. Without parents it is the single range box; with parents it is a
        /// scrolling grid with one column per parent title, each with a box for that column's range
        /// text.
        /// </summary>
        private void recreateExcelPanel()
        {
            excelPanel.Children.Clear();
            excelPanel.ColumnDefinitions.Clear();

            Label excelRange = new Label();
            excelRange.Content = Application.Current.Windows[0].FindResource("rangeLabel").ToString();
            excelRange.Style = defaultLabelStyle;
            excelRange.Margin = new Thickness(0, 3, 0, 0);

            if (!validParentExists)
            {
                rangeTextBox.Style = defaultTextBoxStyle;
                rangeTextBox.VerticalAlignment = VerticalAlignment.Top;
                rangeTextBox.Margin = new Thickness(defaultIndent, 6, 0, 0);

                Label excelRangeExample = new Label();
                excelRangeExample.Content = Application.Current.Windows[0].FindResource("rangeLabelExample").ToString();
                excelRangeExample.Style = defaultLabelStyle;
                excelRangeExample.Margin = new Thickness(defaultIndent, 25, 0, 0);

                excelPanel.Children.Add(excelRange);
                excelPanel.Children.Add(rangeTextBox);
                excelPanel.Children.Add(excelRangeExample);
            }
            else
            {
                ColumnDefinition columnLabel = new ColumnDefinition();
                columnLabel.Width = new GridLength(defaultIndent);
                excelPanel.ColumnDefinitions.Add(columnLabel);

                ColumnDefinition columnData = new ColumnDefinition();
                excelPanel.ColumnDefinitions.Add(columnData);

                // A new grid replaces the field, so later grid operations work on this panel's
                // boxes.
                parentAndCurrentValuesGrid = new Grid();

                List<string> stringListOfColTitles = createParentItemDataMapFromParentValues();

                foreach (string str in stringListOfColTitles)
                {
                    ColumnDefinition columnDef = new ColumnDefinition();
                    parentAndCurrentValuesGrid.ColumnDefinitions.Add(columnDef);
                }

                // Two fixed-height rows: titles in row 0 and the first value box of each column in
                // row 1.
                for (int j = 0; j < 2; j++)
                {
                    RowDefinition rowDef = new RowDefinition();
                    rowDef.Height = new GridLength(22);
                    parentAndCurrentValuesGrid.RowDefinitions.Add(rowDef);
                }

                ScrollViewer mainScrollViewer = new ScrollViewer();
                mainScrollViewer.VerticalAlignment = VerticalAlignment.Top;
                mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                mainScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                mainScrollViewer.Height = 60;

                int loopCounter = 0;
                foreach (string colTitle in stringListOfColTitles)
                {
                    TextBlock textRow1 = new TextBlock();
                    textRow1.Style = defaultTextBlockStyleWrap;
                    textRow1.VerticalAlignment = VerticalAlignment.Center;
                    textRow1.Margin = new Thickness(2, 0, 0, 0);
                    textRow1.Text = colTitle;

                    Border borderRow1 = new Border();
                    borderRow1.BorderBrush = defaultListBoxBorderBrush;
                    borderRow1.BorderThickness = new Thickness(1);
                    borderRow1.Child = textRow1;

                    Grid.SetRow(borderRow1, 0);
                    Grid.SetColumn(borderRow1, loopCounter);
                    parentAndCurrentValuesGrid.Children.Add(borderRow1);

                    PropManagerTextBox textRow2 = new PropManagerTextBox();
                    textRow2.Style = defaultTextBoxInGridStyle;
                    // The box keeps its column title so fillItemStrHashForGroupControl can map an
                    // edit back to the parent key.
                    textRow2.colTitle = colTitle;

                    Border borderRow2 = new Border();
                    borderRow2.BorderBrush = defaultListBoxBorderBrush;
                    borderRow2.BorderThickness = new Thickness(1);
                    borderRow2.Child = textRow2;
                    textRow2.AddHandler(TextBox.PreviewKeyDownEvent, new KeyEventHandler(textboxKeyAction));
                    textRow2.AddHandler(TextBox.LostFocusEvent, new RoutedEventHandler(updateListItems));

                    Grid.SetRow(borderRow2, 1);
                    Grid.SetColumn(borderRow2, loopCounter);
                    parentAndCurrentValuesGrid.Children.Add(borderRow2);

                    ++loopCounter;
                }
                mainScrollViewer.Content = parentAndCurrentValuesGrid;

                Grid.SetColumn(excelRange, 0);
                excelPanel.Children.Add(excelRange);
                Grid.SetColumn(mainScrollViewer, 1);
                excelPanel.Children.Add(mainScrollViewer);
            }
        }

        /// <summary>
        /// Builds the value input. Without parents it is a scrolling stack of boxes filled from the
        /// task-pane combo's items; with parents it is the same title-and-box grid as
        /// recreateExcelPanel, where each box holds one value for its column.
        /// </summary>
        private void recreateValuePanel()
        {
            ComboBox thisCombo = control as ComboBox;
            valuePanel.Children.Clear();
            valuePanel.ColumnDefinitions.Clear();
            valuesBox.Children.Clear();

            Label valuesLabel = new Label();
            valuesLabel.Content = Application.Current.Windows[0].FindResource("valuesLabel").ToString();
            valuesLabel.Style = defaultLabelStyle;
            valuesLabel.HorizontalAlignment = HorizontalAlignment.Left;
            valuesLabel.VerticalAlignment = VerticalAlignment.Top;
            valuesLabel.Margin = new Thickness(0, -1, 0, 0);

            if (!validParentExists)
            {
                // A fresh StackPanel replaces the field, so boxes from an earlier build no longer
                // count for key navigation or list rebuilding.
                valuesBox = new StackPanel();
                ScrollViewer newView = new ScrollViewer();
                newView.VerticalAlignment = VerticalAlignment.Top;
                newView.Height = 74;
                newView.Margin = new Thickness(defaultIndent, 1.5, 0, 0);
                newView.Template = defaultScrollViewerTemplate;

                valuesBox.Orientation = Orientation.Vertical;
                valuesBox.Children.Clear();

                for (int i = 0; i < thisCombo.Items.Count; i++)
                {
                    if (thisCombo.Items[i] != null)
                    {
                        valuesBox.Children.Add(addChoiceTextBox(thisCombo.Items[i].ToString()));
                    }
                }
                // At least four boxes are shown: one item gives one filled and three empty boxes,
                // while six items give six boxes and no padding, since 4 - 6 is negative.
                for (int i = 0; i < 4 - thisCombo.Items.Count; i++)
                {
                    valuesBox.Children.Add(addChoiceTextBox(""));
                }

                newView.Content = valuesBox;

                valuePanel.Margin = new Thickness(0, 35, 0, 0);
                valuePanel.Children.Add(valuesLabel);
                valuePanel.Children.Add(newView);
            }
            else
            {
                ColumnDefinition columnLabel = new ColumnDefinition();
                columnLabel.Width = new GridLength(defaultIndent);
                valuePanel.ColumnDefinitions.Add(columnLabel);

                ColumnDefinition columnData = new ColumnDefinition();
                valuePanel.ColumnDefinitions.Add(columnData);


                // As in recreateExcelPanel, this grid becomes the one the grid operations use.
                parentAndCurrentValuesGrid = new Grid();

                List<string> stringListOfColTitles = createParentItemDataMapFromParentValues();

                foreach (string str in stringListOfColTitles)
                {
                    ColumnDefinition columnDef = new ColumnDefinition();
                    parentAndCurrentValuesGrid.ColumnDefinitions.Add(columnDef);
                }

                for (int j = 0; j < 2; j++)
                {
                    RowDefinition rowDef = new RowDefinition();
                    rowDef.Height = new GridLength(22);
                    parentAndCurrentValuesGrid.RowDefinitions.Add(rowDef);
                }

                ScrollViewer mainScrollViewer = new ScrollViewer();
                mainScrollViewer.VerticalAlignment = VerticalAlignment.Top;
                mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                mainScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                mainScrollViewer.Height = 60;

                int loopCounter = 0;
                foreach (string colTitle in stringListOfColTitles)
                {
                    TextBlock textRow1 = new TextBlock();
                    textRow1.Style = defaultTextBlockStyleWrap;
                    textRow1.VerticalAlignment = VerticalAlignment.Center;
                    textRow1.Margin = new Thickness(2, 0, 0, 0);
                    textRow1.Text = colTitle;

                    Border borderRow1 = new Border();
                    borderRow1.BorderBrush = defaultListBoxBorderBrush;
                    borderRow1.BorderThickness = new Thickness(1);
                    borderRow1.Child = textRow1;

                    Grid.SetRow(borderRow1, 0);
                    Grid.SetColumn(borderRow1, loopCounter);
                    parentAndCurrentValuesGrid.Children.Add(borderRow1);

                    PropManagerTextBox textRow2 = new PropManagerTextBox();
                    textRow2.Style = defaultTextBoxInGridStyle;
                    textRow2.colTitle = colTitle;

                    Border borderRow2 = new Border();
                    borderRow2.BorderBrush = defaultListBoxBorderBrush;
                    borderRow2.BorderThickness = new Thickness(1);
                    borderRow2.Child = textRow2;
                    textRow2.AddHandler(TextBox.PreviewKeyDownEvent, new KeyEventHandler(textboxKeyAction));
                    textRow2.AddHandler(TextBox.LostFocusEvent, new RoutedEventHandler(updateListItems));

                    Grid.SetRow(borderRow2, 1);
                    Grid.SetColumn(borderRow2, loopCounter);
                    parentAndCurrentValuesGrid.Children.Add(borderRow2);

                    ++loopCounter;
                }
                mainScrollViewer.Content = parentAndCurrentValuesGrid;

                Grid.SetColumn(valuesLabel, 0);
                valuePanel.Children.Add(valuesLabel);
                Grid.SetColumn(mainScrollViewer, 1);
                valuePanel.Children.Add(mainScrollViewer);
            }
        }

        /// <summary>
        /// Writes textToAdd into the first empty value box of the column titled colTitle, or, with
        /// overrideStr, into its first box whatever it holds. For the typed-list source a fresh
        /// empty box is then added below. Nothing happens before a parent grid exists or when no
        /// title matches.
        /// </summary>
        public void processAddingValueInTextBox(string colTitle, string textToAdd, bool overrideStr = false)
        {
            if (null == parentAndCurrentValuesGrid)
            {
                return;
            }
            UIElementCollection uiElements = parentAndCurrentValuesGrid.Children;
            // Search for col title that matches colTitle in 0th row
            int matchingColIndex = -1;
            // Children are scanned in the order they were added; each column's title border comes
            // before its boxes, so the match is known by the time that column's boxes are reached.
            foreach (var elem in uiElements)
            {
                Border border = elem as Border;
                if (null != border)
                {
                    TextBox nonEmptyTextBox = null;
                    TextBlock nonEmptyColTitle = null;
                    UIElement container = border.Child;
                    int row = Grid.GetRow(border);
                    int column = Grid.GetColumn(border);
                    if (row == 0)
                    {
                        nonEmptyColTitle = container as TextBlock;
                        if (null != nonEmptyColTitle)
                        {
                            if (nonEmptyColTitle.Text != string.Empty)
                            {
                                if (colTitle == nonEmptyColTitle.Text)
                                {
                                    matchingColIndex = column;
                                }
                            }
                        }
                    }
                    else
                    {
                        nonEmptyTextBox = container as TextBox;
                        if (null != nonEmptyTextBox)
                        {
                            if (nonEmptyTextBox.Text == string.Empty || overrideStr)
                            {
                                if (matchingColIndex != -1)
                                {
                                    if (matchingColIndex == column)
                                    {
                                        if (row > 0)
                                        {
                                            nonEmptyTextBox.Text = textToAdd;
                                            if (null != typeBox.SelectedItem)
                                            {
                                                if (typeBox.SelectedItem.ToString() == textBoxType[(int)Window1.defaultComboBoxValue.LIST])
                                                {
                                                    addNewTextBoxToGrid(nonEmptyTextBox);
                                                }
                                            }
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds an empty value box below modifiedTextBox in its column, unless an empty box already
        /// waits below it there. When the box is in the last row a new row is added first, and the
        /// scroll viewer is made taller.
        /// </summary>
        private void addNewTextBoxToGrid(TextBox modifiedTextBox)
        {
            if (null != modifiedTextBox)
            {
                if (null != parentAndCurrentValuesGrid)
                {
                    UIElement container = modifiedTextBox.Parent as UIElement;
                    if (null != container)
                    {
                        int rowOfTextBox = Grid.GetRow(container);
                        int colOfTextBox = Grid.GetColumn(container);

                        // First run through to see if there are empty boxes in same column, then return
                        bool emptyAvailableInSameColumn = false;
                        UIElementCollection uiElements = parentAndCurrentValuesGrid.Children;
                        TextBox nonEmptyTextBox = null;
                        foreach (var elem in uiElements)
                        {
                            Border border = elem as Border;
                            if (null != border)
                            {
                                nonEmptyTextBox = border.Child as TextBox;
                                if (null != nonEmptyTextBox)
                                {
                                    if (nonEmptyTextBox.Text == string.Empty)
                                    {
                                        int row = Grid.GetRow(border);
                                        if ((Grid.GetColumn(border) == colOfTextBox) && (row > rowOfTextBox))
                                        {
                                            emptyAvailableInSameColumn = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        
                        if (!emptyAvailableInSameColumn)
                        {
                            // Rows are added only at the bottom, each 22 units high.
                            if (rowOfTextBox == (parentAndCurrentValuesGrid.RowDefinitions.Count - 1))
                            {
                                RowDefinition rowDef = new RowDefinition();
                                rowDef.Height = new GridLength(22);
                                parentAndCurrentValuesGrid.RowDefinitions.Add(rowDef);
                            }

                            PropManagerTextBox textRow2 = new PropManagerTextBox();
                            textRow2.Style = defaultTextBoxInGridStyle;

                            Border borderRow2 = new Border();
                            borderRow2.BorderBrush = defaultListBoxBorderBrush;
                            borderRow2.BorderThickness = new Thickness(1);
                            borderRow2.Child = textRow2;
                            textRow2.AddHandler(TextBox.PreviewKeyDownEvent, new KeyEventHandler(textboxKeyAction));
                            textRow2.AddHandler(TextBox.LostFocusEvent, new RoutedEventHandler(updateListItems));

                            Grid.SetRow(borderRow2, ++rowOfTextBox);
                            Grid.SetColumn(borderRow2, colOfTextBox);
                            ScrollViewer thisScroll = parentAndCurrentValuesGrid.Parent as ScrollViewer;
                            if (null != thisScroll)
                            {
                                // The viewer height is 20 per row plus 20, capped at 200: 3 rows
                                // give 80, while 10 rows would give 220 and are held at 200.
                                int heightOfNewRow = (parentAndCurrentValuesGrid.RowDefinitions.Count * 20) + 20;
                                if (heightOfNewRow < 200)
                                {
                                    thisScroll.Height = heightOfNewRow;
                                }
                                else
                                {
                                    thisScroll.Height = 200;
                                }
                            }
                            parentAndCurrentValuesGrid.Children.Add(borderRow2);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Creates one flat-list value box with the same key and focus-loss handlers as the grid
        /// boxes. A bottom margin of -0.5 lets stacked boxes overlap by half a unit, and a NaN
        /// width leaves the width to the layout.
        /// </summary>
        private TextBox addChoiceTextBox(string text)
        {
            TextBox newText = new TextBox();
            newText.Margin = new Thickness(0, 0, 0, -1 + 0.5);
            newText.Width = double.NaN;
            newText.AddHandler(TextBox.PreviewKeyDownEvent, new KeyEventHandler(textboxKeyAction));
            newText.AddHandler(TextBox.LostFocusEvent, new RoutedEventHandler(updateListItems));
            newText.Text = text;
            newText.Style = defaultTextBoxStyle;
            return newText;
        }
    }
}
