/*
 * Represents the top-level pane itself as an editable control. An expander shows a message, and
 * the properties grid offers a multi-line message box and a pane-type combo box. Typing in the box
 * goes through updateMessage to setDefault, which stores the text and shows or hides the element
 * grid. Choosing a type goes through updatePaneType to setPaneType, which stores the enum and
 * raises a PaneType notification. select and unselect put a yellow glow on, or take it off, the
 * parent panel given at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace PropertiesManager
{
    internal class PropertyManagerPaneControl : PropertyManagerControl
    {
        // The top-level control
        private Panel propertyManagerPane;

        public enum PaneType { Part, Assembly, Drawing, Weldment };
        private PaneType pType;

        private string message = "";

        private TextBlock messageText = new TextBlock();
        private TextBox messageTextBox = new TextBox();
        private ComboBox typeBox = new ComboBox();

        /// <summary>
        /// The expander starts open with an empty message, so the element grid stays collapsed
        /// until setDefault receives non-empty text. The base label and custom-properties text are
        /// hidden because this pane shows neither.
        /// </summary>
        public PropertyManagerPaneControl(Panel parentPane) : base(Application.Current.Windows[0].FindResource("defaultPaneName").ToString(), new Expander(), false)
        {
            Style expanderStyle = (Style)resourceDictionary["TaskPane_MessageBoxStyle"];
            Expander expander = (Expander)control;
            expander.Header = Application.Current.Windows[0].FindResource("messageTitle").ToString();
            expander.IsExpanded = true;
            expander.Style = expanderStyle;

            Grid expandGrid = new Grid();
            expandGrid.Margin = new Thickness(4);
            messageText.Text = message;
            messageText.TextWrapping = TextWrapping.Wrap;
            expandGrid.Children.Insert(0, messageText);
            expander.Content = expandGrid;

            getElementGrid().Visibility = Visibility.Collapsed;

            propertyManagerPane = parentPane;

            label.Visibility = Visibility.Collapsed;
            customPropertiesText.Visibility = Visibility.Collapsed;
        }

        public string getMessage()
        {
            return message;
        }

        public void setDefault(string text)
        {
            Expander expander = (Expander)control;
            // Empty text hides the element grid but leaves messageText unchanged, so the old text
            // is only hidden. Any other text is copied into the expander and shown. In both cases
            // the stored message and the edit box are updated.
            if (text.Equals(""))
            {
                getElementGrid().Visibility = Visibility.Collapsed;
            }
            else
            {
                messageText.Text = text;
                getElementGrid().Visibility = Visibility.Visible;
            }
            message = text;
            messageTextBox.Text = text;
        }

        /// <summary>
        /// Wired to the message box's TextChanged in createPropertiesGrid, so every keystroke
        /// passes through setDefault.
        /// </summary>
        public void updateMessage(object sender, TextChangedEventArgs e)
        {
            TextBox messageTextBox = (TextBox)sender;
            setDefault(messageTextBox.Text);
        }

        public PaneType getPaneType()
        {
            return pType;
        }

        public void setPaneType(int newType)
        {
            // The int is cast as is, and the combo index is set from the same number. When that
            // index changes, SelectionChanged calls updatePaneType, which re-enters here once with
            // the same index, so the notification can be raised twice.
            pType = (PaneType)newType;
            typeBox.SelectedIndex = newType;

            Notify("PaneType");
        }

        public void updatePaneType(object sender, SelectionChangedEventArgs e)
        {
            int type = (sender as ComboBox).SelectedIndex;
            setPaneType(type);
        }

        public override void createPropertiesGrid()
        {
            base.createPropertiesGrid();
            // Hides the base header, middle-header and footer grids, so only the message and type
            // rows remain.
            headerGrid.Visibility = Visibility.Collapsed;
            middleHeaderGrid.Visibility = Visibility.Collapsed;
            footerGrid.Visibility = Visibility.Collapsed;

            // The message label, message box, type label and combo box share one grid cell. The
            // top margins of 115 and 117 place the type row below the message box.
            Grid messageGrid = new Grid();
            Label messageLabel = new Label();
            messageLabel.Content = Application.Current.Windows[0].FindResource("messageLabel").ToString();
            messageLabel.Style = defaultLabelStyle;
            messageTextBox.AcceptsReturn = true;
            messageTextBox.TextWrapping = TextWrapping.Wrap;
            messageTextBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            messageTextBox.Text = message;
            messageTextBox.Style = (Style)resourceDictionary["Message_TextBoxStyle"];
            messageTextBox.VerticalAlignment = VerticalAlignment.Top;
            messageTextBox.Margin = new Thickness(defaultIndent, 4, 0, 0);
            messageTextBox.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(updateMessage));
            messageGrid.Children.Add(messageLabel);
            messageGrid.Children.Add(messageTextBox);

            Label typeLabel = new Label();
            typeLabel.Style = defaultLabelStyle;
            typeLabel.Content = Application.Current.Windows[0].FindResource("typeLabel").ToString();
            typeLabel.HorizontalAlignment = HorizontalAlignment.Left;
            typeLabel.VerticalAlignment = VerticalAlignment.Top;
            typeLabel.Height = 25;
            typeLabel.Margin = new Thickness(0, 115, 0, 0);
            typeBox.VerticalAlignment = VerticalAlignment.Top;
            typeBox.Height = 22;
            typeBox.Margin = new Thickness(defaultIndent, 117, 0, 0);
            // Enum.GetNames returns names in value order, so combo index i is PaneType value i;
            // for example, index 2 is Drawing. Each shown text comes from the resource keyed
            // localizedTypeName plus the name.
            foreach (string type in Enum.GetNames(typeof(PaneType)))
            {
                typeBox.Items.Add(Application.Current.Windows[0].FindResource("localizedTypeName" + type).ToString());
            }
            // Using int cast to keep enumeration type immune to order of defined type names.
            typeBox.SelectedIndex = (int)pType;
            typeBox.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(updatePaneType));
            typeBox.Style = defaultComboBoxStyle;
            typeBox.ItemContainerStyle = defaultComboBoxItemStyle;
            messageGrid.Children.Add(typeLabel);
            messageGrid.Children.Add(typeBox);

            propertiesGrid.Children.Add(messageGrid);
        }

        public override void select()
        {
            // The glow goes on the parent panel passed to the constructor, not on this control's
            // expander; unselect removes it by clearing the effect.
            OuterGlowBitmapEffect glow = new OuterGlowBitmapEffect();
            glow.GlowSize = 5;
            glow.GlowColor = System.Windows.Media.Colors.Yellow;
            glow.Opacity = 0.9;
            propertyManagerPane.BitmapEffect = glow;
        }

        public override void unselect()
        {
            propertyManagerPane.BitmapEffect = null;
        }
    }
}
