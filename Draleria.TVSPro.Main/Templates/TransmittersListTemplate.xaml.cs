/*
 * WPF user control code-behind whose constructor only builds the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Draleria.TVSPro.Main.Templates
{
    /// <summary>
    /// Interaction logic for TransmittersListTemplate.xaml
    /// </summary>
    public partial class TransmittersListTemplate : UserControl
    {
        public TransmittersListTemplate()
        {
            // Without this call the control stays empty.
            InitializeComponent();
        }
    }
}
