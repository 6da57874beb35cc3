/*
 * A text-box filter control. Each text change parses the box into ElementFilter, then queues a
 * worker at application-idle priority. By default that worker sets or clears the Filter predicate
 * of the bound ItemsToFilter collection. Callers can replace the predicate through FilterCallback
 * or the whole worker through FilterWorker. The reset button, shown only while the box holds
 * non-blank text, and the Escape key both clear the text and raise the bubbling ResetFilter routed
 * event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Globalization;

namespace Draleria.TVSPro.Main.Controls {
    /// <summary>
    /// Interaction logic for FilterText.xaml
    /// </summary>
    public partial class FilterText : UserControl {
        public static readonly DependencyProperty ItemsToFilterProperty = DependencyProperty.Register("ItemsToFilter", typeof(ItemCollection), typeof(FilterText));
        public static readonly RoutedEvent ResetFilterEvent = EventManager.RegisterRoutedEvent("ResetFilter", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FilterText));

        public FilterText() {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the named box and button that this
            // method reads.
            ShowResetButton();
            ElementFilter = new Filter();
        }

        public ItemCollection ItemsToFilter {
            get { return (ItemCollection)GetValue(ItemsToFilterProperty); }
            set { SetValue(ItemsToFilterProperty, value); }
        }

        public Filter ElementFilter { get; set; }

        public string Text {
            get { return FilterTextBox.Text; }
            set { FilterTextBox.Text = value; }
        }

        public Predicate<object> FilterCallback { get; set; }

        public FilterText.FilterDelegate FilterWorker { get; set; }
        public event RoutedEventHandler ResetFilter {
            add { AddHandler(ResetFilterEvent, value); }
            remove { RemoveHandler(ResetFilterEvent, value); }
        }

        /// <summary>
        /// Hides the inherited Focus and moves keyboard focus to the inner text box rather than to
        /// the control itself.
        /// </summary>
        public void Focus() {
            FilterTextBox.Focus();
        }
        private void FilterButton_Click(object sender, RoutedEventArgs e) {

            resetFilter();
        }

        private void resetFilter() {

            // If text was present, clearing it fires TextChanged, which hides the button and
            // queues removal of the filter before listeners receive ResetFilter.
            this.Text = string.Empty;

            this.RaiseEvent(new RoutedEventArgs(FilterText.ResetFilterEvent));
        }

        private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            ShowResetButton();
            ElementFilter.Parse(FilterTextBox.Text);

            // Every change queues its own worker call, and each call reads ElementFilter as it
            // stands when it runs. The built-in worker is used whenever FilterWorker is null.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, FilterWorker ?? new FilterText.FilterDelegate(this.DefaultFilterWorker));
        }

        public delegate void FilterDelegate();


        private void DefaultFilterWorker() {
            if (ItemsToFilter != null) {
                // A blank or whitespace-only term counts as empty because Parse trims it. Setting
                // the filter to null then shows every item.
                ItemsToFilter.Filter = ElementFilter.IsEmpty == false ? FilterCallback ?? new Predicate<object>(this.DefaultFilterCallback) : null;
            }
        }

        private bool DefaultFilterCallback(object item) {
            bool result = false;

            if (item != null) {
                // Items are compared by their ToString text, and null items never match.
                result = ElementFilter.Matches(item.ToString().ToLower(CultureInfo.CurrentCulture));
            }

            return result;

        }

        private void ShowResetButton() {
            // Display the reset button when there is some input text
            FilterButton.Visibility = FilterTextBox.Text.Trim().Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void FilterTextBox_KeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                resetFilter();
            }
        }

    }
}
