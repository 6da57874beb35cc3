/*
 * A dialog for choosing report options. The constructor restores the report-scope radio buttons
 * and three exclusion checkboxes from user settings. The properties read the live control states
 * back, and ReportOptions combines them into one object. When the CreateReport command executes,
 * the choices are written back to settings, with the scope stored as one of three strings. The
 * dialog then closes with DialogResult true, so a caller that used ShowDialog gets true and can
 * read ReportOptions.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Draleria.TVSPro.Lib;

namespace Draleria.TVSPro.Main {
    /// <summary>
    /// Interaction logic for DlgReportOptions.xaml
    /// </summary>
    public partial class DlgReportOptions : Window {
        /// <summary>
        /// The scope is stored in settings as one of these three strings, and both the constructor
        /// and CreateReport_Executed must use the same values.
        /// </summary>
        private const string ALL_CUSTOMERS = "AllCustomers";
        private const string CURRENT_CUSTOMER = "CurrentCustomer";
        /// <summary>
        /// The building choice is stored under this name, so it must stay in step with the CurrentProperty
        /// report type.
        /// </summary>
        private const string CURRENT_PROPERTY = "CurrentProperty";
        public static readonly RoutedCommand CreateReportCommand = new RoutedCommand("CreateReport", typeof(DlgReportOptions));

        public DlgReportOptions() {
            InitializeComponent();

            // Any stored value other than the two named cases, including an empty or unknown
            // string, selects the current-customer button.
            switch (Properties.Settings.Default.IncludeInReport) {
                case ALL_CUSTOMERS:
                    rbAllCustomers.IsChecked = true;
                    break;
                case CURRENT_PROPERTY:
                    rbCurrentBuilding.IsChecked = true;
                    break;
                default:
                    rbCurrentCustomer.IsChecked = true;
                    break;
            }
            cbDontShowTransmitters.IsChecked = Properties.Settings.Default.DontIncludeTransmittersInReport;
            cbDontShowTechnicians.IsChecked = Properties.Settings.Default.DontIncludeTechniciansInReport;
            cbDontShowVirtual.IsChecked = Properties.Settings.Default.DontIncludeVirtualsInReport;

        }

        /// <summary>
        /// A new object is built on each read from the current control states. The check IsChecked
        /// == true maps an unchecked or indeterminate box (false or null) to false.
        /// </summary>
        public ReportOptions ReportOptions {
            get {
                return new ReportOptions {
                    reportType = ReportType,
                    DontIncludeTransmitters = cbDontShowTransmitters.IsChecked == true,
                    DontIncludeTechnicians = cbDontShowTechnicians.IsChecked == true,
                    DontIncludeVirtuals = cbDontShowVirtual.IsChecked == true

                };
            }
        }

        /// <summary>
        /// Falls back to CurrentCustomer when neither of the other two radio buttons is checked.
        /// </summary>
        public ReportOptions.ReportType ReportType {
                get {
                    // AllCustomers is tested first, so it wins if both of the other buttons were
                    // checked.
                    if (rbAllCustomers.IsChecked == true) {
                        return ReportOptions.ReportType.AllCustomers;
                    }
                    if (rbCurrentBuilding.IsChecked == true) {
                        return ReportOptions.ReportType.CurrentProperty;
                    }
                    return ReportOptions.ReportType.CurrentCustomer;
                }
            }

        /// <summary>
        /// These properties repeat the checkbox readings that ReportOptions also packs, for callers
        /// that want single values.
        /// </summary>
        public bool DontIncludeTransmitters {
            get {
                return cbDontShowTransmitters.IsChecked == true;
            }
        }
        public bool DontIncludeVirtuals {
            get {
                return cbDontShowVirtual.IsChecked == true;
            }
        }
        public bool DontIncludeTechniciansInReport {
            get {
                return cbDontShowTechnicians.IsChecked == true;
            }
        }
        public void CreateReport_Executed(object sender, RoutedEventArgs e) {
            // This maps the enum back to the strings the constructor switches on. For example,
            // choosing CurrentProperty stores "CurrentProperty", and the next dialog opens with
            // rbCurrentBuilding checked.
            Properties.Settings.Default.IncludeInReport = (ReportType == ReportOptions.ReportType.AllCustomers ? ALL_CUSTOMERS : (ReportType == ReportOptions.ReportType.CurrentProperty ? CURRENT_PROPERTY : CURRENT_CUSTOMER));
            Properties.Settings.Default.DontIncludeTransmittersInReport = cbDontShowTransmitters.IsChecked == true;
            Properties.Settings.Default.DontIncludeVirtualsInReport = cbDontShowVirtual.IsChecked == true;
            Properties.Settings.Default.DontIncludeTechniciansInReport = cbDontShowTechnicians.IsChecked == true;
            // ShowDialog returns this true value to the caller, which signals that the report
            // should be created with the saved choices.
            this.DialogResult = true;
            this.Close();
        }
    }
}
