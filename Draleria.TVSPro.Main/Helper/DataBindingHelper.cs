using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;

namespace Draleria.TVSPro.Main.Helper
{
    /// <summary>
    /// Forces every reachable input binding to write its current value back to the source, so
    /// validation also runs on fields the user never touched.
    /// </summary>
    public static class DataBindingHelper
    {
        /// <summary>
        /// Alle existierenden Binden bestätigen um die Prüfung
        /// auf ihre Gültigkeit zu erzwingen.
        /// </summary>
        /// <param name="element">Das Visual Element, von dem aus der Baum
        ///                       durchsucht werden soll</param>
        /// <returns>Ob Eingabefehler vorliegen</returns>
        public static bool RecursiveUpdateSource(this UIElement element)
        {
            // Errors are OR-ed instead of returned early, so every binding is pushed and every
            // invalid field gets marked, not just the first one.
            bool err = false;
            if (element is Grid)
            {
                foreach (UIElement child in ((Grid)element).Children)
                {
                    err |= RecursiveUpdateSource(child);
                }
            }
            else if (element is Panel)
            {
                foreach (UIElement child in ((Panel)element).Children)
                {
                    err |= RecursiveUpdateSource(child);
                }
            }
            else if (element is ScrollViewer)
            {
                ScrollViewer _sv = (ScrollViewer)element;
                // A hidden scroll viewer is skipped entirely. Bindings inside it are neither
                // pushed nor counted as errors.
                if (_sv.Visibility == Visibility.Visible)
                {
                    err |= RecursiveUpdateSource((UIElement)_sv.Content);
                }
            }
            else if (element is System.Windows.Controls.ListView)
            {
                var _lv = (System.Windows.Controls.ListView)element;
                // The list is walked through its visual tree, not its Items, so only item
                // containers that have been generated are reached.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(_lv); i++)
                {
                    err |= RecursiveUpdateSource((UIElement)VisualTreeHelper.GetChild(_lv, i));
                }
            }
            else if (element is System.Windows.Controls.ListViewItem)
            {
                var _lvi = (System.Windows.Controls.ListViewItem)element;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(_lvi); i++)
                {
                    err |= RecursiveUpdateSource((UIElement)VisualTreeHelper.GetChild(_lvi, i));
                }
            }
            else if (element is System.Windows.Controls.GroupBox)
            {
                var _gb = (System.Windows.Controls.GroupBox)element;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(_gb); i++)
                {
                    err |= RecursiveUpdateSource((UIElement)VisualTreeHelper.GetChild(_gb, i));
                }
            }
            else if (element is System.Windows.Controls.DockPanel)
            {
                var _dp = (System.Windows.Controls.DockPanel)element;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(_dp); i++)
                {
                    err |= RecursiveUpdateSource((UIElement)VisualTreeHelper.GetChild(_dp, i));
                }
            }
            else if (element is System.Windows.Controls.Border)
            {
                var _b = (System.Windows.Controls.Border)element;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(_b); i++)
                {
                    err |= RecursiveUpdateSource((UIElement)VisualTreeHelper.GetChild(_b, i));
                }
            }
            else if (element is System.Windows.Controls.ContentPresenter)
            {
                var _cp = (System.Windows.Controls.ContentPresenter)element;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(_cp); i++)
                {
                    err |= RecursiveUpdateSource((UIElement)VisualTreeHelper.GetChild(_cp, i));
                }
            }
            else
            {
                // Leaf case: only the three properties below are pushed. Other bindings on these
                // controls, and every other control type, are ignored.
                BindingExpression exp = null;

                if (element is TextBox)
                {
                    exp = ((TextBox)element).GetBindingExpression(TextBox.TextProperty);
                }
                else if (element is System.Windows.Controls.ComboBox)
                {
                    exp = ((System.Windows.Controls.ComboBox)element).GetBindingExpression(System.Windows.Controls.ComboBox.SelectedValueProperty);
                }
                else if (element is System.Windows.Controls.Primitives.ToggleButton)
                {
                    // This also covers CheckBox and RadioButton, which derive from ToggleButton.
                    exp = ((System.Windows.Controls.Primitives.ToggleButton)element).GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
                }

                if (exp != null)
                {
                    // HasError is read after UpdateSource, so it reflects validation of the value
                    // just pushed.
                    exp.UpdateSource();
                    err |= exp.HasError;
                }
            }

            return err;
        }
    }
}
