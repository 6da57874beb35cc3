namespace Draleria.TVSPro.Main.Controls {
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AddressControl.xaml.
    /// </summary>
    //// ReSharper disable InconsistentNaming
    public partial class AddressControl : UserControl {
        /// <summary>
        /// Creates a new instance of the <code>AddressControl</code> class.
        /// This constructor just calls <code>InitializeComponent()</code>.
        /// </summary>
        public AddressControl() {
            this.InitializeComponent();
            }

        /// <summary>
        /// Gets the address grid.
        /// </summary>
        public Grid AddressGrid {
            get {
                // Exposes the named Grid from the XAML, whose five auto-height rows hold the code,
                // street, postcode, city and country boxes, in that order, each beside its label.
                return this.Grid;
                }
            }
        }
    }
