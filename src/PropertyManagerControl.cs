/*
 * Models one control on a property-builder pane as a WPF element and builds a separate editing
 * panel for it. The control's canvas element is a label above the wrapped UIElement, inside a
 * border whose style marks selection. The editing panel is assembled in a fixed order: a caption
 * header, an optional parent section, a name section and a configuration footer. The constructor
 * and recreateHeaderGrids both follow that order. Parent rows in parentRowGrids line up by index
 * with entries in parentCtrlsList, and the choices come from earlier siblings in containerCtrl.
 * createParentItemDataMap expands the chosen parents into combined keys and column titles, and
 * name and caption edits raise PropertyChanged through Notify.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using Microsoft.Win32;

namespace PropertiesManager
{
    /// <summary>
    /// Most virtual members here return empty results or do nothing, so a subclass that has items,
    /// a selection or dependants must override them. Otherwise the parent logic sees no values from
    /// it.
    /// </summary>
    class PropertyManagerControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Outermost canvas element returned by getElementGrid. It holds selectionBorder, which
        /// holds the label-over-control grid, and setKeyboardEvent attaches key handling here.
        /// </summary>
        protected Grid containerGrid;
        protected TextBlock label;
        protected UIElement control;

        /// <summary>
        /// Created once in the constructor by getPropNameControl and reused across every rebuild of
        /// the editing panel. Its text mirrors controlName.
        /// </summary>
        private ComboBox propertyNameBox;

        /// <summary>
        /// Read by every panel builder through isParentGridNeeded to decide whether the parent
        /// section is built. It is normally set by figureOutParentGridNeededOrNot.
        /// </summary>
        protected bool addParentGrid = false;

        /// <summary>
        /// Pieces of the registry path that getPropNameControl walks under HKEY_CURRENT_USER.
        /// customPropertyName is the value name whose data is the folder that holds properties.txt.
        /// </summary>
        private const string softwareSubkey = "Software";
        private const string solidworksSubkey = "solidworks";
        private const string externalReferenceKey = "ExtReferences";
        private const string customPropertyName = "Custom Property Folders";

        /// <summary>
        /// Static, so it is shared by every instance. setReadOnly on any control changes it for all
        /// of them, and createPropertiesGridFooter copies it into cbReadOnly when the footer is
        /// built.
        /// </summary>
        public static bool bReadOnly = false;

        public enum ApplyTo { Global, Config };
        public enum ControlType { Pane, TextBox, NumericCtrl, ComboBox, CheckBox, RadioButton, GroupBox, ListGroup };

        /// <summary>
        /// oldControlName keeps the name from before the latest setName call, so revertName can
        /// undo exactly one rename.
        /// </summary>
        private String controlName = "", oldControlName = "";
        private String controlLabel = "";
        protected ControlType type;

        protected bool selectVisibility = false;

        /// <summary>
        /// The editing panel. Sections are appended as children, so the order of the builder calls
        /// is the vertical order on screen. ShowPropertiesGrid places it into a host panel.
        /// </summary>
        protected StackPanel propertiesGrid = new StackPanel();
        protected Grid headerGrid = new Grid();
        protected Grid parentGrid = new Grid();
        protected Grid middleHeaderGrid = new Grid();
        protected StackPanel footerGrid = new StackPanel();
        protected TextBlock customPropertiesText = new TextBlock();
        public CheckBox cbReadOnly = new CheckBox();
        /// <summary>
        /// select and unselect change only this border's style; the border's child is the
        /// label-and-control grid.
        /// </summary>
        private Border selectionBorder = new Border();
        private System.Windows.Shapes.Rectangle selectionRectangle = new System.Windows.Shapes.Rectangle();

        private PropertyManagerPaneControl currentPane = null;

        protected StackPanel configurationPanel = new StackPanel();
        /// <summary>
        /// Starts as Config, so a new control shows the per-configuration radio button as checked
        /// until setConfiguration says otherwise.
        /// </summary>
        protected ApplyTo config = ApplyTo.Config;
        protected RadioButton globalButton = new RadioButton();
        protected RadioButton configButton = new RadioButton();

        /// <summary>
        /// Caption editor in the header. Its TextChanged goes to updateLabel, which pushes the text
        /// to the canvas label through setLabel.
        /// </summary>
        TextBox propertyLabelText = new TextBox();
        public ListBox currentSelectingBox = new ListBox();
        protected Dictionary<String, PropertyManagerControl> visibleDepenedants = new Dictionary<string, PropertyManagerControl>();

        /// <summary>
        /// setControlType writes the enum name into this list's SelectedValue.
        /// </summary>
        private ComboBox typeList = new ComboBox();

        /// <summary>
        /// Width of the first column in the header and parent grids, and the left margin of the
        /// name box, so labels and editors line up across sections.
        /// </summary>
        protected double defaultIndent = 65;
        protected double propertyAttributeStart = 115;

        protected ResourceDictionary resourceDictionary;

        //We define the style of all components in the UI here.
        protected Style defaultLabelStyle = null;
        public Style defaultTextBoxStyle = null;
        public Style defaultTextBoxInGridStyle = null;
        protected Style defaultControlLabelStyle = null;
        protected Style defaultControlStyle = null;
        public Style defaultComboBoxStyle = null;
        public Style defaultComboBoxItemStyle = null;
        public Style defaultCheckBoxStyle = null;
        public Style defaultCheckBoxControlStyle = null;
        public Style defaultButtonStyle = null;
        public ControlTemplate defaultScrollViewerTemplate = null;
        public System.Windows.Media.Brush defaultListBoxBorderBrush = null;
        public Style defaultListBoxStyle = null;
        public Style defaultListBoxItemStyle = null;
        public Style defaultRadioButtonStyle = null;
        public Style defaultHeaderTextBlockStyleWrap = null;
        public Style defaultTextBlockStyleWrap = null;
        public Style defaultControlBorder = null;
        public Style defaultSelectionBorder = null;

        public HashSet<string> rootItemStrHash = new HashSet<string>();

        /// <summary>
        /// parentCtrlsList and parentRowGrids are index-aligned: the combo in row i chooses entry
        /// i, and a null entry means that row shows "None". Any change to one list must be made to
        /// the other at the same index.
        /// </summary>
        protected System.Collections.Generic.List<PropertyManagerControl> parentCtrlsList = new System.Collections.Generic.List<PropertyManagerControl>();
        protected System.Collections.Generic.List<Grid> parentRowGrids = new System.Collections.Generic.List<Grid>();
        /// <summary>
        /// Each combo created by addNewParentRow is added here so updateAllParentSelComboBox can
        /// refresh its choices when siblings change.
        /// </summary>
        private List<ComboBox> parentSelCombBoxList = new List<ComboBox>();

        /// <summary>
        /// Folder read from the registry by getPropNameControl. It is null when the key or the
        /// value is missing, and is returned by getSWOPtionPath.
        /// </summary>
        public string currentFolder = null;

        /// <summary>
        /// Built by createParentItemDataMapFromParentValues. Keys are the parents' item values
        /// joined with "_" in parent order, for example "Steel_M6".
        /// </summary>
        protected Dictionary<string, ParentItemData> uniqueKeyAndParentItemDataMap = null;
        /// <summary>
        /// Pairs of a display title (values joined with ", ") and the matching "_"-joined key, in
        /// the order createParentItemDataMap produced them. It stays null until that method first
        /// runs.
        /// </summary>
        protected System.Collections.Generic.List<System.Tuple<string, string>> colTitleToUniqueStringList = null;
        /// <summary>
        /// When true, the next parent-section build leaves the add-parent button disabled and
        /// unwired. processAddingParent sets it, and deleteParentButtonClickHandler clears it.
        /// </summary>
        protected bool disableParentButton = false;
        protected bool validParentExists = false;
        /// <summary>
        /// Group whose children supply the candidate parents. While it is null, parent lists,
        /// counting and order checks are skipped.
        /// </summary>
        protected GroupBoxControl containerCtrl = null;

        /// <summary>
        /// Returns the folder found in the registry, or null before getPropNameControl has run or
        /// when no folder value exists.
        /// </summary>
        public string getSWOPtionPath()
        {
            return currentFolder;
        }

        /// <summary>
        /// When dontCreateHeaders is true the editing panel is left empty. The caller must then
        /// build it, for example with recreateHeaderGrids, before showing it.
        /// </summary>
        public PropertyManagerControl(String name, UIElement controlElement, bool dontCreateHeaders = false)
        {
            // Each instance loads the dictionary again, and the relative URI resolves inside the
            // application's own resources. A key missing from the dictionary yields null from the
            // indexer, which casts to a null style.
            resourceDictionary = (ResourceDictionary)Application.LoadComponent(new System.Uri("PMResourceDictionary.xaml", System.UriKind.Relative));

            defaultLabelStyle = (Style)resourceDictionary["AttributeLabel_LabelStyle"];
            defaultTextBoxStyle = (Style)resourceDictionary["Attribute_TextBoxStyle"];
            defaultTextBoxInGridStyle = (Style)resourceDictionary["Attribute_TextBoxInGridStyle"];
            defaultControlLabelStyle = (Style)resourceDictionary["ControlLabelStyle"];
            defaultControlStyle = (Style)resourceDictionary["ControlStyle"];
            defaultCheckBoxStyle = (Style)resourceDictionary["Attribute_CheckBoxStyle"];
            defaultCheckBoxControlStyle = (Style)resourceDictionary["NoDisable_CheckBoxStyle"];
            defaultButtonStyle = (Style)resourceDictionary["Attribute_ButtonStyle"];
            defaultScrollViewerTemplate = (ControlTemplate)resourceDictionary["Attribute_ScrollViewerControlTemplate"];
            defaultListBoxBorderBrush = (SolidColorBrush)resourceDictionary["AttributeBorderBrush"];
            defaultListBoxStyle = (Style)resourceDictionary["Attribute_ListBoxStyle"];
            defaultListBoxItemStyle = (Style)resourceDictionary["Attribute_ListBoxItemStyle"];
            defaultRadioButtonStyle = (Style)resourceDictionary["Attributet_RadioButtonStyle"];
            defaultHeaderTextBlockStyleWrap = (Style)resourceDictionary["AttributeHeader_TextBlockStyle"];
            defaultTextBlockStyleWrap = (Style)resourceDictionary["Attribute_TextBlockStyle"];
            defaultControlBorder = (Style)resourceDictionary["TaskPane_Control_BorderStyle"];
            defaultSelectionBorder = (Style)resourceDictionary["TaskPaneControl_Selected_BorderStyle"];

            // The name also becomes the initial caption, so label text and control name start
            // equal and diverge only through setLabel or setName.
            this.controlName = name;
            this.controlLabel = name;
            label = new TextBlock();
            label.TextWrapping = TextWrapping.Wrap;
            label.Text = name;
            label.Style = defaultControlLabelStyle;
            control = controlElement;

            //Setup the dropdown menu for property names, which allow the user to select and view the list easily.
            propertyNameBox = getPropNameControl();

            // Single-column grid with the caption in row 0 and the wrapped control in row 1, so
            // the caption always sits above the control.
            Grid controlGrid = new Grid();
            ColumnDefinition c1 = new ColumnDefinition();
            controlGrid.ColumnDefinitions.Add(c1);
            RowDefinition r1 = new RowDefinition();
            RowDefinition r2 = new RowDefinition();
            controlGrid.RowDefinitions.Add(r1);
            controlGrid.RowDefinitions.Add(r2);

            Grid.SetRow(label, 0);
            Grid.SetRow(control, 1);

            controlGrid.Children.Add(label);
            controlGrid.Children.Add(control);

            //Some Styling for PropertyManagerControl
            FrameworkElement controlFrame = control as FrameworkElement;
            // NaN width means automatic sizing. Together with Stretch and zero margin, the control
            // fills the column instead of keeping a fixed width.
            controlFrame.Width = double.NaN;
            controlFrame.Margin = new Thickness(0);
            controlFrame.HorizontalAlignment = HorizontalAlignment.Stretch;
            controlFrame.Style = defaultControlStyle;

            containerGrid = new Grid();
            containerGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            containerGrid.VerticalAlignment = VerticalAlignment.Top;
            containerGrid.Width = double.NaN;
            containerGrid.Height = double.NaN;
            containerGrid.Margin = new Thickness(5);

            // Drop is enabled on the border, the inner grid and the label, so a drag released over
            // any of them reaches a drop target.
            selectionBorder.Style = defaultControlBorder;
            selectionBorder.AllowDrop = true;
            controlGrid.AllowDrop = true;
            label.AllowDrop = true;


            // Nesting is containerGrid > selectionBorder > controlGrid > (label, control).
            // Swapping the border style therefore frames both the label and the control.
            selectionBorder.Child = controlGrid;
            containerGrid.Children.Add(selectionBorder);


            if (!dontCreateHeaders) //First call to PCT won't have this, since the PropertyManagerPane will blank it out.
            {
                // Each builder appends to propertiesGrid, so this sequence fixes the order on
                // screen: header, optional parent section, name section, footer.
                createPropertiesGridHeader();
                if (isParentGridNeeded())
                {
                    createPropertiesGridParentHeader();
                }
                createPropertiesGrid();
                createPropertiesGridFooter();
            }
        }

        /// <summary>
        /// Linear search that returns the key of the first pair whose title matches, or null when
        /// none does. It needs colTitleToUniqueStringList, which stays null until
        /// createParentItemDataMapFromParentValues has run.
        /// </summary>
        public string getUniqueKeyFromColTitle(string colTitle)
        {
            foreach (System.Tuple<string, string> tuple in colTitleToUniqueStringList)
            {
                if (tuple.Item1 == colTitle)
                {
                    return tuple.Item2;
                }
            }
            return null;
        }

        /// <summary>
        /// Joins the current selections of the non-null parents with "_" in parent order. Parents
        /// with no selection are skipped, so the key shrinks. Example: parents selecting "Steel"
        /// and "M6" give "Steel_M6", matching a key from createParentItemDataMap; with only the
        /// first selected it is "Steel".
        /// </summary>
        protected string getUniqueKeyFromParentCtrls()
        {
            string uniqueString = string.Empty;
            System.Collections.Generic.List<PropertyManagerControl> validParentCtrlList = getValidParentCtrlList();
            int size = validParentCtrlList.Count;
            for (int i = 0; i < size; i++)
            {
                PropertyManagerControl ctrl = validParentCtrlList[i];
                if (ctrl != null && ctrl.getSelectedItem() != null)
                {
                    string itemStr = ctrl.getSelectedItem();
                    if (uniqueString == string.Empty)
                    {
                        uniqueString = itemStr;
                    }
                    else
                    {
                        uniqueString = uniqueString + "_" + itemStr;
                    }
                }
            }
            return uniqueString;
        }

        /// <summary>
        /// Joins the values of the pairs with ", " in list order. Values "Steel" and "M6" give
        /// "Steel, M6", the same form as the titles stored in colTitleToUniqueStringList.
        /// </summary>
        public string getColTitleFromParentItemData(ParentItemData parentsData)
        {
            string title = string.Empty;
            foreach (System.Collections.Generic.KeyValuePair<PropertyManagerControl, string> keyValuePair in parentsData.headerAndValueList)
            {
                if (title == string.Empty)
                {
                    title = keyValuePair.Value;
                }
                else
                {
                    title = title + ", " + keyValuePair.Value;
                }
            }
            return title;
        }

        /// <summary>
        /// Returns the set stored for the key. A null map, a null or empty key, or an unknown key
        /// gives a new empty set instead, so callers can iterate the result without checking for a
        /// missing entry.
        /// </summary>
        public HashSet<string> getListOfItemsFromUniqueKey(string uniqueKey)
        {
            ParentItemData parentItem;
            if (uniqueKeyAndParentItemDataMap != null && (!string.IsNullOrEmpty(uniqueKey) && uniqueKeyAndParentItemDataMap.TryGetValue(uniqueKey, out parentItem)))
            {
                return parentItem.itemStrHash;
            }
            return new HashSet<string>();
        }

        /// <summary>
        /// On any miss it returns the default pair, whose key is null and whose value is 0.
        /// </summary>
        public KeyValuePair<string, int> getRangeAndSheetIndexPairFromUniqueKey(string uniqueKey)
        {
            ParentItemData parentItem;
            if (uniqueKeyAndParentItemDataMap != null && (!string.IsNullOrEmpty(uniqueKey) && uniqueKeyAndParentItemDataMap.TryGetValue(uniqueKey, out parentItem)))
            {
                return parentItem.rangeAndSheetIndexPair;
            }
            return new KeyValuePair<string, int>();
        }

        public List<PropertyManagerControl> getParentControlList()
        {
            return parentCtrlsList;
        }

        /// <summary>
        /// Adds the control only when it is not already in the list, so repeated calls keep a
        /// single entry per control.
        /// </summary>
        public void addParentControl(PropertyManagerControl ctrl)
        {
            if (parentCtrlsList.IndexOf(ctrl) == -1)
            {
                parentCtrlsList.Add(ctrl);
            }
        }

        /// <summary>
        /// Copies ctrl's own parent list in order and then ctrl itself, skipping entries already
        /// present, so ancestors precede the control. Example: if ctrl's parents are [A, B], this
        /// list gains A, B, ctrl; if ctrl has none, only ctrl is added. ctrl must be a ListControl.
        /// </summary>
        public void addAllRecursiveParents(PropertyManagerControl ctrl)
        {
            ListControl lgCtrl = ctrl as ListControl;
            if (lgCtrl.parentCtrlsList.Count == 0)
            {
                addParentControl(lgCtrl);
                return;
            }
            foreach (PropertyManagerControl parentCtrl in lgCtrl.parentCtrlsList)
            {
                addParentControl(parentCtrl);
            }
            addParentControl(ctrl);
        }

        /// <summary>
        /// Returns a new list with the null ("None") entries removed and the order kept. Callers
        /// can change it freely; the root call of createParentItemDataMap relies on this because it
        /// removes the list's first element.
        /// </summary>
        protected List<PropertyManagerControl> getValidParentCtrlList()
        {
            List<PropertyManagerControl> validCtrlParentsList = new List<PropertyManagerControl>(parentCtrlsList);
            Predicate<PropertyManagerControl> isNullCondition = delegate (PropertyManagerControl propControl)
            {
                return propControl == null;
            };
            validCtrlParentsList.RemoveAll(isNullCondition);
            return validCtrlParentsList;
        }

        /// <summary>
        /// True as soon as any row has a real parent chosen. It is false for an empty list or when
        /// every row is "None".
        /// </summary>
        public bool isValidParentDefined()
        {
            int size = parentCtrlsList.Count;
            for (int i = 0; i < size; i++)
            {
                if (parentCtrlsList[i] != null)
                {
                    return true;
                }
            }
            return false; // nullptr - all no parent selected
        }

        /// <summary>
        /// First checks the direct parents, then recurses into each non-null parent's own list.
        /// This walks the whole ancestry depth-first and answers true on the first match.
        /// </summary>
        public bool isDirectOrIndirectParent(PropertyManagerControl parentCtrl)
        {
            int size = parentCtrlsList.Count;
            if (parentCtrlsList.Find(delegate (PropertyManagerControl inpPropControl) { return inpPropControl == parentCtrl; }) != null)
            {
                return true;
            }

            for (int i = 0; i < size; i++)
            {
                if (parentCtrlsList[i] != null && parentCtrlsList[i].isDirectOrIndirectParent(parentCtrl))
                {
                    return true;
                }
            }
            return false;
        }

        public GroupBoxControl getContainerControl()
        {
            return containerCtrl;
        }

        public void setContainerControl(GroupBoxControl ctrl)
        {
            containerCtrl = ctrl;
        }

        /// <summary>
        /// The base class has no items. Subclasses that list values override this, and
        /// createParentItemDataMap uses the result as the full value list of a parent that has no
        /// parents of its own.
        /// </summary>
        public virtual List<String> getListOfItemsInControl()
        {
            return new List<String>();
        }

        public bool isParentGridNeeded()
        {
            return addParentGrid;
        }

        public void setParentGridNeeded(bool parentGrid)
        {
            addParentGrid = parentGrid;
        }

        public PropertyManagerPaneControl getCurrentPane()
        {
            return this.currentPane;
        }

        public void setCurrentPane(PropertyManagerPaneControl newPane)
        {
            this.currentPane = newPane;
        }

        public ApplyTo getConfiguration()
        {
            return this.config;
        }

        /// <summary>
        /// Writes the static flag, so the setting applies to every instance, not just this one.
        /// </summary>
        public void setReadOnly(bool bVal)
        {
            bReadOnly = bVal;
        }

        /// <summary>
        /// Checking one radio button unchecks the other, because createPropertiesGridFooter puts
        /// both in the group "Config".
        /// </summary>
        public void setConfiguration(ApplyTo newConfig)
        {
            this.config = newConfig;

            if (this.config == ApplyTo.Global)
            {
                this.globalButton.IsChecked = true;
            }
            else
            {
                this.configButton.IsChecked = true;
            }
        }

        /// <summary>
        /// The choice is made by the source button's Name, which createPropertiesGridFooter sets to
        /// "Global" or "Config". Any name other than "Global" maps to Config.
        /// </summary>
        public void updateConfiguration(object sender, RoutedEventArgs e)
        {
            if ((e.Source as RadioButton).Name.Equals("Global"))
            {
                setConfiguration(ApplyTo.Global);
            }
            else
            {
                setConfiguration(ApplyTo.Config);
            }
        }

        /// <summary>
        /// The base version only recomputes validParentExists from parentCtrlsList and always
        /// returns true; it ignores both flags. Overrides rebuild their panel data from the
        /// parents.
        /// </summary>
        public virtual bool recreateThisControlPanelData(bool updateListGrpColEntries = true, bool listGrpOnlyRowNumsChanged = false)
        {
            validParentExists = false;
            foreach (PropertyManagerControl parentCtrl in parentCtrlsList)
            {
                if (parentCtrl != null)
                {
                    validParentExists = true;
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Only a ComboBox inside a group that is not a list group can need the parent section, and
        /// only when an earlier sibling is a ComboBox, CheckBox or RadioButton. Example: group
        /// [CheckBox, ComboBox(this)] sets true; [ComboBox(this), CheckBox] sets false. With no
        /// container, or a list group, the flag is left unchanged.
        /// </summary>
        public void figureOutParentGridNeededOrNot()
        {
            if (containerCtrl != null && !containerCtrl.isListGroup())
            {
                if (this.getControlType() == ControlType.ComboBox)
                {
                    int childrenCount = containerCtrl.getChildrenCount();
                    for (int i = 0; i < childrenCount; i++)
                    {
                        PropertyManagerControl ctrl = containerCtrl.getChild(i);
                        if (ctrl != this)
                        {
                            if (ctrl.getControlType() == ControlType.ComboBox || ctrl.getControlType() == ControlType.CheckBox || ctrl.getControlType() == ControlType.RadioButton)
                            {
                                setParentGridNeeded(true);
                                return;
                            }
                        }
                        if (ctrl == this)
                        {
                            // The scan stops at this control, so only siblings placed before it
                            // count as possible parents.
                            break; /// No more the searching
                        }
                    }
                }
                // Reached when this control is not a ComboBox or no earlier sibling qualifies.
                setParentGridNeeded(false);
            }
        }

        /// <summary>
        /// Clears children and both definition lists so createPropertiesGridParentHeader can
        /// rebuild the rows from parentRowGrids without duplicates. parentGrid itself stays
        /// wherever it is in propertiesGrid.
        /// </summary>
        protected void clearParentGrid()
        {
            parentGrid.Children.Clear();
            parentGrid.ColumnDefinitions.Clear();
            parentGrid.RowDefinitions.Clear();
        }

        /// <summary>
        /// Every builder appends, so each section is emptied first; without this, rebuilding would
        /// duplicate headers and footers. The row grids in parentRowGrids survive as objects and
        /// are placed again by createPropertiesGridParentHeader.
        /// </summary>
        public virtual void recreateHeaderGrids()
        {
            propertiesGrid.Children.Clear();
            headerGrid.ColumnDefinitions.Clear();
            headerGrid.RowDefinitions.Clear();
            headerGrid.Children.Clear();

            clearParentGrid();

            middleHeaderGrid.Children.Clear();

            configurationPanel.Children.Clear();
            footerGrid.Children.Clear();

            createPropertiesGridHeader();
            if (isParentGridNeeded())
            {
                createPropertiesGridParentHeader();
            }
            createPropertiesGrid();
            createPropertiesGridFooter();
        }

        public String getLabel()
        {
            return this.controlLabel;
        }

        /// <summary>
        /// Keeps three places in step: the stored caption, the canvas label and the caption text
        /// box in the header.
        /// </summary>
        public virtual void setLabel(String labelText)
        {
            this.controlLabel = labelText;
            label.Text = labelText;
            propertyLabelText.Text = labelText;
        }

        /// <summary>
        /// Handler for the caption text box. It copies the box text into the control and raises
        /// "Label".
        /// </summary>
        public virtual void updateLabel(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBox label = sender as TextBox;

            this.setLabel(label.Text);

            Notify("Label");
        }

        public ControlType getControlType()
        {
            return this.type;
        }

        public void setControlType(ControlType newType)
        {
            this.type = newType;
            typeList.SelectedValue = newType.ToString();
        }


        public virtual bool isGroupControl()
        {
            return false;
        }

        public String getName()
        {
            return this.controlName;
        }

        /// <summary>
        /// Stores the previous name for revertName and writes the new name into the name box, which
        /// is the same box whose edits call updateName.
        /// </summary>
        public void setName(String name)
        {
            oldControlName = controlName;
            controlName = name;
            propertyNameBox.Text = name;
        }

        /// <summary>
        /// Registered on the name box for TextBox.TextChangedEvent, so sender is that ComboBox. It
        /// raises "Name" after storing the text.
        /// </summary>
        public void updateName(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ComboBox box = sender as ComboBox;

            this.setName(box.Text);

            Notify("Name");
        }

        /// <summary>
        /// Restores the name saved by the last setName. oldControlName is not changed here, so
        /// calling it twice restores the same name.
        /// </summary>
        public void revertName()
        {
            controlName = oldControlName;
            propertyNameBox.Text = oldControlName;
        }

        public bool isVisibilitySelecting()
        {
            return this.selectVisibility;
        }

        /// <summary>
        /// Listeners must compare against the exact string "VisiblitySelection" as spelled here.
        /// </summary>
        public virtual void setVisibilitySelecting(bool selecting)
        {
            selectVisibility = selecting;
            Notify("VisiblitySelection");
        }

        /// <summary>
        /// No-op hooks from here through visibilityKeyboardCommands; subclasses that track
        /// visibility dependants override them.
        /// </summary>
        public virtual void clearVisibilityHighlight()
        {
            return;
        }

        public virtual List<PropertyManagerControl> getCurrentVisibilityList()
        {
            return new List<PropertyManagerControl>();
        }

        public virtual void addDependant(PropertyManagerControl newDependant)
        {
            return;
        }

        public virtual void removeDependant(PropertyManagerControl dependantName)
        {
            return;
        }

        public virtual void dependant_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            return;
        }

        public virtual void updateDependants()
        {
            return;
        }

        public virtual void visibilityKeyboardCommands(object sender, System.Windows.Input.KeyEventArgs e)
        {
            return;
        }

        public UIElement getUIElement()
        {
            return this.control;
        }

        /// <summary>
        /// Changes only the reference that getUIElement returns. The element already placed in the
        /// canvas grid by the constructor stays there.
        /// </summary>
        public void setUIElement(UIElement controlElement)
        {
            control = controlElement;
        }

        /// <summary>
        /// The host panel gets the editing panel at most once, and the radio buttons are re-synced
        /// with config every time the panel is shown.
        /// </summary>
        public void ShowPropertiesGrid(StackPanel parentGrid)
        {
            if (!parentGrid.Children.Contains(this.propertiesGrid))
            {
                parentGrid.Children.Add(this.propertiesGrid);
            }

            if (this.config == ApplyTo.Global)
            {
                this.globalButton.IsChecked = true;
            }
            else
            {
                this.configButton.IsChecked = true;
            }
        }

        /// <summary>
        /// Collapsed removes the panel from layout entirely instead of leaving an empty gap.
        /// </summary>
        public void setConfigurationVisibility(bool visible)
        {
            if (visible)
            {
                this.configurationPanel.Visibility = Visibility.Visible;
            }
            else
            {
                this.configurationPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Header grid with two columns (defaultIndent, then the rest) and a first row 75 high. The
        /// two label pairs share row 0: the bottom margin of 50 on "Control Type:" and the top
        /// margin of 25 on the caption label separate them vertically.
        /// </summary>
        public virtual void createPropertiesGridHeader()
        {
            Label controlTitle = new Label();
            controlTitle.Style = defaultLabelStyle;
            controlTitle.Content = "Control Type:";
            controlTitle.Margin = new System.Windows.Thickness(0, 0, -20, 50);
            // The extra 20 of width pairs with the right margin of -20 above, letting the text run
            // into the next column without pushing it.
            controlTitle.Width += 20;
            Grid.SetColumn(controlTitle, 0);
            Grid.SetRow(controlTitle, 0);

            headerGrid.Children.Add(controlTitle);

            Label controlLabel = new Label();
            controlLabel.Style = defaultLabelStyle;
            controlLabel.Content = "Control:";
            controlLabel.Width += 10;
            Grid.SetColumn(controlLabel, 1);
            Grid.SetRow(controlLabel, 0);
            headerGrid.Children.Add(controlLabel);

            var col0defn1 = new ColumnDefinition();
            col0defn1.Width = new GridLength(defaultIndent);
            var col1defn = new ColumnDefinition();

            headerGrid.ColumnDefinitions.Add(col0defn1);
            headerGrid.ColumnDefinitions.Add(col1defn);

            var rowdefn1 = new RowDefinition();
            rowdefn1.Height = new GridLength(75);
            headerGrid.RowDefinitions.Add(rowdefn1);

            /*Parent grid will be below control header line and above Properties header line*/
            if (!isParentGridNeeded())
            {
                // The 10-high separator row exists only without a parent section, because that
                // section draws its own separator below the header.
                RowDefinition rowSeparatorControlHeader = new RowDefinition();
                rowSeparatorControlHeader.Height = new GridLength(10);
                headerGrid.RowDefinitions.Add(rowSeparatorControlHeader);
            }

            Label propertiesHeader = new Label();
            propertiesHeader.Style = defaultLabelStyle;
            // Text is looked up in the first open window's resources. FindResource throws when the
            // key is missing, which aborts the build.
            propertiesHeader.Content = Application.Current.Windows[0].FindResource("captionLabel").ToString();
            propertyLabelText.Text = this.getLabel();
            // The "Control:" label shows the caption only as it was when this header was built; it
            // is refreshed on the next rebuild.
            controlLabel.Content = "   " + propertyLabelText.Text;
            propertyLabelText.Style = defaultTextBoxStyle;
            propertiesHeader.Margin = new Thickness(0, 25, 0, 10);
            // propertyLabelText also outlives rebuilds, and removing the handler before adding it
            // keeps a single updateLabel subscription.
            propertyLabelText.RemoveHandler(TextBox.TextChangedEvent, new System.Windows.Controls.TextChangedEventHandler(this.updateLabel));
            propertyLabelText.AddHandler(TextBox.TextChangedEvent, new System.Windows.Controls.TextChangedEventHandler(this.updateLabel));

            Grid.SetColumn(propertiesHeader, 0);
            Grid.SetColumn(propertyLabelText, 1);
            Grid.SetRow(propertiesHeader, 0);
            Grid.SetRow(propertyLabelText, 0);

            headerGrid.Children.Add(propertiesHeader);
            headerGrid.Children.Add(propertyLabelText);

            if (!isParentGridNeeded())
            {
                //Header separator line
                Separator separatorHeader = new Separator();
                // Separator in row 1, spanning both columns.
                Grid.SetRow(separatorHeader, 1);
                Grid.SetColumnSpan(separatorHeader, 2);
                headerGrid.Children.Add(separatorHeader);
            }

            propertiesGrid.Children.Add(headerGrid);
        }

        /// <summary>
        /// Rebuilds only the parent section. parentGrid keeps its place in propertiesGrid, so the
        /// section is redrawn in position; when it is no longer needed it stays as an empty grid.
        /// </summary>
        public virtual void recreatePropertiesGridParentHeader()
        {
            //Just clear the parent grid and updated the parent grid again.
            clearParentGrid();
            if (isParentGridNeeded())
            {
                createPropertiesGridParentHeader();
            }
        }

        /// <summary>
        /// Row 0 holds the caption and the add button, rows 1 to n hold the parent row grids, and
        /// the last row holds a separator. Example: two parent rows give row heights 25, 25, 25,
        /// 20, with the separator at row 3.
        /// </summary>
        public virtual void createPropertiesGridParentHeader()
        {
            var col1 = new ColumnDefinition();
            col1.Width = new GridLength(defaultIndent);
            var col2 = new ColumnDefinition();

            parentGrid.ColumnDefinitions.Add(col1);
            parentGrid.ColumnDefinitions.Add(col2);

            var rowdefn1 = new RowDefinition();
            rowdefn1.Height = new GridLength(25);
            parentGrid.RowDefinitions.Add(rowdefn1);
            foreach (Grid parentRow in parentRowGrids)
            {
                var rowdefn = new RowDefinition();
                rowdefn.Height = new GridLength(25);
                parentGrid.RowDefinitions.Add(rowdefn);
            }

            var rowdefn2 = new RowDefinition();
            rowdefn2.Height = new GridLength(20);
            parentGrid.RowDefinitions.Add(rowdefn2);

            Label parentHeader = new Label();
            parentHeader.Style = defaultLabelStyle;
            parentHeader.Content = Application.Current.Windows[0].FindResource("parentLabel").ToString();

            Image plusImage = new Image();
            plusImage.Stretch = Stretch.Fill;
            var uriSourceNext = new System.Uri(@"images\plusicon.png", System.UriKind.Relative);
            BitmapImage imageBMNext = new BitmapImage(uriSourceNext);
            plusImage.Source = imageBMNext;
            plusImage.Height = 20;
            plusImage.Width = 20;

            Button addParentButton = new Button();
            addParentButton.HorizontalAlignment = HorizontalAlignment.Left;
            addParentButton.VerticalAlignment = VerticalAlignment.Top;
            addParentButton.Height = 20;
            addParentButton.Width = 20;
            addParentButton.Style = defaultButtonStyle;
            addParentButton.Content = plusImage;
            // A new button is created on every build, so wiring it only when enabled never stacks
            // handlers on one button.
            if (!disableParentButton)
            {
                addParentButton.IsEnabled = true;
                addParentButton.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new System.Windows.RoutedEventHandler(parentButtonClickHandler));
            }
            else
            {
                addParentButton.IsEnabled = false;
            }
            Grid.SetColumn(parentHeader, 0);
            Grid.SetRow(parentHeader, 0);


            Grid.SetColumn(addParentButton, 1);
            Grid.SetRow(addParentButton, 0);

            parentGrid.Children.Add(parentHeader);
            parentGrid.Children.Add(addParentButton);

            int i = 1;
            foreach (Grid parentRow in parentRowGrids)
            {
                Grid.SetColumn(parentRow, 1);
                Grid.SetColumnSpan(parentRow, 2);
                // Rows are numbered from 1 because row 0 holds the caption and add button.
                Grid.SetRow(parentRow, i++);

                parentGrid.Children.Add(parentRow);
            }

            Separator separatorHeader = new Separator();
            Grid.SetRow(separatorHeader, i);
            Grid.SetColumnSpan(separatorHeader, 2);
            parentGrid.Children.Add(separatorHeader);

            // Appended only when absent. After recreateHeaderGrids emptied propertiesGrid, it
            // lands directly after the header; during an in-place rebuild it keeps its slot.
            if (-1 == propertiesGrid.Children.IndexOf(parentGrid))
            {
                propertiesGrid.Children.Add(parentGrid);
            }
        }

        /// <summary>
        /// Adds the section title and the name editor. middleHeaderGrid has no definitions, so the
        /// name label and box share one cell and the box's left margin pushes it past the label.
        /// </summary>
        public virtual void createPropertiesGrid()
        {
            customPropertiesText.Text = Application.Current.Windows[0].FindResource("propertyAttributes").ToString();
            System.Windows.Media.Color color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF006497");
            customPropertiesText.Foreground = new SolidColorBrush(color);
            customPropertiesText.Margin = new System.Windows.Thickness(0, 0, 0, 10);
            propertiesGrid.Children.Add(customPropertiesText);


            // This local Label hides the controlName field for the rest of the method.
            Label controlName = new Label();
            controlName.Style = defaultLabelStyle;
            controlName.Content = Application.Current.Windows[0].FindResource("nameLabel").ToString();
            // The box text is refilled from the stored name on every rebuild.
            propertyNameBox.Text = getName();
            propertyNameBox.IsTextSearchEnabled = false;
            propertyNameBox.Margin = new Thickness(defaultIndent, 0, 0, 0);
            // The box outlives rebuilds, so its handler is removed before it is added again.
            propertyNameBox.RemoveHandler(TextBox.TextChangedEvent, new System.Windows.Controls.TextChangedEventHandler(this.updateName));
            propertyNameBox.AddHandler(TextBox.TextChangedEvent, new System.Windows.Controls.TextChangedEventHandler(this.updateName));
            middleHeaderGrid.Children.Add(controlName);
            middleHeaderGrid.Children.Add(propertyNameBox);


            propertiesGrid.Children.Add(middleHeaderGrid);

            customPropertiesText.FontSize = 12;
        }

        /// <summary>
        /// Builds the configuration radio buttons and, for one caption only, the read-only
        /// checkbox. Any exception, such as a missing resource key, is shown in a message box and
        /// the footer is then not added to propertiesGrid.
        /// </summary>
        public virtual void createPropertiesGridFooter()
        {
            try
            {

                Label configHeader = new Label();
                configHeader.Style = defaultLabelStyle;
                configurationPanel.Orientation = Orientation.Horizontal;
                configurationPanel.Margin = new Thickness(0, 20, 0, 10);
                configHeader.Content = Application.Current.Windows[0].FindResource("configLabel").ToString();

                configurationPanel.Children.Add(configHeader);

                // Both buttons take the same style from the dictionary loaded in the constructor.
                globalButton.Style = (Style)resourceDictionary["Attribute_Config_RadioButtonStyle"];
                configButton.Style = (Style)resourceDictionary["Attribute_Config_RadioButtonStyle"];

                if (this.config == ApplyTo.Global)
                {
                    globalButton.IsChecked = true;
                }
                else
                {
                    configButton.IsChecked = true;
                }
                // Names let updateConfiguration tell the buttons apart, and the shared GroupName
                // makes them mutually exclusive.
                globalButton.Name = "Global";
                globalButton.GroupName = "Config";
                configButton.Name = "Config";
                configButton.GroupName = "Config";
                globalButton.ToolTip = Application.Current.Windows[0].FindResource("configToolTipGlobal").ToString();
                configButton.ToolTip = Application.Current.Windows[0].FindResource("configToolTipConfig").ToString();

                Image globalImage = new Image();
                globalImage.Stretch = Stretch.Fill;
                var uriSource2 = new System.Uri(@"images\config2.png", System.UriKind.Relative);
                BitmapImage imageBM2 = new BitmapImage(uriSource2);
                globalImage.Source = imageBM2;
                globalImage.Height = 18;
                globalImage.Width = 16;
                globalButton.Content = globalImage;

                Image configImage = new Image();
                configImage.Stretch = Stretch.Fill;
                var uriSource1 = new System.Uri(@"images\config1.png", System.UriKind.Relative);
                BitmapImage imageBM1 = new BitmapImage(uriSource1);
                configImage.Source = imageBM1;
                configImage.Height = 18;
                configImage.Width = 16;
                configButton.Content = configImage;

                // Both buttons route clicks to updateConfiguration, which maps the clicked
                // button's Name to ApplyTo.
                globalButton.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new System.Windows.RoutedEventHandler(this.updateConfiguration));
                configButton.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new System.Windows.RoutedEventHandler(this.updateConfiguration));

                configurationPanel.Children.Add(globalButton);
                configurationPanel.Children.Add(configButton);

                footerGrid.Children.Add(configurationPanel);

                Separator separatorFooter = new Separator();
                separatorFooter.VerticalAlignment = VerticalAlignment.Bottom;
                separatorFooter.Margin = new Thickness(0, 10, 0, 0);
                footerGrid.Children.Add(separatorFooter);

                // The read-only checkbox is added only when the caption text equals the window's
                // default text box name resource. Its starting state comes from the static
                // bReadOnly.
                if (Application.Current.Windows[0].FindResource("defaultTextboxName").ToString() == propertyLabelText.Text)
                {
                    this.cbReadOnly.Style = defaultCheckBoxStyle;
                    this.cbReadOnly.Name = "cbReadOnlyPB";
                    this.cbReadOnly.Content = Application.Current.Windows[0].FindResource("readonlyContent").ToString();
                    footerGrid.Children.Add(this.cbReadOnly);
                    this.cbReadOnly.ToolTip = Application.Current.Windows[0].FindResource("readonlyToolTip").ToString();
                    this.cbReadOnly.Margin = new System.Windows.Thickness(0, 10, 0, 0);
                    this.cbReadOnly.IsChecked = bReadOnly;
                }

                // Reached only when every step above succeeded.
                propertiesGrid.Children.Add(footerGrid);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
                return;
            }
        }

        /// <summary>
        /// Rebuilds the whole editing panel only when the parent-section flag actually changes.
        /// Example: the flag was false, and a CheckBox is moved before this ComboBox, so it becomes
        /// true and the rebuild inserts the parent section.
        /// </summary>
        public void updateParentGrid()
        {
            bool oldValue = isParentGridNeeded();
            figureOutParentGridNeededOrNot();
            if (isParentGridNeeded() != oldValue)
            {
                recreateHeaderGrids();

            }
        }

        /// <summary>
        /// Repopulates each parent combo while keeping its selection by sibling name; combos
        /// without a selection are skipped. Clearing and reselecting raise SelectionChanged, so
        /// parentChangedHandler runs again for each refreshed row.
        /// </summary>
        public void updateAllParentSelComboBox()
        {
            foreach (ComboBox parentSelComboBox in parentSelCombBoxList)
            {
                if (parentSelComboBox != null && parentSelComboBox.SelectedItem != null)
                {
                    string currentSelectionStringVal = parentSelComboBox.SelectedItem.ToString();
                    populateParentSelComboBox(parentSelComboBox, currentSelectionStringVal);
                }
            }
        }

        /// <summary>
        /// Item 0 is the "None" text, followed by the names of the earlier ComboBox, CheckBox and
        /// RadioButton siblings. Example: siblings [Combo "Mat", Text "Desc", Check "Paint", this]
        /// give None, Mat, Paint; itemToSelect "Paint" selects index 2. A missing or unmatched name
        /// selects 0, and the method does nothing without a combo or container.
        /// </summary>
        private void populateParentSelComboBox(ComboBox parentSelComboBox, string itemToSelect = null)
        {
            int indexToSelect = 0;
            if (parentSelComboBox != null && containerCtrl != null)
            {
                parentSelComboBox.Items.Clear();
                parentSelComboBox.Items.Add(Application.Current.Windows[0].FindResource("noneText").ToString());

                int childrenCount = containerCtrl.getChildrenCount();
                for (int i = 0; i < childrenCount; i++)
                {
                    PropertyManagerControl ctrl = containerCtrl.getChild(i);
                    if (ctrl != this) //Not added itself as parent
                    {
                        if (ctrl.getControlType() == ControlType.ComboBox || ctrl.getControlType() == ControlType.CheckBox || ctrl.getControlType() == ControlType.RadioButton)
                        {
                            // Items are the sibling names, so parentChangedHandler maps a choice
                            // back to a control by comparing names.
                            parentSelComboBox.Items.Add(ctrl.controlName);
                            {
                                if (!string.IsNullOrEmpty(itemToSelect) && ctrl.controlName == itemToSelect)
                                {
                                    indexToSelect = parentSelComboBox.Items.Count - 1; // 0'th is None
                                }
                            }
                        }
                    }

                    if (ctrl == this)
                    {
                        break; /// No more the searching
                    }
                }
                parentSelComboBox.SelectedIndex = indexToSelect;
            }
        }
        /// <summary>
        /// The row grid has a stretching combo column and an auto-width delete button column.
        /// deleteParentButtonClickHandler and parentChangedHandler find the row through the Parent
        /// property of the button or combo.
        /// </summary>
        private Grid addNewParentRow(string itemToSelect = null)
        {
            Grid newParentRow = new Grid();
            ColumnDefinition col1 = new ColumnDefinition();
            ColumnDefinition col2 = new ColumnDefinition();
            col2.Width = new GridLength(1, GridUnitType.Auto);
            newParentRow.ColumnDefinitions.Add(col1);
            newParentRow.ColumnDefinitions.Add(col2);

            ComboBox parentSelComboBox = new ComboBox();
            parentSelComboBox.VerticalAlignment = VerticalAlignment.Top;
            parentSelComboBox.Style = defaultComboBoxStyle;
            parentSelComboBox.ItemContainerStyle = defaultComboBoxItemStyle;
            parentSelCombBoxList.Add(parentSelComboBox);
            // The initial selection is made before the SelectionChanged handler is attached below,
            // so building a row does not run parentChangedHandler.
            populateParentSelComboBox(parentSelComboBox, itemToSelect);

            Image deleteParentImage = new Image();
            deleteParentImage.Stretch = Stretch.Fill;
            var deleteParentURI = new System.Uri(@"images\I_StandardRemoveParent_20.png", System.UriKind.Relative);
            BitmapImage deleteParentBMI = new BitmapImage(deleteParentURI);
            deleteParentImage.Source = deleteParentBMI;
            deleteParentImage.Height = 20;
            deleteParentImage.Width = 20;

            Button deleteParentButton = new Button();
            deleteParentButton.HorizontalAlignment = HorizontalAlignment.Right;
            deleteParentButton.VerticalAlignment = VerticalAlignment.Top;
            deleteParentButton.Height = 20;
            deleteParentButton.Width = 20;
            deleteParentButton.Style = defaultButtonStyle;
            deleteParentButton.Content = deleteParentImage;
            deleteParentButton.AddHandler(Button.ClickEvent, new RoutedEventHandler(deleteParentButtonClickHandler));
            parentSelComboBox.AddHandler(ComboBox.SelectionChangedEvent, new SelectionChangedEventHandler(parentChangedHandler));
            Grid.SetRow(parentSelComboBox, 0);
            Grid.SetRow(deleteParentButton, 0);
            Grid.SetColumn(parentSelComboBox, 0);
            Grid.SetColumn(deleteParentButton, 1);

            newParentRow.Children.Add(parentSelComboBox);
            newParentRow.Children.Add(deleteParentButton);

            return newParentRow;
        }

        private void parentButtonClickHandler(System.Object sender, System.EventArgs e)
        {
            processAddingParent();
        }

        /// <summary>
        /// Appends a row and the matching parentCtrlsList entry together so the lists stay aligned.
        /// A null parentCtrl gives a row showing "None". It then counts every candidate sibling
        /// other than this one and disables the add button once there are as many rows as
        /// candidates; for example, with 2 candidates, adding the second row disables it.
        /// </summary>
        public void processAddingParent(PropertyManagerControl parentCtrl = null)
        {
            string itemToSelect = null;
            if (parentCtrl != null)
            {
                itemToSelect = parentCtrl.getName();
            }
            Grid newParentGrid = addNewParentRow(itemToSelect);
            parentRowGrids.Add(newParentGrid);

            parentCtrlsList.Add(parentCtrl);

            // Disable parent button if combo/radio/checkbox count is equal to
            if (containerCtrl != null)
            {
                int comboChkRadioControlCount = 0;
                int childrenCount = containerCtrl.getChildrenCount();
                for (int i = 0; i < childrenCount; i++)
                {
                    PropertyManagerControl ctrl = containerCtrl.getChild(i);
                    if (ctrl != this) //Not added itself as parent
                    {
                        if (ctrl.getControlType() == ControlType.ComboBox || ctrl.getControlType() == ControlType.CheckBox || ctrl.getControlType() == ControlType.RadioButton)
                        {
                            comboChkRadioControlCount = comboChkRadioControlCount + 1;
                        }
                    }
                }

                if (comboChkRadioControlCount == parentRowGrids.Count)
                {
                    disableParentButton = true;
                }
            }
            // Redraws the parent section so the new row and the button state appear.
            recreatePropertiesGridParentHeader();
        }

        /// <summary>
        /// Locates the row from the button's parent grid, then removes the row and the
        /// parentCtrlsList entry at the same index to keep the lists aligned. With one row gone
        /// another can be added, so the add button is re-enabled.
        /// </summary>
        private void deleteParentButtonClickHandler(System.Object sender, System.EventArgs e)
        {
            Button button = sender as Button;
            Grid parentGrid = button.Parent as Grid;
            if (parentGrid != null)
            {
                int indexOfGrid = parentRowGrids.IndexOf(parentGrid);
                this.parentRowGrids.Remove(parentGrid);
                this.parentCtrlsList.RemoveAt(indexOfGrid);
                disableParentButton = false; // One parent control deleted, so more parent rows can come now.
            }
            // Panel data is rebuilt from the shortened parent list before the parent section is
            // redrawn.
            recreateThisControlPanelData(true, false);
            recreatePropertiesGridParentHeader();
        }

        /// <summary>
        /// Stores the chosen sibling, or null for "None", at the row's index. A choice whose own
        /// parents are not all already in this list is rejected. Example: this has parents [A] and
        /// picks B whose parents are [C]; C is missing, so a message shows and the row resets to
        /// "None".
        /// </summary>
        public void parentChangedHandler(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            bool parentSybscriptionChanged = false;
            if (comboBox != null && containerCtrl != null)
            {
                Grid parentGrid = comboBox.Parent as Grid;
                if (parentGrid != null && parentRowGrids != null)
                {
                    int index = parentRowGrids.IndexOf(parentGrid);

                    if (index >= 0 && index < parentCtrlsList.Count)
                    {
                        // Index 0 is always the "None" item added by populateParentSelComboBox.
                        if (comboBox.SelectedIndex == 0 /*"None"*/)
                        {
                            parentCtrlsList[index] = null;
                        }
                        else
                        {
                            int childrenCount = containerCtrl.getChildrenCount();
                            for (int i = 0; i < childrenCount; i++)
                            {
                                PropertyManagerControl ctrl = containerCtrl.getChild(i);
                                // The sibling is found by name, the same text the combo item
                                // shows.
                                if (ctrl != this && comboBox.SelectedItem != null && ctrl.controlName == comboBox.SelectedItem.ToString()) //Not added itself as parent
                                {
                                    if (ctrl.getControlType() == ControlType.ComboBox || ctrl.getControlType() == ControlType.CheckBox || ctrl.getControlType() == ControlType.RadioButton)
                                    {
                                        parentCtrlsList[index] = ctrl;
                                        int size = ctrl.parentCtrlsList.Count;
                                        if (size <= 0)
                                        {
                                            // A parent with no parents of its own needs no further
                                            // check, so the search over siblings ends here.
                                            break;
                                        }
                                        for (int j = 0; j < size; j++)
                                        {
                                            PropertyManagerControl eachCtrlParentControl = ctrl.parentCtrlsList[j];
                                            if (parentCtrlsList.Find(delegate (PropertyManagerControl inpPropControl) { return inpPropControl == eachCtrlParentControl; }) == null)
                                            {
                                                parentSybscriptionChanged = true;
                                                break;
                                            }
                                        }
                                        // Leaves the sibling loop once the chosen sibling has been
                                        // handled, whether or not a missing parent was found.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Panel data is rebuilt before either check, so a choice rejected below has already
            // been applied once. Setting SelectedIndex to 0 raises SelectionChanged, which runs
            // this handler again with "None" and rebuilds the data.
            recreateThisControlPanelData(true, false);

            if (parentSybscriptionChanged)
            {
                MessageBox.Show(Application.Current.Windows[0].FindResource("MissingParents").ToString(), Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
                comboBox.SelectedIndex = 0;
                return;
            }
            else
            {
                // Add order check here otherwise - ListGroupControl will take it's parent in wrong order.
                int parentCount = parentCtrlsList.Count;
                if (parentCount > 0)
                {
                    // Parents must follow container order. Each later parent is compared with the
                    // position of the parent before it. With A at index 1 and B at index 3, the
                    // parent list [B, A] is rejected. Entries with a negative index are skipped.
                    int preOrderIdx = -1;
                    for (int i = 0; i < parentCount; i++)
                    {
                        PropertyManagerControl ctrl = parentCtrlsList[i];
                        int newIndex = containerCtrl.getIndexOfChild(ctrl);
                        if (newIndex >= 0)
                        {
                            if (preOrderIdx == -1)
                            {
                                preOrderIdx = newIndex;
                            }
                            else
                            {
                                if (newIndex < preOrderIdx)
                                {
                                    MessageBox.Show(Application.Current.Windows[0].FindResource("IncorrectParentOrder").ToString(), Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
                                    comboBox.SelectedIndex = 0;
                                    return;
                                }
                                preOrderIdx = newIndex;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the cross product of the parents' values, one map entry per combination. Example:
        /// Material [Steel, Al] and Finish [Paint, Bare] give keys Steel_Paint, Steel_Bare,
        /// Al_Paint, Al_Bare, with titles such as "Steel, Paint". The root call takes items from
        /// the first parent; later calls take the accumulated pairs and the remaining parents.
        /// </summary>
        protected void createParentItemDataMap(System.Collections.Generic.List<System.Tuple<string, string>> localColTitleToUniqueKeyList, System.Collections.Generic.List<PropertyManagerControl> parentCtrlsList, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<PropertyManagerControl, string>> localParentCtrlAndValList, bool rootElem = false)
        {
            if (parentCtrlsList.Count > 0)
            {
                PropertyManagerControl ctrl = parentCtrlsList[0];
                // Only non-root calls read localParentCtrlAndValList, so the root call can receive
                // null.
                if (!rootElem)
                {
                    string colTitle = string.Empty;
                    string uniqueString = string.Empty;
                    foreach (System.Collections.Generic.KeyValuePair<PropertyManagerControl, string> keyValuePair in localParentCtrlAndValList)
                    {
                        if (colTitle == string.Empty)
                        {
                            colTitle = keyValuePair.Value;
                            uniqueString = keyValuePair.Value;
                        }
                        else
                        {
                            colTitle = colTitle + ", " + keyValuePair.Value;
                            uniqueString = uniqueString + "_" + keyValuePair.Value;
                        }
                    }
                    System.Collections.Generic.List<string> parentCtrlItemStrList = null;
                    if (ctrl != null)
                    {
                        // A parent that has parents of its own offers only the values stored under
                        // the key of the values chosen so far. That key matches its map only when
                        // its parents are exactly the ones already consumed, in the same order.
                        if (ctrl.isValidParentDefined())
                        {
                            HashSet<string> parentCtrlsItemStrHash = ctrl.getListOfItemsFromUniqueKey(uniqueString);
                            parentCtrlItemStrList = parentCtrlsItemStrHash.ToList<string>();
                        }
                        else
                        {
                            parentCtrlItemStrList = ctrl.getListOfItemsInControl();
                        }
                    }

                    if (parentCtrlItemStrList != null)
                    {
                        foreach (string parentCtrlItemStr in parentCtrlItemStrList)
                        {
                            System.Collections.Generic.KeyValuePair<PropertyManagerControl, string> newParentCtrlAndValPair = new System.Collections.Generic.KeyValuePair<PropertyManagerControl, string>(ctrl, parentCtrlItemStr);
                            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<PropertyManagerControl, string>> newParentCtrlAndValList = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<PropertyManagerControl, string>>(localParentCtrlAndValList);
                            newParentCtrlAndValList.Add(newParentCtrlAndValPair);
                            // A count of one means the current control is the last parent, so a
                            // map entry is written instead of recursing.
                            if (parentCtrlsList.Count == 1)
                            {
                                ParentItemData parentItem = new ParentItemData();
                                string newColTitle = colTitle + ", " + parentCtrlItemStr;
                                string newUniqueString = uniqueString + "_" + parentCtrlItemStr;
                                parentItem.headerAndValueList = newParentCtrlAndValList;
                                uniqueKeyAndParentItemDataMap[newUniqueString] = parentItem;
                                localColTitleToUniqueKeyList.Add(new System.Tuple<string, string>(newColTitle, newUniqueString));
                            }
                            else
                            {
                                // The copy keeps the full remaining list intact for the next item
                                // of this loop; removing from parentCtrlsList itself would drop a
                                // parent for later items.
                                System.Collections.Generic.List<PropertyManagerControl> tmpParentCtrlsList = new System.Collections.Generic.List<PropertyManagerControl>(parentCtrlsList);
                                tmpParentCtrlsList.RemoveAt(0);
                                createParentItemDataMap(localColTitleToUniqueKeyList, tmpParentCtrlsList, newParentCtrlAndValList, false);
                            }
                        }
                    }
                }
                else
                {
                    // The root branch shortens the list it was given, which is why the root caller
                    // passes the copy from getValidParentCtrlList.
                    parentCtrlsList.RemoveAt(0);
                    if (ctrl != null)
                    {
                        List<string> parentCtrlItemStrList = ctrl.getListOfItemsInControl();
                        foreach (string parentCtrlItemStr in parentCtrlItemStrList)
                        {
                            List<System.Collections.Generic.KeyValuePair<PropertyManagerControl, string>> newParentCtrlAndValList = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<PropertyManagerControl, string>>();
                            KeyValuePair<PropertyManagerControl, string> newParentCtrlAndValPair = new KeyValuePair<PropertyManagerControl, string>(ctrl, parentCtrlItemStr);
                            newParentCtrlAndValList.Add(newParentCtrlAndValPair);
                            // With no parents left, the single value is both the title and the
                            // key.
                            if (parentCtrlsList.Count == 0)
                            {
                                localColTitleToUniqueKeyList.Add(new System.Tuple<string, string>(parentCtrlItemStr, parentCtrlItemStr));
                                ParentItemData parentItem = new ParentItemData();
                                parentItem.headerAndValueList.Add(newParentCtrlAndValPair);
                                uniqueKeyAndParentItemDataMap[parentCtrlItemStr] = parentItem;
                            }
                            else
                            {
                                // The shortened list is shared across items here; this is safe
                                // because the non-root branch copies it before removing anything.
                                createParentItemDataMap(localColTitleToUniqueKeyList, parentCtrlsList, newParentCtrlAndValList, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the title-to-key list each call and returns only the titles, in generation
        /// order. The map is rebuilt only when at least one parent is chosen; otherwise an empty
        /// list of titles is returned.
        /// </summary>
        protected List<string> createParentItemDataMapFromParentValues()
        {
            List<String> localColTitleList = new List<string>();
            colTitleToUniqueStringList = new System.Collections.Generic.List<System.Tuple<string, string>>();
            if (isValidParentDefined())
            {
                uniqueKeyAndParentItemDataMap = new Dictionary<string, ParentItemData>();
                System.Collections.Generic.List<PropertyManagerControl> validParentCtrlsList = getValidParentCtrlList();
                createParentItemDataMap(colTitleToUniqueStringList, validParentCtrlsList, null, true);
                foreach (System.Tuple<string, string> tuple in colTitleToUniqueStringList)
                {
                    localColTitleList.Add(tuple.Item1);
                }
            }
            return localColTitleList;
        }

        public virtual void select()
        {
            selectionBorder.Style = defaultSelectionBorder;
        }

        public virtual void unselect()
        {
            selectionBorder.Style = defaultControlBorder;
        }

        public Grid getElementGrid()
        {
            return this.containerGrid;
        }

        public Rectangle getSelectionRectangle()
        {
            return this.selectionRectangle;
        }

        /// <summary>
        /// The base class has no selection. Parents that do not override this add nothing to
        /// getUniqueKeyFromParentCtrls.
        /// </summary>
        public virtual String getSelectedItem()
        {
            return null;
        }

        /// <summary>
        /// Reads the first five bytes and compares them with byte-order marks, checking each case
        /// in turn so the first match wins. Files without a recognized mark use Encoding.Default.
        /// The result is passed to StreamReader in getPropNameControl.
        /// </summary>
        public static System.Text.Encoding detectEncoding(string filePath)
        {
            System.Text.Encoding encoding = System.Text.Encoding.Default;
            byte[] buffer = new byte[5];
            // The stream is opened read-only and closed right after the read, before the file is
            // opened again for reading lines.
            FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            file.Read(buffer, 0, 5);
            file.Close();
            if (buffer[0] == 0xef && buffer[1] == 0xbb && buffer[2] == 0xbf)
            { encoding = System.Text.Encoding.UTF8; } //UTF8
            else if (buffer[0] == 0xfe && buffer[1] == 0xff)
            { encoding = System.Text.Encoding.Unicode; } //Unicode
            else if (buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0xfe && buffer[3] == 0xff)
            { encoding = System.Text.Encoding.UTF32; } //UTF32
            else if (buffer[0] == 0x2b && buffer[1] == 0x2f && buffer[2] == 0x76)
            { encoding = System.Text.Encoding.UTF7; } //UTF7
            return encoding;
        }

        /// <summary>
        /// Prefers properties.txt in the folder named by the registry value customPropertyName and
        /// falls back to propNames.txt in the application base directory. Registry errors are shown
        /// and do not stop the fallback. Lines are read, sorted and bound as the choices of an
        /// editable, styled combo. If neither file exists, a message shows and a plain unstyled
        /// combo is returned.
        /// </summary>
        public ComboBox getPropNameControl()
        {
            ComboBox ret = new ComboBox();

            String fileName;

            //The properties file should have been placed in the Add-Ins directory. If it is not there, we will update this with corrected path.
            fileName = System.AppDomain.CurrentDomain.BaseDirectory + "\\propNames.txt";


            // Starts equal to the default file, so without a registry folder the first File.Exists
            // check simply tests the default file.
            String defFilePath = fileName;

            try
            {
                // Tries the fixed versioned key first; only when it or its ExtReferences subkey is
                // missing does the scan below run.
                RegistryKey versionKey = Registry.CurrentUser.OpenSubKey(softwareSubkey + "\\" + solidworksSubkey + "\\" + solidworksSubkey + " 2026");
                RegistryKey extReferencesKey = null;
                if (versionKey != null)
                {
                    extReferencesKey = versionKey.OpenSubKey(externalReferenceKey);
                }
                if (extReferencesKey == null)
                {
                    string latestValue = "";
                    RegistryKey master = Registry.CurrentUser.OpenSubKey(softwareSubkey + "\\" + solidworksSubkey);
                    string[] values = master.GetSubKeyNames();
                    // The scan takes names in reversed order and accepts a name only if it
                    // contains solidworksSubkey and compares greater than the last accepted one.
                    // Example: names [A, B] with A < B become [B, A]; B is accepted, and if it
                    // lacks ExtReferences, A is skipped because it is not greater than B.
                    Array.Reverse(values);

                    foreach (string value in values)
                    {
                        // The text is lowercased before the containment test, so the match ignores
                        // case against the lowercase constant.
                        if (value.ToLower().Contains(solidworksSubkey) && value.CompareTo(latestValue) > 0)
                        {
                            latestValue = value;
                            RegistryKey subKey = master.OpenSubKey(latestValue);
                            extReferencesKey = subKey.OpenSubKey(externalReferenceKey);
                            subKey.Close();
                            if (extReferencesKey != null)
                            {
                                break;
                            }
                        }
                    }
                    master.Close();
                }
                if (versionKey != null)
                {
                    versionKey.Close();
                }

                if (extReferencesKey != null)
                {
                    object folderValue = extReferencesKey.GetValue(customPropertyName);
                    // Set even when the value is missing, so currentFolder reflects the latest
                    // registry read.
                    currentFolder = folderValue != null ? folderValue.ToString() : null;
                    if (folderValue != null)
                    {
                        defFilePath = folderValue.ToString() + @"\properties.txt";
                    }
                    extReferencesKey.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures only show a message; the method then continues with whatever path was
                // resolved.
                MessageBox.Show("Error: " + ex.Message, Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
            }

            (Application.Current.Windows[0] as Window1).SetSWVerTitle("2026");

            StreamReader reader;
            if (File.Exists(defFilePath))
            {
                // Only the registry-located file goes through detectEncoding; the default file is
                // opened with File.OpenText, which reads it as UTF-8.
                reader = new StreamReader(defFilePath, detectEncoding(defFilePath));
            }
            else if (File.Exists(fileName))
            {
                reader = File.OpenText(fileName);
            }
            else
            {
                MessageBox.Show(Application.Current.Windows[0].FindResource("propertyNameFileNotFoundError").ToString(), Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
                return new ComboBox();
            }

            string item = null;
            ArrayList itemList = new ArrayList();
            // Every line, including blank ones, becomes a choice.
            while ((item = reader.ReadLine()) != null)
            {
                itemList.Add(item);
            }
            reader.Close();

            // Sorted with the default string comparer so the dropdown lists names alphabetically.
            itemList.Sort();

            // Because ItemsSource is set, the Items collection cannot be edited directly; the
            // choices change only by assigning a new source.
            ret.ItemsSource = itemList;
            ret.IsEditable = true;
            // add style  
            ret.Style = defaultComboBoxStyle;
            ret.ItemContainerStyle = defaultComboBoxItemStyle;

            return ret;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sends the given name to PropertyChanged listeners; nothing happens when no listener is
        /// attached.
        /// </summary>
        public void Notify(String propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Builds an editable combo of bracketed value names: model values first, except on drawing
        /// panes, then system properties. For example, a translated entry X appears as "[X]".
        /// </summary>
        public ComboBox getValueListControl()
        {
            ComboBox ret = new ComboBox();
            // Drawings are offered only the system properties, not the model values such as mass.
            if ((Application.Current.Windows[0] as Window1).getPaneType() != (int)PropertyManagerPaneControl.PaneType.Drawing)
            {
                for (int i = 0; i < GlobalData.valueListTranslated.Count; i++)
                {
                    ret.Items.Add("[" + GlobalData.valueListTranslated[i] + "]");
                }
            }

            for (int i = 0; i < GlobalData.sysPropsValueListTranslated.Count; i++)
            {
                ret.Items.Add("[" + GlobalData.sysPropsValueListTranslated[i] + "]");
            }

            ret.IsEditable = true;
            // add style  
            ret.Style = defaultComboBoxStyle;
            ret.ItemContainerStyle = defaultComboBoxItemStyle;
            return ret;
        }

        /// <summary>
        /// Attaches to the tunneling PreviewKeyDown event of the outer grid, so the handler sees
        /// keys before the child controls do. The delegate must have the KeyEventHandler signature,
        /// or AddHandler throws.
        /// </summary>
        public void setKeyboardEvent(Delegate callThis)
        {
            containerGrid.AddHandler(Grid.PreviewKeyDownEvent, callThis);
        }
    }
}
