/*
 * Builds the customer report by passing the options straight to ReportProvider and returning its
 * XML element.
 */
using System.Xml.Linq;
using Draleria.TVSPro.Lib;
using Draleria.TVSPro.DataAccess;

namespace Draleria.TVSPro.Controller {
    public static class ReportBuilder {

        public static XElement CreateCustomerReport(ReportOptions options) {
            return ReportProvider.CreateCustomerReport(options);
        }
    }
}
