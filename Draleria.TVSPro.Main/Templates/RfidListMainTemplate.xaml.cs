/*
 * Code-behind for a WPF user control whose content comes entirely from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;



namespace Draleria.TVSPro.Main.Templates
{
	public partial class RfidListMainTemplate : UserControl
    {
		public RfidListMainTemplate()
		{
			this.InitializeComponent();
		}
    }
}
