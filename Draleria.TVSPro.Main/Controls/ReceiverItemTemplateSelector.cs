/*
 * Chooses the list item template for each Receivers item by looking up one of two keyed
 * DataTemplates in the application's main window resources.
 */
namespace Draleria.TVSPro.Main.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    using Draleria.TVSPro.DTO;

    public sealed class ReceiverItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is Receivers)
            {
                Receivers receiver = item as Receivers;

                var window = Application.Current.MainWindow;

                // Only an IsRfid of true selects the RFID reader template; every other value gets
                // the ordinary receiver template.
                if (receiver.IsRfid == true)
                {
                    return window.FindResource("ListViewRfidReaderItemTemplate") as DataTemplate;
                }
                else
                {
                    return window.FindResource("ListViewReceiversItemTemplate") as DataTemplate;
                }
            }
            return null;
        }
    }
}
