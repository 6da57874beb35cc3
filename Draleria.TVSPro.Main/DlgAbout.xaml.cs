/*
 * Shows the running assembly's version in an about window, which its button closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace Draleria.TVSPro.Main {
    /// <summary>
    /// Interaction logic for DlgAbout.xaml
    /// </summary>
    public partial class DlgAbout : Window {
        public DlgAbout() {
            InitializeComponent();
            Assembly meAssembly = Assembly.GetExecutingAssembly();
            Version ver = meAssembly.GetName().Version;
            lblVersion.Text = String.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
