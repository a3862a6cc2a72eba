using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PropertiesManager
{
    class GroupBoxControl : PropertyManagerControl
    {
        //Keeps track if the group is a list
        protected bool isListGroupVal = false;

        //Flag that is used to make sure multiple threads are not trying to access and call the update function at the same time, should not be applicable to singlethreaded appliation
        private bool updateOfChildrenInProgress = false;

        //By default a group will be set to be expanded and inserted into the content control
        private bool defaultExpand = true;

        //Still need non checkbutton instances of the check/uncheck buttons to dynamically add the events when groupboxs are created manually by the user
        private RadioButton defaultExpanded = new RadioButton();
        private RadioButton defaultCollapsed = new RadioButton();

        //Keeps track of all it's children, used to redraw the children when it's own type is modified
        protected List<PropertyManagerControl> listOfChildren = new List<PropertyManagerControl>();


        //Constructor
        public GroupBoxControl(Expander groupBox, string name = null)
            : base((string.IsNullOrEmpty(name)) ? Application.Current.Windows[0].FindResource("defaultGroupboxName").ToString() : name , groupBox, false)
        {
            groupBox.Style = (Style)resourceDictionary["TaskPane_ExpanderStyle"];

            //Groupbox will start expanded
            groupBox.Header = getLabel(); //The header of the expander will bind the to same textblock that's being modified in the full properties grid
            // The expander starts open. Its Expanded and Collapsed events then set the stored
            // default, so toggling the section in the designer also changes whether it starts
            // expanded.
            groupBox.IsExpanded = true;

            //Add the button sync events
            groupBox.AddHandler(Expander.ExpandedEvent, new RoutedEventHandler(expandDefault));
            groupBox.AddHandler(Expander.CollapsedEvent, new RoutedEventHandler(collapseDefault));

            //Groups, unlike other controls have their labels mapped directly to the expander header
            label.Visibility = Visibility.Collapsed;

            //Set the type of contorl
            setControlType(ControlType.GroupBox);
        }

        //Update Label Event for group boxes
        public override void updateLabel(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            setLabel(textBox.Text);
            (control as Expander).Header = textBox.Text;
            Notify("Label");
        }

        //Ovverriden to return true
        public override bool isGroupControl()
        {
            return true;
        }

        //Gets whether it's a List groupbox
        public bool isListGroup()
        {
            return isListGroupVal;
        }

        //Get and set default functions for General Description Pane
        public bool getDefault() { return defaultExpand; }
        /// <summary>
        /// Checking a radio button raises its Checked handler, which calls back into this method
        /// with the same value. This keeps the pane's buttons and the stored default in step.
        /// </summary>
        public void setDefault(bool expand)
        {
            defaultExpand = expand;
            // When expand is false this unchecks the expanded button before the collapsed button
            // is checked.
            defaultExpanded.IsChecked = expand;

            if (expand)
                defaultExpanded.IsChecked = true;
            else
                defaultCollapsed.IsChecked = true;
        }
        public void expandDefault(object sender, RoutedEventArgs e) { setDefault(true); }
        public void collapseDefault(object sender, RoutedEventArgs e) { setDefault(false); }

        //Gets the inner content panel of the group that has added elements
        public Panel getContentPanel() { return (control as Expander).Content as Panel; }


        //Adds a PropertyManagerControl to a group as a child. Ensures no repeats
        public void addChild(PropertyManagerControl ctrlToAdd)
        {
            // A control already in the list is ignored and no redraw happens, so adding twice is
            // harmless.
            if (listOfChildren.IndexOf(ctrlToAdd) == -1)
            {
                listOfChildren.Add(ctrlToAdd);
                redrawChildrenControlPanelParentBtnAndRefillParentComboItems(ctrlToAdd);
            }
        }

        //Inserts a PropertyManagerControl at a specific index in the child list
        public void insertChild(PropertyManagerControl ctrlToAdd, int position)
        {
            if (listOfChildren.IndexOf(ctrlToAdd) == -1)
            {
                // Any negative position appends to the end. A position greater than the count
                // makes List.Insert throw.
                if (position >= 0)
                    listOfChildren.Insert(position, ctrlToAdd);
                else
                    listOfChildren.Add(ctrlToAdd);

                redrawChildrenControlPanelParentBtnAndRefillParentComboItems(ctrlToAdd);
            }
        }

        //Removes a PropertyManagerControl as a child
        public void removeChild(PropertyManagerControl ctrlToRemove)
        {
            int indexOfRemovedControl = listOfChildren.IndexOf(ctrlToRemove);
            PropertyManagerControl nextControlInChildrenList = null; //The control that is after the one we are removing
            if (indexOfRemovedControl != -1)
            {
                // The follower is captured before removal because after it the index points to a
                // different child. Removing the last child, or a control not in the list, leaves
                // no follower and nothing is redrawn.
                if ((listOfChildren.Count > 1) && (indexOfRemovedControl < listOfChildren.Count - 1))
                    nextControlInChildrenList = listOfChildren[indexOfRemovedControl + 1]; //Don't need to worry about updating combo box anymore since removed from list when we are calling just after removal
            }

            listOfChildren.Remove(ctrlToRemove);

            if (nextControlInChildrenList != null)
            {
                //Redraw the selections as we cannot make any assumptions about the control before or after us in the list, it could be a list, it could be done in any order bloated by user
                redrawChildrenControlPanelParentBtnAndRefillParentComboItems(nextControlInChildrenList);
            }
        }
        //May return null. Gets a specific property manager control at specific index
        public PropertyManagerControl getChild(int i)
        {
            // Only the upper bound is checked; a negative index makes the list indexer throw
            // rather than return null.
            if (i < listOfChildren.Count)
                return listOfChildren[i];

            return null;
        }
        //May return -1
        public int getIndexOfChild(PropertyManagerControl inpControl)
        {
            return listOfChildren.IndexOf(inpControl);
        }
        public int getChildrenCount()
        {
            return listOfChildren.Count;
        }
        //Get children control by the name of it
        public PropertyManagerControl getChildbyName(string name)
        {
            foreach (PropertyManagerControl child in listOfChildren)
            {
                // Returns the first child whose name matches, so a duplicate name later in the
                // list is never found.
                if (child != null)
                if (child.getName() == name)
                    return child;
            }
            return null;
        }

        //Redraws only the children that appears in the list AFTER the control that has been updated, precondition is that the order of controls will be same in this list as in the innerpanel
        //If controlUpdated is NULL, all controls in list will be updated
        public void redrawChildrenControlPanelParentBtnAndRefillParentComboItems(PropertyManagerControl controlUpdated)
        {
            //Ignore if a children update is already in progress, this function will be called by any child that is in this list
            if ((listOfChildren != null) && updateOfChildrenInProgress == false)
            {
                // The guard flag is cleared only at the end of the loop, so any nested call from a
                // child's update back into this group, or into the other two refresh methods, is
                // ignored while this pass runs; an exception inside the loop would leave the flag
                // set and block all later refreshes.
                updateOfChildrenInProgress = true;
                bool redrawControls = false;

                //Always redraw if no control specified
                if (controlUpdated == null)
                    redrawControls = true;

                // Children before the updated one are skipped and the updated child itself is
                // redrawn, so the list order must match the order in the inner panel. With
                // children A, B, C and B updated, B and C are redrawn and A is not.
                foreach (PropertyManagerControl child in listOfChildren)
                {
                    if (child == controlUpdated)//Mark children after this one as changed
                        redrawControls = true;

                    if ((redrawControls) && (child != null))
                    {
                        child.updateParentGrid();
                        child.updateAllParentSelComboBox();
                    }
                }
                updateOfChildrenInProgress = false;
            }
        }

        //Updates children task pane combo boxes, that is list controls that come after the specified UpdatedControl in this groupbox, using the already filled item sources and data
        public void updateChildrenTaskPaneComboBoxesUsingExistingData(PropertyManagerControl controlUpdated)
        {
            //Ignore if a children update is already in progress, this function will be called by any child that is in this list
            if ((listOfChildren != null) && updateOfChildrenInProgress == false)
            {
                updateOfChildrenInProgress = true;
                // Unlike the redraw pass, the updated control itself is not refreshed here, only
                // the list controls after it that depend on it through their parents.
                bool foundUpdatedControl = false;
                bool isFirstListUpdated = false;//Keeps track of the first list that will be checked to be updated, the rest will be set to empty
                                                //This is to work with the group type of lists we are using at the moment, the rest of the lists after the first will be emnpty in the case of type = group

                foreach (PropertyManagerControl child in listOfChildren)
                {
                    //Find the control that was updated and start updating all listcontrol children from that point onwards, as long as that control is a direct child of the UpdatedControl
                    if (child == controlUpdated)//Mark children after this one
                        foundUpdatedControl = true;
                    else if (foundUpdatedControl)
                    {
                        //Condition to update: list control && is a direct parent child or indirect parent child (indirect parents are parents of parents that have children controls with parents or themselves)
                        if ((child != null) && child.getParentControlList().Count > 0 && child.isDirectOrIndirectParent(controlUpdated))
                        {
                            ListControl updatedList = child as ListControl;
                            if (updatedList != null)
                            {
                                // In a list group only the first dependent list is refilled from
                                // the parent selection and every later dependent list is emptied.
                                // With three dependent lists after the updated control, the first
                                // is refilled and the other two are cleared.
                                if (isListGroup())//If we need to update type group list
                                {
                                    //only modify the first one, the rest will need to be cleared since only one item can be selected in a linked group combo row configuration
                                    if (isFirstListUpdated == false)
                                    {
                                        updatedList.modifyTaskPaneComboBoxBasedOnParentSelection(false);
                                        isFirstListUpdated = true;
                                    }
                                    else
                                        updatedList.clearItemsInList();
                                }
                                else//For rows and cols no need for clear it can be done similar to other controls
                                    updatedList.modifyTaskPaneComboBoxBasedOnParentSelection(false);
                            }
                        }
                    }
                }
                updateOfChildrenInProgress = false;
            }
        }


        //Recreates the children's data in the rows/cols/group data lists, implemented virtual list for list controls
        public void recreateChildrenControlPanelData(PropertyManagerControl controlUpdated, bool updateListGrpColEntries = true, bool listGrpOnlyRowNumsChanged = false)
        {
            //Ignore if a children update is already in progress, this function will be called by any child that is in this list
            if ((listOfChildren != null) && updateOfChildrenInProgress == false)
            {
                updateOfChildrenInProgress = true;
                bool redrawControls = false;

                //Always redraw if no control specified
                if (controlUpdated == null)
                    redrawControls = true;

                // A null controlUpdated refreshes every child; otherwise only children after it
                // are refreshed, and the updated control itself is not.
                foreach (PropertyManagerControl child in listOfChildren)
                {
                    if (child == controlUpdated)
                        redrawControls = true;
                    else if (redrawControls && (child != null))
                    {
                        // Children with no parent controls are skipped unless this is a list
                        // group, where every following list control is recreated.
                        if ((child.getParentControlList().Count > 0) || isListGroup())//The condition for needing to update, if no parents, the groupbox will not track children and does not need to update, except if it is a list group
                        {
                            //List controls can be updated as a virtual list without it's own data, the GUI is only limited according to what's on the screen
                            ListControl listControl = child as ListControl;
                            if (listControl != null)//implement virtual lists, maintained from the list controls
                            {
                                // A false result stops the walk, so no later child is recreated in
                                // this pass.
                                if (listControl.recreateThisControlPanelData(updateListGrpColEntries, listGrpOnlyRowNumsChanged) == false)
                                    break;
                            }
                        }
                    }
                }
                updateOfChildrenInProgress = false;
            }
        }

        //Overriden version specific to groupboxes
        public override void createPropertiesGrid()
        {
            base.createPropertiesGrid();

            //Groupboxes do not have header properties
            middleHeaderGrid.Visibility = Visibility.Collapsed;
            footerGrid.Visibility = Visibility.Collapsed;

            //Groupboxes size are dynamic, stil 2 properties
            Grid perRow = new Grid();

            Label defaultLabel = new Label();
            defaultLabel.Content = Application.Current.Windows[0].FindResource("defaultLabel").ToString();
            defaultLabel.Style = defaultLabelStyle;

            //Get the default check boxes
            defaultExpanded.VerticalAlignment = VerticalAlignment.Top;
            defaultExpanded.Content = Application.Current.Windows[0].FindResource("groupboxExpandedText").ToString();
            // The handlers are attached each time the properties grid is created, so building it
            // again adds duplicate handlers to the same buttons.
            defaultExpanded.AddHandler(RadioButton.CheckedEvent, new RoutedEventHandler(expandDefault));
            defaultExpanded.Height = 24;
            defaultExpanded.Style = defaultRadioButtonStyle;
            // Both buttons sit in the same grid cell, so the top margins of 10 and 30 stack the
            // collapsed button below the expanded one.
            defaultExpanded.Margin = new Thickness(defaultIndent, 10, 0, 0);

            defaultCollapsed.VerticalAlignment = VerticalAlignment.Top;
            defaultCollapsed.Content = Application.Current.Windows[0].FindResource("groupboxCollapsedText").ToString();
            defaultCollapsed.AddHandler(RadioButton.CheckedEvent, new RoutedEventHandler(collapseDefault));
            defaultCollapsed.Height = 24;
            defaultCollapsed.Style = defaultRadioButtonStyle;
            defaultCollapsed.Margin = new Thickness(defaultIndent, 30, 0, 0);

            //Default
            if (getDefault())
                defaultExpanded.IsChecked = true;
            else
                defaultCollapsed.IsChecked = true;

            perRow.Children.Add(defaultLabel);
            perRow.Children.Add(defaultExpanded);
            perRow.Children.Add(defaultCollapsed);
            propertiesGrid.Children.Add(perRow);
        }
    }
}
