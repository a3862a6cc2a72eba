/*
 * Reads and writes the XML templates behind the property editor layout. readTemplate loads a
 * template file into an XmlDocument. createTemplate walks the layout's top-level Grids, maps each
 * to its PropertyManagerControl, and builds a CPTemplate document. That document holds an
 * AppVersion and a CPSheet of GroupBox, ListGroup and MessageBox elements, then is saved to the
 * stored path. For a combo box that depends on parent controls, createTemplate hands the parents
 * to addSubDataElements, which recurses to write one SubData per combination of parent values. The
 * path field is the state both sides share: setPath or readTemplate must set it before
 * createTemplate saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace PropertiesManager
{
    /// <summary>
    /// Keeps a single path used for both reading and writing, so createTemplate saves to whatever
    /// the last setPath or readTemplate call left there. The initial empty path makes the
    /// FileStream constructor throw if a save is attempted before one is set.
    /// </summary>
    class TemplateFile
    {
        private string path;
        /// <summary>
        /// Name of the document element that createTemplate writes; readTemplate loads any XML and
        /// does not check for it.
        /// </summary>
        private string rootElement = "CPTemplate";

        public TemplateFile()
        {
            path = "";
        }

        public string getPath()
        {
            return path;
        }

        public void setPath(string newPath)
        {
            path = newPath;
        }

        public bool isFileReadOnly(string FileName)
        {
            FileInfo fileinf = new FileInfo(FileName);
            return fileinf.IsReadOnly;
        }

        /// <summary>
        /// Stores docPath as the current path before opening it, so a later createTemplate writes
        /// back to this file even if loading fails. The stream is opened outside the try, so a
        /// missing or locked file throws to the caller. FileShare.ReadWrite lets the file be read
        /// while another process has it open. An empty file or XML that fails to parse shows the
        /// localized error box and returns an empty XmlDocument whose DocumentElement is null.
        /// </summary>
        public XmlDocument readTemplate(string docPath)
        {
            path = docPath;
            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            XmlDocument templateXMLdoc = new XmlDocument();
            try
            {
                // A zero-length file is not passed to Load; it gets the same error box as a parse
                // failure.
                if (fileStream.Length > 0)
                {
                    templateXMLdoc.Load(fileStream);
                }
                else
                {
                    // Both message strings come from the first open window's resources, so at
                    // least one window must exist when this runs.
                    MessageBox.Show(Application.Current.Windows[0].FindResource("templateFileError").ToString(), Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
                }
                // No using block owns the stream, so it is closed on the success path here and
                // again in the catch.
                fileStream.Close();
            }
            catch (Exception)
            {
                fileStream.Close();
                MessageBox.Show(Application.Current.Windows[0].FindResource("templateFileError").ToString(), Application.Current.Windows[0].FindResource("propertyTabBuilderTitle").ToString());
            }

            return templateXMLdoc;
        }

        /// <summary>
        /// Writes one SubData element under dataElement for every combination of parent values,
        /// consuming parentList one control per call. xmlAttribsList carries the parent name and
        /// value pairs chosen so far. uniqueKey carries those values joined by "_", which is the
        /// key curControl stores its items or range under. Example: parents A then B, A value "a1",
        /// B value "b1": the SubData gets ParentValue A=a1 and B=b1 and SubItems read from key
        /// "a1_b1". The root call (rootElem true) removes the first parent from the caller's list;
        /// deeper calls only shorten copies.
        /// </summary>
        private void addSubDataElements(XmlDocument templateXML, XmlElement dataElement, List<Tuple<string,string>> xmlAttribsList, string uniqueKey, PropertyManagerControl curControl, List<PropertyManagerControl> parentList, bool rootElem = false)
        {
            // An empty parent list or null document writes nothing. A null first parent also ends
            // the branch silently, which is why createTemplate strips nulls before the root call.
            if (parentList.Count > 0 && templateXML != null)
            {
                PropertyManagerControl parentControl = parentList[0];
                if (parentControl != null)
                {
                    if (!rootElem)
                    {
                        List<string> parentListValues = null;
                        // A parent that itself depends on a parent offers only the values stored
                        // under the key built so far; any other parent offers all its items. With
                        // a parent defined but an empty key, parentListValues stays null and this
                        // branch writes no SubData.
                        if (parentControl.isValidParentDefined())
                        {
                            if (!string.IsNullOrEmpty(uniqueKey))
                            {
                                parentListValues = parentControl.getListOfItemsFromUniqueKey(uniqueKey).ToList();
                            }
                        }
                        else
                        {
                            parentListValues = parentControl.getListOfItemsInControl();
                        }
                        if (parentListValues != null)
                        {
                            foreach (string parentValue in parentListValues)
                            {
                                
                                // When this is the last remaining parent, the leaf SubData is
                                // written here; otherwise the else branch recurses one level
                                // deeper.
                                if (parentList.Count == 1)
                                {
                                    XmlElement subData = templateXML.CreateElement("SubData");

                                    // Each value gets its own copy, so the pair added for one
                                    // sibling value does not carry into the next iteration.
                                    List<Tuple<string, string>> newXmlAttribsList = new List<Tuple<string, string>>(xmlAttribsList);
                                    newXmlAttribsList.Add(new Tuple<string, string>(parentControl.getName(), parentValue));

                                    foreach (Tuple<string, string> xmlAttrib in newXmlAttribsList)
                                    {
                                        XmlElement subDataParent = templateXML.CreateElement("ParentValue");
                                        XmlAttribute subDataAttrib = templateXML.CreateAttribute("ParentName");
                                        subDataAttrib.Value = xmlAttrib.Item1;
                                        subDataParent.SetAttributeNode(subDataAttrib);
                                        subDataParent.InnerText = xmlAttrib.Item2;
                                        subData.AppendChild(subDataParent);
                                    }
                                    
                                    // The leaf key appends this parent's value to the key built so
                                    // far, e.g. "a1" and "b1" give "a1_b1".
                                    string subKey = uniqueKey + "_" + parentValue;
                                    
                                    ListControl listControl = curControl as ListControl;
                                    // A LINKED source stores a spreadsheet range per key instead of
                                    // a list of items.
                                    if(listControl != null && listControl.getSourceType() == ListControl.SourceType.LINKED)
                                    {
                                        // For a LINKED list the range and sheet index stored under
                                        // the combined key become attributes of SubData instead of
                                        // SubItem children.
                                        KeyValuePair<string, int> rangePair = curControl.getRangeAndSheetIndexPairFromUniqueKey(subKey);
                                        XmlAttribute range = templateXML.CreateAttribute("Range");
                                        range.Value = rangePair.Key;
                                        subData.SetAttributeNode(range);

                                        XmlAttribute rangeSheet = templateXML.CreateAttribute("SheetIndex");
                                        rangeSheet.Value = rangePair.Value.ToString();
                                        subData.SetAttributeNode(rangeSheet);

                                    }
                                    else if (listControl != null)
                                    {
                                        // Any other list writes each item stored under the key as
                                        // a SubItem. A key with no items, or a curControl that is
                                        // not a ListControl, leaves SubData holding only its
                                        // ParentValue entries.
                                        HashSet<string> subItems = null;

                                        if (!string.IsNullOrEmpty(subKey))
                                        {
                                            subItems = curControl.getListOfItemsFromUniqueKey(subKey);
                                        }

                                        if (subItems != null)
                                        {
                                            foreach (string subItem in subItems)
                                            {
                                                XmlElement subItemElement = templateXML.CreateElement("SubItem");
                                                subItemElement.InnerText = subItem;
                                                subData.AppendChild(subItemElement);

                                            }
                                        }
                                    }

                                    // With a null dataElement the SubData is built but never
                                    // attached to the document.
                                    if (dataElement != null)
                                    {
                                        dataElement.AppendChild(subData);
                                    }


                                }
                                else
                                {
                                    string subKey = uniqueKey + "_" + parentValue;
                                    
                                    // The list is copied before its head is removed, because the
                                    // same parentList is reused by every sibling value of this
                                    // loop and must keep its first parent.
                                    List<PropertyManagerControl> subParentList = new List<PropertyManagerControl>(parentList);
                                    subParentList.RemoveAt(0);
                                    
                                    List<Tuple<string, string>> newXmlAttribsList = new List<Tuple<string, string>>(xmlAttribsList);
                                    newXmlAttribsList.Add(new Tuple<string, string>(parentControl.getName(), parentValue));
                                    addSubDataElements(templateXML, dataElement, newXmlAttribsList, subKey, curControl, subParentList);
                                }
                            }
                        }
                    }
                    else
                    {
                        // At the root the head is removed from the caller's own list, once, before
                        // the loop. Every value then recurses with this shortened list, and deeper
                        // calls copy it before shortening further.
                        parentList.RemoveAt(0);
                        // The root parent always contributes all its items, and each value alone
                        // becomes the starting key.
                        List<string> parentListValues = parentControl.getListOfItemsInControl();

                        foreach (string parentValue in parentListValues)
                        {
                            List<Tuple<string, string>> newXmlAttribsList = new List<Tuple<string, string>>();
                            newXmlAttribsList.Add(new Tuple<string, string>(parentControl.getName(), parentValue));

                            // With only one parent the leaf is written directly, keyed by the
                            // parent value alone, e.g. "a1", with no "_" separator.
                            if (parentList.Count == 0)
                            {
                                XmlElement subData = templateXML.CreateElement("SubData");
                                
                                XmlElement subDataParent = templateXML.CreateElement("ParentValue");
                                XmlAttribute subDataAttrib = templateXML.CreateAttribute("ParentName");
                                subDataAttrib.Value = parentControl.getName();
                                subDataParent.SetAttributeNode(subDataAttrib);
                                subDataParent.InnerText = parentValue;
                                subData.AppendChild(subDataParent);

                                ListControl listControl = curControl as ListControl;
                                if (listControl != null && listControl.getSourceType() == ListControl.SourceType.LINKED)
                                {
                                    KeyValuePair<string, int> rangePair = curControl.getRangeAndSheetIndexPairFromUniqueKey(parentValue);
                                    XmlAttribute range = templateXML.CreateAttribute("Range");
                                    range.Value = rangePair.Key;
                                    subData.SetAttributeNode(range);

                                    XmlAttribute rangeSheet = templateXML.CreateAttribute("SheetIndex");
                                    rangeSheet.Value = rangePair.Value.ToString();
                                    subData.SetAttributeNode(rangeSheet);
                                }
                                else if (listControl != null)
                                {
                                    HashSet<string> subItems = null;

                                    // An empty parent value skips the item lookup, so its SubData
                                    // carries only the ParentValue entry.
                                    if (!string.IsNullOrEmpty(parentValue))
                                    {
                                        subItems = curControl.getListOfItemsFromUniqueKey(parentValue);
                                    }

                                    if (subItems != null)
                                    {
                                        foreach (string subItem in subItems)
                                        {
                                            XmlElement subItemElement = templateXML.CreateElement("SubItem");
                                            subItemElement.InnerText = subItem;
                                            subData.AppendChild(subItemElement);

                                        }
                                    }
                                }

                                if (dataElement != null)
                                {
                                    dataElement.AppendChild(subData);
                                }
                            }
                            else
                            {
                                // The parent value becomes the starting key, and the single pair
                                // becomes the starting attribute list, for the next level down.
                                addSubDataElements(templateXML, dataElement, newXmlAttribsList, parentValue, curControl, parentList);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the template at the stored path from the top-level layout elements. Each Grid
        /// must have an entry in controls, or the dictionary lookup throws. A bare root element is
        /// written in memory and loaded; the file is written only by the final Save, so a failure
        /// before it leaves the previous file as it was.
        /// </summary>
        public void createTemplate(UIElementCollection templateElements, Dictionary<UIElement, PropertyManagerControl> controls)
        {
            XmlDocument docXML = new XmlDocument();
                       
            // A root element with an XML declaration is written to memory and loaded back, which
            // gives docXML a CPTemplate DocumentElement to append to. Close ends the open element
            // and flushes the writer before ToArray reads the bytes.
            MemoryStream rootStream = new MemoryStream();
            XmlTextWriter xmlWrite = new XmlTextWriter(rootStream, Encoding.UTF8);
            xmlWrite.Formatting = Formatting.Indented;
            xmlWrite.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
            xmlWrite.WriteStartElement(rootElement);
            xmlWrite.Close();
            docXML.Load(new MemoryStream(rootStream.ToArray()));
            
            XmlElement versionNumber = docXML.CreateElement("AppVersion");
            // A fixed string written into every template this method produces.
            versionNumber.InnerText = "34";
            docXML.DocumentElement.AppendChild(versionNumber);

            XmlElement cpSheet = docXML.CreateElement("CPSheet");
            docXML.DocumentElement.AppendChild(cpSheet);

            // Only direct Grid children of the layout are written, in layout order; other element
            // types are skipped.
            foreach (UIElement currElement in templateElements)
            {
                if (currElement is Grid)
                {
                    PropertyManagerControl propControl = controls[currElement];
                    if (propControl != null && propControl.isGroupControl())
                    {
                        // A GroupBox element is created by default and replaced by a ListGroup
                        // element below for list groups. The replacement happens before any
                        // attributes are set, so the discarded element carries none.
                        XmlElement groupElement = docXML.CreateElement("GroupBox");

                        // Declared per group, so it is null for a plain group box. The ComboBox
                        // case below uses that to choose between list-group output and standalone
                        // output.
                        ListGroupControl listGroup = null;
                        if (propControl.getControlType() == PropertyManagerControl.ControlType.ListGroup)
                        {

                            listGroup = propControl as ListGroupControl;
                            groupElement = docXML.CreateElement("ListGroup");
                            XmlAttribute sourceTypeAttribute = docXML.CreateAttribute("SourceType");
                            XmlAttribute externalPathAttribute = docXML.CreateAttribute("Path");
                            // Only the EXTERNAL source gets the spreadsheet range and sheet index.
                            // Any other type writes empty SourceType and Path values.
                            if (listGroup.getSourceType() == ListControl.SourceType.EXTERNAL)
                            {
                                sourceTypeAttribute.Value = "Excel";
                                externalPathAttribute.Value = listGroup.getExternalPath();
                                XmlAttribute range = docXML.CreateAttribute("Range");
                                range.Value = listGroup.getRange();
                                groupElement.SetAttributeNode(range);

                                XmlAttribute sheetIndex = docXML.CreateAttribute("SheetIndex");
                                sheetIndex.Value = listGroup.getSheetIndex().ToString();
                                groupElement.SetAttributeNode(sheetIndex);

                            }                            
                            groupElement.SetAttributeNode(externalPathAttribute);
                            groupElement.SetAttributeNode(sourceTypeAttribute);
                        }
                        XmlAttribute labelAttribute = docXML.CreateAttribute("Label");
                        XmlAttribute propNameAttribute = docXML.CreateAttribute("PropName");
                        labelAttribute.Value = propControl.getLabel();
                        propNameAttribute.Value = propControl.getName();
                        groupElement.SetAttributeNode(labelAttribute);
                        groupElement.SetAttributeNode(propNameAttribute);

                        XmlAttribute defaultAttribute = docXML.CreateAttribute("DefaultState");
                        // The cast result is used without a null check, so every group control
                        // that reaches here must be a GroupBoxControl. A true default is written
                        // as Expanded and false as Collapsed.
                        if ((propControl as GroupBoxControl).getDefault())
                        {
                            defaultAttribute.Value = "Expanded";
                        }
                        else
                        {
                            defaultAttribute.Value = "Collapsed";
                        }
                        groupElement.SetAttributeNode(defaultAttribute);

                        // The group's UI element must be an Expander whose Content is a
                        // StackPanel. Its Grid children are the controls written, in panel order,
                        // and each one also needs an entry in controls.
                        StackPanel panel = (propControl.getUIElement() as Expander).Content as StackPanel;
                        if (panel.Children.Count > 0)
                        {
                            foreach (UIElement innerElement in panel.Children)
                            {
                                if (innerElement is Grid)
                                {
                                    PropertyManagerControl innerControl = controls[innerElement];                                    
                                    XmlElement controlElement = docXML.CreateElement("Control");
                                    
                                    XmlAttribute innerLabelAttribute = docXML.CreateAttribute("Label");
                                    innerLabelAttribute.Value = innerControl.getLabel();
                                    controlElement.SetAttributeNode(innerLabelAttribute);

                                    XmlAttribute innerPropNameAttribute = docXML.CreateAttribute("PropName");
                                    innerPropNameAttribute.Value = innerControl.getName();
                                    controlElement.SetAttributeNode(innerPropNameAttribute);

                                    XmlAttribute applyToAttribute = docXML.CreateAttribute("ApplyTo");
                                    // ApplyTo holds the ToString text of the control's
                                    // configuration value.
                                    applyToAttribute.Value = innerControl.getConfiguration().ToString();
                                    controlElement.SetAttributeNode(applyToAttribute);

                                    XmlAttribute elementTypeAttribute = docXML.CreateAttribute("Type");
                                    elementTypeAttribute.Value = innerControl.getControlType().ToString();
                                    controlElement.SetAttributeNode(elementTypeAttribute);

                                    XmlAttribute defaultValueAttribute = docXML.CreateAttribute("DefaultValue");
                                    // Created for every inner control but appended only by the
                                    // ComboBox and RadioButton cases, so TextBox, NumericCtrl and
                                    // CheckBox controls get no Data element.
                                    XmlElement dataElement = docXML.CreateElement("Data");
                                    XmlAttribute readOnlyAttribute = docXML.CreateAttribute("ReadOnly");
                                    // IsChecked is a nullable bool, so this writes "True",
                                    // "False", or an empty string when it has no value.
                                    readOnlyAttribute.Value = innerControl.cbReadOnly.IsChecked.ToString();
                                    controlElement.SetAttributeNode(readOnlyAttribute);
                                    switch (innerControl.getControlType())
                                    {
                                        case PropertyManagerControl.ControlType.TextBox:
                                            
                                            XmlAttribute innerModeAttribute = docXML.CreateAttribute("Mode");

                                            TextBoxControl textBoxControl = innerControl as TextBoxControl;
                                            // SWProp is set when the default was picked from the
                                            // value list rather than typed.
                                            if (textBoxControl.SWProp)
                                            {
                                                innerModeAttribute.Value = "SWProperty";
                                                string propVal = textBoxControl.getDefault();
                                                // Drops the first and last characters, e.g. "[X]"
                                                // becomes "X", then writes the result of
                                                // GlobalData.getLangIndependentString. A default
                                                // shorter than two characters makes Substring throw.
                                                string strippedProp = propVal.Substring(1, propVal.Length - 2);
                                                defaultValueAttribute.Value = GlobalData.getLangIndependentString(strippedProp);
                                                controlElement.SetAttributeNode(defaultValueAttribute);
                                            }
                                            else
                                            {
                                                // Typed defaults record their mode as Text, Date or
                                                // Yes/No. A mode index matching none of these leaves
                                                // Mode as an empty attribute.
                                                switch (textBoxControl.getMode())
                                                {
                                                    
                                                    case TextBoxControl.TextBoxType.TEXT:
                                                        innerModeAttribute.Value = "Text";
                                                        break;
                                                    case TextBoxControl.TextBoxType.DATE:
                                                        innerModeAttribute.Value = "Date";
                                                        break;
                                                    case TextBoxControl.TextBoxType.YES_NO:
                                                        innerModeAttribute.Value = "Yes/No";
                                                        break;
                                                }
                                                defaultValueAttribute.Value = textBoxControl.getDefault();
                                                controlElement.SetAttributeNode(defaultValueAttribute);
                                            }
                                            controlElement.SetAttributeNode(innerModeAttribute);
                                            break;
                                        

                                        case PropertyManagerControl.ControlType.NumericCtrl:

                                            defaultValueAttribute.Value = (innerControl as NumberSpinnerControl).getDefault();
                                            controlElement.SetAttributeNode(defaultValueAttribute);

                                            break;


                                        case PropertyManagerControl.ControlType.CheckBox:

                                            // The checked state is written as "1" or "0",
                                            // alongside the property values to use in each state.
                                            defaultValueAttribute.Value = (innerControl as CheckBoxControl).getDefault() ?  "1" : "0";
                                            controlElement.SetAttributeNode(defaultValueAttribute);

                                            XmlAttribute checkedAttribute = docXML.CreateAttribute("PropValueChecked");
                                            checkedAttribute.Value = (innerControl as CheckBoxControl).getCheckedValue();
                                            controlElement.SetAttributeNode(checkedAttribute);

                                            XmlAttribute unCheckedAttribute = docXML.CreateAttribute("PropValueUnchecked");
                                            unCheckedAttribute.Value = (innerControl as CheckBoxControl).getUncheckedValue();
                                            controlElement.SetAttributeNode(unCheckedAttribute);

                                            // Each control listed as shown when checked, or shown
                                            // when unchecked, becomes a ChildControl with its
                                            // PropName and a Visibility condition.
                                            List<PropertyManagerControl> checkedVisibleList = (innerControl as CheckBoxControl).getCheckVisibleList();
                                            List<PropertyManagerControl> uncheckedVisibleList = (innerControl as CheckBoxControl).getUncheckedVisibleList();

                                            foreach (PropertyManagerControl toCheck in checkedVisibleList)
                                            {
                                                XmlElement child = docXML.CreateElement("ChildControl");

                                                XmlAttribute childPropAttribute = docXML.CreateAttribute("PropName");
                                                childPropAttribute.Value = toCheck.getName();
                                                child.SetAttributeNode(childPropAttribute);

                                                XmlAttribute childVisabilityAttribute = docXML.CreateAttribute("Visibility");
                                                childVisabilityAttribute.Value = "IsChecked=true";
                                                child.SetAttributeNode(childVisabilityAttribute);

                                                controlElement.AppendChild(child);
                                            }

                                            foreach (PropertyManagerControl toUncheck in uncheckedVisibleList)
                                            {
                                                XmlElement child = docXML.CreateElement("ChildControl");

                                                XmlAttribute childPropAttribute = docXML.CreateAttribute("PropName");
                                                childPropAttribute.Value = toUncheck.getName();

                                                XmlAttribute childVisabilityAttribute = docXML.CreateAttribute("Visibility");
                                                childVisabilityAttribute.Value = "IsChecked=false";

                                                // Attributes here are set Visibility first, the
                                                // reverse of the checked loop; XML attribute order
                                                // carries no meaning.
                                                child.SetAttributeNode(childVisabilityAttribute);
                                                child.SetAttributeNode(childPropAttribute);

                                                controlElement.AppendChild(child);
                                            }

                                            break;

                                        case PropertyManagerControl.ControlType.ComboBox:
                                            
                                            ListControl listControl = innerControl as ListControl;
                                            ComboBox innerComboBox = innerControl.getUIElement() as ComboBox;
                                            // Inside a ListGroup a combo box writes only a Column
                                            // attribute, and only for an EXTERNAL source. It gets
                                            // no items, parents, SourceType or Path.
                                            if (listGroup != null)
                                            {
                                                if (listControl.getSourceType() == ListControl.SourceType.EXTERNAL)
                                                {
                                                    XmlAttribute columnAttrib = docXML.CreateAttribute("Column");
                                                    columnAttrib.Value = listControl.getColumnName();
                                                    dataElement.SetAttributeNode(columnAttrib);
                                                }
                                            }
                                            else
                                            {
                                                // UserDefineable records whether the combo box
                                                // accepts typed text.
                                                XmlAttribute userDefinedidAttrib = docXML.CreateAttribute("UserDefineable");
                                                userDefinedidAttrib.Value = innerComboBox.IsEditable.ToString();
                                                controlElement.SetAttributeNode(userDefinedidAttrib);

                                                XmlAttribute sourceTypeAttrib = docXML.CreateAttribute("SourceType");
                                                XmlAttribute path = docXML.CreateAttribute("Path");

                                                List<PropertyManagerControl> parentList = innerControl.getParentControlList();
                                                bool isNested = false;
                                                XmlElement parentElement = null;
                                                // Non-null parents are listed in order under a
                                                // single Parents element, created on the first
                                                // non-null entry. isNested records whether any
                                                // parent existed.
                                                foreach(PropertyManagerControl parentControl in parentList)
                                                {
                                                    if(parentControl != null)
                                                    {
                                                        if (!isNested)
                                                        {
                                                            parentElement = docXML.CreateElement("Parents");
                                                            isNested = true;
                                                        }
                                                        XmlElement parent = docXML.CreateElement("ParentControl");
                                                        parent.InnerText = parentControl.getName();
                                                        parentElement.AppendChild(parent);
                                                    }
                                                }

                                                if (isNested)
                                                {
                                                    dataElement.AppendChild(parentElement);
                                                    List<PropertyManagerControl> newParentList = parentList.FindAll(parentControl => parentControl != null);
                                                    // A copy without the null (None) rows is passed,
                                                    // because the root call of addSubDataElements
                                                    // removes items from its list and stops at a null.
                                                    addSubDataElements(docXML, dataElement, null, null, innerControl, newParentList, true);
                                                }

                                                // A source type with no case here still gets
                                                // SourceType and Path attributes, both with empty
                                                // values.
                                                switch (listControl.getSourceType())
                                                {
                                                    case ListControl.SourceType.STATIC:
                                                        // A nested static list skips the flat Item list,
                                                        // because its items were already written per parent
                                                        // combination as SubItem children.
                                                        if (!isNested)
                                                        {
                                                            foreach (var item in innerComboBox.Items)
                                                            {
                                                                if (item != null)
                                                                {
                                                                    XmlElement itemComboBox = docXML.CreateElement("Item");
                                                                    itemComboBox.InnerText = item.ToString();
                                                                    dataElement.AppendChild(itemComboBox);
                                                                }
                                                            }
                                                        }
                                                        sourceTypeAttrib.Value = "List";
                                                        path.Value = "";
                                                        break;
                                                    case ListControl.SourceType.LINKED:
                                                        // A LINKED source is labelled "Text" when the list
                                                        // stands alone and "Excel" when it depends on
                                                        // parents. In both cases it keeps the external path.
                                                        if (!isNested)
                                                        {
                                                            sourceTypeAttrib.Value = "Text";
                                                        }
                                                        else
                                                        {
                                                            sourceTypeAttrib.Value = "Excel";
                                                        }
                                                        path.Value = listControl.getExternalPath();
                                                        break;
                                                    // A MIXED source writes the range and sheet index
                                                    // for the whole list on the Data element itself.
                                                    case ListControl.SourceType.MIXED:
                                                        sourceTypeAttrib.Value = "Excel";
                                                        path.Value = listControl.getExternalPath();

                                                        XmlAttribute rangeAttribute = docXML.CreateAttribute("Range");
                                                        rangeAttribute.Value = listControl.getRange();
                                                        dataElement.SetAttributeNode(rangeAttribute);

                                                        XmlAttribute sheetIndexAttribute = docXML.CreateAttribute("SheetIndex");
                                                        sheetIndexAttribute.Value = listControl.getSheetIndex().ToString();
                                                        dataElement.SetAttributeNode(sheetIndexAttribute);

                                                        break;
                                                }
                                                // Path and SourceType are attached after the switch,
                                                // so each branch only has to fill in their values.
                                                dataElement.SetAttributeNode(path);
                                                dataElement.SetAttributeNode(sourceTypeAttrib);
                                            }

                                            controlElement.AppendChild(dataElement);
                                            break;

                                        case PropertyManagerControl.ControlType.RadioButton:

                                            RadioControl radioControl = innerControl as RadioControl;
                                            // Each radio option becomes an Item with Label and
                                            // PropValue. The controls shown while that option is
                                            // selected become ChildControl children, each with
                                            // IsChecked=true.
                                            foreach (RadioItem radioItem in radioControl.getRadioValues())
                                            {
                                                XmlElement radioOption = docXML.CreateElement("Item");

                                                XmlAttribute radioOptionLabel = docXML.CreateAttribute("Label");
                                                radioOptionLabel.Value = radioItem.getItemLabel();
                                                radioOption.SetAttributeNode(radioOptionLabel);

                                                XmlAttribute radioOptionValue = docXML.CreateAttribute("PropValue");
                                                radioOptionValue.Value = radioItem.getItemValue();
                                                radioOption.SetAttributeNode(radioOptionValue);

                                                List<PropertyManagerControl> controlList = radioControl.getRadioVisibleList(radioItem);

                                                foreach (PropertyManagerControl child in controlList)
                                                {
                                                    XmlElement childEle = docXML.CreateElement("ChildControl");

                                                    XmlAttribute childPropAttribute = docXML.CreateAttribute("PropName");
                                                    childPropAttribute.Value = child.getName();
                                                    childEle.SetAttributeNode(childPropAttribute);

                                                    XmlAttribute childVisanilityAttribute = docXML.CreateAttribute("Visibility");
                                                    childVisanilityAttribute.Value = "IsChecked=true";
                                                    
                                                    childEle.SetAttributeNode(childVisanilityAttribute);
                                                    radioOption.AppendChild(childEle);


                                                }

                                                dataElement.AppendChild(radioOption);
                                            }
                                            controlElement.AppendChild(dataElement);

                                            break;
                                    }

                                    // Every inner Grid yields a Control element, including control
                                    // types that no case handles.
                                    groupElement.AppendChild(controlElement);

                                }
                            }
                        }
                        cpSheet.AppendChild(groupElement);
                    }
                    else if (propControl.getControlType() == PropertyManagerControl.ControlType.Pane && !(propControl as PropertyManagerPaneControl).getMessage().Equals(""))
                    {
                        XmlElement messageBox = docXML.CreateElement("MessageBox");
                        messageBox.InnerText = (propControl as PropertyManagerPaneControl).getMessage();
                        cpSheet.AppendChild(messageBox);
                    }
                }
            }
            
            // AppendChild moves a node that already has a parent, so cpSheet stays the single last
            // child of the root.
            docXML.DocumentElement.AppendChild(cpSheet);

            // FileMode.Create truncates an existing file at path before the document is written.
            FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            docXML.Save(fs);
            fs.Close();
        }
    }
}
