/*
 * Backs a WPF user control that adds nothing beyond loading its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Draleria.TVSPro.Main.Templates
{
    /// <summary>
    /// Interaction logic for ReceiversListTemplate.xaml
    /// </summary>
    public partial class ReceiversListTemplate : UserControl
    {
        public ReceiversListTemplate()
        {
            // Named elements from the markup are null until this runs.
            InitializeComponent();
        }
    }
}
