namespace Draleria.TVSPro.Main.Templates {
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TransmitterListHeaderTemplate.xaml
    /// </summary>
    public partial class TransmitterListHeaderTemplate : UserControl {
        /// <summary>
        /// Creates a new instance of the <code>TransmitterListHeaderTemplate</code> class.
        /// This constructor just calls <code>InitializeComponent()</code>.
        /// </summary>
        public TransmitterListHeaderTemplate() {
            // InitializeComponent loads the XAML; the header has no content or handlers of its
            // own, so nothing else runs.
            this.InitializeComponent();
            }
        }
    }
