namespace PropertiesManager
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Text.RegularExpressions;
    using Microsoft.Win32;
    using Workbook = Microsoft.Office.Interop.Excel.Workbook;
    using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
    internal class ListGroupControl : GroupBoxControl
    {
        /// <summary>
        /// One label string per source type, indexed like typeIndex; only the Excel entry exists,
        /// so the type label always reads this entry.
        /// </summary>
        private string[] textBoxType = { Application.Current.Windows[0].FindResource("listTypeExcel").ToString() };
        private string externalPath;
        private string range;
        private bool m_IsReading = false;
        private Grid excelPanel = new Grid();
        private TextBox rangeTextBox = new TextBox();
        /// <summary>
        /// Sheet indexes are 1-based, matching the workbook's Sheets collection, so 1 is the first
        /// sheet and the fallback when no name matches.
        /// </summary>
        private int m_SheetIndex = 1;
        private string excelRangeString;
        private int typeIndex;
        private Grid filePathPanel = new Grid();
        private TextBox filePathBox = new TextBox();
        private Button filePathButton = new Button();

        /// <summary>
        /// The display name and all user messages come from resources on the first open window, so
        /// that window must exist and hold these keys before construction.
        /// </summary>
        public ListGroupControl(Expander listGroup) : base(listGroup, Application.Current.Windows[0].FindResource("defaultListGroupName").ToString())
        {
            this.setControlType(ControlType.ListGroup);
            this.isListGroupVal = true;
        }

        //Gets the external path of a file used for List Group
        public string getExternalPath()
        {
            return this.externalPath;
        }

        //Sets the external path and updates the filePathBox container
        //Returns true if successfully set, false if the filepath is invalid (file not found in path)
        public bool setExternalPath(string newPath)
        {
            //check if file is in new path
            if(File.Exists(newPath))
            {
                //File exists
                this.externalPath = newPath;
                this.filePathBox.Text = newPath;
                return true;
            }

            //Check if file is in same directory
            string fileName = Path.GetFileName(newPath);
            // Assumes the first window is a Window1; any other window type gives null here and the
            // next call throws.
            Window1 wind = Application.Current.Windows[0] as Window1;
            string filePath = wind.GetopenedFilePath();
            string dirPath = Path.GetDirectoryName(filePath);
            // Fallback keeps only the file name, so a workbook moved alongside the opened file is
            // still found, e.g. "C:\old\list.xlsx" becomes "<opened dir>\list.xlsx".
            dirPath = dirPath + "\\" + fileName;
            if (File.Exists(dirPath))
            {
                //File exists in same directory
                this.externalPath = dirPath;
                this.filePathBox.Text = dirPath;
                return true;
            }

            //check defaultSave directory
            filePath = wind.GetdefaultSavePath();
            dirPath = Path.GetDirectoryName(filePath);
            dirPath = dirPath + "\\" + fileName;
            if (File.Exists(dirPath))
            {
                //File exists in default save directory
                this.externalPath = dirPath;
                this.filePathBox.Text = dirPath;
                return true;
            }

            //If file not in any of these locations, throw error and return false
            MessageBox.Show(Application.Current.Windows[0].FindResource("filenotfoundError").ToString() + " - \n" + fileName, Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());

            // On failure externalPath and the path box keep their previous values.
            return false;
        }

        //Get the excel range used in list group
        public string getExcelRange()
        {
            return this.excelRangeString;
        }

        //Gets range of a list group
        public string getRange()
        {
            return this.range;
        }

        //Sets a new range for a list group
        public void setRange(string newRange)
        {
            this.range = newRange;
            this.rangeTextBox.Text = newRange;
        }

        //Gets the source type. Currently only Excel (0)
        public int getSourceType()
        {
            return this.typeIndex;
        }

        //Sets the source type. Currently only Excel (0)
        public void setSourceType(int newTypeIndex)
        {
            this.typeIndex = newTypeIndex;
            if(this.typeIndex == ListControl.SourceType.EXTERNAL)
            {
                //Show Excel specific options when currently in Excel mode
                this.excelPanel.Visibility = Visibility.Visible;
            }
        }

        // Retrieves the sheet index of the excel workbook the range is pulled from
        public int getSheetIndex()
        {
            return this.m_SheetIndex;
        }

        // Sets the sheet index of the excel workbook the range is pulled from
        public void setSheetIndex(int index)
        {
            this.m_SheetIndex = index;
        }

        //Method called when attempting to change the source external file. 
        //Updates the display in options and sets the source path/object if valid location is chosen
        public void setupExternalSource(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            //Excel file type specific options
            if(this.typeIndex == ListControl.SourceType.EXTERNAL)
            {
                fileDialog.Filter = Application.Current.Windows[0].FindResource("excelFileFilterText").ToString() + " (*.xls;*.xlsx)|*.xls;*.xlsx;";
                fileDialog.Title = Application.Current.Windows[0].FindResource("excelOpenTitle").ToString();
            }
            //Display file location selector
            if(fileDialog.ShowDialog() == true)
            {
                // The return value is ignored; a failed lookup has already shown its own message
                // and left the old path in place.
                this.setExternalPath(fileDialog.FileName);

                //redraw list group tree if there's currently a name
                if (!string.IsNullOrEmpty(this.getExcelRange()))
                {
                    // A new file with an existing range clears the children and does not preserve
                    // earlier state, since rows from another file have no tie to the old ones.
                    this.recreateChildrenControlPanelData(null, true, false);
                }

            }
        }

        //Check validity of Excel filepath and range option
        public bool checkValidExcelAndRange()
        {
            bool isValid = false;
            if (this.externalPath != null)
            {
                if (this.externalPath.EndsWith(".xls", StringComparison.OrdinalIgnoreCase) || this.externalPath.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
                {

                    //Open
                    try
                    {
                        Workbook wb = Window1.getStoredExcelWorkbook(this.externalPath);
                        // A dash is accepted as a range separator, so "A1-B5" is stored and shown
                        // as "A1:B5". A sheet name before "(" keeps its dashes.
                        int indRange = this.rangeTextBox.Text.IndexOf("(") + 1;
                        this.rangeTextBox.Text = this.rangeTextBox.Text.Substring(0, indRange) + this.rangeTextBox.Text.Substring(indRange).Replace("-", ":");

                        string rangeCommand = this.rangeTextBox.Text;
                        string tempSheetName = string.Empty;
                        // While reading saved data, the box is rebuilt from the stored sheet index
                        // and range instead of parsing the typed text, e.g. sheet 2 named "Sheet2"
                        // with range "A1:B5" shows "Sheet2(A1:B5)".
                        if (this.IsReading())
                        {
                            tempSheetName = ((Worksheet)wb.Sheets[m_SheetIndex]).Name;

                            if (tempSheetName != string.Empty)
                            {
                                this.rangeTextBox.Text = tempSheetName + "(" + this.range + ")";
                            }
                        }
                        else
                        {
                            int indOpenParan = rangeCommand.IndexOf("(");
                            int indCloseParan = rangeCommand.IndexOf(")");
                            // remove the sheet name if the command is contain sheet name
                            // for example: Sheet2(A1:B5)
                            if (indOpenParan != -1 || indCloseParan != -1)
                            {
                                // A lone ")" leaves no sheet name: "A1:B5)" is range "A1:B5".
                                indOpenParan = Math.Max(indOpenParan, 0);
                                // The sheet name is everything before the first "(", e.g.
                                // "Sheet2(A1:B5)" gives "Sheet2".
                                tempSheetName = rangeCommand.Substring(0, indOpenParan);
                                // remove "(" and ")"
                                rangeCommand = rangeCommand.Replace("(", "");
                                rangeCommand = rangeCommand.Replace(")", "");
                                // After both parentheses are stripped the range starts where "("
                                // was, so "Sheet2(A1:B5)" becomes "Sheet2A1:B5" and the range is
                                // "A1:B5".
                                this.range = rangeCommand.Substring(indOpenParan);
                                // Reset before the search so an unknown sheet name falls back to
                                // the first sheet and no error is shown.
                                this.m_SheetIndex = 1;
                                if (tempSheetName != string.Empty)
                                {
                                    // search sheet name in workbook
                                    int workSheetCount = wb.Sheets.Count;
                                    for (int sheetIndex = 1; sheetIndex <= workSheetCount; sheetIndex++)
                                    {
                                        string curSheetName = ((Worksheet)wb.Sheets[sheetIndex]).Name;

                                        // Sheet names are matched without regard to case, and the
                                        // first match wins.
                                        if (string.Compare(tempSheetName, curSheetName, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            this.m_SheetIndex = sheetIndex;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                this.range = rangeCommand;
                                this.m_SheetIndex = 1;
                            }
                        }

                        // The stored Excel range is the displayed text, so it can include the
                        // sheet name prefix, while range holds only the cell part.
                        excelRangeString = rangeTextBox.Text;
                        isValid = true;
                    }
                    catch (Exception)
                    {
                        // Any failure opening the workbook or reading its sheets lands here and
                        // returns false, leaving range and sheet index as far as they were
                        // updated.
                        MessageBox.Show(Application.Current.Windows[0].FindResource("listExternalFileError").ToString(), Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// Compares ranges with all digits removed, so only the column letters count: "A1:B5" and
        /// "A2:B9" match, "A1:C5" does not.
        /// </summary>
        private bool checkIfColumnsChanged(string oldRange, string newRange)
        {
            Regex numbersInRange = new Regex("[0-9]");

            oldRange = numbersInRange.Replace(oldRange, "");
            newRange = numbersInRange.Replace(newRange, "");

            //Ranges are the same. return false
            if (string.Compare(oldRange, newRange, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return false;
            }
            //range are different. return true
            return true;
        }

        // Update the UI display after excel file and range are validated
        public void updateListFromFile(object sender, EventArgs e)
        {

            //Save starting range and sheet index
            int startIndex = this.getSheetIndex();
            // Values are captured before validation because checkValidExcelAndRange overwrites
            // range and sheet index.
            string startRange = this.getRange();
            //Check the file specified above
            if (this.checkValidExcelAndRange())
            {
                // Children are cleared when there were none before, when the sheet changed, or
                // when the columns changed; a row-only change keeps them.
                bool shouldClear = false;
                //Check if the range empty or not
                if (String.IsNullOrEmpty(startRange))
                {
                    //If the start range is empty then no children will have been genered, so start should be cleared
                    shouldClear = true;
                }

                //If there was a sheet index change clear the cells
                if (!shouldClear && startIndex != this.getSheetIndex())
                {
                    shouldClear = true;
                }
                // If shouldclear is false then we should check if the column range changed
                // and should preserve the state data
                bool preserveData = false;
                if (shouldClear == false)
                {
                    if (this.checkIfColumnsChanged(startRange, this.getRange()))
                    {
                        shouldClear = true;
                    }
                    // State is preserved whenever the range was not empty and the sheet did not
                    // change, even if the columns changed and clearing is set.
                    preserveData = true;
                }
                this.recreateChildrenControlPanelData(null, shouldClear, preserveData);
            }
        }

        public bool IsReading()
        {
            return this.m_IsReading;
        }

        public void SetReading(bool reading)
        {
            this.m_IsReading = reading;
        }

        //Sets up TaskPane for List Group
        public override void createPropertiesGrid()
        {
            base.createPropertiesGrid();

            //Base Container Grid
            Grid typePanel = new Grid();

            //Panel rows
            RowDefinition r0 = new RowDefinition();
            RowDefinition r1 = new RowDefinition();
            RowDefinition r2 = new RowDefinition();
            typePanel.RowDefinitions.Add(r0);
            typePanel.RowDefinitions.Add(r1);
            typePanel.RowDefinitions.Add(r2);

            //Master Table Label (List Group Header)
            Label listTypeLabel = new Label();
            listTypeLabel.Content = "Master Table";
            listTypeLabel.Style = this.defaultLabelStyle;
            listTypeLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            listTypeLabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            listTypeLabel.Height = 25;
            
            Label sourceLabel = new Label();
            sourceLabel.Content = "Type: ";
            sourceLabel.Style = this.defaultLabelStyle;
            sourceLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            sourceLabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            sourceLabel.Height = 25;
            sourceLabel.Margin = new Thickness(0, 5, 0, 0);
            Label sourceTypeLabel = new Label();
            sourceTypeLabel.Content = this.textBoxType[0];
            sourceTypeLabel.Style = this.defaultLabelStyle;
            sourceTypeLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            sourceTypeLabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            sourceTypeLabel.Height = 25;
            sourceTypeLabel.Margin = new Thickness(this.defaultIndent, 5, 0, 0);
            typePanel.Children.Add(listTypeLabel);
            Grid.SetRow(sourceLabel, 1);
            Grid.SetRow(sourceTypeLabel, 1);
            typePanel.Children.Add(sourceLabel);
            typePanel.Children.Add(sourceTypeLabel);

            //Beginning of Excel panel elements

            //File path box


            Label filePath = new Label();
            filePath.Content = Application.Current.Windows[0].FindResource("pathLabel").ToString();
            filePath.Style = this.defaultLabelStyle;
            filePath.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            this.filePathBox.Style = this.defaultTextBoxStyle;
            this.filePathBox.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            this.filePathBox.Margin = new Thickness(this.defaultIndent, 3, 30, 0);

            this.filePathButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            this.filePathButton.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            this.filePathButton.Content = "...";
            this.filePathButton.Height = 20;
            this.filePathButton.Width = 24;
            this.filePathButton.Style = this.defaultButtonStyle;
            this.filePathButton.Margin = new Thickness(this.defaultIndent, 2, 0, 0);

            this.filePathButton.AddHandler(Button.ClickEvent, new RoutedEventHandler(this.setupExternalSource));

            this.filePathPanel.Margin = new Thickness(0, 5, 0, 0);
            this.filePathPanel.Children.Add(filePath);
            this.filePathPanel.Children.Add(this.filePathBox);
            this.filePathPanel.Children.Add(this.filePathButton);

            // The file path panel is a field reused across calls, so it is added to a new grid
            // only if it is not already there.
            if(!typePanel.Children.Contains(this.filePathPanel))
            {
                Grid.SetRow(this.filePathPanel, 2);
                typePanel.Children.Add(this.filePathPanel);
            }

            //Range box
            Label rangeTextLabel = new Label();
            rangeTextLabel.Content = Application.Current.Windows[0].FindResource("rangeLabel").ToString();
            rangeTextLabel.Style = this.defaultLabelStyle;
            rangeTextLabel.Margin = new Thickness(0, 3, 0, 0);
            this.rangeTextBox.Style = this.defaultTextBoxStyle;
            this.rangeTextBox.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            this.rangeTextBox.Margin = new Thickness(this.defaultIndent, 6, 0, 0);
            // Leaving the range box validates the file and range and rebuilds the list, so each
            // focus loss can open the workbook.
            this.rangeTextBox.AddHandler(TextBox.LostFocusEvent, new RoutedEventHandler(this.updateListFromFile));

            //Range example label
            Label rangeExampleTextLabel = new Label();
            rangeExampleTextLabel.Content = Application.Current.Windows[0].FindResource("rangeLabelExample").ToString();
            rangeExampleTextLabel.Style = this.defaultLabelStyle;
            rangeExampleTextLabel.Margin = new Thickness(this.defaultIndent, 25, 0, 0);
            

            this.excelPanel.Children.Add(rangeTextLabel);
            this.excelPanel.Children.Add(this.rangeTextBox);
            this.excelPanel.Children.Add(rangeExampleTextLabel);

            this.excelPanel.Margin = new Thickness(0, 30, 0, 0);

            // The grid defines three rows, so row 3 lies past the last one and is clamped to the
            // last row; the top margin of 30 keeps it clear of the path panel.
            Grid.SetRow(this.excelPanel, 3);
            typePanel.Children.Add(this.excelPanel);

            this.propertiesGrid.Children.Add(typePanel);
        }
    }
}
