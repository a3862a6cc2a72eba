namespace PropertiesManager {
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Xml;
    using System.Windows.Shapes;

    public partial class Window1 : Window {

        /// <summary>
        /// Has the same signature as duplicateNameError, which shows the duplicate name message at
        /// the mouse position.
        /// </summary>
        public delegate void duplicateErrorDelegate(string name);
        /// <summary>
        /// List source types, in the order of ListControl's type box.
        /// </summary>
        public enum defaultComboBoxValue { LIST, TEXTFILE, EXCEL };
        /// <summary>
        /// One hidden Excel instance shared by the whole process; it is null when creating it
        /// failed. getStoredExcelWorkbook and closeAllStoredExcelWorkbook use it directly.
        /// </summary>
        public static Microsoft.Office.Interop.Excel.Application globalExcelApp = null;
        /// <summary>
        /// Set once by the constructor and read through isOfficePresent, which decides whether the
        /// list group tool is shown and whether Excel list sources are loaded from a template.
        /// </summary>
        private static bool isOfficeInstalled = false;
        /// <summary>
        /// Guards both static Excel caches below; every static cache method takes it for its whole
        /// body.
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// Cached cell text, one entry per workbook path and sheet index, each stamped with the
        /// file's last write time so a changed file invalidates it.
        /// </summary>
        public static List<ExcelCachedData> storedExcelDataList = new List<ExcelCachedData>();
        /// <summary>
        /// Workbooks already opened in the hidden Excel instance, one per path. They stay open
        /// until closeAllStoredExcelWorkbook runs on New, Open or Close.
        /// </summary>
        public static List<ExcelCachedWorkbook> storedExcelCacheWorkbook = new List<ExcelCachedWorkbook>();

        #region Private Variables

        /// <summary>
        /// Per-user registry key whose subkeys the constructor scans for the template folder and
        /// language setting.
        /// </summary>
        private const string solidWorksSubkey = @"Software\SolidWorks";
        private const string externalReferenceKey = "ExtReferences";
        /// <summary>
        /// Its value is a semicolon-separated list of folders; only the first entry becomes
        /// defaultSavePath.
        /// </summary>
        private const string templatePathKey = "Custom Property Folders";
        private const string generalKey  = "General";
        /// <summary>
        /// An integer value; 1 makes InitLang skip the culture check and load the English
        /// dictionary.
        /// </summary>
        private const string useEnglishKey = "Use English language";

        /// <summary>
        /// Set when a control or tool is pressed; moveObject only starts a drag while it is true
        /// and the left button is down. Releasing the button, a drop, or the mouse leaving a list
        /// control clears it.
        /// </summary>
        private bool dragStarted = false;
        /// <summary>
        /// True while a control is picking the controls its visibility depends on. Clicks then add
        /// dependants instead of selecting, and Delete is forwarded to the controller.
        /// </summary>
        private bool visibilitySelection = false;
        /// <summary>
        /// The control whose visibility list is being edited; set from the control that raised the
        /// visibility selection change.
        /// </summary>
        private PropertyManagerControl visibilityController;
        /// <summary>
        /// True from the moment a tool creates newControl until that control is dropped or
        /// discarded. dropControl ignores calls while it is false, and the drag-over handlers
        /// reselect newControl while it is true.
        /// </summary>
        private bool isNew = false;
        /// <summary>
        /// The most recently generated control, whose element grid is what dropControl actually
        /// places.
        /// </summary>
        private PropertyManagerControl newControl;
        /// <summary>
        /// Root control for the whole tab. Its grid is always the first child of propertyPreview,
        /// and findInsertionIndex never returns index 0 for that panel, so nothing is placed above
        /// it.
        /// </summary>
        private PropertyManagerPaneControl pane;
        /// <summary>
        /// The single selected control. selectControl and unSelectControl keep its highlight in
        /// step with this field.
        /// </summary>
        private PropertyManagerControl selectedControl = null;
        /// <summary>
        /// Folder name under lang used for both the resource dictionary and the help file.
        /// </summary>
        private string _resource_lang;
		/// <summary>
		/// Ends with a backslash once the constructor has run, so file names can be appended
		/// directly.
		/// </summary>
		private string defaultSavePath;
        /// <summary>
        /// Path last opened or saved; null for a fresh template. Its extension decides whether Save
        /// overwrites or falls through to Save As.
        /// </summary>
        private string openedFilePath;
        /// <summary>
        /// Control whose grid is currently shown at half opacity as the drop ghost; null when no
        /// ghost is showing.
        /// </summary>
        private PropertyManagerControl previewControl;
        /// <summary>
        /// Panel index where the ghost was last inserted; -1 means no ghost is placed.
        /// </summary>
        private int previewInsertIndex = -1;
        private int useEnglish = 0;
        /// <summary>
        /// Visibility links read while a template is loading. They are resolved only after every
        /// control exists, because a link can name a control that appears later in the file.
        /// </summary>
        private List <VisibilityItem> visibilityDependants = new List<VisibilityItem>(); 
        /// <summary>
        /// Maps each control's element grid to its wrapper, the pane's grid included. Selection,
        /// delete, move and save all look controls up here by grid.
        /// </summary>
        private Dictionary<UIElement, PropertyManagerControl> controls = new Dictionary<UIElement, PropertyManagerControl>();
        /// <summary>
        /// True for an untouched template; opening a file skips the discard confirmation while it
        /// is set. Placing a tool or opening a file clears it.
        /// </summary>
        private bool newForm = true;
        /// <summary>
        /// Cleared by every edit and set by a successful save or open; CloseWindow asks for
        /// confirmation only when it is false.
        /// </summary>
        private bool saveUpToDate = true;



        #endregion

        #region Methods

        #region Constructor/Initialization
	
        /// <summary>
        /// Returns the folder with its trailing backslash, as normalized by the constructor.
        /// </summary>
        public  string GetdefaultSavePath() 
        {
            return defaultSavePath;
        }

        /// <summary>
        /// Null until a template has been opened or saved under a name.
        /// </summary>
        public string GetopenedFilePath()
        {
            return openedFilePath;
        }

        /// <summary>
        /// Runs in a fixed order: start Excel, read the registry, apply the save folder fallback,
        /// load the language dictionary, then build the XAML. The first template is built in the
        /// Loaded handler. InitLang runs before InitializeComponent so its merged dictionary is
        /// already present when the window's XAML looks up strings.
        /// </summary>
        public Window1() {

            try {
                // When Office is not installed, creating the application throws, and the catch
                // below leaves the instance null with isOfficeInstalled false.
                globalExcelApp = new Microsoft.Office.Interop.Excel.Application();
                if (globalExcelApp == null)
                {
                    isOfficeInstalled = false;
                }
                else
                {
                    isOfficeInstalled = true;
                    // The instance stays hidden; workbooks are only opened through it to read list
                    // data.
                    globalExcelApp.Visible = false;
                }
            }
            catch (Exception)
            {
                globalExcelApp = null;
                isOfficeInstalled = false;
            }
         
            // Scans the per-user CAD registry subkeys and reads settings from every matching key
            // that sorts higher than the previous match. The values from the highest one, by
            // ordinal string order, are the ones that stay. Any registry failure is ignored and
            // leaves the defaults in place; the save folder fallback below runs either way.
            try {
                // OpenSubKey returns null for a missing key, so the next call throws and the catch
                // below leaves every default in place.
                RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(solidWorksSubkey);
                string[] subkeys = parentKey.GetSubKeyNames();
                // Starts empty, so the first matching subkey always compares greater.
                string maxVersion = "";
                foreach (string key in subkeys) {
                    // Only subkeys whose name contains the searched text, in any letter case, are
                    // considered.
                    if (key.IndexOf("SolidWorks", StringComparison.OrdinalIgnoreCase) >= 0) {
                        // The comparison is textual, not numeric: a name ending in 10 sorts below
                        // the same name ending in 9.
                        if (key.CompareTo(maxVersion) > 0) {
                            maxVersion = key;
                            // If this subkey cannot be opened, the next call throws and the whole
                            // scan stops, keeping the values read from earlier keys.
                            RegistryKey solidWorksKey = parentKey.OpenSubKey(maxVersion);

                            RegistryKey extRefKey = solidWorksKey.OpenSubKey(Window1.externalReferenceKey);
                            if (extRefKey != null) {
                                object value = extRefKey.GetValue(Window1.templatePathKey);
                                if (value != null) {
                                    string[] templates = value.ToString().Split(';');
                                    // For a stored value "X;Y;Z" the save folder becomes X.
                                    defaultSavePath = templates[0];
                                }
                            }

                            //Get useEnglish flag
                            RegistryKey generalKey = solidWorksKey.OpenSubKey(Window1.generalKey);
                            if (generalKey != null) {
                                // A missing or non-integer value makes this cast throw, which ends
                                // the scan with the language flag unchanged.
                                useEnglish = (int)generalKey.GetValue(Window1.useEnglishKey);
                            }

                        }
                    }
                }
            } catch (Exception) { }
            // Without a registry folder, the user's documents folder is used.
            if (String.IsNullOrEmpty(defaultSavePath)) {
                defaultSavePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            // A folder "X" becomes "X\", so saveAsTemplate can build "X\template.prtprp" by plain
            // concatenation.
            if (!defaultSavePath.EndsWith("\\")) {
                defaultSavePath += @"\";
            }

            InitLang();
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Window1_Loaded);
        }

        

        /// <summary>
        /// GlobalData's lists are set up before newTemplate generates the first control.
        /// </summary>
        private void Window1_Loaded(object sender, RoutedEventArgs e) {
            GlobalData.initArrayLists();
            newTemplate();
            
        }

        /// <summary>
        /// Resets everything tied to one template: a fresh control map, a new pane bound to
        /// formSelectionPanel, its grid added as the first child of propertyPreview, and the
        /// selection and drag flags cleared. Callers that reuse the preview clear its children
        /// first. Any exception is shown in a message box and leaves the reset partly done.
        /// </summary>
        private void initialize() {
            try {
                // A new map drops every wrapper from the previous template, so stale grids can no
                // longer be found by selection or delete.
                controls = new Dictionary<UIElement, PropertyManagerControl>();
                if (!isOfficePresent()) {
                    // Without Excel, the list group tool is hidden; the loop stops at the first
                    // element with that name.
                    foreach (UIElement element in Tools.Children) {
                        FrameworkElement felt = element as FrameworkElement;

                        if (felt != null && felt.Name == "bListGroup")
                        {
                            element.Visibility = Visibility.Hidden;
                            break;
                        }
                    }
                }
                // Registered with handledEventsToo so a click on the tools or property panel can
                // end visibility selection even when a child control has handled the click. The
                // panels outlive New and Open, so each handler is removed before it is added.
                Tools.RemoveHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(exitSelect));
                ControlPanel.RemoveHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(exitSelect));
                Tools.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(exitSelect), true);
                ControlPanel.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(exitSelect), true);
                // The property editor is emptied here; pane.ShowPropertiesGrid fills it again
                // below.
                Properties.Children.Clear();
                // The field tools are re-enabled here because deletePMC disables them when only
                // the pane is left.
                fullControlSelection(true);

                pane = new PropertyManagerPaneControl(this.formSelectionPanel);
                // selectObject is removed and then added with handledEventsToo, so repeated resets
                // never stack handlers and clicks that inner controls already handled still
                // select.
                propertyPreview.RemoveHandler(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(selectObject));
                propertyPreview.RemoveHandler(UIElement.PreviewDragOverEvent, new DragEventHandler(panePreview));
                propertyPreview.AddHandler(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(selectObject), true);
                propertyPreview.AddHandler(UIElement.PreviewDragOverEvent, new DragEventHandler(panePreview));
                pane.PropertyChanged +=new PropertyChangedEventHandler(control_PropertyChanged);
                pane.ShowPropertiesGrid(Properties);
                propertyPreview.Children.Add(pane.getElementGrid());
                // Registering the pane's grid lets selectObject, deletePMC and the group walk find
                // the pane like any other control.
                controls.Add(pane.getElementGrid(), pane);
                selectedControl = null;
                visibilitySelection = false;
                dragStarted = false;

            } catch (Exception er) {
                System.Windows.MessageBox.Show("Error: " + er.Message,
                                Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
            }
        }

        /// <summary>
        /// Attempts to intialize the language.  If the language dictionary cannot be loaded, returns false.
        /// </summary>
        private Boolean InitLang() {
            // English is the default and is kept whenever useEnglish is 1 or the culture is not in
            // the list below.
            string locale = @"en-US";
            _resource_lang = "english";
            if (this.useEnglish != 1)
            {
                // For example, a German current culture gives "deu", which selects the german
                // folder and de-DE.
                string locale_test = Thread.CurrentThread.CurrentCulture.ThreeLetterISOLanguageName;
                if (locale_test == "jpn")
                {
                    _resource_lang = "japanese";
                    locale = "ja-JP";
                }
                else if (locale_test == "fra")
                {
                    _resource_lang = "french";
                    locale = "fr-FR";
                }
                else if (locale_test == "pol")
                {
                    _resource_lang = "polish";
                    locale = "pl-PL";
                }
                else if (locale_test == "ces")
                {
                    _resource_lang = "czech";
                    locale = "cs-CZ";
                }
                else if (locale_test == "deu")
                {
                    _resource_lang = "german";
                    locale = "de-DE";
                }
                else if (locale_test == "spa")
                {
                    _resource_lang = "spanish";
                    locale = "es-ES";
                }
                else if (locale_test == "ita")
                {
                    _resource_lang = "italian";
                    locale = "it-IT";
                }
                else if (locale_test == "rus")
                {
                    _resource_lang = "russian";
                    locale = "ru-RU";
                }
                else if (locale_test == "zho")
                {
                    // Chinese is split by the Windows language name: CHS selects the simplified
                    // folder and zh-CN, CHT selects the "chinese" folder and zh-TW, and any other
                    // Chinese variant stays English.
                    string lcid = CultureInfo.CurrentCulture.ThreeLetterWindowsLanguageName;
                    if (lcid == @"CHS")
                    {
                        _resource_lang = "chinese-simplified";
                        locale = @"zh-CN";
                    }
                    else if (lcid == @"CHT")
                    {
                        _resource_lang = "chinese";
                        locale = @"zh-TW";
                    }
                }
                else if (locale_test == "kor")
                {
                    _resource_lang = "korean";
                    locale = "ko-KR";
                }
                else if (locale_test == "por")
                {
                    // Every Portuguese culture maps to the Brazilian resources.
                    _resource_lang = "portuguese-brazilian";
                    locale = "pt-BR";
                }
            }

            //Set culture regardless of override state
            Thread.CurrentThread.CurrentCulture = new CultureInfo(locale);
            // Both culture and UI culture follow the chosen locale, so number and date formatting
            // match the loaded strings rather than the user's original regional settings.
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;

            try
            {
                ResourceDictionary dict = new ResourceDictionary();
                // The dictionary lives at lang/<folder>/PMDictionary.xaml in the application's
                // resources; if it cannot be loaded, the method returns false and nothing is
                // merged.
                dict.Source = new Uri("pack://application:,,/lang/" + _resource_lang + "/PMDictionary.xaml");
                this.Resources.MergedDictionaries.Add(dict);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Enables or disables the five field tools together; the group tools are not part of this
        /// list and keep their state.
        /// </summary>
        private void fullControlSelection(bool state) {
            //Control defs
            this.bText.IsEnabled = state;
            this.bList.IsEnabled = state;
            this.bNumber.IsEnabled = state;
            this.bRadio.IsEnabled = state;
            this.bCheck.IsEnabled = state;
        }

        #endregion

        #region Template Actions
        /// <summary>
        /// Reset application as if newly opened
        /// </summary>
        private void newTemplate() {
            // initialize runs first so the pane exists before the default group is dropped beside
            // it.
            initialize();
            this.newForm = true;
            this.isNew = true;
            //Creates empty Grouping which follows the design of the innner grouppanel
            Expander grp = new Expander();
            StackPanel panel = new StackPanel();
            panel.Style = this.FindResource("InnerPanelStyle") as Style;            
            grp.Content = panel;

            // The default group is created through the same path as a tool drop, so it gets
            // handlers, a registry entry and a context menu.
            PropertyManagerControl control = generateControl(grp, false, null);
            generateName(control);
            this.newControl = control;

            // With the pane selected, dropControl's pane case applies: no group-membership error,
            // and the group goes to the top level.
            this.selectControl(this.pane);
            // Point (0,0) on a preview holding only the pane yields insertion index 1, so the
            // group sits directly below the pane.
            this.dropControl(grp, propertyPreview, new System.Windows.Point(), false);
            this.isNew = false;
            this.pane.select();
            // A fresh template counts as saved, so closing straight away asks nothing.
            this.saveUpToDate = true;
        }

        /// <summary>
        /// Detatches the controls from the tool list and attaches them the mouse pointer
        /// for placing on the preview_panel
        /// </summary>
        /// <param name="sender">The button responsible for calling the method</param>
        /// <param name="e">Event arguments for controls</param>
        private void detactObject(object sender, MouseButtonEventArgs e) {
            // Once a tool is used, opening a file asks before discarding the template.
            this.newForm = false;
            FrameworkElement felt = (FrameworkElement)sender;

            // Pressing any tool ends a running visibility selection and clears its highlight.
            if (visibilityController != null) {
                visibilityController.clearVisibilityHighlight();
                visibilityController.setVisibilitySelecting(false);
            }
            visibilitySelection = false;

            // The tool name is kept because felt is replaced by the newly created element below.
            string senderName = felt.Name;
            switch (felt.Name) {
                case "bText":
                    felt = new TextBox();
                    break;
                case "bNumber":
                    felt = new Grid();
                    break;
                // Both group tools build the same Expander; the list group flag passed to
                // generateControl decides which wrapper is made.
                case "bListGroup": case "bGB":
                    //Creates empty Grouping which follows the design of the innner grouppanel
                    Expander grp = new Expander();
                    StackPanel panel = new StackPanel();
                    panel.Style = this.FindResource("InnerPanelStyle") as Style;
                    grp.Content = panel;
                    felt = grp;
                    // Adding a group re-enables the field tools, which need a group to live in.
                    fullControlSelection(true);
                    break;
                case "bCheck":
                    felt = new CheckBox();
                    break;
                case "bList":
                    felt = new ComboBox();
                    break;
                case "bRadio":
                    felt = new RadioButton();
                    break;
            }

            // generateControl also registers the control; discardNewControl takes it out again if
            // the drop fails.
            this.newControl = generateControl(felt, senderName.CompareTo("bListGroup") == 0);
            generateName(this.newControl);
            this.isNew = true;
            // A double click inserts the control at once instead of starting a drag.
            if (e.ClickCount == 2) {
                unSelectAll();
                //Do a deep copy of the control
                string s = XamlWriter.Save(felt);
                // A XAML round trip yields a separate element of the same type; dropControl only
                // inspects its type and places newControl's grid.
                UIElement newElement = XamlReader.Load(XmlReader.Create(new StringReader(s))) as UIElement;
                UIElement newParent = this.propertyPreview;

                // The target is chosen from the current selection. A selected group box receives
                // the control in its content panel. A control sitting in a stack panel gets its
                // sibling panel. Anything else, and every group, goes to the preview.
                if (this.selectedControl != null && !(felt is Expander) )
                {
                    FrameworkElement parent = this.selectedControl.getElementGrid().Parent as FrameworkElement;

                    if (this.selectedControl.getControlType() == PropertyManagerControl.ControlType.GroupBox && felt.GetType() != typeof(Expander))
                    {
                        newParent = (selectedControl as GroupBoxControl).getContentPanel();                        
                    }
                    else if (parent != null && parent.GetType() == typeof(StackPanel)) {
                        newParent = parent;
                    }
                }
                // Selecting the new control is what lets dropControl act. At point (0,0) a group
                // panel yields index 0, so the control goes first, unless it is a list control in
                // a list group, which is appended.
                selectControl(newControl);
                this.dropControl(newElement as FrameworkElement, newParent as Panel, new Point());
                
            } else {
                // DoDragDrop blocks until the drag ends; during it the drag-over handlers move
                // newControl's grid as a ghost.
                this.dragStarted = true;
                if (sender is FrameworkElement) {
                    string dropElement = XamlWriter.Save(felt);
                    DataObject dragData = new DataObject();
                    // The element's XAML text travels under the Serializable format and is read
                    // back by placeObject and placeInnerObject.
                    dragData.SetData(DataFormats.Serializable, dropElement);
                    DragDrop.DoDragDrop(felt, dragData, DragDropEffects.Copy);
                    // Still new: no drop placed it, so it is taken out again.
                    if (this.isNew) {
                        discardNewControl();
                    }
                }
            }

            // A list group that was placed is filled right away with three list controls appended
            // in order. Each one is selected and flagged new before its drop, because dropControl
            // only acts on a new, selected control.
            if (senderName.CompareTo("bListGroup") == 0 && this.controls.ContainsKey(this.newControl.getElementGrid())) {
                // Only the list group tool reaches this point, so felt is still the Expander built
                // by the switch.
                Expander expander = felt as Expander;

                if(expander != null)
                {
                    StackPanel grpPanel = expander.Content as StackPanel;

                if(grpPanel != null)
                {
                    PropertyManagerControl grpCtrl = null;
                    //New design needs 3 list combo boxes for list groupbox
                    for (int i = 0; i < 3; i++)
                    {
                        // Each pass creates a list control, names it, selects it, flags it new and
                        // appends it to the group panel. dropControl chains every list after the
                        // first to the previous child as its parent, so the three form a sequence.
                        felt = new ComboBox();
                        this.newControl = generateControl(felt);
                        generateName(this.newControl);
                        unSelectAll();
                        this.selectControl(this.newControl);
                        this.isNew = true;
                        // dropControl returns the group it found for grpPanel, so grpCtrl ends up
                        // as the list group itself, or null if none matched.
                        grpCtrl =  this.dropControl(felt, grpPanel, new Point(), true);                        
                    }

                    //Keep the last focus on Excel List
                    unSelectAll();
                    this.selectControl(grpCtrl);
                    Properties.Children.Clear();
                    if (grpCtrl != null)
                    {
                        grpCtrl.ShowPropertiesGrid(Properties);
                    }
                    }
                }
            }
            
            // Cleared on every path, so a later drop cannot reuse this control.
            isNew = false;
            // Passes the press on to the window's default preview mouse handling.
            base.OnPreviewMouseDown(e);
            
        }

        private void placeObject(object sender, DragEventArgs e) {
            /* Places the control on the preview panel if the currently selected object isn't null.*/
            if (this.selectedControl != null) {
                // The ghost's opacity is restored before placing; the grid stays where the preview
                // put it.
                resetGhost();
                Panel p = e.Source as Panel;
                if (p != null && ((p == this.propertyPreview) || (p.GetType() == typeof(Expander)))) {
                    // The payload is the XAML written when the drag started; dropControl only uses
                    // it to tell groups from other controls.
                    string s = (string)e.Data.GetData(DataFormats.Serializable);
                    UIElement element = XamlReader.Load(XmlReader.Create(new StringReader(s))) as UIElement;
                    
                    this.dropControl(element as FrameworkElement, p, e.GetPosition(p));
                }
            }
        }

        /// <summary>
        /// Places an object in a group box.
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> </param>
        private void placeInnerObject(object sender, DragEventArgs e) {
            /* Places the control on the preview panel if the currently selected object isn't null.*/
            if (this.selectedControl != null) {
                // Handles drops on each group's Expander, which generateControl registers. A
                // malformed payload throws and is reported in the message box below.
                string s = (e.Data.GetData(DataFormats.Serializable) as string);
                try {
                    XmlReader reader = XmlReader.Create(new StringReader(s));
                    UIElement element = XamlReader.Load(reader) as UIElement;

                    //We needed to keep group boxes from being added to each other. A new group
                    //box dropped on its own preview still goes through.
                    if (this.isNew || (sender as UIElement) != this.selectedControl.getUIElement()) {
                        Panel parent = null;
                        // Groups are always placed at the top level, so groups never nest.
                        if (element is Expander) {
                            parent = this.propertyPreview;
                        } else {
                            if (sender.GetType() == typeof(StackPanel)) {
                                parent = (sender as Panel);
                            } else if (sender.GetType() == typeof(Expander)) {
                                // A drop on the Expander itself goes into its content panel.
                                parent = (sender as Expander).Content as StackPanel;
                            }
                        }
                        this.dropControl(element as FrameworkElement, parent, e.GetPosition(parent));
                    }
                    reader.Close();
                } catch (Exception er) {
                    System.Windows.MessageBox.Show("Error: " + er.Message,Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
                }
            }
        }

        /// <summary>
        /// Textbox visible description change handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            // Warns when focus leaves an editor whose text contains the selected control's name
            // and another control already uses that name.
            String propertyName;
            if (this.selectedControl == null) {
                return;
            }

            string selectedControlName = this.selectedControl.getName();

            if (e.OldFocus != null) {
                // A TextBox's ToString includes its text, so this string holds what was typed. For
                // example, if another control is already named "N1" and the editor reads "N1", a
                // warning follows.
                propertyName = e.OldFocus.ToString();

                if (propertyName.Contains(selectedControlName) && !string.IsNullOrEmpty(propertyName) && nameExists(this.selectedControl)) {
                    propertyName = this.selectedControl.getName();        
                    Point p = new Point();
                    // Screen position is the window's top-left corner plus the mouse offset inside
                    // the window.
                    p.X = this.Left + Mouse.GetPosition(this).X;
                    p.Y = this.Top + Mouse.GetPosition(this).Y;

                    // Only one duplicate-name box is shown at a time.
                    if (!PropertiesManager.PMMessageBox.IsOpen) {
                        PropertiesManager.PMMessageBox.Show(this.FindResource("duplicateNameErrorPart1").ToString()
                                                            + propertyName + this.FindResource("duplicateNameErrorPart2").ToString(), p);
                    }
                }
            }
        }

        private void panePreview(object sender, DragEventArgs e)
        {
            PropertyManagerControl selectedItem;
            // While a tool drag is running, the new control becomes the selection so the ghost
            // shows that control.
            if(this.isNew)
            {
                selectedItem = this.newControl;
                selectControl(this.newControl);
            }
            else
            {
                selectedItem = this.selectedControl;
            }
            // Only group controls dragged over the preview itself get a ghost, and never when the
            // dragged grid sits at index 0, which is the pane's slot.
            if (this.selectedControl != null && selectedItem != null  &&
                    sender == this.propertyPreview &&
                    selectedItem.isGroupControl() &&
                    (this.propertyPreview.Children.IndexOf(selectedItem.getElementGrid()) != 0))
            {
                Panel dropTarget = null;
                if (this.selectedControl.isGroupControl())
                {
                    dropTarget = this.propertyPreview;
                }
                else
                {
                    dropTarget = sender as StackPanel;
                }
                preview(dropTarget, e.GetPosition(dropTarget));
            }

        }

        /// <summary>
        /// Copies an object from one place and puts it in another and gives a preview effect
        /// </summary>
        /// <param name="sender">The control being dragged AND requesting preview</param>
        /// <param name="e">The parameters for the drag event</param>
        private void previewObject(object sender, DragEventArgs e) {
            // Handles drag-over on each group's content panel, registered by generateControl.
            if(this.isNew)
            {
                selectControl(this.newControl);
            }

            if (this.selectedControl != null && sender != this.propertyPreview && sender is StackPanel) 
            {
                // No ghost is shown when the current ghost is a group and the pointer is over that
                // group's own content panel.
                if (previewControl == null || previewControl != null && !previewControl.isGroupControl()  ||
                    (previewControl != null && previewControl.isGroupControl() && ((previewControl.getUIElement() as Expander).Content != sender)))
                {
                    Panel dropTarget = null;
                    // The pane never moves.
                    if (selectedControl.getControlType() == PropertyManagerControl.ControlType.Pane)
                        return;
                    if(this.selectedControl.isGroupControl())
                    {
                        dropTarget = this.propertyPreview;
                    }
                    else
                    {
                        dropTarget = sender as StackPanel;
                    }
                    PropertyManagerControl pmcDropTarget = null;
                    string errorMessage = string.Empty;
                    // A control that is not a list control gets no ghost over a list group; the
                    // error message is only shown when a drop is attempted.
                    if (isDraggedElementValidForListGroup(dropTarget, out pmcDropTarget, out errorMessage))
                    {
                        preview(dropTarget, e.GetPosition(dropTarget));
                    }
                }
            }
        }

        /// <summary>
        ///  preview the PMC control UI dragged by user at desired place
        /// </summary>
        /// <param name="dropTarget"> </param>
        /// <param name="dragPoint"> </param>
        private void preview(Panel dropTarget, Point dragPoint) 
        {
            // Moves the selected control's own grid to the hovered slot. When the drag ends, the
            // grid is already where the user sees it.
            if(this.selectedControl != null)
            {
                int insertIndex;
                if (this.selectedControl.isGroupControl())
                {
                    // Groups are measured against the preview's children even while the pointer is
                    // over an inner panel.
                    insertIndex = findInsertionIndex(this.propertyPreview, dragPoint);
                }
                else
                {
                    insertIndex = findInsertionIndex(dropTarget, dragPoint);
                }
                
                int index = dropTarget.Children.IndexOf(this.selectedControl.getElementGrid());
                // No move happens when the control is already in this panel at the insertion index
                // or one above it. For example, a control at index 2 stays put for insertion index
                // 2 or 3, since either slot leaves the order unchanged.
                if(index == -1 || (index != insertIndex -1 && index != insertIndex))
                {
                    if (insertIndex != this.previewInsertIndex && previewInsertIndex != -1)
                    {
                        // Moving to a different slot first restores the old ghost's opacity;
                        // previewControl becomes null, so the next check inserts again.
                        resetGhost();
                    }
                    if (previewControl == null || this.previewControl.getElementGrid().Parent != dropTarget)
                    {
                        // A control already in this panel and moved down past more than one
                        // slot goes one index higher, its slot once it is taken out. A control
                        // not yet in the panel goes straight to the insertion index.
                        if (index >= 0 && (insertIndex - index) > 1)
                            {
                                // For example, a control at index 2 with insertion index 5 is
                                // inserted at 4, because removing it first shifts the later
                                // children up by one.
                                insertIndex = insertIndex - 1;
                            }
                            addPreview(dropTarget, insertIndex);
                    }
                 }
            }
        }

        /// <summary>
        /// Add Preview Logic
        /// </summary>
        /// <param name="dropTarget"> </param>
        /// <param name="insertIndex"> </param>
        private void addPreview(Panel dropTarget, int insertIndex)
        {
            if(this.selectedControl != null)
            {                
                // A group is never ghosted into a panel inside an Expander.
                if(!this.selectedControl.isGroupControl()
                    || !(dropTarget.Parent.GetType() == typeof(Expander)))
                {
                    this.previewControl = this.selectedControl;
                    // The grid is detached from its current panel first, because WPF does not
                    // allow an element to be a child of two panels.
                    if (previewControl.getElementGrid().Parent != null)
                    {
                        (previewControl.getElementGrid().Parent as Panel).Children.Remove(previewControl.getElementGrid());
                    }
                    this.previewInsertIndex = insertIndex;
                    this.previewControl.getElementGrid().Opacity = 0.5;
                    // An insertion index greater than the panel's child count would throw here;
                    // findInsertionIndex never returns more than the count.
                    dropTarget.Children.Insert(insertIndex, this.previewControl.getElementGrid());
                }
            }
        }

        /// <summary>
        /// Logic when Ghost Image of control added on a panel
        /// and cursor dragged out of panel && mouse button released
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> </param>
        private void exitPreview (object sender, MouseEventArgs e)
        {
            // Leaving the panel after the button is up only clears the ghost state; the grid stays
            // in its last previewed slot.
            if (previewControl != null && e.LeftButton == MouseButtonState.Released)
            {                
                resetGhost();
                this.previewInsertIndex = -1;
            }
        }

        /// <summary>
        /// Resets the Ghost Image of currently selected control in PropertyBuilder
        /// </summary>
        private void resetGhost()
        {
            // Only opacity and the previewControl reference are reset; the grid is not moved back.
            if (previewControl != null)
            {
                previewControl.getElementGrid().Opacity = 1;
                previewControl = null;
            }
        }

        /// <summary>
        /// Checks the validation for drag drop operation BEFORE allowing control drop on ListGroupPanel
        /// </summary>
        /// <param name="dropTarget"> </param>
        /// <param name="pmcDropTarget"> </param>
        /// <param name="errorMessage"> </param>
        /// <returns> is Valid Operation or not </returns>
        private bool isDraggedElementValidForListGroup (Panel dropTarget , out PropertyManagerControl pmcDropTarget ,
                                                                                                out string errorMessage)
        {
            // Finds the group whose Expander content is dropTarget, stopping at the first match,
            // and reports it through pmcDropTarget even when the drop is allowed. The drop is
            // refused only when that group is a list group and the selected control is not a list
            // control. A target that is no group's panel, such as the preview, yields true with a
            // null group.
            bool isValidOperation = true;
            pmcDropTarget = null;
            errorMessage = null;
            foreach(PropertyManagerControl pmc in this.controls.Values)
            {
                if(pmc != null && pmc.isGroupControl())
                {
                    UIElement element =  pmc.getUIElement();
                    if(element != null && element.GetType() == typeof(System.Windows.Controls.Expander))
                    {
                        var expander = element as System.Windows.Controls.Expander;
                        if(expander != null && expander.Content == dropTarget)
                        {
                            pmcDropTarget = pmc;
                            break;
                        }
                    }
                }
            }
            
            if(pmcDropTarget != null && this.selectedControl != null &&
                this.selectedControl.getControlType() != PropertyManagerControl.ControlType.ComboBox &&
                pmcDropTarget.getControlType() == PropertyManagerControl.ControlType.ListGroup)
            {
                errorMessage = this.FindResource("listGroupBoxChildError").ToString();
                isValidOperation = false;
            }

            return isValidOperation;
        }

      
        /// <summary>
        /// Drops the control in place on the preview_panel
        /// </summary>
        /// <param name="felt"> The element being dropped.</param>
        /// <param name="dropTarget"> </param>
        /// <param name="dropPosition"> </param>
        /// <param name="appendControl"> </param>
        private PropertyManagerControl dropControl(FrameworkElement felt, Panel dropTarget, Point dropPosition, bool appendControl = false) {
            bool isComboBox = false;
            string errorMessage = string.Empty;
            bool isValidOperation = true;
            PropertyManagerControl groupControl = null;
            // Nothing happens unless a new control is pending and selected, with a target and
            // element given. The cleanup at the end runs in every case.
            if ((this.isNew) && (this.selectedControl != null) && dropTarget != null && felt != null ) {
                
                // Besides validating, this finds the group that owns dropTarget, which is null for
                // the preview.
                isValidOperation = this.isDraggedElementValidForListGroup(dropTarget, out groupControl, out errorMessage);
                var grpControl = groupControl as GroupBoxControl;

                if (groupControl != null && grpControl != null)
                {
                    if(isValidOperation)
                    {
                        // The container link changes only when the group differs, so a control
                        // already linked is left alone.
                        if (groupControl != this.selectedControl.getContainerControl())
                        {
                            this.selectedControl.setContainerControl(grpControl);
                        }
                        if (groupControl.getControlType() == PropertyManagerControl.ControlType.GroupBox 
                            && this.selectedControl.getControlType() == PropertyManagerControl.ControlType.ComboBox)
                        {
                            // A list control dropped into a plain group box works out whether it
                            // needs a parent grid.
                            this.selectedControl.figureOutParentGridNeededOrNot();
                        }
                        else if (groupControl.getControlType() == PropertyManagerControl.ControlType.ListGroup)
                        {
                            isComboBox = true;
                            // In a list group, the new list gets the current last child as its
                            // parent chain. For example, with children A and B, a new C is chained
                            // to B, which is why list group children are always appended below.
                            if (grpControl.getChildrenCount() > 0)
                            {
                                PropertyManagerControl parent = grpControl.getChild(grpControl.getChildrenCount() - 1);
                                this.selectedControl.addAllRecursiveParents(parent);
                                // When the list group already has an Excel path, the new list
                                // rebuilds its data in external mode.
                                if (!string.IsNullOrEmpty((grpControl as ListGroupControl).getExternalPath()))
                                {
                                    this.selectedControl.recreateThisControlPanelData(true, false);
                                }
                            }
                        }
                        
                        //Needed for a group box child not added on another group box
                        if (this.selectedControl.getControlType() == PropertyManagerControl.ControlType.ComboBox)
                        {
                            // Every list control placed in any group rebuilds its header grids.
                            this.selectedControl.recreateHeaderGrids();
                        }                        
                    }
                }
                else if (this.selectedControl.getControlType() != PropertyManagerControl.ControlType.Pane
                            && !(this.selectedControl.isGroupControl()))
                {
                    // A field control dropped where no group owns the target, such as straight
                    // onto the preview, is refused: field controls must live in a group.
                    isValidOperation = false;
                    errorMessage = this.FindResource("groupBoxChildError").ToString();
                }

                if (!isValidOperation)
                {
                    Point p = new Point();
                    // The message appears at the drop position offset by the window's top-left
                    // corner.
                    p.X = this.Left + dropPosition.X;
                    p.Y = this.Top + dropPosition.Y;
                    PMMessageBox.Show(errorMessage, p);
                    discardNewControl();
                }
                else
                { 
                 

                // Stays an empty grid only when there is no newControl; otherwise it is replaced
                // by that control's grid below.
                Grid elementGrid = new Grid();
                this.saveUpToDate = false;

                int insertIndex;
                // Only plain group boxes are measured against the preview; list groups and field
                // controls are measured against the target panel.
                if (this.selectedControl.getControlType() == PropertyManagerControl.ControlType.GroupBox)
                {
                    insertIndex = findInsertionIndex(this.propertyPreview, dropPosition);
                }
                else
                {
                    insertIndex = findInsertionIndex(dropTarget as StackPanel, dropPosition);
                }

                // A group dropped into a group's content panel is redirected to the preview.
                if (((felt.GetType() == typeof(Expander) && dropTarget.Parent.GetType() == typeof(Expander))))
                {
                    dropTarget = this.propertyPreview;
                }
                // Placement happens for a group on the preview or for any control on an inner
                // panel; a field control refused above never reaches this point.
                if (((felt.GetType() == typeof(Expander) && dropTarget == this.propertyPreview) ||
                     (dropTarget != this.propertyPreview))) {
                    if (newControl != null) {
                        elementGrid = newControl.getElementGrid();
                        // The ghost may already have put this grid into a panel; it is removed
                        // first so it is added exactly once.
                        if (elementGrid.Parent != null) {
                            (elementGrid.Parent as Panel).Children.Remove(this.newControl.getElementGrid());
                            resetGhost();
                        }
                    }

                    // Appending is forced by the list group fill in detactObject, or when a list
                    // control goes into a list group, so list order matches the parent chain built
                    // above.
                    bool childrenAdded = appendControl;
                    if((!childrenAdded && this.selectedControl.getControlType() == PropertyManagerControl.ControlType.ComboBox) && isComboBox)
                    {
                        childrenAdded = true;
                    }
                    
                        
                    // The group's child list is updated with the same append or index as the
                    // panel, keeping both orders in step.
                    if (insertIndex >= dropTarget.Children.Count || childrenAdded) {
                        dropTarget.Children.Add(elementGrid); 
                        if (grpControl != null && this.selectedControl != null)
                            grpControl.addChild(this.selectedControl);                                
                    } else {
                        dropTarget.Children.Insert(insertIndex, elementGrid);
                        if (grpControl != null && this.selectedControl != null)
                            grpControl.insertChild(this.selectedControl, insertIndex);                        
                    }

                    if (this.selectedControl.getElementGrid() != null)
                    {
                        this.selectedControl.getElementGrid().Focus();
                    }
                    // The property editor now shows the selected control, which is the dropped one
                    // except in newTemplate's pane case.
                    Properties.Children.Clear();
                    this.selectedControl.ShowPropertiesGrid(Properties);
                }
            }
            }
            // Cleanup for every call: the pending flag, drag state and ghost are reset whether or
            // not anything was placed.
            isNew = false;            
            dragStarted = false;
             resetGhost();
            previewInsertIndex = -1;
            return groupControl;
        }

        /// <summary>
        /// Takes a new control that was refused or not dropped out of the panel its preview put it
        /// in, and out of the registry.
        /// </summary>
        private void discardNewControl() {
            // Removes the pending control's grid from whatever panel the ghost put it in, then
            // drops its registry entry.
            Grid elementGrid = this.newControl.getElementGrid();
            if (elementGrid.Parent != null) {
                (elementGrid.Parent as Panel).Children.Remove(elementGrid);
            }
            controls.Remove(elementGrid);
        }

        /// <summary>
        /// Gives the control a name that no other control uses.
        /// </summary>
        /// <param name="control"> </param>
        private void generateName(PropertyManagerControl control) {
            
            // Appends the control count to the current name and retries until the name is unique.
            // Example with 5 registered controls and name "T": first "T5"; if that is taken,
            // count++ tries "T5" again and then "T6", and so on. The control is already registered
            // when this runs, so it is included in the count.
            string initialName = control.getName();
            
            int count = this.controls.Count;
            control.setName(initialName + count.ToString());
            while (nameExists(control)) {
                control.setName(initialName + count++.ToString());
            }
        }

        /// <summary>
        /// Takes a framework element and wraps its behavior in a Property Manager Control object.
        /// </summary>
        private PropertyManagerControl generateControl(FrameworkElement felt, bool islistGroup = false, GroupBoxControl grpBoxControl = null) {
            // The full type name of the element selects the wrapper. Every wrapper made here is
            // registered under its element grid, wired to the window's handlers and given a delete
            // menu. A null element returns null and registers nothing.
            PropertyManagerControl propertyManagerControl = null;

            if (felt != null && felt.GetType() != null) {
                switch (felt.GetType().ToString()) {
                    case "System.Windows.Controls.Expander":
                        Expander expander = (Expander)felt;
                        object content = expander.Content;
                        if (content is StackPanel)
                        {
                            (content as StackPanel).AddHandler(UIElement.PreviewDragOverEvent, new DragEventHandler(previewObject));
                        }
                        // The group's drag-over handler on the content panel and its drop handler
                        // on the Expander are attached here, so every group accepts drops, whether
                        // it came from a tool or a file.
                        expander.AddHandler(UIElement.PreviewDropEvent, new DragEventHandler(placeInnerObject));

                        if(islistGroup)                            
                        {
                            propertyManagerControl = new ListGroupControl(expander);
                        } else {
                            propertyManagerControl = new GroupBoxControl(expander);
                        }
                        break;
                    case "System.Windows.Controls.TextBox":
                        propertyManagerControl = new TextBoxControl(felt as TextBox);
                        (propertyManagerControl as TextBoxControl).enableValueDropDown();
                        break;
                    case "System.Windows.Controls.ComboBox":
                        // Moving the mouse with the button down closes the drop-down so the press
                        // becomes a drag; leaving the box cancels a pending drag.
                        System.Diagnostics.Debug.Assert(felt.GetType() == typeof(System.Windows.Controls.ComboBox));
                        (felt as ComboBox).AddHandler(UIElement.PreviewMouseMoveEvent, new MouseEventHandler(closeDropDowns));
                        (felt as ComboBox).AddHandler(UIElement.MouseLeaveEvent, new MouseEventHandler(cancelDrag));
                        (felt as ComboBox).IsDropDownOpen = false; 
                        propertyManagerControl = new ListControl(felt as ComboBox);
                        break;
                    case "System.Windows.Controls.RadioButton":
                        // The radio wrapper builds its own element from the argument 2;
                        // xmlToElement only changes the count for three or more items.
                        propertyManagerControl = new RadioControl(2);
                        break;
                    case "System.Windows.Controls.CheckBox":
                        propertyManagerControl = new CheckBoxControl(felt as CheckBox);
                        break;
                    case "System.Windows.Controls.Grid":
                        System.Diagnostics.Debug.Assert(felt.GetType() == typeof(System.Windows.Controls.Grid));
                        propertyManagerControl = new NumberSpinnerControl(felt as Grid);
                        break;                    
                    default:
                        // default to groupBox.
                        propertyManagerControl = new GroupBoxControl(new System.Windows.Controls.Expander());
                        break;
                }
                // When a container is given, text, list, radio, checkbox and number controls are
                // added to it here as children. The caller places them in its panel.
                if(grpBoxControl != null)
                {
                    if((felt.GetType().ToString() == "System.Windows.Controls.TextBox") || (felt.GetType().ToString() == "System.Windows.Controls.ComboBox")
                        || (felt.GetType().ToString() == "System.Windows.Controls.RadioButton") || (felt.GetType().ToString() == "System.Windows.Controls.CheckBox")
                        || (felt.GetType().ToString() == "System.Windows.Controls.Grid") )
                    {
                        propertyManagerControl.setContainerControl(grpBoxControl);
                        grpBoxControl.addChild(propertyManagerControl);
                    }
                }

                // Every control gets the current pane, a registry entry under its element grid,
                // the shared listeners and a context menu.
                propertyManagerControl.setCurrentPane(this.pane);
                Grid controlGrid = propertyManagerControl.getElementGrid();
                controls.Add(controlGrid, propertyManagerControl);
                addControlListeners(propertyManagerControl);
                controlGrid.ContextMenu = getControlContextMenu(propertyManagerControl.getName());
            }
            return propertyManagerControl;
        }

        /// <summary>
        /// Adds mouse and property handlers to the propertyControl
        /// </summary>
        /// <param name="aControl"> The PropertyManagerControl to wire up to </param>
        private void addControlListeners(PropertyManagerControl aControl) {
            // Property changes go to control_PropertyChanged, which marks the template unsaved.
            aControl.PropertyChanged +=new PropertyChangedEventHandler(control_PropertyChanged);
            Grid c = aControl.getElementGrid();
            c.Style = this.FindResource("Control_GridStyle") as Style;
            c.AllowDrop = true;
            aControl.getUIElement().AllowDrop = true;
            // Registered with handledEventsToo, so a click that an inner element already handled
            // still selects the control.
            c.AddHandler(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(selectObject), true);
            // Visibility picking uses the bubbling event without handledEventsToo; the innermost
            // grid marks it handled so enclosing groups do not also add themselves.
            c.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(selectVisibility), false);
            c.AddHandler(UIElement.PreviewMouseMoveEvent, new MouseEventHandler(moveObject));
            c.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(keyboardCommands));
            // The same key handler is handed to the control so its inner elements can forward
            // Delete.
            aControl.setKeyboardEvent(new KeyEventHandler(keyboardCommands));
        }

        /// <summary>
        /// returns the ContextMenu needed for selecting a control.
        /// </summary>
        /// <returns></returns>
        private ContextMenu getControlContextMenu(string controlName) {
            // The menu's placement target is the control's grid, which deleteControl uses to find
            // the control.
            ContextMenu menu = new ContextMenu();
            MenuItem menuItem = new MenuItem();
            menuItem.Header = this.FindResource("rightClickDelete").ToString();
            menuItem.AddHandler (MenuItem.ClickEvent, new RoutedEventHandler(deleteControl));
            menu.Items.Add(menuItem);



            return menu;
        }

        /// <summary>
        /// Determines where on the panel the control should be inserted.
        /// </summary>
        /// <param name="parentPanel"> </param>
        /// <param name="insertionPoint"> </param>
        /// <returns> </returns>
        private int findInsertionIndex (Panel parentPanel, Point insertionPoint)
        {
            // Walks the children top to bottom, adding each one's top margin and height, and stops
            // at the first child whose vertical middle lies below the point, so the result counts
            // the children above the point. Example with children 20 high and margins of 2: the
            // first middle is 12 and the second 36, so Y = 30 gives index 1.
            double top = 0, middle = 0;
            int tick = 0;
            int tipThreshhold = 3;
            foreach (FrameworkElement element in parentPanel.Children) {
                double height = element.ActualHeight;
                // A child not yet laid out has height 0 and adds nothing, so its middle equals the
                // running top.
                if (height > 0)
                    top += element.Margin.Top + height;
                else
                    top += height;
                middle = top - (height / 2);                
                if (insertionPoint.Y < middle)
                    break;
                tick++;                
                // Details: height + Top Margin + Buttom Margin*2
                // top: it is height + TopMargin + BottomMargin ,as the height is height of the component including margins,
                // as we add both margins while measuring middle point already so to avoid double addtio of  margins now
                // we discard the BottomMarging  
                top += element.Margin.Bottom;                
            }

            //1st time when we reached to preview Index that where we added the control previously
            if (previewInsertIndex > 0 && previewInsertIndex != tick && insertionPoint.Y > (middle - tipThreshhold) && 
                insertionPoint.Y<=(middle + tipThreshhold))
            {
                // When a ghost already sits at a later slot and the point is within 3 units of the
                // last measured middle, the previous index is kept. A point right at a boundary
                // then keeps the same slot instead of alternating between two.
                tick = previewInsertIndex;
            }

            if(parentPanel == this.propertyPreview && tick > parentPanel.Children.Count && tick > 1)
            {
                tick = parentPanel.Children.Count - 1;
            }

            // Index 0 of the preview belongs to the pane, so the first usable slot is 1.
            if (parentPanel.Name == "propertyPreview" && tick == 0)
            {
                tick++;
            }
            return tick;
        }


        /// <summary>
        /// Checks if the visibility selection is turned on. 
        /// If it is, Select the controls which the visibility checkbox
        /// should depend upon.
        /// </summary>
        private void selectVisibility (object sender, MouseButtonEventArgs e) {
            // Only acts while visibility selection is running and the left button is down.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                FrameworkElement felt = (FrameworkElement)sender;

                if (visibilitySelection) {
                    //causes stackpanel error. ASSUMPTION: GroupBoxes can never depend on their own children
                    if (!(controls[felt].getControlType() == PropertyManagerControl.ControlType.GroupBox &&
                        (controls[felt].getUIElement() as Expander).Content as StackPanel == visibilityController.getElementGrid().Parent))
                    {
                        // The clicked control is highlighted and made a dependant of the
                        // controller; a group box that contains the controller is skipped.
                        controls[felt].select();
                        selectedControl = controls[felt];
                        visibilityController.addDependant(controls[felt]);
                        // Marking the event handled stops it from bubbling to the enclosing
                        // group's grid, so only the clicked control is added.
                        e.Handled = true;
                    } //otherwise Do Nothing
                }
            }
        }

        /// <summary>
        /// Handles selecting graphical objects
        /// </summary>
        /// <param name="sender"> The control responsible for initiating the OnMouseDown event. </param>
        /// <param name="e"> Event arguments for MouseDown </param>
        private void selectObject(object sender, MouseButtonEventArgs e) {
            if (!visibilitySelection) {
                FrameworkElement element = (FrameworkElement)sender;
                // A press on the preview background selects the pane.
                if (sender == propertyPreview) {
                    this.selectControl(pane);
                } else {                 
                    // Preview events tunnel from the outer element inward, so this runs for each
                    // enclosing grid in turn and the innermost control's selection is the one that
                    // stands.
                    this.selectControl(controls[element]);                       
                    // Arms moveObject so that moving with the button still down starts a drag.
                    dragStarted = true;
                }

                Properties.Children.Clear();
                selectedControl.ShowPropertiesGrid(Properties);

                // Only a press on the header's toggle button flips the group open or closed;
                // pressing elsewhere on the header just selects.
                if (!e.Handled && e.Source.GetType() == typeof(Expander) && e.OriginalSource is FrameworkElement && ((e.OriginalSource as FrameworkElement).TemplatedParent.GetType() == typeof(System.Windows.Controls.Primitives.ToggleButton)))
                {
                    //Make groupbox expand and collapse iff we select the togggle button
                    (e.Source as Expander).IsExpanded = !(e.Source as Expander).IsExpanded;
                    e.Handled = true;
                }
                
                base.OnPreviewMouseDown(e);
            }
        }

        /// <summary>
        /// Sets a control as selected.  Two phase intialization helps with visibility selection.  Must use
        /// this method instead of PropertyManagerControl.select()
        /// </summary>
        /// <param name="control"> The control to select. </param>
        private void selectControl (PropertyManagerControl control) {
            // The previous control is unselected first, so exactly one control is highlighted.
            this.unSelectControl();
            control.select();
            // Configuration options are hidden on every control while the pane is a drawing pane.
            control.setConfigurationVisibility(this.pane.getPaneType() != PropertyManagerPaneControl.PaneType.Drawing);                        
            this.selectedControl = control;            
        }


        /// <summary>
        /// Unselects a control and sets selectedControl to null.  Must use this method 
        /// instead of PropertyManagerControl.unselect();
        /// </summary>
        private void unSelectControl () {
            if (this.selectedControl != null) {
                this.selectedControl.unselect();
                this.selectedControl = null;
            }
        }

        /// <summary>
        /// Clears every highlight but leaves selectedControl unchanged.
        /// </summary>
        private void unSelectAll() {
            foreach (PropertyManagerControl toolControl in controls.Values) {
                toolControl.unselect();
            }
        }

        /// <summary>
        /// Handles selecing objects outside of controls.
        /// </summary>
        /// <param name="sender">The Object that triggers this method.</param>
        /// <param name="e">Aguments for the method call.</param>
        private void exitSelect(object sender, MouseButtonEventArgs e) {
            // A click on the tool strip, on the control panel outside the current selecting box,
            // or on the task pane's background cancels visibility selection.
            if ((e.LeftButton == MouseButtonState.Pressed) && visibilitySelection) {
                //either select or cancel make sure not to select a depedant id
                if (sender == Tools ||
                     sender == ControlPanel && e.Source != this.visibilityController.currentSelectingBox ||
                     sender == TaskPaneScroll && e.OriginalSource == propertyPreview) {
                    // Highlights and the selection are cleared together, so no dependant stays
                    // highlighted.
                    unSelectAll();
                    this.selectedControl = null;
                    if (visibilityController != null) {
                        visibilityController.clearVisibilityHighlight();
                        visibilityController.setVisibilitySelecting(false);
                    }
                }
            }
            // Left unhandled so the click still reaches the element under the mouse.
            e.Handled = false;
        }

        private void closeDropDowns(object sender, MouseEventArgs e) {
            // Moving over a list with the button down closes its drop-down so the drag can
            // proceed; moving without the button disarms the drag.
            if (sender is ComboBox && e.LeftButton == MouseButtonState.Pressed)  
            {
                (sender as ComboBox).IsDropDownOpen = false;
            }
            else
            {
                dragStarted = false;
            }
        }

        private void cancelDrag(object sender, MouseEventArgs e) {
            dragStarted = false;
        }

        /// <summary>
        /// Moves an object from its spot on the preview pane and allows it to be put elsewhere on the panel
        /// </summary>
        /// <param name="sender">The control being dragged</param>
        /// <param name="e">The parameters for the drag event</param>
        private void moveObject(object sender, MouseEventArgs e) {
            Point mouseLocation = e.GetPosition(propertyPreview);

            // A drag starts only when a press armed it and the button is still held.
            if (dragStarted && e.LeftButton == MouseButtonState.Pressed)
            {
                UIElement element = sender as UIElement;
                if (element != null) {
                    // The selected control is what gets dragged, not necessarily the sender,
                    // because preview move events also reach enclosing grids.
                    Grid elementGrid = this.selectedControl.getElementGrid();
                    PropertyManagerControl pmControl = this.controls[elementGrid];
                    try {
                        // Serializing the element can throw; the catch below then ends the move
                        // without a drag.
                        string dropElement = XamlWriter.Save(pmControl.getUIElement());
                        DataObject dragData = new DataObject();
                        dragData.SetData(System.Windows.DataFormats.Serializable, dropElement);
                        dragStarted = true;
                        
                        //if we are moving text within a textbox, disable control movement
                        if ((pmControl is ListControl) && (e.OriginalSource is TextBox))
                            return;
                        // Blocks until the drag ends; the preview handlers have already moved the
                        // grid by then.
                        DragDrop.DoDragDrop(elementGrid, dragData, System.Windows.DragDropEffects.Move);
                        // The drag preview has moved the grid. A control that is not a group box
                        // becomes the child of the group whose panel now holds it, at its index there.
                        this.saveUpToDate = false;
                        Panel movedToPanel = elementGrid.Parent as Panel;
                        PropertyManagerControl movedToGroup = null;
                        string errorMessage;
                        // Group controls stay at the top level and skip the reassignment; a field
                        // control looks up which group owns its new panel.
                        if (!pmControl.isGroupControl() && movedToPanel != null) {
                            isDraggedElementValidForListGroup(movedToPanel, out movedToGroup, out errorMessage);
                        }
                        if (movedToGroup != null) {
                            // The old container drops the control before the new one inserts it at
                            // the grid's index in its panel, so the group's child order follows
                            // the panel.
                            if (pmControl.getContainerControl() != null) {
                                pmControl.getContainerControl().removeChild(pmControl);
                            }
                            pmControl.setContainerControl(movedToGroup as GroupBoxControl);
                            (movedToGroup as GroupBoxControl).insertChild(pmControl, movedToPanel.Children.IndexOf(elementGrid));
                        }
                    } catch (Exception) {
                        return;
                    }
                }
            }
            else if (e.LeftButton == MouseButtonState.Released)
            {
                // Releasing the button disarms dragging, so moving without pressing again does not
                // start a drag.
                dragStarted = false;
            }
            base.OnPreviewMouseMove(e);
        }

        /// <summary>
        /// Shows a duplicate name message box.
        /// </summary>
        /// <param name="name"> the duplicate name </param>
        public void duplicateNameError(string name)
        {
            // The box appears at the mouse position in screen terms.
            Point p = new Point();
            p.X = this.Left + Mouse.GetPosition(this).X;
            p.Y = this.Top + Mouse.GetPosition(this).Y;
            PropertiesManager.PMMessageBox.Show(this.FindResource("duplicateNameErrorPart1").ToString() 
                              + name + this.FindResource("duplicateNameErrorPart2").ToString(), p);
        }

        ///<summary>
        /// Responds to changes from PropertyManagerControl.
        /// </summary>
        private void control_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            PropertyManagerControl control = sender as PropertyManagerControl;
            // Any reported property change counts as an edit.
            this.saveUpToDate = false;
            switch (e.PropertyName) {
                case "Name":
                    nameExists(control);
                    break;
                case "VisiblitySelection":
                    // Entering or leaving selection mode mirrors the controller's own flag; on
                    // entry, its current dependants are highlighted.
                    this.visibilityController = control;
                    this.visibilitySelection = this.visibilityController.isVisibilitySelecting();
                    unSelectAll();
                    if (this.visibilitySelection) {
                        foreach (PropertyManagerControl depedant in this.visibilityController.getCurrentVisibilityList()) {
                            depedant.select();
                        }
                    }
                    break;
                case "PaneType":
                    // Each text box control re-runs enableValueDropDown after the pane type
                    // changes.
                    foreach (PropertyManagerControl c in controls.Values) {
                        if (c.getControlType() == PropertyManagerControl.ControlType.TextBox) {
                            (c as TextBoxControl).enableValueDropDown();
                        }
                    }
                    break;
            }
        }

        private bool nameExists (PropertyManagerControl newControl) {
            foreach (PropertyManagerControl control in controls.Values) {
                // Compares names exactly and case-sensitively, skipping the control itself.
                if ((control != newControl) && control.getName().Equals(newControl.getName())) {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Control Actions
        private void deletePMC(PropertyManagerControl deleteThis) {
            if (deleteThis != null) {
                // A group's children are deleted first, from last to first, so removing one does
                // not shift the indices still to visit.
                if(deleteThis.isGroupControl())
                {
                    GroupBoxControl groupCtrl = deleteThis as GroupBoxControl;
                    for(int tick = groupCtrl.getContentPanel().Children.Count - 1; tick >= 0; tick--)
                    {
                        UIElement childUI = groupCtrl.getContentPanel().Children[tick];
                        if(this.controls.ContainsKey(childUI))
                        {
                            deletePMC(this.controls[childUI]);
                        }
                    }
                }

                // The control is detached from its container group before its grid leaves the
                // panel.
                GroupBoxControl parent = deleteThis.getContainerControl();
                if(parent != null)
                {
                    parent.removeChild(deleteThis);
                }

                Panel grid = deleteThis.getElementGrid().Parent as Panel;
                if (grid == null) {
                    return;
                }
                grid.Children.Remove(deleteThis.getElementGrid());
                controls.Remove(deleteThis.getElementGrid());
                // The control's own listeners are told it was deleted.
                deleteThis.Notify("Deleted");

                // Selection moves to the first remaining sibling. Deleting a top-level group
                // therefore selects the pane, which is always first in the preview.
                if (grid.Children.Count > 0) {
                    this.selectControl(controls[grid.Children[0]]);
                } else if(grid.Parent.GetType() == typeof(Expander)) {
                    // An emptied group panel selects its owning group, found by walking up from
                    // the Expander to the Border and then to the group's registered grid.
                    Border border = (((grid.Parent) as Expander).Parent as FrameworkElement).Parent as Border;
                    this.selectControl(controls[border.Parent as UIElement]);
                } else {
                    this.selectControl(controls[grid.Parent as UIElement]);
                }

                // With only the pane left, the field tools are disabled because there is no group
                // to hold them.
                if (this.propertyPreview.Children.Count <= 1) {
                    fullControlSelection(false);
                }

                // During visibility selection the property editor is left alone.
                if (!visibilitySelection) {
                    Properties.Children.Clear();
                    selectedControl.ShowPropertiesGrid(Properties);
                }

                this.saveUpToDate = false;
            }
        }

        /// <summary>
        /// Callback for deleting a control from its context menu.
        /// </summary>
        private void deleteControl(object sender, RoutedEventArgs e) {
            MenuItem menuItem = sender as MenuItem;
            // The menu's placement target is the control's grid, which is the registry key.
            PropertyManagerControl toDelete = this.controls[(menuItem.Parent as ContextMenu).PlacementTarget];

            if (toDelete != null)
            {
                deletePMC(toDelete);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Callback for the delete button hotkey (del)
        /// </summary>
        private void keyboardCommands(object sender,KeyEventArgs e) {
            if (!visibilitySelection) { //only allow deleting when not selecting controls.
                // Delete removes the selected control, except the pane and except while typing in
                // a text box.
                if ((e.Key == Key.Delete) && (this.selectedControl != null) && (this.selectedControl != this.pane) && !(e.OriginalSource is TextBox)) {
                    this.deletePMC(this.selectedControl);
                    e.Handled = true;
                }
            } else {
                // During visibility selection, Delete is passed to the controller's own handler.
                if (e.Key == Key.Delete) {
                    visibilityController.visibilityKeyboardCommands(sender, e);
                }
            }
            
            base.OnKeyDown(e);
        }

        #endregion

        #region WIndow Tools

        /// <summary>
        /// Begins dragging the window in response to a mouse down event on the banner.
        /// </summary>
        /// <param name="sender"> The banner </param>
        /// <param name="e"> The mouse button event arguments </param>
        private void DragWindow(object sender, MouseButtonEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                DragMove();
            }
        }

        /// <summary>
        /// Clears the preview panel and creates a new electronic clean slate to draw on.
        /// </summary>
        /// <param name="sender"> The button responsible for calling this function. </param>
        /// <param name="e">Event arguments for clicks.</param>
        private void clearTemplate(object sender, RoutedEventArgs e) {
            // After confirmation, the preview is cleared, the file path is forgotten so the next
            // Save asks for a name, cached workbooks are closed and a fresh template is built.
            MessageBoxResult result = System.Windows.MessageBox.Show(this.FindResource("confirmText").ToString(),this.FindResource("confirmTitle").ToString(), MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes) {
                propertyPreview.Children.Clear();
                openedFilePath = null;
                closeAllStoredExcelWorkbook();          
                newTemplate();
            }
        }

        /// <summary>
        /// Responds to user input by displaying a Open Save Dialog, retrieving the selected file,
        /// converting it to DOM form, and mapping the template onto the preview display field.
        /// </summary>
        /// <param name="sender"> The button calling this method. </param>
        /// <param name="e"> Event arguments for the click event. </param>
        private void openTemplate(object sender, RoutedEventArgs e) {
            // Cached workbooks are closed before the confirmation, even if the user then declines.
            closeAllStoredExcelWorkbook();      
            // An untouched template is replaced without asking.
            if (this.newForm) {
                openTemplate();
            } else {
                MessageBoxResult result = System.Windows.MessageBox.Show(this.FindResource("confirmText").ToString(),this.FindResource("confirmTitle").ToString(), MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes) {
                    openTemplate();
                }
            }
        }

        private void openTemplate() 
        {
            string strMessageBox = "MessageBox";
            string strCPSheet = "CPSheet";

            OpenFileDialog openFileDialog = new OpenFileDialog();
            // All four template extensions are offered in one filter.
            openFileDialog.Filter = this.FindResource("fileOpenFilterText").ToString() + " (*.prtprp;*.asmprp;*.drwprp;*.wldprp)|*.prtprp;*.asmprp;*.drwprp;*.wldprp";
            openFileDialog.Title = this.FindResource("fileOpenTitle").ToString();
            if (Directory.Exists(defaultSavePath)) {
                openFileDialog.InitialDirectory = defaultSavePath;
            }
            if (openFileDialog.ShowDialog().Value) {
                // The preview is cleared before initialize, which then adds the new pane's grid;
                // the reverse order would remove the pane.
                propertyPreview.Children.Clear();
                initialize();        
                openedFilePath = openFileDialog.FileName;
                // The text after the last dot selects the pane type; any other extension leaves
                // the type that initialize set.
                string ext = openedFilePath.Substring(openedFilePath.LastIndexOf("."));
                switch (ext)
                {
                    case ".prtprp":
                        this.pane.setPaneType((int)PropertyManagerPaneControl.PaneType.Part);
                        break;
                    case ".asmprp":
                        this.pane.setPaneType((int)PropertyManagerPaneControl.PaneType.Assembly);
                        break;
                    case ".drwprp":
                        this.pane.setPaneType((int)PropertyManagerPaneControl.PaneType.Drawing);
                        break;
                    case ".wldprp":
                        this.pane.setPaneType((int)PropertyManagerPaneControl.PaneType.Weldment);
                        break;
                }

                // Links from an earlier file are dropped before this file's links are collected.
                visibilityDependants = new List<VisibilityItem>();
                TemplateFile rTemplate = new TemplateFile();
                // TemplateFile turns the file into an XML document whose MessageBox, CPSheet and
                // AppVersion nodes are read below.
                XmlDocument templateDoc = rTemplate.readTemplate(openFileDialog.FileName);


                XmlNodeList msgbox = templateDoc.GetElementsByTagName(strMessageBox);
                XmlNodeList cpSheet = templateDoc.GetElementsByTagName(strCPSheet);
                XmlNode root = templateDoc.DocumentElement;

                //version check
                if (root != null)
                {
                    XmlNode version = root.SelectSingleNode("AppVersion");
                    if (version != null)
                    {
                        int appVersion = Convert.ToInt32(version.InnerText);
                        // A template whose AppVersion is greater than 34 only triggers a warning;
                        // loading continues.
                        if (appVersion > 34)
                        {
                            MessageBox.Show(Application.Current.Windows[0].FindResource("newertemplateVersion").ToString(), Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
                        }
                    }
                }

                // The text of the first MessageBox element becomes the pane's default.
                if (msgbox.Count > 0 && msgbox[0].ChildNodes.Count > 0) {
                    pane.setDefault(msgbox[0].FirstChild.Value);
                }
                // Only GroupBox and ListGroup nodes under CPSheet are built at the top level; list
                // groups are skipped with a message when Excel is unavailable.
                foreach (XmlNode cpNode in cpSheet) {
                    foreach (XmlNode node in cpNode.ChildNodes) {
                        if(node.Name.Equals("ListGroup") && !isOfficePresent())
                        {
                            MessageBox.Show(Application.Current.Windows[0].FindResource("officeNotPresentError").ToString(), Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());                            
                        } else if ( node.Name == "GroupBox" || node.Name == "ListGroup")
                            propertyPreview.Children.Add(xmlToElement(node, null));
                    }
                }
                // Links are resolved by name after every control exists; a link naming a missing
                // control is ignored.
                foreach (VisibilityItem v in visibilityDependants) {
                    PropertyManagerControl visibilityController = getControlByName(v.getControlName());
                    PropertyManagerControl dependant = getControlByName(v.getDependantControlName());
                    if (dependant != null && visibilityController != null) {
                        // The control whose node listed the entries gets each listed control
                        // through addDependant. A radio records the item label; a checkbox records
                        // the checked state.
                        if (dependant.getControlType() == PropertyManagerControl.ControlType.RadioButton) {
                            (dependant as RadioControl).setRadioVisible(v.getItemLabel());
                        } else if (dependant.getControlType() == PropertyManagerControl.ControlType.CheckBox) {
                            (dependant as CheckBoxControl).setVisibleByCheckedState(v.isChecked());
                        }

                        dependant.addDependant(visibilityController);
                    }
                }
                // After loading, the pane is selected and shown, the template counts as saved, and
                // later opens ask before discarding.
                selectControl(pane);
                Properties.Children.Clear();
                selectedControl.ShowPropertiesGrid(Properties);
                this.saveUpToDate = true;                
                this.newForm = false;
            }
        }

        /// <summary>
        /// Returns the first control with exactly this name, or null.
        /// </summary>
        private PropertyManagerControl getControlByName(string name) {
            foreach (PropertyManagerControl control in controls.Values) {
                if (control.getName().Equals(name)) {
                    return control;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the control described by a template node and returns its element grid.
        /// </summary>
        /// <param name="node"> </param>
        /// <param name="grpBoxControl"> </param>
        private UIElement xmlToElement(XmlNode node, GroupBoxControl grpBoxControl) {
            // Builds one template node, recursing into group children, and returns the element
            // grid the caller puts into its panel. A null node yields the grid of a placeholder
            // that is not registered.
            PropertyManagerControl control = new PropertyManagerControl("", new TextBox());
            if (node != null) {
                XmlAttributeCollection nodeAttributes = node.Attributes;
                // Groups and list groups share one build path; the node name alone picks the
                // wrapper type.
                if (node.Name.Equals ("GroupBox") || node.Name.Equals("ListGroup")) {
                    Expander expander = new Expander();
                    StackPanel panel = new StackPanel();
                    panel.Style = this.FindResource("InnerPanelStyle") as Style;
                    expander.Content = panel;
                    expander.Header = nodeAttributes["Label"].Value;
                    control = generateControl(expander, node.Name.Equals("ListGroup"));
                    
                    // A DefaultState of "Collapsed" makes the group start closed.
                    if(nodeAttributes["DefaultState"].Value.Equals("Collapsed"))
                    {
                        (control as GroupBoxControl).setDefault(false);
                    }
                    
                    // Children are built in document order with this group as their container;
                    // generateControl adds each to the group's child list, and the grid goes into
                    // the panel here.
                    foreach (XmlNode childNode in node.ChildNodes) {
                        panel.Children.Add(xmlToElement(childNode, control as GroupBoxControl));                        
                    }

                    if(node.Name.Equals("ListGroup"))
                    {
                        ListGroupControl lgControl = control as ListGroupControl;

                        if(lgControl != null)
                        {
                            string excelType = "";                            
                            if(nodeAttributes["SourceType"] != null)
                            {
                                excelType = nodeAttributes["SourceType"].Value;
                            }
                            // Only an "Excel" SourceType gives a list group an external source;
                            // without a Path, or when setExternalPath returns false, no sheet,
                            // range or column is read.
                            if(excelType == "Excel")
                            {       
                                lgControl.setSourceType(ListControl.SourceType.EXTERNAL);
                                if(nodeAttributes["Path"] != null)
                                {
                                    if(lgControl.setExternalPath(nodeAttributes["Path"].Value))
                                    {
                                        // Sheet index defaults to 1 when the attribute is missing.
                                        string sheetIndex = "1";
                                        if(nodeAttributes["SheetIndex"] != null)
                                        {
                                            sheetIndex = nodeAttributes["SheetIndex"].Value;
                                            lgControl.setSheetIndex(Convert.ToInt32(sheetIndex));
                                        }
                                        else
                                        {
                                            lgControl.setSheetIndex(1);
                                        }

                                        if(nodeAttributes["Range"] != null)
                                        {
                                            string range = nodeAttributes["Range"].Value;
                                            lgControl.setRange(range);                                          
                                        }

                                      
                                        // The reading flag is set around the check and cleared
                                        // right after.
                                        lgControl.SetReading(true);
                                        lgControl.checkValidExcelAndRange();
                                        lgControl.SetReading(false);

                                        // if ckeck if combobox has valid Data tag existed with valid attributes
                                        // like  Excel path, range, Sheet Index or not, if yes then process with parent
                                        PropertyManagerControl prevChild = null;                                        

                                        // Children are matched by PropName within this group; only
                                        // those with a Data element are chained and rebuilt.
                                        foreach(XmlNode childNode in node.ChildNodes)
                                        {                                            
                                            if(childNode.Attributes["PropName"] != null)
                                            {
                                                string propName = childNode.Attributes["PropName"].Value;                                                
                                                ListControl child = lgControl.getChildbyName(propName) as ListControl;

                                                if(childNode["Data"] != null && child != null)
                                                {
                                                    // The parent is chained first, as a drop does,
                                                    // so the rebuilt data knows it has one.
                                                    if(prevChild != null)
                                                    {
                                                        // Each list with data is chained to the previous
                                                        // list with data, as a drop in dropControl chains it
                                                        // to the last child.
                                                        child.addAllRecursiveParents(prevChild);                                                        
                                                    }                                                    
                                                    // Revert it back to Ext
                                                    child.recreateThisControlPanelData(true , false);
                                                    
                                                    prevChild = child;
                                                    XmlElement childData = childNode["Data"];
                                                    
                                                    if(childData.Attributes["Column"] != null)
                                                    {
                                                        string column = childData.Attributes["Column"].Value;                                                                           
                                                        // The stored Column is selected in the child's type
                                                        // box.
                                                        child.setSelectionInTypeBox(column);                                                        
                                                    }
                                                }
                                            }
                                        }
                                        
                                    }	
                                }                                
                            }
                        }
                    }

                } else {
                    // Field nodes must carry a Type; unknown types leave the unregistered
                    // placeholder.
                    string controlType = nodeAttributes["Type"].Value;
                    if(nodeAttributes["ReadOnly"] != null)
                    {                        
                        if(nodeAttributes["ReadOnly"].Value.Equals("True"))
                        {
                            control.setReadOnly(true);
                        }
                        else
                        {
                            control.setReadOnly(false);
                        }
                    }

                    switch (controlType) {
                        case "TextBox":
                            TextBox textBox = new TextBox();
                            textBox.AllowDrop = false;
                            control = generateControl(textBox, false , grpBoxControl);
                            TextBoxControl textbox = control as TextBoxControl;
                            bool modeSet = true;
                            string mode = string.Empty;
                            if (nodeAttributes["Mode"] != null)
                            {
                                mode = nodeAttributes["Mode"].Value;
                            }
                            // English mode names are matched first; the localized names in
                            // textBoxMode are tried only when none of them matches.
                            switch (mode)
                            {
                                case "Text":
                                    textbox.setMode(TextBoxControl.TextBoxType.TEXT);
                                    textbox.setDefault(nodeAttributes["DefaultValue"].Value);
                                    break;
                                case "Date":
                                    textbox.setMode(TextBoxControl.TextBoxType.DATE);
                                    textbox.setDefault(nodeAttributes["DefaultValue"].Value);
                                    break;
                                case "Yes/No":
                                    textbox.setMode(TextBoxControl.TextBoxType.YES_NO);
                                    textbox.setDefault(nodeAttributes["DefaultValue"].Value);
                                    break;
                                case "SWProperty":
                                    textbox.SWProp = true;
                                    //Make sure default value is not localized, because CustomProperty.Value is not
                                    string propertyName = GlobalData.getTranslatedString(nodeAttributes["DefaultValue"].Value);
                                    textbox.setDefault("["+propertyName+"]");
                                    break;
                                default:
                                    modeSet = false;
                                    break;
                            }
                            if (!modeSet)
                            {
                                // Entries 0, 1 and 2 map to text, date and yes/no; a mode matching
                                // none of them leaves mode and default unset.
                                if (mode == textbox.textBoxMode[0])
                                {
                                    textbox.setMode(TextBoxControl.TextBoxType.TEXT);
                                    textbox.setDefault(nodeAttributes["DefaultValue"].Value);
                                }
                                else if (mode == textbox.textBoxMode[1])
                                {
                                    textbox.setMode(TextBoxControl.TextBoxType.DATE);
                                    textbox.setDefault(nodeAttributes["DefaultValue"].Value);
                                }
                                else if (mode == textbox.textBoxMode[2])
                                {
                                    textbox.setMode(TextBoxControl.TextBoxType.YES_NO);
                                    textbox.setDefault(nodeAttributes["DefaultValue"].Value);
                                }
                            }
                            break;
                        case "NumericCtrl":
                            control = generateControl(new Grid(), false , grpBoxControl);
                            NumberSpinnerControl nsControl = control as NumberSpinnerControl;
                            // NumericCtrl nodes only carry a default value here.
                            nsControl.setDefault(nodeAttributes["DefaultValue"].Value);
                            break;
                        case "CheckBox":
                            CheckBoxControl checkbox = generateControl(new CheckBox(), false, grpBoxControl) as CheckBoxControl;
                            // Only a DefaultValue of "1" starts the checkbox checked.
                            checkbox.setDefault(nodeAttributes["DefaultValue"].Value.Equals("1"));
                            checkbox.setCheckedValue(nodeAttributes["PropValueChecked"].Value);
                            checkbox.setUncheckedValue(nodeAttributes["PropValueUnchecked"].Value);
                            control = checkbox;

                            // Each child node names a control whose visibility depends on this
                            // checkbox; a Visibility value of "IsChecked=true" marks the link as
                            // checked.
                            foreach (XmlNode visNode in node.ChildNodes) {
                                VisibilityItem item = new VisibilityItem();
                                item.setControlName(visNode.Attributes["PropName"].Value);
                                item.setDependantControlName(nodeAttributes["PropName"].Value);
                                item.setChecked(visNode.Attributes["Visibility"].Value.Equals("IsChecked=true"));
                                this.visibilityDependants.Add(item);
                            }
                            break;
                        case "ComboBox":
                            ComboBox combo = new ComboBox();
                            ListControl comboPMC = generateControl(combo, false, grpBoxControl) as ListControl;

                            if (comboPMC != null)
                            {
                                if (nodeAttributes["UserDefineable"] != null)
                                {
                                    comboPMC.setEditable(Boolean.Parse(nodeAttributes["UserDefineable"].Value));
                                }
                                // These run before any data is read, as they do for a dropped list
                                // control.
                                comboPMC.figureOutParentGridNeededOrNot();
                                comboPMC.recreateHeaderGrids();
                            
                                if (node["Data"] != null)
                                {
                                                                    
                                    XmlElement data = node["Data"];

                                    // Check if there are valid parents exist or not, then add them first and then 
                                    // process other thing of Subdata inside subData node
                                    XmlNodeList parentControlList = data.GetElementsByTagName("ParentControl");
                                    foreach (XmlNode parentControlNode in parentControlList)
                                    {
                                        if(comboPMC.getContainerControl() != null)
                                        {
                                            GroupBoxControl grpParent = comboPMC.getContainerControl();
                                            // Parents are looked up by name among the same group's
                                            // children, so they must appear earlier in the group;
                                            // a name that is not found is skipped.
                                            PropertyManagerControl parent = grpParent.getChildbyName(parentControlNode.InnerText);
                                            
                                            if(parent != null)
                                            {
                                                comboPMC.processAddingParent(parent);
                                                comboPMC.recreateThisControlPanelData(true, false);
                                            }                                            
                                        }
                                    }

                                    string sourceType = "";
                                    if(data.Attributes["SourceType"] != null)
                                    {
                                        sourceType = data.Attributes["SourceType"].Value;
                                    }
                                    // The Data element's SourceType decides how the list is
                                    // filled: Excel, MSAccess, Text, or any other value, which
                                    // loads inline items.
                                    switch(sourceType)
                                    {
                                        case "Excel":
                                            // Without Excel, a message is shown and Excel loading
                                            // stops; the SubData below is still read.
                                            if (!isOfficePresent())
                                            {                                              
                                                MessageBox.Show(Application.Current.Windows[0].FindResource("officeNotPresentError").ToString(), Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
                                                break;
                                            }
                                            else if (comboPMC.isValidParentDefined())
                                            {
                                                // A list with a valid parent becomes LINKED; one
                                                // without becomes MIXED.
                                                comboPMC.setSourceType(ListControl.SourceType.LINKED); 
                                            }
                                            else
                                            {
                                                comboPMC.setSourceType(ListControl.SourceType.MIXED);                                                
                                            }
                                            if(data.Attributes["Path"] != null)
                                            {
                                                if(comboPMC.setExternalPath(data.Attributes["Path"].Value))
                                                {
                                                    // Range and sheet are only read after the path is
                                                    // accepted; the sheet defaults to 1.
                                                    if(data.Attributes["Range"] != null)
                                                    {
                                                        comboPMC.setRange(data.Attributes["Range"].Value); 
                                                    }
                                                    if(data.Attributes["SheetIndex"] != null)
                                                    {
                                                        string sheetIndex = data.Attributes["SheetIndex"].Value;
                                                        comboPMC.setSheetIndex(Convert.ToInt32(sheetIndex));
                                                    }
                                                    else
                                                    {
                                                        comboPMC.setSheetIndex(1);
                                                    }

                                                    //Do not show error when parent is defined
                                                    if (!comboPMC.isValidParentDefined())
                                                    {
                                                        // A list without a parent loads its values from the
                                                        // workbook now; a list with a parent gets them from
                                                        // SubData below.
                                                        comboPMC.SetReading(true);
                                                        comboPMC.populateListFromFile();  
                                                        comboPMC.SetReading(false);
                                                    }
                                                }
                                            }                                            
                                            break;
                                        // MSAccess sources are reported as unsupported and the
                                        // list keeps no source data.
                                        case "MSAccess":
                                            MessageBox.Show(Application.Current.Windows[0].FindResource("accessNotSupportedError").ToString(), Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
                                            break;
                                        case "Text":
                                            comboPMC.setSourceType(ListControl.SourceType.LINKED);
                                            bool textPathSet = false;
                                            if(data.Attributes["Path"] != null)
                                            {
                                                textPathSet = comboPMC.setExternalPath(data.Attributes["Path"].Value);
                                            }

                                            // Inline items are loaded first and then replaced by
                                            // the file's contents when the path was accepted.
                                            XmlNodeList textItemList = data.GetElementsByTagName("Item");
                                            comboPMC.initializeList(textItemList.Count);
                                            foreach (XmlNode itemNode in textItemList) {
                                                comboPMC.addListItem(itemNode.InnerText);
                                            }
                                            // Save writes only the path, so the values come from the file.
                                            if (textPathSet)
                                            {
                                                comboPMC.populateListFromFile();
                                            }
                                            break;
                                        default:
                                            // An empty SourceType makes the list STATIC; any other
                                            // unknown value keeps the source type it already had,
                                            // and the inline items load either way.
                                            if(sourceType == "")
                                            {
                                                comboPMC.setSourceType(ListControl.SourceType.STATIC);                                                            
                                            }

                                            XmlNodeList itemList = data.GetElementsByTagName("Item");
                                            comboPMC.initializeList(itemList.Count);
                                            foreach (XmlNode itemNode in itemList) {
                                                comboPMC.addListItem(itemNode.InnerText);
                                            }
                                            break;
                                    }
                                    
                                    // Each SubData maps values of the parent lists to this list's
                                    // values.
                                    XmlNodeList subDataList = data.GetElementsByTagName("SubData");
                                    foreach (XmlNode subData in subDataList)
                                    {
                                        // Get Parent Values and convert them to parentText 
                                        // separated by comma
                                       
                                        string parentText = null;

                                        // Parent values are joined with ", ", so "A" and "B" give
                                        // "A, B".
                                        XmlNodeList parentValues = subData.SelectNodes("ParentValue");
                                        foreach (XmlNode parentValue in parentValues)
                                        {
                                            if (string.IsNullOrEmpty(parentText))
                                            {
                                                parentText = parentValue.InnerText;
                                            }
                                            else
                                            {
                                                parentText = parentText + ", " + parentValue.InnerText;
                                            }
                                        }
                                        // For Excel sources with a range and sheet, a range
                                        // reference stands in for the values, for example
                                        // "Sheet2(A1:A5)" for sheet 2 and range A1:A5.
                                        if (sourceType == "Excel" && subData.Attributes["Range"] != null
                                                                    && subData.Attributes["SheetIndex"] != null)
                                        {
                                            string range = subData.Attributes["Range"].Value;
                                            if(!string.IsNullOrEmpty(range))
                                            {
                                                string text = "Sheet" + subData.Attributes["SheetIndex"].Value + "(" + range + ")";
                                                comboPMC.processAddingValueInTextBox(parentText, text, false);                                                    
                                            }
                                        }
                                        else
                                        {
                                            // Otherwise each SubItem is added under the joined
                                            // parent text.
                                            XmlNodeList valueList = subData.SelectNodes("SubItem");
                                            foreach (XmlNode valueNode in valueList)
                                            {
                                                comboPMC.processAddingValueInTextBox(parentText, valueNode.InnerText, false);
                                            }
                                        }
                                    }
                                }
                                
                                // List controls are only built as group children, so a container
                                // is always passed here; outside a list group, the list fills its
                                // item hash for the group.
                                if(!grpBoxControl.isListGroup())
                                {
                                    comboPMC.SetReading(true);
                                    comboPMC.fillItemStrHashForGroupControl(null);
                                    comboPMC.SetReading(false);
                                }
                                control = comboPMC;
                                
                            }
                            
                            break;
                        case "RadioButton":
                            // A radio node must have a Data element holding its items.
                            XmlNodeList availableRadio = node["Data"].GetElementsByTagName("Item");
                            control = generateControl(new RadioButton(), false , grpBoxControl) as RadioControl;
                            NameValueCollection radioVals = new NameValueCollection();
                            foreach (XmlNode itemNode in availableRadio) {
                                // Labels map to property values; NameValueCollection.Add joins
                                // values for a repeated label with commas.
                                radioVals.Add(itemNode.Attributes["Label"].Value, itemNode.Attributes["PropValue"].Value);
                                // store which items trigger visibility of dependants in a temp. object.
                                foreach (XmlNode childNode in itemNode.ChildNodes) {
                                    // Each item's children name controls shown when that item is
                                    // chosen, stored with the item's label.
                                    VisibilityItem item = new VisibilityItem();
                                    item.setControlName(childNode.Attributes["PropName"].Value);
                                    item.setDependantControlName(nodeAttributes["PropName"].Value);
                                    item.setItemLabel(itemNode.Attributes["Label"].Value);
                                    this.visibilityDependants.Add(item);
                                }
                            }

                            // Fewer than three items keep the count the radio control was created
                            // with.
                            if (availableRadio.Count >= 3) {
                                (control as RadioControl).setRadioButtonCount(availableRadio.Count);
                            }
                            (control as RadioControl).loadRadios(radioVals);
                            break;
                        default:
                            break;
                    }

                    // Only "Global" applies to all configurations; any other value means per
                    // configuration.
                    if (nodeAttributes["ApplyTo"].Value.Equals("Global")) {
                        control.setConfiguration(PropertyManagerControl.ApplyTo.Global);
                    } else {
                        control.setConfiguration(PropertyManagerControl.ApplyTo.Config);
                    }


                }
                // The file's PropName replaces the generated name; a clash gets a count suffix
                // from generateName, for example "W" becomes "W12" with 12 controls registered.
                if (nodeAttributes["PropName"] != null) {
                    control.setName(nodeAttributes["PropName"].Value);
                    if (nameExists(control)) {
                        generateName(control);
                    }
                }
                // Every node must have a Label attribute.
                control.setLabel(nodeAttributes["Label"].Value);
            }
            return control.getElementGrid();
        }

        private bool isValidControls(UIElementCollection templateElements, Dictionary<UIElement, PropertyManagerControl> controls)
        {
            // Checks radio controls directly inside top-level groups for repeated values and shows
            // one message listing the clashing labels. Returns false, and so blocks saving, when
            // any value repeats.
            bool isValidIndependentValues = true;
            bool isValidListGroup = true;            
            string invalidList = string.Empty;
            foreach(UIElement element in templateElements)
            {
                if(element is Grid)
                {
                    PropertyManagerControl pmControl = controls[element];
                    if(pmControl != null && pmControl.isGroupControl())
                    {
                        StackPanel childPanel = (pmControl.getUIElement() as Expander).Content as StackPanel;
                        if(childPanel.Children.Count > 0)
                        {
                            foreach(UIElement childElement in childPanel.Children)
                            {
                                if(childElement is Grid)
                                {
                                    PropertyManagerControl child = controls[childElement];
                                    if(child.getControlType() == PropertyManagerControl.ControlType.RadioButton)
                                    {
                                        RadioControl radioc = child as RadioControl;
                                        List<string> dupValues = new List<string>();
                                        Dictionary<string, string> dupLabels = new Dictionary<string,string>();
                                        foreach(RadioItem value in radioc.getRadioValues())
                                        {                                                                                  
                                            // Null values and labels count as empty strings, so
                                            // two radios with no value clash.
                                            string valueStr = value.getItemValue() != null ? value.getItemValue() : "";                                            
                                            string label = value.getItemLabel() != null ? value.getItemLabel() : "";    
                                            
                                            // dupLabels maps each value to its labels joined with
                                            // commas. Labels A, B and C with values 1, 1 and 2
                                            // give "1" → "A,B" and "2" → "C", with only "1"
                                            // reported.
                                            if(dupLabels.ContainsKey(valueStr))
                                            {
                                              if(!dupValues.Contains(valueStr))
                                                    dupValues.Add(valueStr);
                                            dupLabels[valueStr] = dupLabels[valueStr] + "," + label;                                            
                                            }
                                            else
                                            {
                                                 dupLabels[valueStr] = label;
                                            }
                                        }

                                        if(dupValues.Count > 0)
                                        {
                                            isValidIndependentValues = false;
                                            foreach(string dup in dupValues)
                                            {
                                                // Each clashing group of labels goes on its own line
                                                // after the error text.
                                                invalidList = invalidList + "\n" + dupLabels[dup];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            string message = string.Empty;

            isValidListGroup &= isValidIndependentValues;
            
            // Duplicate radio values check
            if(!isValidIndependentValues)
            {
                message = message + Application.Current.Windows[0].FindResource("duplicateRadioValueError").ToString() + invalidList;
            }
            
            
            if(!isValidListGroup || !isValidIndependentValues)
            {                
                System.Windows.MessageBox.Show(message, Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
            }
            
            return isValidListGroup && isValidIndependentValues;
        }
        


        /// <summary>
        /// Saves the active template to file.
        /// </summary>
        private void saveTemplate(object sender, RoutedEventArgs e) {
            
            // Validation runs before anything is written; a failure shows its message and stops
            // the save.
            if(!isValidControls(this.propertyPreview.Children , this.controls))
            {
                return;
            }
            
            TemplateFile saveTemplate = new TemplateFile();

            

            // The extension follows the pane type, defaulting to the part extension.
            string templateExtension = ".prtprp";
            switch (pane.getPaneType())
            {
                case PropertyManagerPaneControl.PaneType.Part:
                    templateExtension = ".prtprp";
                    break;
                case PropertyManagerPaneControl.PaneType.Assembly:
                    templateExtension = ".asmprp";
                    break;
                case PropertyManagerPaneControl.PaneType.Drawing:
                    templateExtension = ".drwprp";
                    break;
                case PropertyManagerPaneControl.PaneType.Weldment:
                    templateExtension = ".wldprp";
                    break;
            }

            // Overwrites only when the open file's extension matches the current pane type. For
            // example, a file opened as .prtprp after switching the pane to Assembly goes to Save
            // As with a .asmprp name suggested.
            if (this.openedFilePath != null &&
                this.openedFilePath.Substring(this.openedFilePath.LastIndexOf(".")).Equals(templateExtension)) {
                saveTemplate.setPath(openedFilePath);
                // A read-only file is reported and nothing is written.
                if (saveTemplate.isFileReadOnly(openedFilePath)) {
                    MessageBox.Show(openedFilePath + " " + this.FindResource("readOnlyFile").ToString(), this.FindResource("propertyTabBuilderTitle").ToString());
                    return;
                }
                saveTemplate.createTemplate(propertyPreview.Children, controls);
                this.saveUpToDate = true;
            } else
                //No file or file exists but with a different extension
            {
                saveAsTemplate(sender, e);
            }
            // The save drop-down is closed after either path.
            this.bSaveMore.IsChecked = false;
            this.bSaveList.UnselectAll();
        }

        /// <summary>
        /// The save as event is treated like a new file. 
        /// Future saves will work on the file and not prompt with the save as dialog box.
        /// </summary>
        /// <param name="sender"> The button of the save as template controller. </param>
        /// <param name="e"> Event arguments for button   </param>
        private void saveAsTemplate(object sender, RoutedEventArgs e) {
            // Validation runs before the dialog opens.
            if (!isValidControls(this.propertyPreview.Children, this.controls))
            {
                return;
            }
            TemplateFile saveTemplate = new TemplateFile();
            string filePath = "template";
            string fileExtension = ".prtprp";
            SaveFileDialog sfd = new SaveFileDialog();
            switch (pane.getPaneType()) {
                case PropertyManagerPaneControl.PaneType.Part:
                    sfd.Filter = this.FindResource("filePartFilterText").ToString() +" (*.prtprp)|*.prtprp";
                    fileExtension = ".prtprp";
                    break;
                case PropertyManagerPaneControl.PaneType.Assembly:
                    sfd.Filter = this.FindResource("fileAssemblyFilterText").ToString() +" (*.asmprp)|*.asmprp;";
                    fileExtension = ".asmprp";
                    break;
                case PropertyManagerPaneControl.PaneType.Drawing:
                    sfd.Filter = this.FindResource("fileDrawingFilterText").ToString() + " (*.drwprp)|*.drwprp;";
                    fileExtension = ".drwprp";
                    break;
                case PropertyManagerPaneControl.PaneType.Weldment:
                    sfd.Filter = "SolidWorks weldment properties template (*.wldprp)|*.wldprp;";
                    fileExtension = ".wldprp";
                    break;
            }
            if (this.openedFilePath != null)
            {
                // An opened file suggests its own name with the extension for the current pane
                // type.
                filePath = this.openedFilePath.Substring(0, this.openedFilePath.LastIndexOf("."));
            }
            //else if the user has determined a template folder for SolidWorks, use that:
            else if (Directory.Exists(defaultSavePath))
            {
                // With no file open, the suggestion is "template" in the save folder, which
                // already ends with a backslash.
                filePath = defaultSavePath + filePath;
            }

            // Without an existing save folder, the suggestion is just "template" plus the
            // extension.
            saveTemplate.setPath(filePath + fileExtension);
            sfd.FileName = saveTemplate.getPath();
            sfd.Title = this.FindResource("fileSaveTitle").ToString();
            if (sfd.ShowDialog().Value) {
                // From now on Save writes to this file; cancelling the dialog leaves the previous
                // path and the unsaved flag unchanged.
                openedFilePath = sfd.FileName;
                saveTemplate.setPath(sfd.FileName);
                saveTemplate.createTemplate(this.propertyPreview.Children, this.controls);
                this.saveUpToDate = true;
            }
            this.bSaveMore.IsChecked = false;
            this.bSaveList.UnselectAll();
        }

        /// <summary>
        /// Closes save list when mouse leaves.
        /// </summary>
        private void closeFlyOut (object sender, MouseEventArgs e) {
            // Closes the save drop-down and clears its selection when the mouse leaves it.
            this.bSaveMore.IsChecked = false;
            this.bSaveList.UnselectAll();       
        }

        private void MinimizeWindow(object sender, RoutedEventArgs e) {
            BuilderWindow.WindowState = WindowState.Minimized;
        }
        private void MaximizeWindow(object sender, RoutedEventArgs e) {
            // The banner toggles the window state only on a double click; any other sender toggles
            // on every call.
            if (sender != top_banner || e is MouseButtonEventArgs && ((MouseButtonEventArgs)e).ClickCount > 1) {
                if (BuilderWindow.WindowState == WindowState.Normal) {
                    BuilderWindow.WindowState = WindowState.Maximized;
                } else {
                    BuilderWindow.WindowState = WindowState.Normal;
                }
            }
        }
        private void CloseWindow(object sender, RoutedEventArgs e) {
            // Cached workbooks are closed before the confirmation, even if the user then keeps the
            // window open.
            closeAllStoredExcelWorkbook();
            // An unsaved template asks first; answering No leaves the window open.
            if (this.saveUpToDate || System.Windows.MessageBox.Show(this.FindResource("confirmExitText").ToString(), this.FindResource("confirmExitTitle").ToString(), MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                this.Close(); // Quit the app after closing the open document
            }
        }

        /// <summary>
        /// The help file is read from the lang folder one level above the application directory, in
        /// the folder chosen by InitLang.
        /// </summary>
        private void openHelp(object sender, RoutedEventArgs e) {
            System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + @"..\lang\"+ _resource_lang + @"\oh_propertytabbuilder.chm");
        }

        #endregion

        private void propertyFocus(object sender, RoutedEventArgs e) {
            // Focusing the property panel counts as an edit.
            this.saveUpToDate = false;
        }

        #region Public Methods
        public int getPaneType() {
            return (int)pane.getPaneType();
        }

        /// <summary>
        /// Reflects whether the constructor managed to start Excel.
        /// </summary>
        public static bool isOfficePresent()
        {
            return isOfficeInstalled;
        }
        /// <summary>
        /// Set the titlebar with the software and version text.
        /// </summary>
        /// <param name="str"> The string to appear on the title. </param>
        public void SetSWVerTitle(string str) {
            ptbName.Content = str;
        }

        public static bool isExcelValueCached(string excelPathString, int sheetIndex, string cellNumber, ref string textValue)
        {
            // Finds a cached value for this path, matched case-insensitively, and sheet. Returns
            // true and sets textValue on a hit; otherwise textValue is left unchanged.
            lock (lockObj)
            {
                int tick = 0;
                List<int> removeEntries = new List<int>();

                for (tick = 0; tick < Window1.storedExcelDataList.Count; tick++)
                {
                    ExcelCachedData ecd = Window1.storedExcelDataList[tick];
                    if (string.Compare(ecd.excelPathString, excelPathString, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // An entry whose file has changed since it was cached is marked for
                        // removal.
                        if (File.GetLastWriteTime(excelPathString) != ecd.excelLastModified)
                        {
                            removeEntries.Add(tick);
                        }
                        else
                        {
                            if (sheetIndex == ecd.sheetIndex &&
                                ecd.cachedExcelRangeValues.ContainsKey(cellNumber))
                            {
                                textValue = ecd.cachedExcelRangeValues[cellNumber];
                                // A hit returns at once, so stale entries seen before it stay
                                // until a later miss removes them.
                                return true;
                            }
                        }
                    }
                }

                // We know that value is not cached or is outdated, 
                //so delete all outdated cache entries and return false

                for (int index = removeEntries.Count - 1; index >= 0; index--)
                {
                    // Removal runs from the highest index down so the earlier indices stay valid;
                    // for example, stale entries at 0 and 2 are removed as 2, then 0.
                    Window1.storedExcelDataList.RemoveAt(removeEntries[index]);
                }

                return false;            
            
            }
        }

        public static void cacheExcelValue(string excelPathString, int sheetIndex, string cellNumber, string textValue)
        {
            lock (lockObj)
            {
                int tick = 0;

                Dictionary<string, string> valueToSet = null;

                // The write time is read once and stamped on whichever entry receives the value.
                DateTime modifiedTime = File.GetLastWriteTime(excelPathString);

                // Check if the file Excel File is Cached or not
                for (tick = 0; tick < Window1.storedExcelDataList.Count; tick++)
                {
                    ExcelCachedData ecd = Window1.storedExcelDataList[tick];

                    //File is Cached
                    if (string.Compare(ecd.excelPathString, excelPathString, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Has the file been changed in between or not
                        if (modifiedTime != ecd.excelLastModified)
                        {
                            // A changed file empties that entry and restamps it. If the sheet
                            // matches, the value goes there, but the loop keeps going, so other
                            // entries for the same path are checked as well.
                            ecd.excelLastModified = modifiedTime;
                            ecd.cachedExcelRangeValues.Clear();
                            if (ecd.sheetIndex == sheetIndex)
                            {
                                valueToSet = ecd.cachedExcelRangeValues;
                            }
                        }
                        else
                        {
                            // An unchanged entry for the same sheet receives the value; an entry
                            // for another sheet is skipped, so each path-and-sheet pair gets its
                            // own entry.
                            if (ecd.sheetIndex == sheetIndex)
                            {
                                // This case will normally not happen, but will be there for safety from
                                // a bug, as on repeated successiv lookups the result will be lost
                                // eg: For the same excel and cell number, excelData has entry of old sheetIndex
                                // hence it wont be caches in first attempt, but is it is called again
                                // there is no danger of storing the value as ExcelData will have entry at same place

                                valueToSet = ecd.cachedExcelRangeValues;
                                break;
                            }

                        }
                    }

                }

                // Add the value if required, if none of the cached item matches the required cache, we need to add new data

                if (valueToSet == null)
                {
                    // With no matching entry, for example a first lookup on sheet 2 of a workbook
                    // cached only for sheet 1, a new entry is added for this pair.
                    ExcelCachedData newEcd = new ExcelCachedData();
                    newEcd.excelPathString = excelPathString;
                    newEcd.sheetIndex = sheetIndex;
                    newEcd.excelLastModified = modifiedTime;
                    Window1.storedExcelDataList.Add(newEcd);
                    valueToSet = newEcd.cachedExcelRangeValues;
                }
                
                if (valueToSet != null)
                {
                    // Store the actual value
                    valueToSet[cellNumber] = textValue;
                }      
            
            }
        }

        /// <summary>
        /// Returns the open workbook for this path, matched case-insensitively, and opens it on
        /// first use. Callers share the same Workbook object until closeAllStoredExcelWorkbook
        /// runs. It needs globalExcelApp to have been created.
        /// </summary>
        public static Microsoft.Office.Interop.Excel.Workbook getStoredExcelWorkbook(string excelPathString)
        {
            lock (lockObj)
            {
                bool bIsStored = false;
                foreach (ExcelCachedWorkbook ecd in Window1.storedExcelCacheWorkbook)
                {
                    if (string.Compare(ecd.excelPathString, excelPathString, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        bIsStored = true;
                        return ecd.storedWorkBook;
                    }
                }

                if (bIsStored == false)
                {
                    ExcelCachedWorkbook storeExcelWorkbook = new ExcelCachedWorkbook();
                    storeExcelWorkbook.excelPathString = excelPathString;
                    // The third argument of Workbooks.Open is ReadOnly, so the file is opened
                    // read-only.
                    storeExcelWorkbook.storedWorkBook = Window1.globalExcelApp.Workbooks.Open(excelPathString, System.Type.Missing,
                                                    true, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,
                                                    System.Type.Missing, System.Type.Missing, false, System.Type.Missing, System.Type.Missing,
                                                    System.Type.Missing, System.Type.Missing, System.Type.Missing);

                    Window1.storedExcelCacheWorkbook.Add(storeExcelWorkbook);

                    return storeExcelWorkbook.storedWorkBook;
                }

                // Should never happen
                return null;
            }
        }


        /// <summary>
        /// Does nothing when no workbook is cached; otherwise it forgets all cached workbooks and
        /// closes every workbook in the hidden Excel instance.
        /// </summary>
        public static void closeAllStoredExcelWorkbook()
        {
            lock (lockObj)
            {
                if (Window1.storedExcelCacheWorkbook.Count > 0)
                {
                    Window1.storedExcelCacheWorkbook.Clear();
                    
                    // Workbooks.Close closes all workbooks of the instance, not only those listed
                    // in the cache.
                    Window1.globalExcelApp.Workbooks.Close();
                }
            }
        }
        #endregion

        #endregion

	}
}
