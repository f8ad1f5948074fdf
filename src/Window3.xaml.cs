/*
 * Shows one due note's text in a window that closes when its button is pressed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Remember_v
{
    public partial class Window3 : Window
    {
        public Window3(string textMessage)
        {
            InitializeComponent();
            text.Text = textMessage;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
