/*
 * Code-behind for a simple message dialog whose OK button closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Series_Manager
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
