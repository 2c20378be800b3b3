/*
 * Dialog with static content that closes when its close button is clicked.
 */
using System.Windows;

namespace AutoOrder.Views
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
