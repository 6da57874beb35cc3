/*
 * Forces each supported binding under a UI element to write its current value back to its source,
 * then reports whether any of those bindings now holds a validation error. RecursiveUpdateSource
 * walks down through panels, visible scroll viewers, and the visual children of list views, list
 * items, group boxes, borders and content presenters. At the leaves it updates the binding on a
 * text box's text, a combo box's selected value or a toggle button's checked state. The results
 * are combined with OR, so a single failing binding makes the whole call return true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;

namespace Draleria.TVSPro.Main.Helper
{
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
            // Starts false, so an element with nothing to check yields no error. This includes a
            // null element, which matches no branch and has no binding.
            bool err = false;
            if (element is Grid)
            {
                foreach (UIElement child in ((Grid)element).Children)
                {
                    // Uses |= instead of stopping at the first error, so every child's binding is
                    // still written. For example, an invalid first text box and a valid second one
                    // return true, and both sources are updated.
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
                ScrollViewer scrollViewer = (ScrollViewer)element;
                // The content of a hidden or collapsed scroll viewer is skipped, so its bindings
                // are neither updated nor counted as errors.
                if (scrollViewer.Visibility == Visibility.Visible)
                {
                    err |= RecursiveUpdateSource((UIElement)scrollViewer.Content);
                }
            }
            else if (element is System.Windows.Controls.ListView)
            {
                var listView = (System.Windows.Controls.ListView)element;
                // These controls expose no Children collection, so the walk goes through their
                // visual tree instead. That is how it reaches template parts and generated item
                // containers.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(listView); i++)
                {
                    err |= RecursiveUpdateSource((UIElement)VisualTreeHelper.GetChild(listView, i));
                }
            }
            else if (element is System.Windows.Controls.ListViewItem)
            {
                var listViewItem = (System.Windows.Controls.ListViewItem)element;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(listViewItem); i++)
                {
                    err |= RecursiveUpdateSource((UIElement)VisualTreeHelper.GetChild(listViewItem, i));
                }
            }
            else if (element is System.Windows.Controls.GroupBox)
            {
                var groupBox = (System.Windows.Controls.GroupBox)element;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(groupBox); i++)
                {
                    err |= RecursiveUpdateSource((UIElement)VisualTreeHelper.GetChild(groupBox, i));
                }
            }
            else if (element is System.Windows.Controls.DockPanel)
            {
                var dockPanel = (System.Windows.Controls.DockPanel)element;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dockPanel); i++)
                {
                    err |= RecursiveUpdateSource((UIElement)VisualTreeHelper.GetChild(dockPanel, i));
                }
            }
            else if (element is System.Windows.Controls.Border)
            {
                var border = (System.Windows.Controls.Border)element;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(border); i++)
                {
                    err |= RecursiveUpdateSource((UIElement)VisualTreeHelper.GetChild(border, i));
                }
            }
            else if (element is System.Windows.Controls.ContentPresenter)
            {
                var presenter = (System.Windows.Controls.ContentPresenter)element;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(presenter); i++)
                {
                    err |= RecursiveUpdateSource((UIElement)VisualTreeHelper.GetChild(presenter, i));
                }
            }
            else
            {
                // Only the three control types below are checked. Any other element, or one of
                // them without a binding on that property, adds nothing.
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
                    // ToggleButton also covers derived controls such as CheckBox and RadioButton.
                    exp = ((System.Windows.Controls.Primitives.ToggleButton)element).GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
                }

                if (exp != null)
                {
                    // UpdateSource pushes the control's value to the bound source and runs the
                    // binding's validation, so HasError reflects the value just written.
                    exp.UpdateSource();
                    err |= exp.HasError;
                }
            }

            // True means at least one checked binding under the element failed validation.
            return err;
        }
    }
}
