namespace Draleria.TVSPro.Lib
{
    public class ReportOptions
    {
        public enum OutputFormat { Excel, PDF, XPS, XML };
        public enum ReportType { AllCustomers, CurrentCustomer, CurrentProperty };

        /// <summary>
        /// Left unset, this is AllCustomers, the first enum value.
        /// </summary>
        public ReportType reportType;
        public OutputFormat Format = OutputFormat.Excel;

        /// <summary>
        /// All three flags default to false, so a new instance includes transmitters, technicians
        /// and virtuals.
        /// </summary>
        public bool DontIncludeTransmitters = false;
        public bool DontIncludeTechnicians = false;
        /// <summary>
        /// Zero is the default for the IDs below, so a caller must set the ones its report type
        /// needs.
        /// </summary>
        public bool DontIncludeVirtuals = false;

        /// <summary>
        /// for reportType AllCustomers, CurrentCustomer, CurrentProperty
        /// </summary>
        public int CustomerID = 0;
        /// <summary>
        /// for reportType AllCustomers, CurrentCustomer, CurrentProperty
        /// </summary>
        public int PropertyID = 0;
        /// <summary>
        /// for reportType AllCustomers, CurrentCustomer, CurrentProperty
        /// </summary>
        public int TechnicianId = 0;
    }
}
