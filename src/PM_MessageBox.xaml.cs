/*
 * Shows a message window at a given screen point and keeps a static flag telling whether one is
 * open. Show raises the flag, and closing the window clears it.
 */
using System.Windows;
using System.Windows.Controls;

namespace PropertiesManager
{
    public partial class PMMessageBox : Window
    {
        /// <summary>
        /// Shared by every window. With two boxes open, closing either one clears it.
        /// </summary>
        public static bool IsOpen;

        protected PMMessageBox()
        {
            InitializeComponent();
        }


        public static void Show(string text, Point curPos)
        {
            IsOpen = true;

            // Setting Visibility rather than calling ShowDialog makes Show return at once. The
            // button caption comes from the "okText" resource, looked up through the application's
            // first window.
            var msgBox = new PMMessageBox
            {
                Left = curPos.X,
                Top = curPos.Y,
                MessageText = { Text = text },
                Visibility = Visibility.Visible,
                okButton =
                    {
                        Content = Application.Current.Windows[0].FindResource("okText").ToString()
                    }
            };
            msgBox.okButton.Focus();
            // Closing by the title bar clears the flag as well as the OK button does.
            msgBox.Closed += delegate { IsOpen = false; };
        }

        public void closeBox(object sender, RoutedEventArgs e)
        {
            this.Close();
            IsOpen = false;
        }

    }
}
